/*
 * PluginId serializes through Newtonsoft.Json as member-name strings; PluginHostId has no
 * converter attribute, so it serializes as numbers by default.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace ObleZo.Utilities.Enums;

[JsonConverter(typeof(StringEnumConverter))]
public enum PluginId
{
    INDESIGN_NATIVE,
    ACROBAT,
    PHOTOSHOP_NATIVE,
    INDESIGN,
    INCOPY,
    PHOTOSHOP,
    ILLUSTRATOR,
    SKETCH
}

public enum PluginHostId
{
    AAPRO,
    IDSN,
    ILST,
    AICY,
    PHXS,
    SKETCH
}

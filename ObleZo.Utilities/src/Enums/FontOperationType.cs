/*
 * Font operations, serialized by System.Text.Json as strings rather than numbers; numbering starts
 * at 1, so zero matches no member.
 */
using System.Runtime.Serialization;
using System.Text.Json.Serialization;

namespace ObleZo.Utilities.Enums;

[JsonConverter(typeof(JsonStringEnumConverter))]
public enum FontOperationType
{
    [EnumMember(Value = "Register")]
    Register = 1,
    [EnumMember(Value = "Unregister")]
    Unregister = 2,
}

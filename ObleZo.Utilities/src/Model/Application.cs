/*
 * A mutable description of one application release. It has a name, version, download URL, release
 * note, two checksums and an optional component list. IsCriticalUpdate uses null to mean not set,
 * which is different from false.
 */
using System;
using System.Collections.Generic;
using System.Text.Json.Serialization;

namespace ObleZo.Utilities.Model
{
    public class Application
    {
        public string? Name { get; set; }

        public string? Version { get; set; }

        public string? DownloadUrl { get; set; }

        public string? ReleaseNote { get; set; }

        public bool? IsCriticalUpdate { get; set; } = null;

        public string? Checksum { get; set; }

        public string? ZipChecksum { get; set; }

        public List<AppComponent>? Components { get; set; }
    }
}

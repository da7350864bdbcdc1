/*
 * A mutable record of one component's name, version and download URL.
 */
using System;
using System.Text.Json.Serialization;

namespace ObleZo.Utilities.Model
{
    public class AppComponent
    {
        public string Name { get; set; }

        public string Version { get; set; }

        public string DownloadUrl { get; set; }
    }
}

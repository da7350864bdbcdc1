/*
 * Holds an optional list of Application entries.
 */
using System.Collections.Generic;
using System.Text.Json.Serialization;

namespace ObleZo.Utilities.Model
{
    public class AppServerVersionDetail
    {
        public List<Application>? Applications { get; set; }
    }
}

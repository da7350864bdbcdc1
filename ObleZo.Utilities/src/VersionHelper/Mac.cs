/*
 * Reads the installed app's version from CFBundleShortVersionString in its bundle Info.plist, and
 * returns an empty string when the plist root is not a dictionary or lacks that key; a missing
 * file makes File.OpenRead throw.
 */
using System.IO;
using PListNet.Nodes;
using PListNet;

namespace ObleZo.Utilities.VersionHelper
{
    public class Mac : Base
    {
        public override string GetCurrentAppVersion()
        {
            var infoPlistFile = Path.Combine(Constants.VallaniaMainAppPathMac, "Contents", "Info.plist");
            using (var stream = File.OpenRead(infoPlistFile))
            {
                if (PList.Load(stream) is DictionaryNode doc && doc.ContainsKey("CFBundleShortVersionString"))
                {
                    var node = doc["CFBundleShortVersionString"] as StringNode;
                    return node.Value;
                }
            }

            return string.Empty;
        }
    }
}

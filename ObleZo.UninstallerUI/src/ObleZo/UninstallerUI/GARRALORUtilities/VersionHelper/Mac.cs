/*
 * Reads the installed macOS app version from the CFBundleShortVersionString key of the bundle's
 * Info.plist, returning "0.0.0" when the file is missing or unreadable, the plist cannot be
 * parsed, or the key is absent.
 */
using PListNet;
using PListNet.Nodes;
using Serilog;

namespace ObleZo.UninstallerUI.GARRALORUtilities.VersionHelper;

public class Mac : Base
{
    public override string GetCurrentAppVersion()
    {
        try
        {
            // Reads the bundle under /Applications/ObleZo/Application, the bundle MacUninstaller
            // removes.
            var plistPath = Path.Combine(UpdaterConstants.VallaniaMainAppPathMac, "Contents", "Info.plist");
            using (var fs = File.OpenRead(plistPath))
            {
                // The root must be a dictionary; any other root type makes the cast yield null and
                // falls through to the default.
                var pList = PList.Load(fs) as DictionaryNode;
                if (pList != null && pList.ContainsKey("CFBundleShortVersionString"))
                {
                    var versionNode = pList["CFBundleShortVersionString"] as StringNode;
                    // If the key holds a non-string node, the cast yields null and this
                    // dereference throws, which the catch turns into "0.0.0".
                    return versionNode.Value;
                }
            }
            return "0.0.0";
        }
        catch (Exception)
        {
            return "0.0.0";
        }
    }
}

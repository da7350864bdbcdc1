/*
 * Shared version logic for the platform helpers: subclasses supply the installed version, while
 * this base loads a version document over HTTP from a local address and compares dotted version
 * strings. The loader reads only the first Application element under the root Applications element
 * and returns it as a one-entry list, leaving Components null. A caller can pass the installed
 * version and a downloaded Version into CompareAppVersion to decide whether an update is newer.
 */
using System.Xml;
using PListNet;
using PListNet.Nodes;
using Serilog;

namespace ObleZo.UninstallerUI.GARRALORUtilities.VersionHelper;

public abstract class Base : IVersionHelper
{
    public abstract string GetCurrentAppVersion();
    public AppServerVersionDetail GetAppServerVersionDetail()
    {
        using XmlTextReader reader = new XmlTextReader("http://localhost:8000/Version.xml");
        // With DTD processing prohibited, a document that contains a DTD makes the load throw
        // instead of being processed.
        reader.DtdProcessing = DtdProcessing.Prohibit;
        XmlDocument xmlDoc = new XmlDocument();
        xmlDoc.Load(reader);
        // A bare element name is matched among the children of the context node, so the document
        // root must be named Applications; a missing element yields null and the dereference on
        // the next line throws.
        XmlNode applications = xmlDoc.SelectSingleNode("Applications");
        XmlNode application = applications.SelectSingleNode("Application");
        XmlNode name = application.SelectSingleNode("Name");
        XmlNode version = application.SelectSingleNode("Version");
        XmlNode downloadUrl = application.SelectSingleNode("DownloadUrl");
        XmlNode releaseNote = application.SelectSingleNode("ReleaseNote");
        XmlNode isCriticalUpdate = application.SelectSingleNode("IsCriticalUpdate");
        XmlNode checksum = application.SelectSingleNode("Checksum");

        return new AppServerVersionDetail
        {
            Applications = new List<Application>() {
                            new Application
                            {
                                Name = name.InnerText,
                                Version = version.InnerText,
                                DownloadUrl = downloadUrl.InnerText,
                                ReleaseNote = releaseNote.InnerText,
                                IsCriticalUpdate = Convert.ToBoolean(isCriticalUpdate.InnerText),
                                Checksum = checksum.InnerText
                            }
                        }
        };
       }

    /// <summary>
    /// Returns negative when the existing version is older, zero when equal and positive when
    /// newer; components compare as numbers, so "1.2" against "1.10" is negative, and "1.2" against
    /// "1.2.0" is also negative because an absent build number ranks below 0.
    /// </summary>
    public int CompareAppVersion(string existingVersion, string availableVersion)
    {
        var existing = new Version(existingVersion);
        var available = new Version(availableVersion);
        return existing.CompareTo(available);
    }
}

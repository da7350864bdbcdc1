/*
 * Reads the CFBundleShortVersionString value from an Info.plist at the root of a zip archive, and
 * reports failures to open the archive through a ref error string.
 */
using System.IO.Compression;
using System.Xml;
using ObleZo.Utilities.Abstract;

namespace ObleZo.Utilities
{
    public class VersionExtractor : IVersionExtractor
    {
        /// <summary>
        /// Returns null when the zip cannot be opened, and places the exception message in error.
        /// </summary>
        public ZipArchive GetArchive(string zipPath, ref string error)
        {
            ZipArchive archive = null;
            try
            {
                archive = ZipFile.Open(zipPath, ZipArchiveMode.Read);
            }
            catch (Exception e)
            {
                error = e.Message;
            }
            return archive;
        }

        public ZipArchiveEntry GetVersionFile(string fileName, ZipArchive archive)
        {
            // Compares against FullName, which includes the folder path, ignoring case, so
            // "info.plist" at the root matches but "App/Contents/Info.plist" does not.
            return archive.Entries.FirstOrDefault(e => e.FullName.Equals($"{fileName}", StringComparison.OrdinalIgnoreCase));
        }

        /// <summary>
        /// Extracts the version from the 'Info.plist' file in the zip
        /// </summary>
        public string ExtractVersionFromZip(string zipPath, ref string error)
        {
            var versionFileName = "Info.plist";
            var versionKey = "CFBundleShortVersionString";
            using var archive = GetArchive(zipPath, ref error);
            
            // On an open failure, the error text itself is returned as the result and is also left
            // in error.
            if (!string.IsNullOrEmpty(error)) return error;
            
            var file = GetVersionFile(versionFileName, archive);

            if (file is not null)
            {
                using var stream = file.Open();
                XmlDocument xmlDoc = new XmlDocument();
                // With no resolver, the external DTD named in the plist's DOCTYPE is not fetched
                // while loading.
                xmlDoc.XmlResolver = null;
                xmlDoc.Load(stream);
                XmlNodeList keyNodes = xmlDoc.GetElementsByTagName("key");

                for (int i=0; i < keyNodes.Count; i++)
                {
                    string objKey = keyNodes[i].InnerText;

                    if(objKey == versionKey)
                    {
                        // The value is the element that follows the key, so
                        // <key>CFBundleShortVersionString</key><string>1.2</string> yields "1.2".
                        string version = keyNodes[i].NextSibling?.InnerText ?? string.Empty;
                        archive.Dispose();
                        return version;
                    }
                }
            }
            archive.Dispose();
            return string.Empty;
        }
    }
}

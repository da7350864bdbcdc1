/*
 * Load turns a readable file into its root dictionary or null, Read answers from that, and Save
 * writes the given keys over it and rewrites the whole file as XML, so keys the call does not name
 * are kept.
 */
using System.IO.Abstractions;
using Claunia.PropertyList;
using Quanero.Sharable.Common.Interface;

namespace Quanero.Sharable.Common.Concrete;

/// <summary>
/// Reads and merges string keys of a property list file (XML, binary or ASCII).
/// </summary>
public class PListHelper(IFileSystem fileSystem) : IPListHelper
{
    public string Read(string key, string filePath)
    {
        var root = Load(filePath);
        return root != null && root.TryGetValue(key, out var value) && value is NSString text ? text.Content : null;
    }

    public void Save(Dictionary<string, string> plistDict, string filePath)
    {
        var root = Load(filePath) ?? new NSDictionary();
        foreach (var (key, value) in plistDict)
            root[key] = new NSString(value);

        var folder = fileSystem.Path.GetDirectoryName(filePath);
        if (!string.IsNullOrEmpty(folder))
            fileSystem.Directory.CreateDirectory(folder);
        fileSystem.File.WriteAllText(filePath, root.ToXmlPropertyList());
    }

    private NSDictionary Load(string filePath)
    {
        if (!fileSystem.File.Exists(filePath))
            return null;
        try
        {
            return PropertyListParser.Parse(fileSystem.File.ReadAllBytes(filePath)) as NSDictionary;
        }
        catch (Exception)
        {
            // A parse failure counts as a missing file, so the next Save writes only the new keys
            // and drops the old content.
            return null;
        }
    }
}

/*
 * Reads a version string from a zip archive, with failures reported through ref error strings.
 */
using System.IO.Compression;

namespace ObleZo.Utilities.Abstract;

public interface IVersionExtractor
{
    string ExtractVersionFromZip(string zipPath, ref string error);

    ZipArchive GetArchive(string zipPath, ref string error);

    ZipArchiveEntry GetVersionFile(string fileName, ZipArchive archive);
}

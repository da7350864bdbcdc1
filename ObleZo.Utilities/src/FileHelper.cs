/*
 * Extracts zip archives and computes MD5 checksums, checking that the file exists through the
 * injected file system first.
 */
using System.IO.Abstractions;
using System.IO.Compression;
using System.Security.Cryptography;
using ObleZo.Utilities.Abstract;

namespace ObleZo.Utilities;

public class FileHelper(IFileSystem fileSystem) : IFileHelper
{
    private readonly IFileSystem _fileSystem = fileSystem;

    /// <summary>
    /// Returns false only when the source file is missing; ExtractToDirectory throws if an
    /// extracted file already exists in the target.
    /// </summary>
    public bool UnzipFile(string sourceFilePath, string targetDirPath)
    {
        if (!_fileSystem.File.Exists(sourceFilePath))
            return false;
        if (!_fileSystem.Directory.Exists(targetDirPath))
            _fileSystem.Directory.CreateDirectory(targetDirPath);
        ZipFile.ExtractToDirectory(sourceFilePath, targetDirPath);
        return true;
    }

    public string CalculateChecksumWithMd5(string filePath)
    {
        if (!_fileSystem.File.Exists(filePath)) return System.String.Empty;

        using (var md5 = MD5.Create())
        {
            using (var stream = new FileStream(filePath, FileMode.Open, FileAccess.Read))
            {
                // The 16 hash bytes become 32 lowercase hex characters without separators, so
                // "0A-1B-..." turns into "0a1b...".
                return BitConverter.ToString(md5.ComputeHash(stream)).Replace("-", "").ToLower();
            }
        }
    }
}

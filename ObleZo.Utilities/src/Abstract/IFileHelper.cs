/*
 * Contract for unzipping an archive into a directory and for computing a file's MD5 checksum.
 */
namespace ObleZo.Utilities.Abstract
{
    public interface IFileHelper
    {
        bool UnzipFile(string sourceFilePath, string targetDirPath);
        string CalculateChecksumWithMd5(string filePath);
    }
}

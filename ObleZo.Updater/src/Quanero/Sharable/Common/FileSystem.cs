/*
 * Thin wrappers used by the asset download. FileSystemHelper creates and reopens files through
 * System.IO.Abstractions, StreamWrapper copies one stream into another, and
 * CryptoHashWrapperFactory hands out an MD5 hasher whose hex result the download compares with its
 * expected checksum.
 */
using System.IO.Abstractions;
using System.Security.Cryptography;

namespace Quanero.Sharable.Common.FileSystem
{
    public interface IFileSystemHelper
    {
        /// <summary>Creates (or truncates) the file, and its folder when missing.</summary>
        Stream CreateFile(string path);

        Stream OpenRead(string path);
    }

    public class FileSystemHelper(IFileSystem fileSystem) : IFileSystemHelper
    {
        public Stream CreateFile(string path)
        {
            // The path needs a folder part: GetDirectoryName of a bare file name gives an empty
            // string, which CreateDirectory rejects. A folder that already exists is left as is.
            fileSystem.Directory.CreateDirectory(fileSystem.Path.GetDirectoryName(path)!);
            // File.Create overwrites an existing file, so a repeated download starts from an empty
            // file.
            return fileSystem.File.Create(path);
        }

        public Stream OpenRead(string path) => fileSystem.File.OpenRead(path);
    }

    public interface IStreamWrapper
    {
        Task CopyToAsync(Stream source, Stream destination);
    }

    public class StreamWrapper : IStreamWrapper
    {
        public Task CopyToAsync(Stream source, Stream destination) => source.CopyToAsync(destination);
    }

    public interface ICryptoHashWrapper : IDisposable
    {
        /// <summary>The hash of the stream as lower-case hex.</summary>
        string ComputeHash(Stream stream);
    }

    public interface ICryptoHashWrapperFactory
    {
        ICryptoHashWrapper CreateMd5();
    }

    public class CryptoHashWrapperFactory : ICryptoHashWrapperFactory
    {
        public ICryptoHashWrapper CreateMd5() => new CryptoHashWrapper(MD5.Create());

        private sealed class CryptoHashWrapper(HashAlgorithm algorithm) : ICryptoHashWrapper
        {
            /// <summary>
            /// Hashes from the stream's current position to its end; MD5 yields 16 bytes, which is
            /// 32 hex characters.
            /// </summary>
            public string ComputeHash(Stream stream) => Convert.ToHexStringLower(algorithm.ComputeHash(stream));

            /// <summary>
            /// Disposing the wrapper releases the MD5 instance it holds.
            /// </summary>
            public void Dispose() => algorithm.Dispose();
        }
    }
}

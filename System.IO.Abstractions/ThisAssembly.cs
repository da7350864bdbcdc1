using System;
using System.CodeDom.Compiler;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.CompilerServices;

/// <content>
/// Provides compile-time access to source control and build info.
/// </content>
[GeneratedCode("Nerdbank.GitVersioning.Tasks", "3.6.133.12845")]
[ExcludeFromCodeCoverage]
internal static class ThisAssembly
{
    /// <summary>
    /// The configuration in which the assembly is being built.
    /// </summary>
    internal const string AssemblyConfiguration = "Release";

    /// <summary>
    /// The Assembly metadata attribute for the FileVersion
    /// produced in the build (e.g. "3.8.0.123456").
    /// </summary>
    internal const string AssemblyFileVersion = "21.0.2.24728";

    /// <summary>
    /// The Assembly metadata attribute for the InformationalVersion
    /// (e.g. "3.8.0-beta+gffdcba9876").
    /// </summary>
    internal const string AssemblyInformationalVersion = "21.0.2+6098a2b5ec";

    /// <summary>
    /// A string representation of this assembly (not its file name) as it should be embedded in strong names.
    /// </summary>
    internal const string AssemblyName = "System.IO.Abstractions";

    /// <summary>
    /// The title of the assembly.
    /// </summary>
    internal const string AssemblyTitle = "System.IO.Abstractions";

    /// <summary>
    /// Gets the version specified in the [AssemblyVersion] attribute
    /// for the assembly. This is typically just the Major.Minor version
    /// and is tacked on assembly names for strong-named assemblies.
    /// </summary>
    internal const string AssemblyVersion = "21.0.0.0";

    /// <summary>
    /// Gets the Git commit date for HEAD.
    /// </summary>
    internal static readonly DateTime GitCommitDate = new DateTime(2023, 11, 8, 1, 15, 8, DateTimeKind.Utc);

    /// <summary>
    /// Gets the Git commit ID for HEAD.
    /// </summary>
    internal const string GitCommitId = "6098a2b5ec5a0ffc7e8a49105b8fb30cf95d5644";

    /// <summary>
    /// Gets a value indicating whether this is a pre-release build.
    /// </summary>
    internal const bool IsPrerelease = false;

    /// <summary>
    /// Gets a value indicating whether this is a public release build.
    /// </summary>
    internal const bool IsPublicRelease = true;

    /// <summary>
    /// The full public key portion of the strong name this assembly is signed with.
    /// </summary>
    internal const string PublicKey = "00240000048000009400000006020000002400005253413100040000010001001160c7a0f907c400c5392975b66d2f3752fb82625d5674d386b83896d4d4ae8d0ef8319ef391fbb3466de0058ad2f361b8f5cb8a32ecb4e908bece5c519387552cedd2ca0250e36b59c6d6dc3dc260ca73a7e27c3add4ae22d5abaa562225d7ba34d427e8f3f52928a46a674deb0208eca7d379aa22712355b91a55a5ce521d2";

    /// <summary>
    /// The token, or short-hash, of the strong name public key.
    /// </summary>
    internal const string PublicKeyToken = "96bf224d23c43e59";

    /// <summary>
    /// Gets the originally tagged root namespace.
    /// </summary>
    internal const string RootNamespace = "System.IO.Abstractions";
}

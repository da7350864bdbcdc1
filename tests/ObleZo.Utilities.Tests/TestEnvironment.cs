using System.Runtime.CompilerServices;

// The tests change HOME, PATH and the launchctl state folder of this process: run them one by one.
[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

namespace ObleZo.Utilities.Tests;

/// <summary>
/// A temporary folder, and the Mac stand-in programs of stubs/bin first on PATH.
/// </summary>
public sealed class TestEnvironment : IDisposable
{
    public static readonly string StubsBin = Path.GetFullPath(Path.Join(RepoRoot(), "stubs", "bin"));

    public string Folder { get; } = Directory.CreateTempSubdirectory("oblezo-tests-").FullName;

    static TestEnvironment()
    {
        var path = Environment.GetEnvironmentVariable("PATH") ?? string.Empty;
        if (!path.StartsWith(StubsBin))
            Environment.SetEnvironmentVariable("PATH", StubsBin + Path.PathSeparator + path);
    }

    public string Write(string name, string text)
    {
        var file = Path.Join(Folder, name);
        Directory.CreateDirectory(Path.GetDirectoryName(file)!);
        File.WriteAllText(file, text);
        return file;
    }

    public static string Plist(params (string key, string value)[] entries) =>
        "<?xml version=\"1.0\" encoding=\"UTF-8\"?>\n<plist version=\"1.0\">\n<dict>\n" +
        string.Concat(entries.Select(e => $"\t<key>{e.key}</key>\n\t<string>{e.value}</string>\n")) +
        "</dict>\n</plist>\n";

    public void Dispose() => Directory.Delete(Folder, true);

    private static string RepoRoot([CallerFilePath] string file = "") =>
        Path.Join(Path.GetDirectoryName(file), "..", "..");
}

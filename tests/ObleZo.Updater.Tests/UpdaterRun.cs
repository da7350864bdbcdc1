/*
 * Provides a shared xUnit collection fixture for updater tests that run the built updater, the
 * elevation provider and the StandIns server as separate dotnet processes. The constructor takes a
 * file lock that other processes also wait on, and saves the Info.plist, system preferences and
 * download folder as they were. It writes a user config.json whose manifest URLs point to a free
 * loopback port, then starts StandIns and waits for its tray socket. Tests publish manifests and
 * packages into the update folder, run the updater through Update, and read what the tray recorded
 * in tray.jsonl. Dispose stops the server, restores the saved paths, deletes the temporary folder
 * and releases the lock last.
 */
using System.Diagnostics;
using System.Formats.Tar;
using System.IO.Compression;
using System.Net;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Text.Json;
using System.Text.RegularExpressions;
using Quanero.Sharable.GrpcConfig;
using GrpcConstant = ObleZo.Utilities.Constant.Grpc;

namespace ObleZo.Updater.Tests;

/// <summary>
/// Tests in this collection share one UpdaterRun, and xUnit runs them one after another.
/// </summary>
[CollectionDefinition(Name)]
public class MacPathsCollection : ICollectionFixture<UpdaterRun>
{
    /// <summary>The tests that use the fixed Mac paths; they run one at a time.</summary>
    public const string Name = "Mac paths";
}

/// <summary>
/// The stand-in servers on a free port with their tray socket in a temporary folder, a user home
/// whose config.json points the updater there, and the fixed Mac paths the updater uses (the
/// installed Info.plist, the download folder, the system preferences), restored at the end.
/// </summary>
public sealed class UpdaterRun : IDisposable
{
    public const string InfoPlist = "/Applications/ObleZo/Application/ObleZo.app/Contents/Info.plist";
    public const string DownloadFolder = "/var/tmp/e550c59c-1b8a-4b47-b63f-dde6ae25a9b1-oblezo";
    public const string SystemPreferences = "/Library/Preferences/com.vallania.fonts.plist";
    public static readonly TimeSpan Wait = TimeSpan.FromSeconds(60);

    public static readonly string Root = FindRoot();
    /// <summary>
    /// The name of the folder two levels above the test binaries: .../bin/Debug/net10.0/ gives
    /// "Debug", which Dll uses to find the other projects' builds.
    /// </summary>
    private static readonly string Configuration = Path.GetFileName(Path.GetDirectoryName(Path.TrimEndingDirectorySeparator(AppContext.BaseDirectory)));
    /// <summary>
    /// The updater assembly's version; ManifestName is built from it.
    /// </summary>
    private static readonly Version UpdaterVersion = typeof(Program).Assembly.GetName().Version;

    /// <summary>
    /// Held open with FileShare.None for the fixture's whole life, so no other holder can open the
    /// lock file meanwhile.
    /// </summary>
    private readonly FileStream fixedPathsLock;
    /// <summary>
    /// For each fixed file: its original bytes, or null if it was absent, and the topmost folder
    /// that was missing and so is created by the tests.
    /// </summary>
    private readonly List<(string Path, byte[] Content, string Created)> savedFiles = [];
    private readonly string savedDownloads;
    private readonly Process standIns;

    public string Folder { get; } = Directory.CreateTempSubdirectory("updater-test-").FullName;
    public string Home => Path.Join(Folder, "home");
    public string Sockets => Path.Join(Folder, "sockets");
    public string Updates => Path.Join(Folder, "updates");
    public string BaseUrl { get; }
    /// <summary>
    /// The version parts are joined without separators; for example, version 2.3.4 gives
    /// manifest-234.xml.
    /// </summary>
    public string ManifestName => $"manifest-{UpdaterVersion.Major}{UpdaterVersion.Minor}{UpdaterVersion.Build}.xml";
    public string PublishedZip => Path.Join(Updates, "QUANEROInstaller.zip");

    public UpdaterRun()
    {
        // Other test projects may use the same fixed paths: one holder at a time.
        fixedPathsLock = WaitFor(() => TryLock("/tmp/oblezo-fixed-mac-paths.lock"), TimeSpan.FromMinutes(5));
        // When /usr/bin/open is missing, the layout script is run first.
        if (!File.Exists("/usr/bin/open"))
            RunScript(Path.Join(Root, "stubs", "setup-mac-layout.sh"));
        foreach (var path in new[] { InfoPlist, SystemPreferences })
            savedFiles.Add((path, File.Exists(path) ? File.ReadAllBytes(path) : null, FirstMissing(path)));
        if (Directory.Exists(DownloadFolder))
        {
            savedDownloads = Path.Join(Folder, "saved-downloads");
            // Only the top-level files are copied, into the temporary folder.
            CopyTree(DownloadFolder, savedDownloads);
        }

        Directory.CreateDirectory(Sockets);
        Directory.CreateDirectory(Updates);
        var port = FreePort();
        BaseUrl = $"http://127.0.0.1:{port}";
        var config = Path.Join(Home, "Library", "Application Support", "ObleZo", ".config", "config.json");
        Directory.CreateDirectory(Path.GetDirectoryName(config)!);
        // In this interpolated string, the double braces leave a literal {version} token in the
        // URL.
        var manifestUrl = $"{BaseUrl}/updates/manifest-{{version}}.xml";
        File.WriteAllText(config, JsonSerializer.Serialize(new Dictionary<string, string>
        {
            ["NewUpdateVersionUrl_X64"] = manifestUrl,
            ["NewUpdateVersionUrl_ARM64"] = manifestUrl,
        }));

        standIns = Start(Dll("stubs/StandIns", "StandIns"), $"--Urls={BaseUrl}", $"--RecordFolder={Folder}", $"--UpdateFolder={Updates}");
        // The tray socket file showing up is taken as the server being ready; the probe returns ""
        // as its non-null result.
        WaitFor(() => File.Exists(Path.Join(Sockets, GrpcConnectionOptions.TrayEndPointName)) ? "" : null, Wait);
    }

    /// <summary>Runs the updater as a user would, and answers its exit code and what the tray recorded.</summary>
    public (int ExitCode, List<JsonElement> Tray) Update(params string[] args)
    {
        // The record count is taken first, so only records added by this run are returned.
        var before = TrayRecords().Count;
        using var updater = Start(Dll("ObleZo.Updater", "ObleZo.Updater"), args);
        // A run longer than Wait is killed with its process tree and fails the test.
        if (!updater.WaitForExit(Wait))
        {
            updater.Kill(true);
            Assert.Fail($"the updater did not end within {Wait}");
        }
        return (updater.ExitCode, TrayRecords().Skip(before).ToList());
    }

    /// <summary>Starts the elevation provider on the socket folder, with its plugin folders in the temporary folder.</summary>
    public Process StartElevationProvider()
    {
        var socket = Path.Join(Sockets, GrpcConstant.CONNECTION_END_POINT);
        // A leftover socket file is removed, so the wait below passes only once the new provider
        // has created it.
        File.Delete(socket);
        var settings = Path.Join(Folder, "pluginsettings.json");
        File.WriteAllText(settings, JsonSerializer.Serialize(new
        {
            SourceFolder = Path.Join(Folder, "plugins"),
            DataFolder = Path.Join(Folder, "plugin-data"),
            Hosts = new Dictionary<string, object> { ["ILST"] = new { PluginFolder = Path.Join(Folder, "ILST") } }
        }));
        var provider = Start(Dll("ObleZo.ElevationProvider", "ObleZo.ElevationProvider"), $"--PluginSettings={settings}");
        WaitFor(() => File.Exists(socket) ? "" : null, Wait);
        return provider;
    }

    public static void WaitForExit(Process process)
    {
        if (!process.WaitForExit(Wait))
            process.Kill(true);
    }

    public List<JsonElement> TrayRecords()
    {
        var file = Path.Join(Folder, "tray.jsonl");
        // Each line of tray.jsonl is parsed as its own JSON document; a missing file gives an
        // empty list.
        return File.Exists(file) ? File.ReadAllLines(file).Select(line => JsonDocument.Parse(line).RootElement).ToList() : [];
    }

    /// <summary>
    /// Puts the manifest, the zip and its package (of the installer stand-in's format: a tar whose
    /// Payload/ raises the installed Info.plist to the version; "Signer" names its signer) on the update server.
    /// </summary>
    public void Publish(string version, bool critical = false, bool signed = true, string zipChecksum = null)
    {
        // The package is built in memory; the entry name is Payload followed by the absolute
        // Info.plist path, e.g. Payload/Applications/ObleZo/.../Info.plist.
        var package = new MemoryStream();
        using (var tar = new TarWriter(package, leaveOpen: true))
        {
            AddEntry(tar, "Payload" + InfoPlist, PlistOf(version));
            // An unsigned package simply has no Signer entry.
            if (signed)
                AddEntry(tar, "Signer", "Developer ID Installer: vallania GmbH");
        }
        // ZipArchiveMode.Create opens the file with FileMode.CreateNew, so an earlier zip has to
        // be deleted first.
        File.Delete(PublishedZip);
        using (var zip = ZipFile.Open(PublishedZip, ZipArchiveMode.Create))
        using (var entry = zip.CreateEntry("QUANEROInstaller.pkg").Open())
            entry.Write(package.ToArray());
        // Checksum is the MD5 of the package bytes; ZipChecksum is the MD5 of the zip file unless
        // the caller passes one; "True" is lowered to "true".
        File.WriteAllText(Path.Join(Updates, ManifestName),
            $"<Applications><Application><Name>ObleZo</Name><Version>{version}</Version>" +
            $"<DownloadUrl>{BaseUrl}/updates/QUANEROInstaller.zip</DownloadUrl><ReleaseNote>Notes of {version}</ReleaseNote>" +
            $"<IsCriticalUpdate>{critical.ToString().ToLower()}</IsCriticalUpdate><Checksum>{Md5(package.ToArray())}</Checksum>" +
            $"<ZipChecksum>{zipChecksum ?? Md5(File.ReadAllBytes(PublishedZip))}</ZipChecksum></Application></Applications>");
    }

    public void Unpublish() => File.Delete(Path.Join(Updates, ManifestName));

    /// <summary>
    /// Lowercase hex of the MD5 digest, 32 characters long.
    /// </summary>
    public static string Md5(byte[] content) => Convert.ToHexStringLower(MD5.HashData(content));

    public static void SetInstalledVersion(string version)
    {
        Directory.CreateDirectory(Path.GetDirectoryName(InfoPlist)!);
        File.WriteAllText(InfoPlist, PlistOf(version));
    }

    public static string InstalledVersion() =>
        Regex.Match(File.ReadAllText(InfoPlist), "CFBundleShortVersionString</key>\\s*<string>([^<]*)").Groups[1].Value;

    public static void SetUpdateEnabled(string value)
    {
        // Null removes the preferences file; any other value is written as the UpdateEnabled
        // string.
        if (value == null)
        {
            if (File.Exists(SystemPreferences))
                File.Delete(SystemPreferences);
            return;
        }
        Directory.CreateDirectory(Path.GetDirectoryName(SystemPreferences)!);
        File.WriteAllText(SystemPreferences, "<?xml version=\"1.0\" encoding=\"UTF-8\"?>\n<plist version=\"1.0\"><dict>" +
            $"<key>UpdateEnabled</key><string>{value}</string></dict></plist>");
    }

    public static void ClearDownloads()
    {
        if (Directory.Exists(DownloadFolder))
            Directory.Delete(DownloadFolder, true);
    }

    public void Dispose()
    {
        // The server is stopped before the fixed paths are restored.
        standIns.Kill(true);
        standIns.Dispose();
        ClearDownloads();
        if (savedDownloads != null)
            CopyTree(savedDownloads, DownloadFolder);
        // A file that existed gets its bytes back; otherwise the topmost folder the tests created
        // is removed, or failing that only the file.
        foreach (var (path, content, created) in savedFiles)
        {
            if (content != null)
                File.WriteAllBytes(path, content);
            else if (created != null && Directory.Exists(created))
                Directory.Delete(created, true);
            else if (File.Exists(path))
                File.Delete(path);
        }
        Directory.Delete(Folder, true);
        // Released last, so the next holder finds the fixed paths already restored.
        fixedPathsLock.Dispose();
    }

    private Process Start(string dll, params string[] args)
    {
        // Children run in Folder; ArgumentList passes each argument as-is, with no quoting.
        var startInfo = new ProcessStartInfo("dotnet") { UseShellExecute = false, WorkingDirectory = Folder };
        startInfo.ArgumentList.Add(dll);
        foreach (var arg in args)
            startInfo.ArgumentList.Add(arg);
        startInfo.Environment["HOME"] = Home;
        startInfo.Environment["QUANERO_SOCKET_DIR"] = Sockets;
        startInfo.Environment["INSTALLER_LOG"] = Path.Join(Folder, "install.log");
        startInfo.Environment["PATH"] = Path.Join(Root, "stubs", "bin") + ":" + Environment.GetEnvironmentVariable("PATH");
        // DISPLAY is removed only from the child's environment.
        startInfo.Environment.Remove("DISPLAY");
        return Process.Start(startInfo)!;
    }

    /// <summary>
    /// For example, Dll("ObleZo.Updater", "ObleZo.Updater") gives
    /// &lt;Root&gt;/ObleZo.Updater/bin/Debug/net10.0/ObleZo.Updater.dll for a Debug build.
    /// </summary>
    private static string Dll(string project, string name) => Path.Join(Root, project, "bin", Configuration, "net10.0", name + ".dll");

    private static string PlistOf(string version) =>
        "<?xml version=\"1.0\" encoding=\"UTF-8\"?>\n<plist version=\"1.0\">\n<dict>\n\t<key>CFBundleExecutable</key>\n\t<string>ObleZo</string>\n" +
        $"\t<key>CFBundleShortVersionString</key>\n\t<string>{version}</string>\n</dict>\n</plist>\n";

    private static void AddEntry(TarWriter tar, string name, string content) =>
        tar.WriteEntry(new PaxTarEntry(TarEntryType.RegularFile, name) { DataStream = new MemoryStream(System.Text.Encoding.UTF8.GetBytes(content)) });

    /// <summary>
    /// Calls the probe every 200 ms until it returns non-null, and throws TimeoutException once the
    /// timeout has passed.
    /// </summary>
    private static T WaitFor<T>(Func<T> probe, TimeSpan timeout) where T : class
    {
        var until = DateTime.UtcNow + timeout;
        while (DateTime.UtcNow < until)
        {
            if (probe() is { } result)
                return result;
            Thread.Sleep(200);
        }
        throw new TimeoutException($"nothing came within {timeout}");
    }

    private static FileStream TryLock(string path)
    {
        try
        {
            // While another holder keeps the file open, FileShare.None makes this open throw
            // IOException; null tells WaitFor to try again.
            return new FileStream(path, FileMode.OpenOrCreate, FileAccess.ReadWrite, FileShare.None);
        }
        catch (IOException)
        {
            return null;
        }
    }

    private static void RunScript(string script)
    {
        using var process = Process.Start("bash", [script]);
        WaitForExit(process);
    }

    private static string FirstMissing(string path)
    {
        string missing = null;
        // Climbs while the folder is missing and keeps the topmost missing one; if only /Library
        // exists, .../Preferences/x.plist gives /Library/Preferences, and an existing folder gives
        // null.
        for (var folder = Path.GetDirectoryName(path); folder != null && !Directory.Exists(folder); folder = Path.GetDirectoryName(folder))
            missing = folder;
        return missing;
    }

    private static void CopyTree(string source, string target)
    {
        Directory.CreateDirectory(target);
        foreach (var file in Directory.GetFiles(source))
            File.Copy(file, Path.Join(target, Path.GetFileName(file)), true);
    }

    private static int FreePort()
    {
        // The listener is disposed on return, so the port is free again for StandIns to bind.
        using var listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        return ((IPEndPoint)listener.LocalEndpoint).Port;
    }

    private static string FindRoot()
    {
        var folder = AppContext.BaseDirectory;
        // Climbs from the test output folder to the first folder that holds Directory.Build.props.
        while (!File.Exists(Path.Join(folder, "Directory.Build.props")))
            folder = Path.GetDirectoryName(Path.TrimEndingDirectorySeparator(folder));
        return folder;
    }
}

/*
 * Installs, enables, disables, updates and removes plugins by copying and moving folders through
 * IFileSystem, and keeps a JSON record of each plugin's last state. Every state change first works
 * out its paths from the settings, then changes the files, then sets the plugin's flags and stores
 * a copy of it, saving the record each time. A plugin is known by PluginId and HostId together, so
 * one id can be recorded once per host.
 */
using System.IO.Abstractions;
using Newtonsoft.Json;
using Quanero.Plugin.Core.Interface;

namespace Quanero.Plugin.Core;

/// <summary>
/// Folders of the plugin manager, read from the settings file shipped with the service.
/// A plugin's files come from SourceFolder/&lt;PluginId&gt;/Plugin (its prerequisites from
/// SourceFolder/&lt;PluginId&gt;/Prerequisites); the record and the disabled plugins are kept in DataFolder.
/// </summary>
public class PluginSettings
{
    public string SourceFolder { get; set; }

    public string DataFolder { get; set; }

    /// <summary>By PluginHostId name: the host application's plugin folder and its prerequisites folder (if any).</summary>
    public Dictionary<string, HostFolders> Hosts { get; set; } = new();
}

public class HostFolders
{
    public string PluginFolder { get; set; }

    public string PrerequisitesFolder { get; set; }
}

/// <summary>
/// Installs a plugin by copying its files into &lt;PluginFolder&gt;/&lt;PluginId&gt; of its host; a disabled
/// plugin is moved to DataFolder/Disabled/&lt;HostId&gt;/&lt;PluginId&gt;, out of the host's sight, and
/// moved back when enabled. The record (DataFolder/plugins.json) holds the last state of each plugin.
/// </summary>
public class PluginManager : IPluginManager
{
    private readonly IFileSystem fileSystem;
    private readonly PluginSettings settings;
    private readonly List<Plugin> record;

    public PluginManager(IFileSystem fileSystem, string settingsFile)
    {
        this.fileSystem = fileSystem;
        settings = JsonConvert.DeserializeObject<PluginSettings>(fileSystem.File.ReadAllText(settingsFile));
        // RecordFile is built from settings.DataFolder, so the settings must be read before this
        // line; with no record file yet, the record starts empty.
        record = fileSystem.File.Exists(RecordFile)
            ? JsonConvert.DeserializeObject<List<Plugin>>(fileSystem.File.ReadAllText(RecordFile))
            : new List<Plugin>();
    }

    private string RecordFile => Path.Join(settings.DataFolder, "plugins.json");

    public void Install(Plugin plugin)
    {
        // Resolving the source first makes a missing source folder throw before any installed
        // files are deleted.
        var source = PluginSource(plugin);
        // Both the enabled and the disabled copy are removed, so installing a disabled plugin
        // leaves one fresh, enabled copy.
        RemoveFiles(plugin);
        CopyFolder(source, InstalledPath(plugin));
        plugin.IsInstalled = true;
        plugin.IsEnabled = true;
        Record(plugin);
    }

    public void Uninstall(Plugin plugin)
    {
        RemoveFiles(plugin);
        plugin.IsInstalled = false;
        plugin.IsEnabled = false;
        Record(plugin);
    }

    public void Enable(Plugin plugin)
    {
        Move(DisabledPath(plugin), InstalledPath(plugin));
        plugin.IsInstalled = true;
        plugin.IsEnabled = true;
        Record(plugin);
    }

    public void Disable(Plugin plugin)
    {
        Move(InstalledPath(plugin), DisabledPath(plugin));
        // IsInstalled is set true too, since a disabled plugin keeps its files under DataFolder.
        plugin.IsInstalled = true;
        plugin.IsEnabled = false;
        Record(plugin);
    }

    /// <summary>Replaces the installed files, enabled or disabled, with the product's current ones.</summary>
    public void Update(Plugin plugin)
    {
        var source = PluginSource(plugin);
        // The installed path is tried first; for example, with only DataFolder/Disabled/ILST/X
        // present, that path is used, the files stay disabled and IsEnabled becomes false.
        var installed = new[] { InstalledPath(plugin), DisabledPath(plugin) }.FirstOrDefault(fileSystem.Directory.Exists)
            ?? throw new InvalidOperationException($"{plugin.PluginId} is not installed in {plugin.HostId}");
        // The whole folder is deleted rather than overwritten, so files dropped from the new
        // source don't linger.
        fileSystem.Directory.Delete(installed, true);
        CopyFolder(source, installed);
        plugin.IsInstalled = true;
        plugin.IsEnabled = installed == InstalledPath(plugin);
        plugin.IsUpdated = true;
        Record(plugin);
    }

    public bool CopyPrerequisitesFiles(Plugin plugin)
    {
        var (source, target) = Prerequisites(plugin);
        // False when the host has no prerequisites folder configured or the plugin ships no
        // Prerequisites folder; nothing is copied then.
        if (target == null || !fileSystem.Directory.Exists(source))
        {
            return false;
        }

        CopyFolder(source, target);
        return true;
    }

    /// <summary>Deletes from the host's prerequisites folder the entries the plugin's prerequisites name.</summary>
    public bool DeletePrerequisitesFiles(Plugin plugin)
    {
        var (source, target) = Prerequisites(plugin);
        if (target == null || !fileSystem.Directory.Exists(source))
        {
            return false;
        }

        // Only the top-level names in the plugin's Prerequisites folder count; each names a
        // folder, deleted recursively, or a file, and names absent from the target are skipped.
        foreach (var entry in fileSystem.Directory.GetFileSystemEntries(source))
        {
            var path = Path.Join(target, Path.GetFileName(entry));
            if (fileSystem.Directory.Exists(path))
            {
                fileSystem.Directory.Delete(path, true);
            }
            else if (fileSystem.File.Exists(path))
            {
                fileSystem.File.Delete(path);
            }
        }

        return true;
    }

    public void CleanPlugins(Func<Plugin, bool> filter, bool keepRecord)
    {
        // ToList snapshots the matches because Uninstall replaces entries in record, which would
        // break enumerating it directly.
        foreach (var plugin in record.Where(filter).ToList())
        {
            Uninstall(plugin);
            if (!keepRecord)
            {
                record.RemoveAll(p => SamePlugin(p, plugin));
            }
        }

        // Uninstall saved before the removals, so the record is written once more to persist them.
        SaveRecord();
    }

    /// <summary>
    /// A new list on each call, but its Plugin objects are the record's own.
    /// </summary>
    public IEnumerable<Plugin> GetAllPlugins() => record.ToList();

    private string PluginSource(Plugin plugin)
    {
        var source = Path.Join(settings.SourceFolder, plugin.PluginId, "Plugin");
        return fileSystem.Directory.Exists(source) ? source : throw new DirectoryNotFoundException($"No plugin files at {source}");
    }

    private (string source, string target) Prerequisites(Plugin plugin) =>
        (Path.Join(settings.SourceFolder, plugin.PluginId, "Prerequisites"), settings.Hosts[plugin.HostId].PrerequisitesFolder);

    private string InstalledPath(Plugin plugin) => Path.Join(settings.Hosts[plugin.HostId].PluginFolder, plugin.PluginId);

    private string DisabledPath(Plugin plugin) => Path.Join(settings.DataFolder, "Disabled", plugin.HostId, plugin.PluginId);

    private void RemoveFiles(Plugin plugin)
    {
        foreach (var path in new[] { InstalledPath(plugin), DisabledPath(plugin) }.Where(fileSystem.Directory.Exists))
        {
            fileSystem.Directory.Delete(path, true);
        }
    }

    /// <summary>Moves the plugin's folder unless it is already there; neither place: not installed.</summary>
    private void Move(string from, string to)
    {
        if (fileSystem.Directory.Exists(to))
        {
            return;
        }

        if (!fileSystem.Directory.Exists(from))
        {
            throw new InvalidOperationException($"No installed plugin at {from}");
        }

        // Directory.Move needs the parent to exist, for example DataFolder/Disabled/<HostId> on
        // the first disable.
        fileSystem.Directory.CreateDirectory(Path.GetDirectoryName(to));
        fileSystem.Directory.Move(from, to);
    }

    private void CopyFolder(string source, string target)
    {
        fileSystem.Directory.CreateDirectory(target);
        // Only files are copied, overwriting existing ones and keeping their paths relative to the
        // source; empty folders are not recreated.
        foreach (var file in fileSystem.Directory.GetFiles(source, "*", SearchOption.AllDirectories))
        {
            var destination = Path.Join(target, Path.GetRelativePath(source, file));
            fileSystem.Directory.CreateDirectory(Path.GetDirectoryName(destination));
            fileSystem.File.Copy(file, destination, true);
        }
    }

    private void Record(Plugin plugin)
    {
        record.RemoveAll(p => SamePlugin(p, plugin));
        // The JSON round trip stores a copy, so later changes to the caller's plugin don't alter
        // the record until it is recorded again.
        record.Add(JsonConvert.DeserializeObject<Plugin>(JsonConvert.SerializeObject(plugin)));
        SaveRecord();
    }

    private void SaveRecord()
    {
        fileSystem.Directory.CreateDirectory(settings.DataFolder);
        fileSystem.File.WriteAllText(RecordFile, JsonConvert.SerializeObject(record, Formatting.Indented));
    }

    private static bool SamePlugin(Plugin a, Plugin b) => a.PluginId == b.PluginId && a.HostId == b.HostId;
}

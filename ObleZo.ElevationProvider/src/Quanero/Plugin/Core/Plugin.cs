namespace Quanero.Plugin.Core
{
    /// <summary>A plugin of one host application, as clients send it in JSON and the manager records it.</summary>
    public class Plugin
    {
        public string PluginId { get; set; }

        /// <summary>A PluginHostId name, e.g. ILST.</summary>
        public string HostId { get; set; }

        public string Version { get; set; }

        public bool IsInstalled { get; set; }

        public bool IsEnabled { get; set; }

        public bool IsUpdated { get; set; }
    }

    public enum PluginActionTypes
    {
        Install,
        Uninstall,
        Enable,
        Disable,
        CopyPrerequisitesFiles,
        DeletePrerequisitesFiles,
        Update
    }
}

namespace Quanero.Plugin.Core.Interface
{
    /// <summary>Each action sets the flags on the passed plugin and records it.</summary>
    public interface IPluginManager
    {
        void Install(Plugin plugin);

        void Uninstall(Plugin plugin);

        void Enable(Plugin plugin);

        void Disable(Plugin plugin);

        void Update(Plugin plugin);

        bool CopyPrerequisitesFiles(Plugin plugin);

        bool DeletePrerequisitesFiles(Plugin plugin);

        /// <summary>Uninstalls the recorded plugins that match; keepRecord leaves them in the record, marked uninstalled.</summary>
        void CleanPlugins(Func<Plugin, bool> filter, bool keepRecord);

        IEnumerable<Plugin> GetAllPlugins();
    }
}

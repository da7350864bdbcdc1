/*
 * Exposes the log, application data, config, temp and admin config paths as read-only properties.
 */
namespace ObleZo.Utilities.Abstract
{
    public interface IPathHelper
    {
        string LogPath { get; }

        string ApplicationDataPath { get; }

        string ConfigPath { get; }

        string TempPath { get; }

        string AdminConfigPath { get; }
    }
}

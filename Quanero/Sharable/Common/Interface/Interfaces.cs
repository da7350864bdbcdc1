using System.Diagnostics;
using Quanero.Sharable.Common.Enums;

namespace Quanero.Sharable.Common.Interface;

public interface ISystemInfo
{
    PLATFORM Platform { get; }
    string OsVersion { get; }
    CPU_ARCH CpuArchitecture { get; }
    /// <summary>A stable id of this machine; it is the analytics identity.</summary>
    string MachineId { get; }
}

public interface IBuildInfo
{
    string Version { get; }
    string ApplicationName { get; }
    string Name { get; }
    string InstallLocation { get; }
    BUILD_ENVIRONMENT Environment { get; }
}

public interface IPathHelper
{
    string LogPath { get; }
    string ApplicationDataPath { get; }
    string ConfigPath { get; }
    string TempPath { get; }
    string AdminConfigPath { get; }
}

public interface IQuaneroProcessHelper
{
    /// <summary>Runs the file with the arguments joined by spaces, waits, and returns both streams.</summary>
    (int exitCode, string stdOut, string stdErr) ExecProcess(string fileName, IList<string> arguments);

    /// <summary>Runs a shell command line and waits for it.</summary>
    (int exitCode, string stdOut, string stdErr) ExecCommand(string command);

    /// <summary>Starts the file and does not wait.</summary>
    void RunProcess(string fileName, IList<string> args);

    void KillProcessWithName(string name, string user = null);

    void KillProcessByExePath(string path, string user);

    Process[] GetProcessesByName(string name);
}

public interface ISysUserInfo
{
    string CurrentUserName { get; }
}

/// <summary>
/// String values of a property list file.
/// </summary>
public interface IPListHelper
{
    string Read(string key, string filePath);

    void Save(Dictionary<string, string> plistDict, string filePath);
}

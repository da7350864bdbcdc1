/*
 * Forwards folder lookups, the base directory, command-line arguments and process exit to
 * Environment and AppDomain behind IEnvironmentWrapper, so callers can be given another
 * implementation.
 */
using ObleZo.Utilities.Abstract;

namespace ObleZo.Utilities;

public class EnvironmentWrapper : IEnvironmentWrapper
{
    public string GetFolderPath(Environment.SpecialFolder folder) => Environment.GetFolderPath(folder);

    public string GetBaseDir() => AppDomain.CurrentDomain.BaseDirectory;

    public void TerminateApplication(int exitCode) => Environment.Exit(exitCode);

    public string[] GetCommandLineArgs() => Environment.GetCommandLineArgs();
}

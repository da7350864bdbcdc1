/*
 * Wraps environment access: special folders, base directory, command-line arguments, and ending
 * the process with an exit code.
 */
using System;

namespace ObleZo.Utilities.Abstract
{
    public interface IEnvironmentWrapper
    {
        string GetFolderPath(Environment.SpecialFolder folder);
        string GetBaseDir();
        void TerminateApplication(int exitCode);
        string[] GetCommandLineArgs();
    }
}

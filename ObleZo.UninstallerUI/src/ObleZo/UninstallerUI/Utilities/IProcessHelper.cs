/*
 * Runs an external program with arguments and returns its exit code, output and error text.
 */
using Serilog;
using System.Collections.Generic;

namespace ObleZo.UninstallerUI.Utilities;

public interface IProcessHelper
{
    (int exitCode, string output, string error) ExecProcess(string fileName, IList<string> arguments);
}

/*
 * Each launch method takes an argument list; LaunchMS also takes hardRestart, defaulting to false.
 */
using System.Collections.Generic;


namespace ObleZo.Utilities.ApplicationLauncher;

public interface IApplicationLauncher
{
    void LaunchMainApplication(IList<string> args);
    void LaunchHls(IList<string> args);
    void LaunchMS(IList<string> args, bool hardRestart = false);
}

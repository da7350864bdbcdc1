using ObleZo.Updater.Abstracts;

namespace ObleZo.Updater.EnvironmentExit
{
    /// <summary>
    /// The environment exit helper
    /// </summary>
    /// <seealso cref="ObleZo.Updater.Abstracts.IEnvironmentExitHelper" />
    public class EnvironmentExitHelper : IEnvironmentExitHelper
    {
        /// <summary>
        /// Exits the specified exit code.
        /// </summary>
        /// <param name="exitCode">The exit code.</param>
        public void Exit(int exitCode)
        {
            // Ends the whole process immediately; code after a call to this does not run,
            // including pending awaits and finally blocks in other threads.
            Environment.Exit(exitCode);
        }

        /// <summary>
        /// Requests the exit.
        /// </summary>
        public void RequestExit()
        {
            // Always exits with code 0.
            Environment.Exit(0);
        }
    }
}

using Akka.Actor;
using ObleZo.ElevationProvider.Actors.Messages;
using ObleZo.ElevationProvider.Actors.Messages.Cleanup;
using ObleZo.ElevationProvider.Actors.Messages.Plugin;

namespace ObleZo.ElevationProvider.Actors.CommandExecutioner
{
    public partial class Supervisor
    {
        /// <summary>
        /// Forwards each command to its worker, so the worker answers the original sender.
        /// </summary>
        private void HandleMessages()
        {
            Receive<InstallPkg>(message => installPkgWorkerActor.Forward(message));
            Receive<CreatePlist>(message => plistActionWorkerActor.Forward(message));
            Receive<PluginAction>(message => pluginActor.Forward(message));
            Receive<UninstallationCleanupRequest>(message => cleanupActionActor.Forward(message));
        }
    }
}

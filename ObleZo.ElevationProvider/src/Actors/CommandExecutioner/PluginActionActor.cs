/*
 * Runs plugin lifecycle operations that arrive as PluginAction messages by passing them to the
 * injected plugin manager, then replies to the sender with a boolean. For Install, Enable and
 * Update the reply is the plugin's resulting flag. For Uninstall and Disable the flag is negated,
 * so true means the requested state was reached. The two prerequisite-file actions reply with
 * whatever the manager returns. A thrown exception is logged and answered with false.
 */
using System;
using Akka.Actor;
using Akka.DependencyInjection;
using Akka.Event;
using ObleZo.ElevationProvider.Actors.Messages.Plugin;
using Quanero.Plugin.Core.Interface;

namespace ObleZo.ElevationProvider.Actors.CommandExecutioner
{
    public class PluginActionActor : ReceiveActor
    {
        private readonly ILoggingAdapter log = Context.GetLogger();
        private readonly IPluginManager pluginManager;
        public PluginActionActor(IPluginManager pluginManager)
        {
            // ReceiveActor handlers have to be registered in the constructor.
            Receive<PluginAction>(HandlePluginActionCommand);
            this.pluginManager = pluginManager;
        }

        public void HandlePluginActionCommand(PluginAction pluginAction)
        {
            var plugin = pluginAction.Plugin;
            try
            {
                switch (pluginAction.Method)
                {
                    case Quanero.Plugin.Core.PluginActionTypes.Install:
                        pluginManager.Install(plugin);
                        // The reply is the plugin's IsInstalled flag read after the call, not a
                        // return value from Install.
                        Sender.Tell(plugin.IsInstalled);
                        break;
                    case Quanero.Plugin.Core.PluginActionTypes.Uninstall:
                        pluginManager.Uninstall(plugin);
                        // Negated so that true reports a completed uninstall, in line with the
                        // other cases.
                        Sender.Tell(!plugin.IsInstalled);
                        break;
                    case Quanero.Plugin.Core.PluginActionTypes.Enable:
                        pluginManager.Enable(plugin);
                        Sender.Tell(plugin.IsEnabled);
                        break;
                    case Quanero.Plugin.Core.PluginActionTypes.Disable:
                        pluginManager.Disable(plugin);
                        Sender.Tell(!plugin.IsEnabled);
                        break;
                    case Quanero.Plugin.Core.PluginActionTypes.CopyPrerequisitesFiles:
                        // Both prerequisite cases forward the manager's own result as the reply.
                        Sender.Tell(pluginManager.CopyPrerequisitesFiles(plugin));
                        break;
                    case Quanero.Plugin.Core.PluginActionTypes.DeletePrerequisitesFiles:
                        Sender.Tell(pluginManager.DeletePrerequisitesFiles(plugin));
                        break;
                    case Quanero.Plugin.Core.PluginActionTypes.Update:
                        pluginManager.Update(plugin);
                        Sender.Tell(plugin.IsUpdated);
                        break;
                    default:
                        // No reply is sent here, so a caller using Ask waits until it times out.
                        log.Error($"Unknown action {pluginAction.Method}");
                        break;
                }
            }
            catch (Exception exception)
            {
                // Any exception from the manager reaches the caller as false.
                Sender.Tell(false);
                log.Error(exception, $"Failed : {plugin.PluginId} {plugin.HostId} {pluginAction.Method} {plugin.Version} ");
            }
        }


        public static Props GetProps(ActorSystem actorSystem)
        {
            // Props come from the dependency resolver, so the container supplies IPluginManager.
            return DependencyResolver.For(actorSystem).Props<PluginActionActor>();
        }
    }
}

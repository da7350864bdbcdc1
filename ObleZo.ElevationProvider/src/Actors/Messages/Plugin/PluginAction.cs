/*
 * Message carrying a plugin and the action to perform on it, built by PluginService from a gRPC
 * request.
 */
namespace ObleZo.ElevationProvider.Actors.Messages.Plugin;

using Akka.Actor;
using Quanero.Plugin.Core;

public class PluginAction
{
    public Plugin Plugin { get; }
    public PluginActionTypes Method { get; }
    
    public PluginAction(Plugin plugin, PluginActionTypes method)
    {
        Plugin = plugin;
        Method = method;
    }
}

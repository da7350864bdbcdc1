/*
 * Creates four named child actors at construction: package install, plist action, plugin action
 * and cleanup. It then calls HandleMessages to register its handlers, so the children exist before
 * any message is handled.
 */
using Akka.Actor;
using Akka.DependencyInjection;

namespace ObleZo.ElevationProvider.Actors.CommandExecutioner
{
    public partial class Supervisor : ReceiveActor
    {
        private readonly IActorRef installPkgWorkerActor;
        private readonly IActorRef plistActionWorkerActor;
        private readonly IActorRef pluginActor;
        private readonly IActorRef cleanupActionActor;

        public Supervisor()
        {
            // Child names must be unique under this actor, and ActorOf throws on a duplicate name.
            installPkgWorkerActor = Context.ActorOf(InstallPkgActor.GetProps(Context.System), "ExecutePkgActor");
            plistActionWorkerActor = Context.ActorOf(PlistActionActor.GetProps(Context.System), "PlistActionActor");
            pluginActor = Context.ActorOf(PluginActionActor.GetProps(Context.System), "PluginActionActor");
            cleanupActionActor = Context.ActorOf(CleanupActionActor.GetProps(Context.System), "CleanupActionActor");
            HandleMessages();
        }

        public static Props GetProps(ActorSystem actorSystem)
        {
            return DependencyResolver.For(actorSystem).Props<Supervisor>();
        }
    }
}

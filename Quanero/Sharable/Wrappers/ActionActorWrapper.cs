using Akka.Actor;

namespace Quanero.Sharable.WrapperInterfaces
{
    /// <summary>Creates actors, so callers can substitute how children come to be.</summary>
    public interface IActionActorWrapper
    {
        IActorRef CreateActor(ActorSystem actorSystem, Props props, string name);
    }
}

namespace Quanero.Sharable.WrapperImplementations
{
    public class ActionActorWrapper : WrapperInterfaces.IActionActorWrapper
    {
        public IActorRef CreateActor(ActorSystem actorSystem, Props props, string name) => actorSystem.ActorOf(props, name);
    }
}

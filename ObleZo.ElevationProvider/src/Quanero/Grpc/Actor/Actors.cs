/*
 * Defines the StartServer message and two actors for a service's startup.
 * QuaneroSupervisorInitActor is a base whose subclasses call WatchCriticalActor on the actors they
 * start; a Terminated message for any of them logs an error and asks the host to stop the
 * application. GrpcSupervisorActor starts the injected gRPC server on StartServer and stops itself
 * if that throws, which, when an init actor watches it, brings the application down.
 */
using Akka.Actor;
using Akka.DependencyInjection;
using Akka.Event;
using Microsoft.Extensions.Hosting;
using Quanero.GrpcServer.Interface;

namespace Quanero.Grpc.Actor.Messages
{
    public class StartServer
    {
    }
}

namespace Quanero.Grpc.Actor
{
    /// <summary>
    /// Base of a service's first actor: when an actor it watches as critical terminates, the
    /// application stops.
    /// </summary>
    public abstract class QuaneroSupervisorInitActor : ReceiveActor
    {
        private readonly ILoggingAdapter log = Context.GetLogger();

        protected QuaneroSupervisorInitActor(IHostApplicationLifetime applicationLifetime)
        {
            // Akka delivers Terminated for actors this one watches, and none is told apart, so
            // each watched actor counts as critical.
            Receive<Terminated>(terminated =>
            {
                log.Error($"Critical actor {terminated.ActorRef.Path} terminated, stopping the application");
                applicationLifetime.StopApplication();
            });
        }

        protected void WatchCriticalActor(IActorRef actor)
        {
            Context.Watch(actor);
        }
    }

    /// <summary>Starts the gRPC server on StartServer; if it can't start, stops itself.</summary>
    public class GrpcSupervisorActor : ReceiveActor
    {
        private readonly ILoggingAdapter log = Context.GetLogger();

        public GrpcSupervisorActor(IGrpcServer grpcServer)
        {
            ReceiveAsync<Messages.StartServer>(async _ =>
            {
                try
                {
                    await grpcServer.Start();
                    log.Info("gRPC server started");
                }
                catch (Exception exception)
                {
                    log.Error(exception, "gRPC server failed to start");
                    Context.Stop(Self);
                }
            });
        }

        public static Props GetProps(ActorSystem system)
        {
            return DependencyResolver.For(system).Props<GrpcSupervisorActor>();
        }
    }
}

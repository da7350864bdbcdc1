/*
 * Root actor of the critical-update mode. It creates the install actor and the critical-update
 * actor as its children, and a REST client supervisor and a download supervisor as top-level
 * actors of the system, with the download side wired to the REST actor. Start is passed on to the
 * critical-update actor, and a TerminateApplicationMsg from that actor stops the host.
 */
#region Assembly Import

using Akka.Actor;
using Akka.Event;

using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;

using Quanero.Download.Actor;
using Quanero.RestClient.Actor;

using ObleZo.Actor.Core.Messages;
using ObleZo.Updater.Actors.UpdateInstaller;
using System.IO.Abstractions;
#endregion

namespace ObleZo.Updater.Actors.CriticalUpdaterInstaller
{
    public class Supervisor : ReceiveActor
    {
        #region Private Data Member(s)

        private readonly IActorRef installUpdateActor;
        private readonly IActorRef criticalUpdateActor;
        private readonly IActorRef restApiActor;
        private readonly IHostApplicationLifetime hostApplicationLifetime;
        private readonly ILoggingAdapter log = Logging.GetLogger(Context);
		
		#endregion

        #region Constructor(s)
        public Supervisor(IServiceProvider sp)
        {
            hostApplicationLifetime = sp.GetRequiredService<IHostApplicationLifetime>();
            // This is created before the critical-update actor, which needs this reference to hand
            // off after a successful download.
            installUpdateActor=Context.ActorOf(InstallUpdateActor.GetProps(sp), "InstallUpdateActor");
            Props restSupervisorActorProps = RestClientSupervisorActor.GetProps(Context.System);
            // This is a system-level actor with a fixed name, so building a second Supervisor in
            // the same actor system fails on the duplicate name.
            restApiActor = Context.System.ActorOf(restSupervisorActorProps, "RestClientSupervisor");
            Props downloadSupervisorActorProps = DownloadSupervisor.GetProps(Context.System, restApiActor);
            IActorRef downloadActor = Context.System.ActorOf(downloadSupervisorActorProps, "DownloadSupervisor");
            criticalUpdateActor = Context.ActorOf(CriticalUpdateActor.GetProps(sp,downloadActor, installUpdateActor), "CriticalUpdateActor");
            Receive<Start>(HandleStartMsg);
            Receive<TerminateApplicationMsg>(HandleTerminateApplicationMsg);
        }
        #endregion

        #region Private Method(s)

        private void HandleStartMsg(Start _) {
            criticalUpdateActor.Tell(new Start());
        }        

        private void HandleTerminateApplicationMsg(TerminateApplicationMsg _)
        {
            log.Info("CriticalUpdateManagerActor :: TerminateApplicationMsg :: Stopping application");
            hostApplicationLifetime.StopApplication();
        }
        #endregion
    }
}

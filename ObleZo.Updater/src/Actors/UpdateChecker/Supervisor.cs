/*
 * Root actor of the update-check mode. On Start it asks the enablement actor whether updates are
 * allowed, which in turn drives the new-version check, and it replies true to the sender. A
 * StartDownloadMsg is first checked against the single-instance manager for the current mode: if
 * another instance is running, the host is stopped; otherwise the message goes to a download
 * manager child created on first use. TerminateApplicationMsg stops the host, and failing children
 * are restarted under a bounded one-for-one strategy.
 */
#region Assembly Import

using Akka.Actor;
using Akka.Event;

using Microsoft.Extensions.DependencyInjection;

using ObleZo.Actor.Core.Messages;
using ObleZo.Updater.Abstracts;
using ObleZo.Updater.Mac.Actors.UpdateDownloader;

#endregion

namespace ObleZo.Updater.Actors.UpdateChecker
{
    public class Supervisor : ReceiveActor, IWithUnboundedStash
    {
        #region Private Data Member(s)

        private readonly IActorRef checkNewVersionActor;
        private readonly IActorRef updateEnableCheckActor;
        private readonly ILoggingAdapter log = Logging.GetLogger(Context);
        private readonly Microsoft.Extensions.Hosting.IHostApplicationLifetime hostApplicationLifetime;
        private readonly IServiceProvider serviceProvider;
        private readonly IUpdaterContextProvider updaterContextProvider;
        private readonly IActorRef singleInstanceManager;
        private IActorRef downloadManagerActor;

        public IStash Stash { get; set; }

        #endregion

        #region Constructor(s)
        public Supervisor(IServiceProvider sp)
        {
            serviceProvider = sp;
            hostApplicationLifetime = sp.GetRequiredService<Microsoft.Extensions.Hosting.IHostApplicationLifetime>();
            updaterContextProvider = sp.GetRequiredService<IUpdaterContextProvider>();

            IActorPathHelper actorPathHelper = sp.GetRequiredService<IActorPathHelper>();

            // Create singleton manager actor to ensure only one instance is running
            Props singleInstanceManagerProps = ObleZo.Actor.Core.SingleInstanceManager.Supervisor.GetProps(Context.System);
            singleInstanceManager = Context.ActorOf(singleInstanceManagerProps, "SingletonManagerActor");

            checkNewVersionActor = Context.ActorOf(CheckNewVersionActor.GetProps(sp), "checkNewVersionActor");
            // This is created after checkNewVersionActor because it takes that reference and sends
            // Start to it once updates are found to be enabled.
            updateEnableCheckActor = Context.ActorOf(UpdateEnableCheckActor.GetProps(sp, checkNewVersionActor), "updateEnableCheckActor");


            // Inside this class, Start resolves to the nested Supervisor.Start type, so only that
            // type triggers HandleStart.
            Receive<Start>(HandleStart);
            ReceiveAsync<StartDownloadMsg>(HandleStartDownload);

            Receive<TerminateApplicationMsg>(message =>
            {
                log.Info("CheckUpdateManagerActor :: TerminateApplicationMsg :: Stopping application");
                hostApplicationLifetime.StopApplication();
            });
        }
        #endregion

        #region Private Method(s)

        private void HandleStart(Start _)
        {
            updateEnableCheckActor.Tell(new CheckUpdateEnableMsg());
            // The reply comes at once, before the enablement check finishes, so an Ask caller
            // learns only that the work was started.
            Sender.Tell(true);
        }

        private async System.Threading.Tasks.Task HandleStartDownload(StartDownloadMsg msg)
        {
            log.Info("Supervisor :: HandleStartDownload :: Checking for single instance before starting download");

            // Check if another instance of the updater is already running
            var requestMessage = new ObleZo.Actor.Core.Messages.SingleInstanceManager.RequestInstanceCheck(
                Utilities.Enums.InstanceScope.SYSTEM,
                (byte)updaterContextProvider.Mode);

            // The mode is sent as its enum number, for example DOWNLOADUPDATE as 2. If no reply
            // arrives within five seconds, the Ask throws and the handler fails, so neither branch
            // below runs.
            var singleInstanceCheckResponse = await singleInstanceManager.Ask<ObleZo.Actor.Core.Messages.SingleInstanceManager.ResponseInstanceCheck>(
                requestMessage,
                WAIT_TIME_FOR_SINGLE_INSTANCE_CHECK);

            if (singleInstanceCheckResponse.IsRunning)
            {
                log.Warning("Supervisor :: HandleStartDownload :: Another instance is already running. Terminating download process.");
                hostApplicationLifetime.StopApplication();
                return;
            }

            log.Info("Supervisor :: HandleStartDownload :: Creating download manager actor");
            // The child is created once per Supervisor instance and later StartDownloadMsg
            // messages reuse it; creating another child with the same name would fail.
            if (downloadManagerActor == null)
            {
                downloadManagerActor = Context.ActorOf(Manager.GetProps(serviceProvider), "downloadManagerActor");
            }
            // This is told from inside this actor, so the manager sees this Supervisor as the
            // sender, not the original requester.
            downloadManagerActor.Tell(msg);
        }

        #endregion

        #region Overridden Method(s)
        protected override SupervisorStrategy SupervisorStrategy()
        {

            // Any exception restarts only the failing child; more than five restarts within 30
            // seconds makes Akka stop that child instead.
            return new OneForOneStrategy(
                maxNrOfRetries: 5,                       // Maximum number of restarts
                withinTimeRange: TimeSpan.FromSeconds(30), // Time window for counting restarts
                localOnlyDecider: ex =>
                {
                    return Directive.Restart;
                }
            );
        }
        #endregion

        #region Public Static Method(s)
        public static Props GetProps(IServiceProvider sp)
        {
            return Props.Create(() => new Supervisor(sp));
        }
        #endregion

        public class Start
        {
        }


        /// <summary>
        /// Upper bound for the single-instance Ask in HandleStartDownload.
        /// </summary>
        private static readonly TimeSpan WAIT_TIME_FOR_SINGLE_INSTANCE_CHECK = TimeSpan.FromSeconds(5);

    }
}

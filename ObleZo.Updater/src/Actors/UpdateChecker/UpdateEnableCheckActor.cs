/*
 * Decides from the UpdateEnabled system setting whether the update check may run. When updates are
 * enabled it sends Start to the new-version actor. When they are disabled it tells the tray that
 * no update is available and that auto-update is disabled, then ends the process with exit code 0.
 */
#region Assembly Import

using Akka.Actor;
using Akka.Event;

using Microsoft.Extensions.DependencyInjection;

using Quanero.Sharable.SettingsManager;
using Quanero.IpcClient.Interface;

using ObleZo.Actor.Core.Messages;
using ObleZo.Utilities.Abstract;

#endregion

namespace ObleZo.Updater.Actors.UpdateChecker
{
    public class UpdateEnableCheckActor : ReceiveActor, IWithUnboundedStash
    {
        #region Private Data Member(s)

        private readonly ILoggingAdapter log = Logging.GetLogger(Context);
        private readonly IActorRef checkNewVersionActor;

        private readonly IEnvironmentWrapper environmentWrapper;
        private readonly ISystemSettingsManager settingsManager;
        private readonly ITrayClient trayClient;

        public IStash Stash { get; set; }

        #endregion

        #region Constructor(s)
        public UpdateEnableCheckActor(IServiceProvider sp, IActorRef checkNewVersionActor)
        {
            settingsManager = sp.GetRequiredService<ISystemSettingsManager>();
            environmentWrapper = sp.GetRequiredService<IEnvironmentWrapper>();
            trayClient = sp.GetRequiredService<ITrayClient>();
            this.checkNewVersionActor = checkNewVersionActor;
            ReceiveAsync<CheckUpdateEnableMsg>(CheckUpdateEnable);
        }
        #endregion

        #region Private Method(s)

        private async Task CheckUpdateEnable(CheckUpdateEnableMsg message)
        {
            // The message is stashed while the handler runs and discarded at the end; if the
            // handler throws first, PreRestart puts it back, so the restarted actor repeats the
            // check.
            Stash.Stash();

            log.Debug("Starting checking for update enablement");

            string? updateEnableCheckValue = settingsManager.Get("UpdateEnabled") ?? "true";

            // Try to parse the value safely
            bool isParsed = bool.TryParse(updateEnableCheckValue, out bool isUpdateEnabled);
            // Only a parseable false disables updates. A missing setting becomes "true", and
            // unparsable text such as "no" also counts as enabled. bool.TryParse ignores case and
            // surrounding spaces, so " False " disables.
            isUpdateEnabled = isParsed ? isUpdateEnabled : true; // Default to true if parsing fails

            if (isUpdateEnabled)
            {
                log.Info("Update is enabled starting to check for update");
                checkNewVersionActor.Tell(new Start());
            }
            else
            {
                log.Error("Update is not enabled so terminating the process");
                // This is awaited before terminating, so the tray learns of the disabled state
                // before the process ends.
                await trayClient.NotifyUpdateStateAsync(new TrayGrpcServices.UpdateState { IsAvailaible = false, IsAutoUpdateDisabled = true });
                environmentWrapper.TerminateApplication(0);
            }
            Stash.ClearStash();
        }

        protected override void PreRestart(Exception reason, object message)
        {
            // Returns the stashed check message to the mailbox so that the new instance handles
            // it.
            Stash.Unstash();
            log.Error(reason, "Actor is restarting");
            base.PreRestart(reason, message);
        }
        #endregion

        #region Public Static Method(s)
        public static Props GetProps(IServiceProvider sp, IActorRef checkNewVersionActor)
        {
            return Props.Create(() => new UpdateEnableCheckActor(sp, checkNewVersionActor));
        }
        #endregion
    }
}

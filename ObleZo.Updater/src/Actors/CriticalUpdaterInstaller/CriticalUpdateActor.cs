/*
 * Drives the critical-update download. On Start it fetches the server version details, clears any
 * earlier installer zip from a fixed temporary folder, and asks the download actor to fetch the
 * first application's package with its checksum. The request is told from inside this actor, so
 * the reply comes back here, and a successful reply hands off to the install actor with a Start
 * message. A failure to get the details, an exception while starting, or an unsuccessful download
 * is reported to the tray as critical and ends with a TerminateApplicationMsg to the parent.
 */
#region Assembly Import

using Akka.Actor;
using Akka.Event;

using Microsoft.Extensions.DependencyInjection;

using ObleZo.Actor.Core.Messages;
using ObleZo.Updater.Interface;
using ObleZo.Utilities.Model;

using Quanero.Download.Actor.Messages.Request;
using Quanero.Download.Enums;
using Quanero.Download.Actor.Messages.Response;
using System.IO.Abstractions;
using Quanero.IpcClient.Interface;


#endregion

namespace ObleZo.Updater.Actors.CriticalUpdaterInstaller
{
    public class CriticalUpdateActor : ReceiveActor, IWithUnboundedStash
    {
        #region Private Data Member(s)

        private readonly IActorRef downloadActor;
        private readonly IActorRef installUpdateActor;
        private readonly ILoggingAdapter log = Logging.GetLogger(Context);
        private readonly IActorRef parentActor;

        private readonly IUtility utility;
        private readonly IFileSystem fileSystem;

        private readonly ITrayClient trayClient;

        public IStash Stash { get; set; }

        #endregion

        #region Constructor(s)
        public CriticalUpdateActor(IServiceProvider sp, IActorRef downloadActor, IActorRef installUpdateActor)
        {
            this.downloadActor = downloadActor;
            this.installUpdateActor = installUpdateActor;
            this.parentActor = Context.Parent;

            this.utility = sp.GetRequiredService<IUtility>();
            this.fileSystem = sp.GetRequiredService<IFileSystem>();

            this.trayClient = sp.GetRequiredService<ITrayClient>();

            ReceiveAsync<Start>(InitiateDownload);
            ReceiveAsync<ResponseAssetDownload>(HandleDownloadResponseMsg);
        }
        #endregion

        #region Private Method(s)

        /// <summary>
        /// Failures are reported to the tray here, and the parent is asked to end the application.
        /// </summary>
        private async Task InitiateDownload(Start _)
        {
            try
            {
                // The Start message is stashed while the handler runs, and the finally block
                // discards it, so it is not replayed later.
                Stash.Stash();

                // A null result means the server details could not be obtained, and it leads to
                // the failure path below.
                AppServerVersionDetail? appServerVersionDetail = utility.GetAppServerVersionDetail();

                if (appServerVersionDetail is not null)
                {
                    string destinationPath = "/var/tmp/e550c59c-1b8a-4b47-b63f-dde6ae25a9b1-oblezo";

                    string zipFilePath = Path.Combine(destinationPath, "QUANEROInstaller.zip");

                    // The whole folder is removed recursively only when a previous zip is found
                    // there; StartDownload recreates the folder afterwards.
                    if (fileSystem.File.Exists(zipFilePath))
                    {
                        fileSystem.Directory.Delete(destinationPath, recursive: true);
                    }
                    // StartDownload runs inside the try, so an exception from it, such as First()
                    // on an empty Applications list, lands in the catch block and ends the
                    // application.
                    StartDownload(appServerVersionDetail);
                    return;
                }

                log.Error("InitiateDownload :: Failed to retrieve the server version details.");
                await NotifyDownloadError("Failed to retrieve the server version details.",true);
                // The parent is the critical-update Supervisor, which stops the host when it gets
                // this message.
                parentActor.Tell(new TerminateApplicationMsg(), Self);
            }
            catch (Exception ex)
            {

                log.Error(ex, "InitiateDownload :: An error occurred while initiating the download.");
                await NotifyDownloadError("An error occurred while initiating the download.", true);
                parentActor.Tell(new TerminateApplicationMsg(), Self);
            }
            finally
            {
                Stash.ClearStash();
            }
        }

        /// <summary>
        /// Shared by the failure paths of InitiateDownload and awaited before the parent is told to
        /// terminate, so the tray is notified first.
        /// </summary>
        private async Task NotifyDownloadError(string errorMessage, bool isCritical)
        {
            await trayClient.NotifyUpdateDownloadResponseAsync(new TrayGrpcServices.UpdateDownloadResponse
            {
                IsCritical = isCritical,
                ErrorCode = (int)DownloadStatus.Failed,
                ErrorMessage = errorMessage
            });
        }


        private async Task HandleDownloadResponseMsg(ResponseAssetDownload message)
        {
            Stash.Stash();
            
            // Any status other than Success counts as a failure and follows the same order as
            // InitiateDownload: notify the tray, then terminate.
            if (message.Status is DownloadStatus.Success)
            {
                // The install actor gets Start with this actor as sender; nothing here waits for
                // the outcome of the install.
                installUpdateActor.Tell(new Start(), Self);
            }
            else
            {
                await trayClient.NotifyUpdateDownloadResponseAsync(new TrayGrpcServices.UpdateDownloadResponse()
                {
                    IsCritical = true,
                    ErrorCode = (int)DownloadStatus.Failed,
                    ErrorMessage = "Download Failed"
                });

                parentActor.Tell(new TerminateApplicationMsg(), Self);
            }
            Stash.ClearStash();
        }


        private void StartDownload(AppServerVersionDetail appServerVersionDetail)
        {
            // The URL and the checksum both come from the first listed application, which keeps
            // them paired to the same package.
            string downloadUrl = appServerVersionDetail.Applications.First().DownloadUrl;

            string fileDestinationpath = Path.Combine("/var/tmp/e550c59c-1b8a-4b47-b63f-dde6ae25a9b1-oblezo", "QUANEROInstaller.zip");
            string zipFileChecksum = appServerVersionDetail.Applications.First().ZipChecksum;

            // The folder must exist before the download actor writes the zip into it;
            // CreateDirectory does nothing if it already exists.
            fileSystem.Directory.CreateDirectory("/var/tmp/e550c59c-1b8a-4b47-b63f-dde6ae25a9b1-oblezo");
            var request = new RequestAssetDownload(downloadUrl, fileDestinationpath, zipFileChecksum);
            // No sender is given, so the implicit sender is this actor and the
            // ResponseAssetDownload returns to HandleDownloadResponseMsg.
            downloadActor.Tell(request);
        }
        protected override void PreRestart(Exception reason, object message)
        {
            // Puts a stashed message back into the mailbox, so a message held when the failure hit
            // is handled again by the new instance.
            Stash.Unstash();
            log.Error(reason, "CriticalUpdateActor :: Actor Going To Restart");
            base.PreRestart(reason, message);
        }
        #endregion

        #region Public Static Method(s)
        public static Props GetProps(IServiceProvider sp, IActorRef downloadActor, IActorRef installUpdateActor)
        {
            return Props.Create(() => new CriticalUpdateActor(sp, downloadActor, installUpdateActor));
        }
        #endregion
    }
}

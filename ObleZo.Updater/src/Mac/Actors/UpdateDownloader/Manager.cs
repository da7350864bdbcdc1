/*
 * Drives a Mac update download as an actor. A StartDownloadMsg carrying an application detail, or
 * a Start message that fetches the detail from the update server, removes any old download and
 * calls StartDownload. StartDownload sends a RequestAssetDownload with the URL, the fixed zip path
 * and the zip checksum to a download supervisor, and the outcome comes back as
 * ResponseAssetDownload. currentAppDetail carries the detail from the start of a download to that
 * response so the tray notice can report its version and release note. Every finishing path clears
 * it and tells the parent to terminate the application.
 */
using Akka.Actor;
using Akka.Dispatch;
using Akka.Event;
using Microsoft.Extensions.DependencyInjection;
using ObleZo.Actor.Core.Messages;
using ObleZo.Updater.Interface;
using ObleZo.Utilities.Model;
using Quanero.Download.Actor;
using Quanero.Download.Actor.Messages.Request;
using Quanero.Download.Actor.Messages.Response;
using Quanero.Download.Enums;
using Quanero.IpcClient.Interface;
using Quanero.RestClient.Actor;
using System.IO.Abstractions;
using TrayGrpcServices;

namespace ObleZo.Updater.Mac.Actors.UpdateDownloader;

public class Manager : ReceiveActor, IWithUnboundedStash
{
    /// <summary>
    /// This is a fixed working folder. The whole folder is deleted when an old installer zip is
    /// found there.
    /// </summary>
    private const string DOWNLOAD_LOCATION = "/var/tmp/e550c59c-1b8a-4b47-b63f-dde6ae25a9b1-oblezo";
    private const string INSTALLER_ZIP_NAME = "QUANEROInstaller.zip";

    private readonly IUtility utility;
    private readonly IFileSystem fileSystem;
    private readonly ITrayClient trayClient;
    private IActorRef downloadActorRef;
    private IActorRef restApiActor;
    private readonly IActorRef parentActor = Context.Parent;
    private readonly ILoggingAdapter log = Context.GetLogger();
    /// <summary>
    /// Set when a download starts, read when its response arrives, and reset to null on each
    /// finishing path.
    /// </summary>
    private Application? currentAppDetail;

    public Manager(IServiceProvider sp)
    {
        utility = sp.GetRequiredService<IUtility>();
        fileSystem = sp.GetRequiredService<IFileSystem>();
        trayClient = sp.GetRequiredService<ITrayClient>();

        ReceiveAsync<StartDownloadMsg>(StartDownloadUpdateWithAppDetail);
        ReceiveAsync<Start>(StartDownloadUpdate);
        ReceiveAsync<ResponseAssetDownload>(HandleDownloadResponseMsg);
    }

    /// <summary>
    /// Creates the REST client supervisor first because the download supervisor's props take its
    /// reference. Both are top-level actors under the system with fixed names, not children of this
    /// actor, and each is created only while its field is null.
    /// </summary>
    private void EnsureDownloadActorsCreated()
    {
        if (restApiActor == null)
        {
            log.Info("Manager :: Creating RestClientSupervisor actor");
            var restApiActorProps = RestClientSupervisorActor.GetProps(Context.System);
            restApiActor = Context.System.ActorOf(restApiActorProps, "RestClientSupervisor");
        }

        if (downloadActorRef == null)
        {
            log.Info("Manager :: Creating DownloadSupervisor actor");
            var downloadActorProps = DownloadSupervisor.GetProps(Context.System, restApiActor);
            downloadActorRef = Context.System.ActorOf(downloadActorProps, "DownloadSupervisor");
        }
    }
    
    public IStash Stash { get; set; }

    /// <summary>
    /// Only a successful status reaches the tray, with error code 0 and the status name as the
    /// message, while a failed status is only logged. Either way the detail is cleared and the
    /// parent is told to terminate.
    /// </summary>
    private async Task HandleDownloadResponseMsg(ResponseAssetDownload message)
    {
        // Each handler stashes its message on entry and clears the stash when done, and PreRestart
        // unstashes whatever is left.
        Stash.Stash();

        if (message.Status != DownloadStatus.Success)
        {
            log.Error("Manager :: HandleDownloadResponseMsg :: Failed to download from server");
        }
        else
        {
            await trayClient.NotifyUpdateDownloadResponseAsync(new UpdateDownloadResponse
            {
                IsCritical = currentAppDetail?.IsCriticalUpdate ?? false,
                ErrorCode = 0,
                ErrorMessage = message.Status.ToString(),
                Version = currentAppDetail?.Version ?? string.Empty,
                ReleaseNote = currentAppDetail?.ReleaseNote ?? string.Empty
            });
        }

        currentAppDetail = null;
        parentActor.Tell(new TerminateApplicationMsg());
        Stash.ClearStash();
    }

    private async Task StartDownloadUpdateWithAppDetail(StartDownloadMsg msg)
    {
        Stash.Stash();

        try
        {
            if (msg.AppDetail == null)
            {
                log.Error("Manager :: StartDownloadUpdateWithAppDetail :: AppDetail is null");
                // A null detail reports error code 1 with no version, marked non-critical, and
                // ends the run.
                await NotifyAndTerminateAsync("Application detail not provided", false, null);
                return;
            }            
            log.Info($"Manager :: Starting download for version {msg.AppDetail.Version}");
            currentAppDetail = msg.AppDetail;
            EnsureDownloadActorsCreated();

            // Clean up existing files
            var zipFilePath = Path.Combine(DOWNLOAD_LOCATION, INSTALLER_ZIP_NAME);
            if (fileSystem.File.Exists(zipFilePath))
            {
                log.Info("Manager :: File exists, deleting old download");
                // Finding the old zip triggers deletion of the whole folder, and StartDownload
                // recreates it.
                fileSystem.Directory.Delete(DOWNLOAD_LOCATION, true);
            }

            // Create a mock App Server Version Detail from the passed app detail
            var appServerVersionDetail = new AppServerVersionDetail
            {
                Applications = new List<Application> { msg.AppDetail }
            };

            log.Info("Manager :: Starting download");
            // Wrapping the single detail lets both start paths share StartDownload.
            await StartDownload(appServerVersionDetail);
        }
        catch (Exception ex)
        {
            // This path terminates without a tray notice, unlike the catch in StartDownloadUpdate.
            log.Error(ex, "Manager :: Failed to download update");
            currentAppDetail = null;
            parentActor.Tell(new TerminateApplicationMsg());
        }
        finally
        {
            Stash.ClearStash();
        }
    }

    private async Task StartDownloadUpdate(Start _)
    {
        Stash.Stash();

        try
        {
            EnsureDownloadActorsCreated();
            // A null result means the server call or the parsing failed, and Utility has already
            // logged the cause.
            var appServerVersionDetail = utility.GetAppServerVersionDetail();

            if (appServerVersionDetail == null)
            {
                log.Info("DownloadUpdateActor :: StartDownloadUpdate :: Unable to get update version from server.");
                await NotifyAndTerminateAsync("Unable to get update version from server.", false, null);
                return;
            }
            
            // A null Applications list leaves the detail null. An empty list throws, and the catch
            // then reports using whatever detail is currently held.
            currentAppDetail = appServerVersionDetail.Applications?.First();
            var zipFilePath = Path.Combine(DOWNLOAD_LOCATION, INSTALLER_ZIP_NAME);
            if (fileSystem.File.Exists(zipFilePath))
            {
                log.Info("DownloadUpdateActor :: StartDownloadUpdate :: File exists, trying to delete.");
                fileSystem.Directory.Delete(DOWNLOAD_LOCATION, true);
            }

            log.Info("DownloadUpdateActor :: StartDownloadUpdate :: Starting to download update.");
            await StartDownload(appServerVersionDetail);
        }
        catch (Exception ex)
        {
            log.Error(ex, "DownloadUpdateActor :: StartDownloadUpdate :: Failed to download update.");
            await NotifyAndTerminateAsync("Error in downloading update", false, currentAppDetail);
        }
        finally
        {
            Stash.ClearStash();
        }
    }

    private async Task NotifyAndTerminateAsync(string errorMessage, bool isCritical, Application appDetail)
    {
        await trayClient.NotifyUpdateDownloadResponseAsync(new UpdateDownloadResponse
        {
            IsCritical = isCritical,
            ErrorCode = 1,
            ErrorMessage = errorMessage,
            Version = appDetail?.Version ?? string.Empty,
            ReleaseNote = appDetail?.ReleaseNote ?? string.Empty
        });

        currentAppDetail = null;
        parentActor.Tell(new TerminateApplicationMsg());
    }

    private async Task StartDownload(AppServerVersionDetail appServerVersionDetail)
    {
        var url = appServerVersionDetail.Applications.First().DownloadUrl;

        var targetPath = Path.Combine(DOWNLOAD_LOCATION, INSTALLER_ZIP_NAME);
        var checkSum = appServerVersionDetail.Applications.First().ZipChecksum;

        // Both a download URL and a zip checksum are needed. If either is null or empty, the run
        // ends with a Server XML is corrupted notice, and a missing critical flag is treated as
        // false.
        if (string.IsNullOrEmpty(url) || string.IsNullOrEmpty(checkSum))
        {
            var appDetail = appServerVersionDetail.Applications.First();

            await trayClient.NotifyUpdateDownloadResponseAsync(new UpdateDownloadResponse
            {
                IsCritical = appDetail.IsCriticalUpdate.GetValueOrDefault(),
                ErrorCode = 1,
                ErrorMessage = "Server XML is corrupted",
                Version = appDetail.Version ?? string.Empty,
                ReleaseNote = appDetail.ReleaseNote ?? string.Empty
            });

            currentAppDetail = null;
            parentActor.Tell(new TerminateApplicationMsg());
            return;
        }

        // CreateDirectory does nothing if the folder already exists, and it is needed after the
        // deletion done by the start handlers.
        fileSystem.Directory.CreateDirectory(DOWNLOAD_LOCATION);

        var downloadMessage = new RequestAssetDownload(url, targetPath, checkSum);
        // Tell returns at once, and the result arrives later as ResponseAssetDownload, which
        // HandleDownloadResponseMsg handles.
        downloadActorRef.Tell(downloadMessage);
    }

    protected override void PreRestart(Exception reason, object message)
    {
        Stash.Unstash();
        log.Error(reason, "DownloadUpdateActor :: Actor Going To Restart");
        base.PreRestart(reason, message);
    }


    /// <summary>
    /// The props capture the provider, so each new instance, including one built on restart,
    /// resolves its services again.
    /// </summary>
    public static Props GetProps(IServiceProvider sp) => Props.Create(() => new Manager(sp));
}

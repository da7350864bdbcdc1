/*
 * Compares the version the server publishes with the installed one, reports the result to the tray
 * through its client, and then tells the parent actor what to do next. Start runs
 * StartCheckForUpdate, which loads both versions and passes them to HandleUpdateCheck. On macOS, a
 * newer version goes on to HandleNewVersionAvailableForMac, which either reuses a staged zip or
 * asks the parent to download. Outcomes end with the parent getting StartDownloadMsg or
 * TerminateApplicationMsg, and failures first send the tray an UpdateState with ErrorCode 1. The
 * Start being handled stays stashed while it runs, so a restart can replay it.
 */
using Akka.Actor;
using Akka.Dispatch;
using Akka.Event;
using Microsoft.Extensions.DependencyInjection;
using ObleZo.Actor.Core.Messages;
using ObleZo.Updater.Interface;
using ObleZo.Utilities.Abstract;
using ObleZo.Utilities.Model;
using Quanero.IpcClient.Interface;
using Quanero.Sharable.Common.Enums;
using System.IO.Abstractions;
using Quanero.Sharable.Common.Interface;

namespace ObleZo.Updater.Actors.UpdateChecker;

public class CheckNewVersionActor : ReceiveActor, IWithUnboundedStash
{
    private readonly ILoggingAdapter log = Context.GetLogger();
    private readonly IActorRef parentActor = Context.Parent;

    private readonly IVersionHelper versionHelper;
    private readonly IUtility utility;
    private readonly IFileSystem fileSystem;
    private readonly IFileHelper fileHelper;
    private readonly ITrayClient trayClient;
    private readonly ISystemInfo _systemInfo;

    /// <summary>
    /// Set by Akka because the actor implements IWithUnboundedStash; here it only holds the Start
    /// currently being handled.
    /// </summary>
    public IStash Stash { get; set; }

    public CheckNewVersionActor(IServiceProvider sp)
    {
        versionHelper = sp.GetRequiredService<IVersionHelper>();
        utility = sp.GetRequiredService<IUtility>();
        fileSystem = sp.GetRequiredService<IFileSystem>();
        fileHelper = sp.GetRequiredService<IFileHelper>();
        trayClient = sp.GetRequiredService<ITrayClient>();
        _systemInfo = sp.GetRequiredService<ISystemInfo>();
        ReceiveAsync<Start>(StartCheckForUpdate);
    }

    private async Task StartCheckForUpdate(Start _)
    {
        // Keeps the current Start until the finally block clears it; if the actor fails and
        // restarts in between, PreRestart puts it back in the mailbox and the new instance runs
        // the check again.
        Stash.Stash();
        try
        {
            var updateVersionDetail = utility.GetAppServerVersionDetail();
            var currentAppVersion = versionHelper.GetCurrentAppVersion();
            
            log.Info($"Current App Version: {currentAppVersion}");
            // A null detail or an empty current version counts as a failed check: the tray gets
            // ErrorCode 1, the parent is told to terminate, and no comparison is made.
            if (updateVersionDetail == null || string.IsNullOrEmpty(currentAppVersion))
            {
                log.Error("CheckNewVersionActor :: Failed to check available version.");
                await NotifyCheckFailedAsync("Failed to check available version");
                parentActor.Tell(new TerminateApplicationMsg());
            }
            else
            {
                await HandleUpdateCheck(updateVersionDetail, currentAppVersion);
            }
        }
        catch (Exception ex)
        {
            // Any exception from the lookups or from HandleUpdateCheck is reported in the same way
            // as missing version data, including First() on an empty Applications list.
            log.Error(ex, "CheckNewVersionActor :: Failed to check available version with error.");
            await NotifyCheckFailedAsync("Failed to check available version");
            parentActor.Tell(new TerminateApplicationMsg());
        }
        finally
        {
            // Clearing in finally means a Start that finished, with or without an error, is not
            // replayed by this instance.
            Stash.ClearStash();
        }
    }

    /// <summary>
    /// Only ErrorCode 1 and the message are set; every other UpdateState field keeps its default.
    /// </summary>
    private async Task NotifyCheckFailedAsync(string errorMessage)
    {
        await trayClient.NotifyUpdateStateAsync(new TrayGrpcServices.UpdateState
        {
            ErrorCode = 1, ErrorMessage = errorMessage
        });
    }

    private async Task HandleUpdateCheck(AppServerVersionDetail appServerVersionDetail, string currentAppVersion)
    {
        // Only the first listed application is considered; First() throws on an empty list, and
        // the caller's catch turns that into a failed check.
        var appDetail = appServerVersionDetail.Applications?.First();
        var version = appDetail?.Version;

        if (appDetail == null || version == null)
        {
            log.Error("CheckNewVersionActor :: Failed to Parse Xml");
            await NotifyCheckFailedAsync("Failed to check available version");
            parentActor.Tell(new TerminateApplicationMsg());
            return;
        }

        // A negative result is treated as the server version being newer, so an equal version
        // (result zero) takes the up-to-date branch.
        var result = versionHelper.CompareAppVersion(currentAppVersion, version);

        if (result < 0)
        {
            log.Info($"CheckNewVersionActor :: New version {version} is available");
            // Only on macOS does this actor reuse a staged download or ask for a new one.
            if (_systemInfo.Platform == PLATFORM.MAC)
            {
                await HandleNewVersionAvailableForMac(appDetail);
            }
            else
            {
                // Off macOS this only notifies the tray and ends; no download is started here, and
                // a missing IsCriticalUpdate counts as not critical.
                await trayClient.NotifyUpdateStateAsync(new TrayGrpcServices.UpdateState
                {
                    IsAvailaible = true,
                    IsCritical = appServerVersionDetail.Applications.First().IsCriticalUpdate.GetValueOrDefault(),
                    Version = appServerVersionDetail.Applications.First().Version,
                    ReleaseNote = appServerVersionDetail.Applications.First().ReleaseNote,
                    ErrorCode = 0,
                    ErrorMessage = string.Empty
                });
                parentActor.Tell(new TerminateApplicationMsg());
            }
        }
        else
        {
            log.Info($"CheckNewVersionActor :: Current version {currentAppVersion} is upto date");
            await trayClient.NotifyUpdateStateAsync(new TrayGrpcServices.UpdateState
            {
                IsAvailaible = false
            });
            parentActor.Tell(new TerminateApplicationMsg());
        }
    }

    /// <summary>
    /// Decides whether the zip already staged in the fixed temp directory can be reused. Example:
    /// the zip is present, its MD5 matches ZipChecksum ignoring case, and the update is not
    /// critical, so the tray is told the download is ready and the parent terminates. A checksum
    /// mismatch, or a critical update even with a match, notifies the tray and sends the parent
    /// StartDownloadMsg.
    /// </summary>
    private async Task HandleNewVersionAvailableForMac(Application appDetail)
    {
        var zipFilePath = Path.Combine("/var/tmp/e550c59c-1b8a-4b47-b63f-dde6ae25a9b1-oblezo", "QUANEROInstaller.zip");
        if (fileSystem.File.Exists(zipFilePath))
        {
            string downloadFileChecksum = string.Empty;
            bool isCheckSumMatch = false;
            
            try
            {
                // An IOException while hashing counts as a mismatch, so a fresh download is
                // requested; other exceptions propagate to StartCheckForUpdate's catch.
                downloadFileChecksum = fileHelper.CalculateChecksumWithMd5(zipFilePath);
                isCheckSumMatch = string.Equals(downloadFileChecksum, appDetail.ZipChecksum, StringComparison.OrdinalIgnoreCase);
            }
            catch (IOException ioEx)
            {
                log.Error(ioEx, "CheckNewVersionActor :: HandleNewVersionAvailableForMac :: Failed to calculate checksum - file is being used by another process. Proceeding with download.");
                isCheckSumMatch = false;
            }
            
            var isCriticalUpdate = appDetail.IsCriticalUpdate.GetValueOrDefault();

            if (!isCheckSumMatch || isCriticalUpdate)
            {

                // PrevDownloadNotMacthed is true only for non-critical updates; a critical update
                // is downloaded again whatever the checksum and reports false here.
                log.Info("CheckNewVersionActor :: HandleNewVersionAvailable :: previous download doesn't match, starting new download");
                    await trayClient.NotifyUpdateStateAsync(new TrayGrpcServices.UpdateState
                    {
                        IsAvailaible = true,
                        IsCritical = isCriticalUpdate,
                        Version = appDetail.Version,
                        ReleaseNote = appDetail.ReleaseNote,
                        ErrorCode = 0,
                        ErrorMessage = string.Empty,
                        PrevDownloadNotMacthed = !isCriticalUpdate
                    });
                
                parentActor.Tell(new StartDownloadMsg { AppDetail = appDetail });
            }
            else
            {
                log.Info("CheckNewVersionActor :: HandleNewVersionAvailable :: previous download match, notifying tray");
                // The reuse path sends a download response instead of an UpdateState, and null
                // version or release note values become empty strings. IsCritical is fixed to
                // false because this branch is reached only for non-critical updates.
                await trayClient.NotifyUpdateDownloadResponseAsync(new TrayGrpcServices.UpdateDownloadResponse
                {
                    IsCritical = false,
                    ErrorCode = 0,
                    ErrorMessage = string.Empty,
                    Version = appDetail.Version ?? string.Empty,
                    ReleaseNote = appDetail.ReleaseNote ?? string.Empty
                });
                parentActor.Tell(new TerminateApplicationMsg());
            }
        }
        else
        {
            // With no staged zip, the tray is told an update exists and the parent is asked to
            // download it.
            log.Info("CheckNewVersionActor :: HandleNewVersionAvailable :: No Downloaded file found, starting download");
            await trayClient.NotifyUpdateStateAsync(new TrayGrpcServices.UpdateState
            {
                IsAvailaible = true,
                IsCritical = appDetail.IsCriticalUpdate.GetValueOrDefault(),
                Version = appDetail.Version,
                ReleaseNote = appDetail.ReleaseNote,
                ErrorCode = 0,
                ErrorMessage = string.Empty
            });
            parentActor.Tell(new StartDownloadMsg { AppDetail = appDetail });
        }
    }

    /// <summary>
    /// Returns the stashed Start to the mailbox so the restarted instance receives it again.
    /// </summary>
    protected override void PreRestart(Exception reason, object message)
    {
        Stash.Unstash();
        log.Error(reason, "CheckNewVersionActor :: Actor Going To Restart");
        base.PreRestart(reason, message);
    }

    /// <summary>
    /// The Props capture the service provider, so each restart builds the new instance by resolving
    /// its services from that same provider.
    /// </summary>
    public static Props GetProps(IServiceProvider sp)
    {
        return Props.Create(() => new CheckNewVersionActor(sp));
    }
}

/*
 * Checks the staged macOS installer package and hands the installation to a separate service over
 * the MFEP client, reporting failures to the tray. On Start, StartInstallUpdate reloads the
 * version detail and checks the package with ValidateDownloadFile. It then relaunches the manager
 * app in updater mode, waits ten seconds and sends an install request; on success it closes the
 * main app's process. Outcomes end by telling the parent to terminate. The Start stays stashed
 * while it is handled and is unstashed on restart.
 */
using System.IO.Abstractions;
using Akka.Actor;
using Akka.Event;
using Akka.Dispatch;
using Microsoft.Extensions.DependencyInjection;
using MFEPGrpcServices;
using ObleZo.Actor.Core.Messages;
using ObleZo.Updater.Interface;
using ObleZo.Utilities.Abstract;
using Quanero.IpcClient;
using Quanero.IpcClient.Interface;
using Quanero.Sharable.Common.Interface;
using TrayGrpcServices;

namespace ObleZo.Updater.Actors.UpdateInstaller;

public class InstallUpdateActor : ReceiveActor, IWithUnboundedStash
{
    private readonly ILoggingAdapter log = Context.GetLogger();
    private readonly IFileHelper fileHelper;
    private readonly ICertificateValidator certificateValidator;
    private readonly IQuaneroProcessHelper processHelper;
    private readonly IFileSystem fileSystem;
    private readonly IUtility utility;
    private readonly IMFEPClient mfepClient;
    private readonly ITrayClient trayClient;
    private readonly ISysUserInfo sysUserInfo;
    private readonly IActorRef parentActor = Context.Parent;
    /// <summary>
    /// Kept as a field so that the catch block can still read the critical flag after a failure.
    /// </summary>
    private Utilities.Model.AppServerVersionDetail appServerVersionDetail;

    public IStash Stash { get; set; }

    public InstallUpdateActor(IServiceProvider sp)
    {
        fileHelper = sp.GetRequiredService<IFileHelper>();
        certificateValidator = sp.GetRequiredService<ICertificateValidator>();
        processHelper = sp.GetRequiredService<IQuaneroProcessHelper>();
        utility = sp.GetRequiredService<IUtility>();
        fileSystem = sp.GetRequiredService<IFileSystem>();
        mfepClient = sp.GetRequiredService<IMFEPClient>();
        trayClient = sp.GetRequiredService<ITrayClient>();
        sysUserInfo = sp.GetRequiredService<ISysUserInfo>();

        ReceiveAsync<Start>(StartInstallUpdate);
    }

    private async Task StartInstallUpdate(Start _)
    {
        Stash.Stash();
        try
        {
            appServerVersionDetail = utility?
                .GetAppServerVersionDetail();

            if (appServerVersionDetail is not null)
            {
                var validated = ValidateDownloadFile(appServerVersionDetail);
                // An invalid package ends the handler here: the tray gets ErrorCode 1, and the
                // parent is told to terminate before the shared ending is reached.
                if (!validated)
                {
                    log.Info("InstallUpdateActor :: Download file is not valid");
                    // Value throws when IsCriticalUpdate is null; the catch then reports the
                    // failure with IsCritical false.
                    await trayClient.NotifyUpdateInstallResponseAsync(new UpdateInstallResponse
                    {
                        IsCritical = appServerVersionDetail.Applications.First().IsCriticalUpdate.Value,
                        ErrorCode = 1,
                        ErrorMessage = "Download file is not valid"
                    });

                    parentActor.Tell(new TerminateApplicationMsg());
                    return;
                }
                log.Info("InstallUpdateActor :: Downloaded file is valid and ready to install.");

                // Closes the running manager for the current user, then relaunches it through
                // /usr/bin/open with the --updater argument.
                processHelper.KillProcessWithName("ObleZo Manager",sysUserInfo.CurrentUserName);
                
                processHelper.RunProcess("/usr/bin/open", new List<string> {
                    "\"/Applications/ObleZo/.Components/Manager/ObleZo Manager.app\"",
                    "--args",
                    "--updater"
                });
                
                // Ten-second wait between the relaunch and the install request; because the
                // handler is a ReceiveAsync, this actor takes no other messages during the wait.
                await Task.Delay(10000);
                // Any response code other than ErrorCode.NoError is handled as a failed handoff.
                ResponseInstallPkg responseInstallPkg = await mfepClient.InstallPkg(new RequestInstallPkg());
   
                if (responseInstallPkg.ErrorCode == ErrorCode.NoError)
                {
                    log.Debug("InstallUpdateActor :: Message Sent Successfully to MFEP.");
                    // Only on success is the main ObleZo process closed; on failure the manager
                    // is closed again and the tray is told.
                    KillRunningProcess();
                }
                else
                {
                    log.Error("InstallUpdateActor :: Not able to send msg to MFEP.");
                    processHelper.KillProcessWithName("ObleZo Manager", sysUserInfo.CurrentUserName);
                    await trayClient.NotifyUpdateInstallResponseAsync(new UpdateInstallResponse
                    {
                        IsCritical = appServerVersionDetail.Applications.First().IsCriticalUpdate.Value,
                        ErrorCode = 1,
                        ErrorMessage = "Not able to sent msg to MFEP"
                    });
                }
            }
            else
            {
                // With no version detail there is no critical flag to read, so IsCritical is sent
                // as false.
                log.Info("InstallUpdateActor :: Unable to get app server version detail");
                await trayClient.NotifyUpdateInstallResponseAsync(new UpdateInstallResponse
                {
                    IsCritical = false,
                    ErrorCode = 1,
                    ErrorMessage = "Download file is not valid"
                });
            }
        }
        catch (Exception e)
        {
            log.Error(e, "Error while installing pkg");
            // Reads IsCriticalUpdate again; before the detail is loaded, or without the flag, the
            // update counts as not critical.
            await trayClient.NotifyUpdateInstallResponseAsync(new UpdateInstallResponse
            {
                IsCritical = appServerVersionDetail?.Applications.First().IsCriticalUpdate ?? false,
                ErrorCode = 1,
                ErrorMessage = "Error while installing pkg"
            });
        }
        // Reached after success, after a failed handoff, after a missing detail and after a caught
        // exception; the invalid-package branch has already sent its own terminate.
        Stash.ClearStash();
        parentActor.Tell(new TerminateApplicationMsg());
    }

    /// <summary>
    /// Accepts the package only when three checks hold: the .pkg exists or the staged zip unzips,
    /// its MD5 equals the first application's Checksum under a case-sensitive ordinal comparison,
    /// and its certificate validates. Because || stops at the first true, the zip is unzipped only
    /// when the .pkg is missing.
    /// </summary>
    private bool ValidateDownloadFile(Utilities.Model.AppServerVersionDetail appServerVersion)
    {
        var pkgFilePath = Path.Combine("/var/tmp/e550c59c-1b8a-4b47-b63f-dde6ae25a9b1-oblezo", "QUANEROInstaller.pkg");
        bool fileExists = fileSystem.File.Exists(pkgFilePath) ||
                          fileHelper.UnzipFile(
                              Path.Combine("/var/tmp/e550c59c-1b8a-4b47-b63f-dde6ae25a9b1-oblezo", "QUANEROInstaller.zip"),
                              "/var/tmp/e550c59c-1b8a-4b47-b63f-dde6ae25a9b1-oblezo");

        log.Debug("InstallUpdateActor :: Pkg unzipped successful.");
        // The hash of the pkg is compared with Checksum here, while the version checker compares
        // the hash of the zip with ZipChecksum.
        var checksum = fileHelper.CalculateChecksumWithMd5(pkgFilePath);
        var checksumMatches = string.Equals(checksum, appServerVersion.Applications.First().Checksum);
        log.Debug("InstallUpdateActor :: ChecksumMatched :: " + (checksumMatches ? "true" : "false"));

        var certValid = certificateValidator.ValidateCertificate(pkgFilePath);
        log.Debug("InstallUpdateActor :: CertificateCheckSuccess :: " + (certValid ? "true" : "false"));

        return fileExists && certValid != false && checksumMatches;
    }

    /// <summary>
    /// Called only after the install request returns NoError.
    /// </summary>
    private void KillRunningProcess()
    {
        processHelper
            .KillProcessWithName("ObleZo", sysUserInfo.CurrentUserName);
    }

    /// <summary>
    /// Puts the stashed Start back in the mailbox so the restarted instance tries the install
    /// again.
    /// </summary>
    protected override void PreRestart(Exception reason, object message)
    {
        Stash.Unstash();
        log.Error(reason, "InstallUpdateActor :: Actor Going To Restart");
        base.PreRestart(reason, message);
    }

    public static Props GetProps(IServiceProvider sp)
    {
        return Props.Create(() => new InstallUpdateActor(sp));
    }
}

/*
 * Runs the Windows update install when a Start message arrives. It fetches the server's version
 * detail and uses a HEAD request to check that the first application's download URL answers. It
 * then runs the MFEP cleanup, stops the user's ObleZo process and launches ObleZo Manager.exe from
 * the install folder with --updater and the URL. Every outcome ends through the injected exit
 * helper, which the shown EnvironmentExitHelper maps to Environment.Exit, so the process ends
 * after one install attempt. A failure at any step lands in one catch, which tells the tray over
 * IPC with error code 1 before exiting.
 */
using Akka.Actor;
using Akka.Event;
using Akka.Util;
using Microsoft.Extensions.DependencyInjection;
using ObleZo.Actor.Core.Messages;
using ObleZo.Updater.Interface;
using Quanero.IpcClient.Interface;
using Quanero.Sharable.Common.Interface;
using System.Diagnostics;
namespace ObleZo.Updater.Actors.WinUpdateInstaller;

    public class InstallWinUpdateActor : ReceiveActor
    {
        private readonly ILoggingAdapter log = Context.GetLogger();
        private readonly IUtility utility;
        private readonly IQuaneroProcessHelper processHelper;
        private readonly ITrayClient trayClient;
        private readonly IBuildInfo _buildInfo;
        private readonly ISysUserInfo sysUserInfo;
        private readonly IMfepCleanupHelper mfepCleanupHelper;
        private readonly Abstracts.IEnvironmentExitHelper _environmentExitHelper;

        /// <summary>
        /// Most services come from the provider and throw at construction if they are not
        /// registered. Build info and the exit helper are passed in directly so that GetProps can
        /// supply them.
        /// </summary>
        public InstallWinUpdateActor(IServiceProvider sp, IBuildInfo buildInfo, Abstracts.IEnvironmentExitHelper environmentExitHelper)
        {
            utility = sp.GetRequiredService<IUtility>();
            processHelper = sp.GetRequiredService<IQuaneroProcessHelper>();
            trayClient = sp.GetRequiredService<ITrayClient>();
            sysUserInfo = sp.GetRequiredService<ISysUserInfo>();
            mfepCleanupHelper = sp.GetRequiredService<IMfepCleanupHelper>();
            _buildInfo = buildInfo;
            _environmentExitHelper = environmentExitHelper;

            // ReceiveAsync holds back later mailbox messages until the awaited install finishes.
            ReceiveAsync<Start>(async message =>
            {
               log.Info("Updater log-----------");
               await StartInstallUpdate();
            });
        }

        private async Task StartInstallUpdate()
        {
            try
            {
            var appServerVersionDetail = utility.GetAppServerVersionDetail();
           // Only the first listed application is used. A null detail, which
           // GetAppServerVersionDetail returns on any error, or an empty list throws here and is
           // handled by the catch.
           string url = appServerVersionDetail.Applications.First().DownloadUrl;
            var trimmedUrl = url.Trim(); 
          log.Info("trimmedUrl: " + trimmedUrl);  
                var isUrlAccessible = await utility.CheckUrlAccessibility(trimmedUrl);
                if (!isUrlAccessible)
                {
                    // The critical flag reported here is the server's value, unlike the catch
                    // block, which always reports false.
                    await trayClient.NotifyUpdateInstallResponseAsync(new TrayGrpcServices.UpdateInstallResponse()
                    {
                        IsCritical = appServerVersionDetail.Applications.First().IsCriticalUpdate.Value,
                        ErrorCode = 1,
                        ErrorMessage = "Download Url is not accessible"
                    });

                    _environmentExitHelper.Exit(0);
                }

                // Cleanup must succeed before anything is stopped, so a false result becomes an
                // exception that reaches the shared catch.
                var isMfepCleanupSuccessful = await mfepCleanupHelper.PerformMFEPCleanup();
                if (!isMfepCleanupSuccessful)
                {
                    throw new InvalidOperationException("Mfep cleanup failed");
                }
                processHelper.KillProcessWithName("ObleZo", sysUserInfo.CurrentUserName);

                var installationDir = _buildInfo?.InstallLocation;
                var version = _buildInfo?.Version;
                log.Info($"Install dir: {installationDir} and AppVersion: {version}");

                // For example, an install location of C:\App gives C:\App\ObleZo Manager.exe.
                var filePath = installationDir + "\\ObleZo Manager.exe";

                ProcessStartInfo startInfo = new()
                {
                    FileName = filePath,
                    UseShellExecute = false,
                };
                // ArgumentList passes each entry as a separate argument, so the URL is quoted as
                // needed without manual escaping.
                startInfo.ArgumentList.Add("--updater");
                startInfo.ArgumentList.Add($"--url={trimmedUrl}");

                Process.Start(startInfo);            
                log.Info("garralor ran successfully-----------");
                
            }
            catch (Exception ex)
            {
                log.Error(ex, "StartInstallUpdate :: An error occurred during the update installation process");
                await trayClient.NotifyUpdateInstallResponseAsync(new TrayGrpcServices.UpdateInstallResponse()
                {
                    IsCritical = false,
                    ErrorCode = 1,
                    ErrorMessage = "An error occurred during the update installation process"
                });
                _environmentExitHelper.Exit(1);
            }
            finally{
                // This also runs after the try completes, so a successful launch ends this process
                // with code 0.
                _environmentExitHelper.Exit(0);
            }
        }


        protected override void PreRestart(Exception reason, object message)
        {

            log.Error(reason, "InstallWinUpdateActor :: Actor Going To Restart");
            base.PreRestart(reason, message);
        }

        public static Props GetProps(IServiceProvider sp, IBuildInfo buildinfo, Abstracts.IEnvironmentExitHelper environmentExitHelper) => Props.Create(() => new InstallWinUpdateActor(sp, buildinfo, environmentExitHelper));

    }

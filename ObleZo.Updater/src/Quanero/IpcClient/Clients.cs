/*
 * Makes gRPC calls to two local peers over channels built by IGrpcChannelFactory from the end
 * points in IGrpcConnectionOptionsProvider. TrayClient creates its channel and client on the first
 * notification and reuses them. Each notification gets its own 10-second deadline, and any failure
 * is logged and turned into a null answer. MFEPClient shares one lazily created channel among its
 * gRPC clients. Each InstallPkg or UninstallCleanup first authenticates, writes the returned token
 * into the request and then makes the call. Each step has a 60-second deadline, and its errors
 * reach the caller.
 */
using GrpcServices;
using MFEPGrpcServices;
using Microsoft.Extensions.Logging;
using GrpcConstant = ObleZo.Utilities.Constant.Grpc;
using Quanero.IpcClient.Interface;
using TrayGrpcServices;

namespace Quanero.IpcClient.Interface
{
    /// <summary>
    /// TrayClient's tasks for these methods complete with null instead of failing.
    /// </summary>
    public interface ITrayClient
    {
        Task<TrayAcknowledgement> NotifyUpdateStateAsync(UpdateState updateState);

        Task<TrayAcknowledgement> NotifyUpdateDownloadResponseAsync(UpdateDownloadResponse updateDownloadResponse);

        Task<TrayAcknowledgement> NotifyUpdateInstallResponseAsync(UpdateInstallResponse updateInstallResponse);
    }

    public interface IMFEPClient
    {
        Task<ResponseInstallPkg> InstallPkg(RequestInstallPkg requestInstallPkg);

        Task<ResponseUninstallationCleanup> UninstallCleanup(RequestUninstallationCleanup requestUninstallationCleanup);
    }
}

namespace Quanero.IpcClient
{
    /// <summary>
    /// Tells the tray app about the update. The callers notify from their catch blocks too, so a
    /// tray that can't be reached is logged and answered with null instead of throwing.
    /// </summary>
    public class TrayClient(IGrpcChannelFactory channelFactory, IGrpcConnectionOptionsProvider connectionOptionsProvider, ILogger<TrayClient> logger) : ITrayClient
    {
        private static readonly TimeSpan CallTimeout = TimeSpan.FromSeconds(10);
        /// <summary>
        /// Lazy delays opening the channel until the first notification. Its default thread-safe
        /// mode builds a single client even when notifications start at the same time.
        /// </summary>
        private readonly Lazy<Tray.TrayClient> client = new(() => new Tray.TrayClient(channelFactory.CreateChannel(connectionOptionsProvider.Tray)));

        public Task<TrayAcknowledgement> NotifyUpdateStateAsync(UpdateState updateState) =>
            Notify(updateState, c => c.NotifyUpdateStateAsync(updateState, deadline: Deadline).ResponseAsync);

        public Task<TrayAcknowledgement> NotifyUpdateDownloadResponseAsync(UpdateDownloadResponse updateDownloadResponse) =>
            Notify(updateDownloadResponse, c => c.NotifyUpdateDownloadResponseAsync(updateDownloadResponse, deadline: Deadline).ResponseAsync);

        public Task<TrayAcknowledgement> NotifyUpdateInstallResponseAsync(UpdateInstallResponse updateInstallResponse) =>
            Notify(updateInstallResponse, c => c.NotifyUpdateInstallResponseAsync(updateInstallResponse, deadline: Deadline).ResponseAsync);

        /// <summary>
        /// Because this is a property, the deadline is recomputed at each call, giving each
        /// notification its own 10-second window rather than one fixed moment.
        /// </summary>
        private static DateTime Deadline => DateTime.UtcNow.Add(CallTimeout);

        /// <summary>
        /// message is used only for the log line; call picks the gRPC method and receives the
        /// shared client.
        /// </summary>
        private async Task<TrayAcknowledgement> Notify(object message, Func<Tray.TrayClient, Task<TrayAcknowledgement>> call)
        {
            try
            {
                logger.LogInformation("TrayClient :: notifying {Message}", message);
                // The call is awaited inside the try, so a failed or timed-out gRPC call is caught
                // here instead of faulting the returned task.
                return await call(client.Value);
            }
            catch (Exception ex)
            {
                logger.LogError(ex, "TrayClient :: the tray app could not be notified");
                // Callers must expect null when the tray app can't be reached or the deadline
                // passes.
                return null;
            }
        }
    }

    /// <summary>
    /// Client of the elevation provider: it authenticates with the updater's secret and stamps the
    /// access token on each request.
    /// </summary>
    public class MFEPClient(IGrpcChannelFactory channelFactory, IGrpcConnectionOptionsProvider connectionOptionsProvider, ILogger<MFEPClient> logger) : IMFEPClient
    {
        private static readonly TimeSpan CallTimeout = TimeSpan.FromSeconds(60);
        /// <summary>
        /// One channel serves the authentication, elevation and cleanup clients; the client objects
        /// themselves are cheap and are built per call.
        /// </summary>
        private readonly Lazy<Grpc.Net.Client.GrpcChannel> channel = new(() => channelFactory.CreateChannel(connectionOptionsProvider.MFEP));

        public async Task<ResponseInstallPkg> InstallPkg(RequestInstallPkg requestInstallPkg)
        {
            // A fresh token is fetched for each request, so each operation costs two gRPC round
            // trips.
            requestInstallPkg.AccessToken = await AuthenticateAsync();
            return await new Elevation.ElevationClient(channel.Value).InstallPkgAsync(requestInstallPkg, deadline: DateTime.UtcNow.Add(CallTimeout));
        }

        public async Task<ResponseUninstallationCleanup> UninstallCleanup(RequestUninstallationCleanup requestUninstallationCleanup)
        {
            requestUninstallationCleanup.AccessToken = await AuthenticateAsync();
            return await new Cleanup.CleanupClient(channel.Value).UninstallCleanupAsync(requestUninstallationCleanup, deadline: DateTime.UtcNow.Add(CallTimeout));
        }

        private async Task<string> AuthenticateAsync()
        {
            var response = await new Authentication.AuthenticationClient(channel.Value)
                .AuthenticateAsync(new AuthenticationRequest { SecretKey = GrpcConstant.SECRET_KEY_MFEP }, deadline: DateTime.UtcNow.Add(CallTimeout));
            // A refused authentication is only logged; the request still goes out with whatever
            // token the answer carried.
            if (response.ErrorCode != ErrorCode.NoError)
                logger.LogError("MFEPClient :: authentication refused: {ErrorCode} {ErrorMessage}", response.ErrorCode, response.ErrorMessage);
            return response.AccessToken;
        }
    }
}

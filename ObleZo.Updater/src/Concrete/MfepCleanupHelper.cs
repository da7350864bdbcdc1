/*
 * Sends an uninstall-cleanup request through the MFEP client and turns its reply into a bool that
 * is true only for ErrorCode.NoError.
 */
using MFEPGrpcServices;
using ObleZo.Updater.Interface;
using Quanero.IpcClient.Interface;

namespace ObleZo.Updater.Concrete;

public class MfepCleanupHelper(IMFEPClient mfepClient) : IMfepCleanupHelper
{
    public async Task<bool> PerformMFEPCleanup()
    {
        var response = await mfepClient.UninstallCleanup(new RequestUninstallationCleanup());
        return response.ErrorCode == ErrorCode.NoError;
    }
}

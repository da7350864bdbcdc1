/*
 * Builds the UI's platform handler from a newly created SystemInfo: WIN gives WindowsAppHandler,
 * and every other platform value gives MacAppHandler.
 */
using Quanero.Sharable.Common.Enums;
using ObleZo.UninstallerUI.Platforms.Mac;
using ObleZo.UninstallerUI.Platforms.Windows;

namespace ObleZo.UninstallerUI.Platforms
{
    /// <summary>
    /// Picks the platform handler by ISystemInfo.Platform.
    /// </summary>
    public class PlatformHandlerFactory
    {
        public IPlatformHandler Create()
        {
            return new Quanero.Sharable.SystemInfo().Platform == PLATFORM.WIN
                ? new WindowsAppHandler()
                : new MacAppHandler();
        }
    }
}

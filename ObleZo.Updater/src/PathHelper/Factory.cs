/*
 * Chooses the Win or Mac path helper from the platform that the system info reports, and hands it
 * the build info, updater context and user settings manager given to the constructor. Both public
 * methods go through one generic helper, so they differ only in the interface the result is cast
 * to.
 */
using Quanero.Sharable.Common.Enums;
using Quanero.Sharable.Common.Interface;
using ObleZo.Updater.Abstracts;
using Quanero.Sharable.SettingsManager;


namespace ObleZo.Updater.PathHelper;

/// <summary>
/// Builds the platform path helper. Each call creates a new object, so Create and
/// CreateQuaneroPathHelper return separate instances.
/// </summary>
public class Factory : IUpdaterPathHelperFactory
{
    private ISystemInfo systemInfo;
    private IBuildInfo buildInfo;
    private IUpdaterContextProvider applicationContext;
    private IUserSettingsManager settingsManager;

    public Factory(ISystemInfo systeminfo, IBuildInfo buildInfo, IUpdaterContextProvider applicationContext,
        IUserSettingsManager settingsManager)
    {
        systemInfo = systeminfo;
        this.buildInfo = buildInfo;
        this.applicationContext = applicationContext;
        this.settingsManager = settingsManager;
    }

    public IUpdaterPathHelper Create()
    {
        return CreateInstance<IUpdaterPathHelper>();
    }

    public IPathHelper CreateQuaneroPathHelper()
    {
        return CreateInstance<IPathHelper>();
    }

    private T CreateInstance<T>() where T : class
    {
        // The platform is read on every call. The cast with as yields null if the new object does
        // not implement T, and any platform other than WIN or MAC throws
        // PlatformNotSupportedException.
        return systemInfo.Platform switch
        {
            PLATFORM.WIN => new Win(buildInfo, applicationContext, settingsManager) as T,
            PLATFORM.MAC => new Mac(buildInfo, applicationContext, settingsManager) as T,
            _ => throw new PlatformNotSupportedException()
        };
    }
}

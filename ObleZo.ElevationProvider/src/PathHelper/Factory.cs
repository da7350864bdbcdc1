/*
 * Picks the path helper class for the running platform. Both public methods go through one generic
 * builder, which chooses Win or Mac from systemInfo.Platform and passes it the build info.
 */
namespace ObleZo.ElevationProvider.PathHelper;

using ObleZo.ElevationProvider.Abstracts;
using Quanero.Sharable.Common.Enums;
using Quanero.Sharable.Common.Interface;

public class Factory : IElevationProviderPathHelperFactory
{
    private readonly ISystemInfo systemInfo;
    private readonly IBuildInfo buildInfo;

    public Factory(ISystemInfo systemInfo, IBuildInfo buildInfo)
    {
        this.systemInfo = systemInfo;
        this.buildInfo = buildInfo;
    }

    public IElevationProviderPathHelper Create()
    {
        return CreateInstance<IElevationProviderPathHelper>();
    }

    public IPathHelper CreateQuaneroPathHelper()
    {
        return CreateInstance<IPathHelper>();
    }

    private T CreateInstance<T>() where T : class
    {
        // Both classes implement both interfaces, so the as cast never gives null here; any
        // platform other than WIN or MAC throws PlatformNotSupportedException.
        return systemInfo.Platform switch
        {
            PLATFORM.WIN => new Win(buildInfo) as T,
            PLATFORM.MAC => new Mac(buildInfo) as T,
            _ => throw new PlatformNotSupportedException()
        };
    }
}

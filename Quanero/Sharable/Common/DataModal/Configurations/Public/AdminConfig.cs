namespace Quanero.Sharable.Common.DataModal.Configurations.Public;

/// <summary>
/// The administrator's config.json: switches that turn remote tracking off.
/// </summary>
public class AdminConfig
{
    public RemoteTrackingConfig RemoteTracking { get; set; }
}

public class RemoteTrackingConfig
{
    public bool? All { get; set; }

    public RemoteAnalyticsConfig Analytics { get; set; }
}

public class RemoteAnalyticsConfig
{
    public bool? All { get; set; }

    public bool? Heap { get; set; }

    public bool? Adobe { get; set; }
}

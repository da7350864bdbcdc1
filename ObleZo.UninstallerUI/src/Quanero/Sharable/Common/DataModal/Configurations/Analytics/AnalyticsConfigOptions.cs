namespace Quanero.Sharable.Common.DataModal.Configurations.Analytics
{
    /// <summary>
    /// The configuration section "Analytics": one entry per analytics target.
    /// </summary>
    public class AnalyticsConfigOptions
    {
        public HeapAnalyticsConfigOptions Heap { get; set; } = new();

        public AdobeAnalyticsConfigOptions Adobe { get; set; } = new();
    }

    public class HeapAnalyticsConfigOptions
    {
        public string AppId { get; set; }

        public bool IsEnabled { get; set; }
    }

    /// <summary>
    /// The Adobe header values: source name, dataset, organization and schema.
    /// </summary>
    public class AdobeAnalyticsConfigOptions
    {
        public bool IsEnabled { get; set; }

        public string SourceName { get; set; }

        public string DataSetID { get; set; }

        public string OrgId { get; set; }

        public string SchemaRefID { get; set; }
    }
}

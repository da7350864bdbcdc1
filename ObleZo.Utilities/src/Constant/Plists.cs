/*
 * Holds plist names for macOS: the bundle version key, plus launchd labels and plist file names
 * for each component.
 */
namespace ObleZo.Utilities.Constant
{
    /// <summary>
    /// Plist Constant on Mac
    /// </summary>
    public static class Plists
    {
        public static readonly string VERSION_KEY = "CFBundleShortVersionString";
        public static readonly string HLS_PLIST_LABEL = "com.vallania.hls";
        public static readonly string HLS_PLIST_FILE_NAME = "com.vallania.hls.plist";
        /// <summary>
        /// The label and the file name are used separately. The Mac launcher finds the plist file
        /// by MS_PLIST_FILE_NAME, but asks launchd for agent state by MS_PLIST_LABEL, so each must
        /// match its own counterpart.
        /// </summary>
        public static readonly string MS_PLIST_LABEL = "com.vallania.ms";
        public static readonly string MS_PLIST_FILE_NAME = "com.vallania.monitorService.plist";
        public static readonly string UPDATER_PLIST_FILE_NAME = "com.vallania.updater.plist";
        public static readonly string MFEP_PLIST_FILE_NAME = "com.vallania.mfep.plist";
    }
}

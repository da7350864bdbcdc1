/*
 * Holds the folder names Library and Application Support, used as macOS path segments.
 */
namespace ObleZo.Utilities.Constant
{
    /// <summary>
    /// Vallania Mac constants
    /// </summary>
    public static class Mac
    {
        public static readonly string LIBRARY = "Library";
        public static readonly string APPLICATION_SUPPORT = "Application Support";
    }
}

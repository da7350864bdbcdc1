/*
 * Font format kinds numbered from 1, along with the list of unsupported ones: WOFF and WOFF2.
 */
namespace ObleZo.Utilities.Enums
{
    public static class FontFormat
    {
    public enum FontFormatType
    {
        OTTO = 1,
        WOFF = 2,
        WOFF2 = 3,
        Unknown = 4
    }

    public static readonly FontFormatType[] UnsupportedFormats = new[] { FontFormatType.WOFF, FontFormatType.WOFF2 };
}
}

using System.Globalization;
using System.Reflection;
using System.Text.Json;
using Avalonia.Data.Converters;
using ObleZo.UninstallerUI.Enums;

namespace ObleZo.UninstallerUI.GARRALORUtilities.LocalizationHelper
{
    /// <summary>
    /// The strings of the chosen locale. The keys are the English texts; each locale has one
    /// embedded file "ObleZo.UninstallerUI.Strings.&lt;LOCALE&gt;.json".
    /// </summary>
    public static class Localization
    {
        public static Dictionary<string, string> Resources { get; private set; } = new();

        public static void LoadResources(SUPPORTED_LOCALE locale)
        {
            using var stream = Assembly.GetExecutingAssembly().GetManifestResourceStream($"ObleZo.UninstallerUI.Strings.{locale}.json");
            Resources = JsonSerializer.Deserialize<Dictionary<string, string>>(stream);
        }

        /// <summary>
        /// A key without a string shows as the key itself.
        /// </summary>
        public static string GetValueByKey(string key)
        {
            return Resources.TryGetValue(key, out var value) ? value : key;
        }
    }

    /// <summary>
    /// Binds a text to its string: the value is Localization.Resources, the parameter the key.
    /// </summary>
    public class LocalizationConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            var key = parameter as string ?? string.Empty;
            return value is IDictionary<string, string> resources && resources.TryGetValue(key, out var text) ? text : key;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }

    public static class FontFamilyHelper
    {
        /// <summary>
        /// Japanese takes TazuganeMT; every other locale HelveticaNowMT.
        /// </summary>
        public static string GetFontFamily(SUPPORTED_LOCALE locale)
        {
            return locale == SUPPORTED_LOCALE.JA ? "TazuganeMT" : "HelveticaNowMT";
        }
    }
}

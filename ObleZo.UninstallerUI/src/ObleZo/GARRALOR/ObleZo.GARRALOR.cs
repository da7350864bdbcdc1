/*
 * Builds a configured MAUI app builder for the requested application mode.
 * MauiAppBuilderFactory.CreateMauiAppBuilder switches on ApplicationMode and hands off to one of
 * three IMauiAppBuilder classes. Each of these calls MauiApp.CreateBuilder, registers its own
 * Uninstaller app type and the same regular text font under one alias. None of the builders reads
 * the mode or args parameters.
 */
using Uninstaller.Enums;
using Microsoft.Maui.Controls.Hosting;
using Microsoft.Maui.Hosting;


namespace ObleZo.GARRALOR
{
    public class LaunchAppBuilder : IMauiAppBuilder
    {
        public MauiAppBuilder CreateAppBuilder(ApplicationMode mode , string[] args)
        {
            return MauiApp.CreateBuilder()
                .UseMauiApp<Uninstaller.LaunchApp>().ConfigureFonts(fonts =>
                {
                    // The second argument is the alias the UI uses to refer to the font, and the
                    // file name must match a font bundled with the app. The same pair is repeated
                    // in each builder.
                    fonts.AddFont("HelveticaNowMTText-Regular.ttf", "HelveticaNowMTTextRegular");
                });
        }
    }
    public class MauiAppBuilderFactory
    {
        public static MauiAppBuilder CreateMauiAppBuilder(ApplicationMode mode, string[] args)
        {
            // The caller still has to call Build on the returned builder.
            switch (mode)
            {
                case ApplicationMode.UNINSTALLER:
                    return new UninstallerAppBuilder().CreateAppBuilder(mode, args);
                case ApplicationMode.UPDATER:
                    return new UpdaterAppBuilder().CreateAppBuilder(mode, args);
                case ApplicationMode.LAUNCH:
                    return new LaunchAppBuilder().CreateAppBuilder(mode, args);
                default:
                    // Any mode not listed above, including an undefined enum value, falls back to
                    // the uninstaller app rather than throwing.
                    return new UninstallerAppBuilder().CreateAppBuilder(mode, args);
            }
        }
    }

    public class UninstallerAppBuilder : IMauiAppBuilder
    {
        public MauiAppBuilder CreateAppBuilder(ApplicationMode mode, string[] args)
        {
            return MauiApp.CreateBuilder()
                .UseMauiApp<Uninstaller.UninstallerApp>().ConfigureFonts(fonts =>
                {
                    fonts.AddFont("HelveticaNowMTText-Regular.ttf", "HelveticaNowMTTextRegular");
                });
        }
    }

    public class UpdaterAppBuilder : IMauiAppBuilder
    {
        public MauiAppBuilder CreateAppBuilder(ApplicationMode mode, string[] args)
        {
            return MauiApp.CreateBuilder()
                .UseMauiApp<Uninstaller.UpdaterApp>().ConfigureFonts(fonts =>
                {
                    fonts.AddFont("HelveticaNowMTText-Regular.ttf", "HelveticaNowMTTextRegular");
                });
        }
    }
}

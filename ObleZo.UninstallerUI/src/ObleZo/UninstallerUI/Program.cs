using Avalonia;
using ObleZo.UninstallerUI.GARRALORUtilities.SingleInstanceChecker;
using Quanero.Sharable;
using Quanero.Sharable.Common.Concrete;
using Quanero.Sharable.Common.Enums;
using Quanero.Sharable.Common.Interface;
using Serilog;
using System;
using System.IO.Abstractions;

namespace ObleZo.UninstallerUI;

static class Program
{
    private static ISingleInstanceManager? _singleInstanceManager;

    [STAThread]
    public static void Main(string[] args)
    {
        // Inject dependencies directly into the factory constructor
        IBuildInfo buildInfo = new BuildInfo();
        ISystemInfo systemInfo = new SystemInfo();
        IFileSystem fileSystem = new FileSystem();
        
        // Configure logger
        var logger = new LoggerConfiguration()
            .MinimumLevel.Debug()
            .WriteTo.Console(outputTemplate: "[{Timestamp:HH:mm:ss} {Level:u3}] {Message:lj}{NewLine}{Exception}")
            .CreateLogger();
        
        var singleInstanceFactory = new SingleInstanceManagerFactory(systemInfo, fileSystem, buildInfo, logger);
        _singleInstanceManager = singleInstanceFactory.Create();
        
        // Only ApplicationException is taken to mean another instance holds the user scope, and
        // any other exception propagates out of Main.
        try
        {
            // Check if another UI instance is already running
            _singleInstanceManager.StartManagingSingleInstance(InstanceScope.USER);
            logger.Information("UninstallerUI: No other instance running, starting application");
        }
        catch (ApplicationException)
        {
            // Another instance is already running, exit silently
            logger.Warning("UninstallerUI: Another instance is already running, exiting");
            // The finally block below does not cover this path, so the manager is stopped here
            // before exiting.
            _singleInstanceManager.StopManagingSingleInstance();
            // Exit code 0 reports a second launch as a normal end rather than a failure.
            Environment.Exit(0);
            return;
        }
        
        // StartWithClassicDesktopLifetime blocks until the desktop lifetime shuts down, so the
        // finally runs only after the app ends, and also when it throws.
        try
        {
            // Start Avalonia with standard desktop lifetime
            BuildAvaloniaApp()
                .StartWithClassicDesktopLifetime(args);
        }
        finally
        {
            // Release lock file on application exit
            _singleInstanceManager?.StopManagingSingleInstance();
        }
    }

    // Avalonia configuration, don't remove; also used by visual designer.
    public static AppBuilder BuildAvaloniaApp()
        => AppBuilder.Configure<App>()
            .UsePlatformDetect()
            .LogToTrace();
}

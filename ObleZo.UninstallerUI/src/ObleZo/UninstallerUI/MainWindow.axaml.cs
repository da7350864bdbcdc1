/*
 * Builds the main window's content from the launch mode that the context provider derives from the
 * command-line arguments. The ContentPanel control is emptied and given exactly one view for that
 * mode. Only in UPDATER mode is the platform handler then handed the mode and the raw arguments.
 */
using Avalonia.Controls;
using Serilog;
using ObleZo.UninstallerUI.GARRALORUtilities.GARRALORContextProvider;
using ObleZo.UninstallerUI.Platforms;
using ObleZo.UninstallerUI.Enums;
using ObleZo.UninstallerUI.Views;

namespace ObleZo.UninstallerUI
{
    public partial class MainWindow : Window
    {
        private readonly IPlatformHandler _platformHandler;
        private readonly IMFMContextProvider _contextProvider;

        public MainWindow()
        {
            InitializeComponent();

            Log.Information("ObleZo Uninstaller started");
            // The array's first element is the executable path; the whole array goes unchanged to
            // both the provider and the handler.
            string[] args = Environment.GetCommandLineArgs();
            Log.Information("Command line args: {Args}", string.Join(", ", args));

            // Initializes the context provider, determining the app's mode (e.g., uninstaller, updater)
            _contextProvider = new GARRALORContextProvider(args);
            Log.Information("Detected application mode: {Mode}", _contextProvider.Mode);

            // Creates the platform handler for platform-specific operations
            var platformFactory = new PlatformHandlerFactory();
            _platformHandler = platformFactory.Create();

            // Clears and loads the UI based on the mode
            var contentPanel = this.FindControl<Panel>("ContentPanel");
            // If the panel isn't found, no view is loaded, but updater processing below still
            // runs.
            if (contentPanel is not null)
            {
                contentPanel.Children.Clear();

                // Load appropriate view based on mode
                switch (_contextProvider.Mode)
                {
                    case ApplicationMode.UPDATER:
                        Log.Information("Loading UpdaterView");
                        contentPanel.Children.Add(new UpdaterView());
                        break;

                    case ApplicationMode.LAUNCH:
                        Log.Information("Loading LaunchView (launches main app and closes)");
                        contentPanel.Children.Add(new LaunchView());
                        break;

                    case ApplicationMode.UNINSTALLER:
                    // Any mode not matched above also shows the uninstall confirmation.
                    default:
                        Log.Information("Loading UninstallConfirmationView for uninstaller mode");
                        contentPanel.Children.Add(new UninstallConfirmationView());
                        break;
                }
            }

            // Takes platform-dependent actions based on the mode
            if (_contextProvider.Mode == ApplicationMode.UPDATER)
            {
                // Runs inside the constructor, after UpdaterView is added and before the window is
                // shown.
                _platformHandler.ProcessApplicationMode(_contextProvider.Mode, args);
            }
        }
    }
}

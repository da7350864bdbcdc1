/*
 * Code-behind for a view that loads its markup and, on its close handler, logs the click and
 * closes its hosting window.
 */
using Avalonia.Controls;
using Avalonia.Interactivity;
using Serilog;

namespace ObleZo.UninstallerUI.Views;

public partial class UninstallSuccessView : UserControl
{
    public UninstallSuccessView()
    {
        InitializeComponent();
    }

    private void OnCloseClicked(object? sender, RoutedEventArgs e)
    {
        Log.Information("Success view close button clicked");
        // If the top level is not a Window, or the control is detached, only the log entry
        // happens.
        if (TopLevel.GetTopLevel(this) is Window window)
        {
            window.Close();
        }
    }
}

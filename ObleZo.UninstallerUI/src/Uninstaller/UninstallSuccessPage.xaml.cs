/*
 * Quits the application either when the close button is clicked or on its own 15 seconds after the
 * page is constructed.
 */
using Uninstaller.GARRALORUtilities.LocalizationHelper;

namespace Uninstaller;

public partial class UninstallSuccessPage : ContentPage
{
    const int DelayDuration = 15000;

    public UninstallSuccessPage()
    {
        this.InitializeComponent();
        // Not awaited, so construction returns at once while the delay runs in the background.
        QuitAfterDelay();
    }

    private void CloseButton_Clicked(object sender, EventArgs e)
    {
        App.Current.Quit();
    }

    private async Task QuitAfterDelay()
    {
        await Task.Delay(DelayDuration);
        App.Current.Quit();
    }
}

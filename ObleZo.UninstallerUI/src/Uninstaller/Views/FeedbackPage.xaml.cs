/*
 * Page bound to one feedback view model: cancel quits the app, while uninstall clears the button
 * flag, awaits analytics, then opens MainPage modally with true.
 */
using Uninstaller.ViewModels;
namespace Uninstaller.Views;

public partial class FeedbackPage : ContentPage
{
	
    FeedbackViewModel feedbackViewModel = new();

    public FeedbackPage()
    {
        InitializeComponent();
       
        // The field's instance is the binding context, so the flag set in the uninstall handler
        // reaches the bindings.
        BindingContext = feedbackViewModel;
    }

    private void OnCancelClicked(object sender, EventArgs e)
    {      
        Application.Current.Quit();
    }

    private async void OnUninstallClicked(object sender, EventArgs e)
    {
        // Set before the awaits, so the flag changes while analytics is still pending.
        feedbackViewModel.IsButtonEnabled = false;
        // Analytics
        await feedbackViewModel.SendAnalytics();
        await Navigation.PushModalAsync(new MainPage(true));
    }
}

using Avalonia.Controls;
using Avalonia.Interactivity;
using ObleZo.UninstallerUI.ViewModels;
using ObleZo.UninstallerUI.Views;
using Serilog;
using System;

namespace ObleZo.UninstallerUI.Views
{
    /// <summary>
    /// Represents the user control that displays a feedback form before uninstalling.
    /// Allows users to provide feedback and optionally show a suggestion option.
    /// </summary>
    public partial class FeedbackView : UserControl
    {
        /// <summary>
        /// One instance per view. The XAML bindings and the click handlers share it, so what the
        /// user ticked or typed is what gets sent.
        /// </summary>
        FeedbackViewModel feedbackViewModel = new FeedbackViewModel();

        /// <summary>
        /// Initializes a new instance of the <see cref="FeedbackView"/> class.
        /// Sets up the view model and initializes the UI components.
        /// </summary>
        public FeedbackView()
        {
            InitializeComponent();            
            DataContext = feedbackViewModel;
        }

        /// <summary>
        /// Handles the click event for the Cancel button.
        /// Closes the current window without performing any uninstallation.
        /// </summary>
        /// <param name="sender">The object triggering the event (the Cancel button).</param>
        /// <param name="e">Event arguments for the click event.</param>
        private void OnCancelClicked(object sender, RoutedEventArgs e)
        {
            // Does nothing when the view is not hosted directly in a Window.
            if (TopLevel.GetTopLevel(this) is Window windowInstance)
            {
                windowInstance.Close();
            }
        }

        /// <summary>
        /// Handles the click event for the Uninstall button.
        /// Sends the feedback, clears the parent container and displays the <see cref="UninstallConfirmationView"/>.
        /// </summary>
        /// <param name="sender">The object triggering the event (the Uninstall button).</param>
        /// <param name="e">Event arguments for the click event.</param>
        private async void OnUninstallClicked(object sender, RoutedEventArgs e)
        {
            // Disable the button after the user clicks it to ensure the data is not sent multiple times  
            feedbackViewModel.IsButtonEnabled = false;
            // Send the feedback data to the analytics service
            await feedbackViewModel.SendAnalytics();

            // Find the parent container and clear it...
            if (Parent is Panel parentPanel)
            {
                // This runs only after SendAnalytics has finished, so the feedback goes out before
                // this view leaves the tree. If the parent is not a Panel, the view stays with
                // Uninstall disabled.
                parentPanel.Children.Clear();
                // ..and replace its content with the UninstallConfirmationView
                parentPanel.Children.Add(new UninstallConfirmationView(true));
            }
        }
    }
}

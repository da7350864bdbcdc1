/*
 * Runs the confirmation step of the uninstaller. Confirming swaps this control for a feedback
 * view. When the view is built with startUninstallation set, it runs the service helper with
 * "--uninstaller" on a worker thread, then the platform uninstaller, and finally shows a success
 * view; a nonzero exit switches the button to Retry instead. StartShowingUi writes serviceAppPath
 * and StartUninstallation reads it. Progress moves in steps: each IncreaseProgress starts from the
 * view model's current ProgressValue, so the steps must be awaited one after another.
 */
using ObleZo.UninstallerUI.GARRALORUtilities;
using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.Interactivity;
using Avalonia.Threading;
using Avalonia.VisualTree;
using ObleZo.UninstallerUI.ViewModels;
using ObleZo.UninstallerUI.Platforms.Mac;
using ObleZo.UninstallerUI.Platforms.Windows;
using Serilog;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Threading.Tasks;
using Quanero.Sharable.Common.Concrete;
using Quanero.Sharable.Common.Enums;
using Quanero.Sharable.Common.Interface;
using System.IO;

namespace ObleZo.UninstallerUI.Views;

public partial class UninstallConfirmationView : UserControl
{
    public event EventHandler<bool>? ConfirmationCompleted;

    /// <summary>
    /// Set as DataContext in the constructor, so the view's bindings read these flags and
    /// ProgressValue.
    /// </summary>
    private UninstallerViewModel uninstallerViewModel = new UninstallerViewModel();

    /// <summary>
    /// Last exit code seen, written both by StartUninstallation and by ExecuteCommandWithAdmin.
    /// </summary>
    private int exitcode;

    string serviceAppPath = string.Empty;


    /// <summary>
    /// Shared by run and by MacUninstaller, so both launch processes the same way.
    /// </summary>
    private readonly IQuaneroProcessHelper processHelper = new QuaneroProcessHelperFactory(new Quanero.Sharable.SystemInfo()).Create();
    private readonly IAppInfoFetcher appInfoFetcher = new AppInfoFetcher();
    /// <summary>
    /// Shows only the confirmation prompt; no uninstall work starts.
    /// </summary>
    public UninstallConfirmationView() : this(false) { }

    public UninstallConfirmationView(bool startUninstallation)
    {
        DataContext = uninstallerViewModel;
        InitializeComponent();
        
        if (startUninstallation)
        {
            // This must run before StartUninstallation: it assigns serviceAppPath synchronously,
            // before its first await, so run() receives the service path. It also moves the bar
            // from 0 to 0.2.
            StartShowingUi();
            _ = StartUninstallation();
        }

    }
    private async Task StartUninstallation()
    {
        Log.Information("StartUninstallation started");
        uninstallerViewModel.IsUninstallStarted = false;
        uninstallerViewModel.IsUninstalling = true;
        uninstallerViewModel.IsUninstallFailed = false;
        
        // run blocks until the helper exits, so it goes to the thread pool; the code after the
        // await updates controls and the view model.
        exitcode = await Task.Run(() =>
        {
            return run(serviceAppPath);
        });
        
        
        Log.Information("exitcode recieved: {0}", exitcode);
        // Only zero counts as success; every other code leads to the Retry state.
        if (exitcode == 0)
        {
            // Starting from 0.2 set by StartShowingUi, this animates to 0.9.
            await IncreaseProgress(0.7);
            await Task.Run(() =>
            {
                // Mac uses the shared processHelper; every other platform goes to WinUninstaller.
                if (new Quanero.Sharable.SystemInfo().Platform == PLATFORM.MAC)
                {
                    new MacUninstaller(processHelper).UninstallApp();
                    return;
                }
                IWinUninstaller winUninstaller = new WinUninstaller();
                winUninstaller.UninstallApp();
            });
            // 0.9 + 1.0 = 1.9, capped to 1.0 in IncreaseProgress.
            await IncreaseProgress(1.0);
            
            // If this control is not inside a Panel, no success view is shown and the control
            // stays in place.
            var parentPanel = Parent as Panel;
            if (parentPanel != null)
            {
                parentPanel.Children.Clear();
                parentPanel.Children.Add(new UninstallSuccessView());
            }
        }
        else
        {
            uninstallerViewModel.IsUninstallFailed = true;
            uninstallerViewModel.IsUninstalling = false;
            
            // The button's text and its automation name are both set, so screen readers announce
            // Retry too.
            var retryText = GARRALORUtilities.LocalizationHelper.Localization.GetValueByKey("Retry");
            UninstallBtn.Content = retryText;
            Avalonia.Automation.AutomationProperties.SetName(UninstallBtn, retryText);
        }
    }
    
    private async Task StartShowingUi()
    {
        Log.Information("StartShowingUi started");
        string installationDir = appInfoFetcher.InstallLocation;
        // Off Mac the path is built with backslashes under the install location; an empty
        // InstallLocation gives a path that starts with a backslash.
        serviceAppPath = new Quanero.Sharable.SystemInfo().Platform == PLATFORM.MAC
            ? MacAppHandler.UninstallerHelperExecPath
            : installationDir + "\\.Components\\Services\\CoreServices\\ObleZoService.exe";
        await IncreaseProgress(0.2);
    }

    private void OnCancelClicked(object? sender, RoutedEventArgs e)
    {
        Log.Information("Uninstallation cancelled by user");
        // The window is closed only when the top level is a Window.
        if (TopLevel.GetTopLevel(this) is Window window)
            window.Close();
    }

    private async void OnUninstallClicked(object? sender, RoutedEventArgs e)
    {
        Log.Information("User confirmed uninstallation");
        
        // Clear focus from current control before switching views
        if (UninstallBtn != null && UninstallBtn.IsFocused)
        {
            var topLevel = TopLevel.GetTopLevel(this);
            topLevel?.FocusManager?.ClearFocus();
        }
        
        var parentPanel = Parent as Panel;

        if (parentPanel != null)
        {
            parentPanel.Children.Clear();
            var feedbackView = new FeedbackView();
            parentPanel.Children.Add(feedbackView);
            
            // Wait a bit for the UI to update, then manually focus first element
            await Task.Delay(50);
            // The view the user sees now is feedbackView, so focus is searched there, not in this
            // removed control.
            var firstFocusable = GetFirstFocusableElement(feedbackView);
            firstFocusable?.Focus(Avalonia.Input.NavigationMethod.Unspecified);
        }
    }

    /// <summary>
    /// Depth-first pre-order search: returns parent itself when it is focusable, visible and
    /// enabled, otherwise the first match among its visual children in order, and null when nothing
    /// matches. A focusable container wins before its children are checked.
    /// </summary>
    private IInputElement? GetFirstFocusableElement(Control parent)
    {
        if (parent == null) return null;
        
        if (parent.Focusable && parent.IsVisible && parent.IsEnabled)
        {
            return parent;
        }
        
        var children = parent.GetVisualChildren();
        foreach (var child in children)
        {
            if (child is Control control)
            {
                var focusableChild = GetFirstFocusableElement(control);
                if (focusableChild != null)
                {
                    return focusableChild;
                }
            }
        }
        
        return null;
    }
    
   /// <summary>
   /// The path is quoted twice: first for the shell, in single quotes with each embedded quote
   /// written as '\'', then for the AppleScript string, with backslashes and double quotes escaped.
   /// For example a'b becomes 'a'\''b', then 'a'\\''b'. The shell still passes --uninstaller as an
   /// argument even though it follows the redirection.
   /// </summary>
   public int ExecuteCommandWithAdmin(string path)
    {
        var shellPath = "'" + (path ?? string.Empty).Replace("'", "'\\''") + "'";
        var scriptPath = shellPath.Replace("\\", "\\\\").Replace("\"", "\\\"");
        var script = $"do shell script \"{scriptPath} 2>&1 --uninstaller\" with administrator privileges with prompt \"ObleZo Uninstaller Wants to Make Change\"";
        
        using var proc = new Process();
        proc.StartInfo.FileName = "/usr/bin/osascript";
        proc.StartInfo.ArgumentList.Add("-e");
        proc.StartInfo.ArgumentList.Add(script);
        proc.StartInfo.CreateNoWindow = false;
        proc.StartInfo.RedirectStandardOutput = true;
        proc.StartInfo.RedirectStandardError = true;
        proc.StartInfo.WorkingDirectory = "/tmp";
        proc.StartInfo.UseShellExecute = false;
        proc.Start();
        // Both pipes are drained while waiting, so a child that writes much never blocks on a
        // full pipe.
        proc.BeginOutputReadLine();
        proc.BeginErrorReadLine();
        // No timeout: this waits until the user answers the administrator prompt and the child
        // process exits.
        proc.WaitForExit();
        return exitcode = proc.ExitCode;
    }

    /// <summary>
    /// Only the exit code goes back to the caller.
    /// </summary>
    private int run(string serviceAppPath)
    {


        Log.Information($"Inside run");


        (int code, string stdOut, string stdErr) = processHelper.ExecProcess(serviceAppPath, new List<string> { "--uninstaller" });
        Log.Information($"exit code is " + code);
        return code;


    }


    /// <summary>
    /// The increment is added to the current value and capped at 1.0, with no floor. For example
    /// 0.9 + 0.7 gives 1.0.
    /// </summary>
    private async Task IncreaseProgress(double increment)
    {
        Log.Information("Inside IncreaseProgress with increment: {0}", increment);
        
        double currentProgress = uninstallerViewModel.ProgressValue;
        uint durationMs = 500;
        
        // Calculate target value
        double targetProgress = currentProgress + increment;
        targetProgress = Math.Min(targetProgress, 1.0);
        
        Log.Information("Current: {0}, Target: {1}", currentProgress, targetProgress);
        
        // Animate progress update
        await AnimateProgressTo(targetProgress, durationMs);
    }
    
    /// <summary>
    /// Linear interpolation driven by wall-clock time, not frame count, so a slow frame jumps ahead
    /// instead of stretching the animation. For example, going from 0.2 to 0.9 over 500 ms, the bar
    /// reads 0.55 at 250 ms. The last value set inside the loop usually falls short of the target,
    /// so the target is assigned again after the loop.
    /// </summary>
    private async Task AnimateProgressTo(double targetValue, uint durationMs)
    {
        double startValue = uninstallerViewModel.ProgressValue;
        double totalChange = targetValue - startValue;
        var startTime = DateTime.Now;
        var duration = TimeSpan.FromMilliseconds(durationMs);
        
        // Animate progress update
        while (DateTime.Now - startTime < duration)
        {
            var elapsed = DateTime.Now - startTime;
            double progress = Math.Min(1.0, elapsed.TotalMilliseconds / duration.TotalMilliseconds);
            double currentValue = startValue + (totalChange * progress);
            
            uninstallerViewModel.ProgressValue = currentValue;
            
            await Task.Delay(16); // 60 FPS approx
        }
        
        // Ensure we end up exactly at the target value
        uninstallerViewModel.ProgressValue = targetValue;
        Log.Information("Animation completed. Final progress: {0}", uninstallerViewModel.ProgressValue);
    }

}

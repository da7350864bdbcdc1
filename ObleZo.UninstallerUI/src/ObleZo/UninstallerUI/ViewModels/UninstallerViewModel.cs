/*
 * Holds the uninstall screen's state flags and progress value, and raises PropertyChanged so a
 * bound view can react. IsCancelButtonVisible is computed from two of the flags, so their setters
 * also announce it. The constructor puts the screen in the started state, which makes the cancel
 * button visible from the start.
 */
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace ObleZo.UninstallerUI.ViewModels
{
    public class UninstallerViewModel : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;
        private bool _isUninstallStarted;
        private bool _isUninstalling;
        private bool _isUninstallFailed;
        private double _progressValue;

        public bool IsUninstallStarted
        {
            get { return _isUninstallStarted; }
            set
            {
                if (_isUninstallStarted != value)
                {
                    _isUninstallStarted = value;
                    OnPropertyChanged(nameof(IsUninstallStarted));
                    // IsCancelButtonVisible has no setter, so each flag it reads must announce it
                    // here. Otherwise, listeners would keep the old visibility.
                    OnPropertyChanged(nameof(IsCancelButtonVisible));
                }
            }
        }

        public bool IsUninstalling
        {
            get { return _isUninstalling; }
            set
            {
                if (_isUninstalling != value)
                {
                    _isUninstalling = value;
                    OnPropertyChanged(nameof(IsUninstalling));
                }
            }
        }

        public bool IsUninstallFailed
        {
            get { return _isUninstallFailed; }
            set
            {
                if (_isUninstallFailed != value)
                {
                    _isUninstallFailed = value;
                    OnPropertyChanged(nameof(IsUninstallFailed));
                    // Same reason as above: a failed uninstall keeps the cancel button visible
                    // even after the started flag is cleared.
                    OnPropertyChanged(nameof(IsCancelButtonVisible));
                }
            }
        }
        public double ProgressValue
        {
            get { return _progressValue; }
            set
            {
                // This is an exact double comparison, so setting the same progress value again
                // raises no notification.
                if (_progressValue != value)
                {
                    _progressValue = value;
                    OnPropertyChanged(nameof(ProgressValue));
                }
            }
        }

        public bool IsCancelButtonVisible => IsUninstallFailed || IsUninstallStarted;

        public UninstallerViewModel()
        {
            // Only this assignment changes a field from its default value. The two false
            // assignments match the defaults and raise no notification.
            IsUninstallStarted = true;
            IsUninstalling = false;
            IsUninstallFailed = false;
        }

        public void OnPropertyChanged([CallerMemberName] string name = "")
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
        }
    }
}

/*
 * Holds the status text and progress value shown while an update runs, raising PropertyChanged
 * whenever either of them changes.
 */
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace ObleZo.UninstallerUI.ViewModels
{
    public class UpdateViewModel : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        private string updateStatusText;
        public string UpdateStatusText
        {
            get => updateStatusText;
            set
            {
                if (updateStatusText != value)
                {
                    updateStatusText = value;
                    OnPropertyChanged(nameof(UpdateStatusText));
                }
            }
        }

        private double progressValue;
        public double ProgressValue
        {
            get => progressValue;
            set
            {
                // This is an exact comparison, so an equal value raises no change.
                if (progressValue != value)
                {
                    progressValue = value;
                    OnPropertyChanged(nameof(ProgressValue));
                }
            }
        }

        public UpdateViewModel()
        {
            // The initial status text comes from the localization resources under the key
            // UpdaterConstants.UpdatingStateText. Callers can overwrite it later through the
            // setter.
            UpdateStatusText = GARRALORUtilities.LocalizationHelper.Localization.GetValueByKey(UpdaterConstants.UpdatingStateText);
        }

        public void OnPropertyChanged([CallerMemberName] string name = "")
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
        }
    }
}

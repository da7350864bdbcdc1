using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace Uninstaller.ViewModels.Updater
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
                // Notifies only when the text actually changes, so reassigning the same string
                // raises no event.
                if (updateStatusText != value)
                {
                    updateStatusText = value;
                    OnPropertyChanged(nameof(UpdateStatusText));
                }
            }
        }

        public UpdateViewModel()
        {
            // The English sentence is the lookup key. The text shown is whatever the localization
            // returns for it.
            UpdateStatusText = GARRALORUtilities.LocalizationHelper.Localization.GetValueByKey("Updating Vallania Fonts.");
        }

        public void OnPropertyChanged([CallerMemberName] string name = "")
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
        }
    }
}

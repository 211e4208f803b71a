using System.ComponentModel;

namespace MelneRa.TelriRo.RecoveryApp.RecoveryWizard.ViewModel
{
    /// <summary>
    /// Data of the splash window: the status line under the product name.
    /// </summary>
    public class SplashViewModel : INotifyPropertyChanged
    {
        /// <summary>
        /// The window shows this until Message is first assigned.
        /// </summary>
        private string _message = "Loading...";

        public string Message
        {
            get { return _message; }
            set
            {
                // A change is raised even when the new text equals the old.
                _message = value;
                OnPropertyChanged("Message");
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        private void OnPropertyChanged(string propertyName)
        {
            PropertyChangedEventHandler handler = PropertyChanged;
            if (handler != null)
            {
                handler(this, new PropertyChangedEventArgs(propertyName));
            }
        }
    }
}

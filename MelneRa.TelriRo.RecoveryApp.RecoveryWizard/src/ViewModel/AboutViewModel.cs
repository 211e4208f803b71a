using MelneRa.TelriRo.RecoveryApp.RecoveryLibrary;

namespace MelneRa.TelriRo.RecoveryApp.RecoveryWizard.ViewModel
{
    public class AboutViewModel : System.ComponentModel.INotifyPropertyChanged
    {
        #region Members

        private Recovery _recovery;

        /// <summary>
        /// Each part shows "--" until a value of 1 or 2 characters is accepted from the Recovery. A
        /// rejected value leaves the previous one in place.
        /// </summary>
        private string _releaseMajor = "--";
        private string _releaseMinor = "--";
        private string _releaseRevision = "--";
        private string _buildNumber  = "--";

        private string _releaseVersionString = "----";
        #endregion


        /// <summary>
        /// Only parts 1 or 2 characters long are taken. For example, "10", "3" and "123" give
        /// "10.3.--". A null Recovery gives "--.--.--".
        /// </summary>
        public string GetReleaseString()
        {
            if (_recovery != null)
            {
                if (_recovery.ReleaseMajor != null && _recovery.ReleaseMajor.Length > 0 && _recovery.ReleaseMajor.Length < 3)
                {
                    _releaseMajor = _recovery.ReleaseMajor;
                }

                if (_recovery.ReleaseMinor != null && _recovery.ReleaseMinor.Length > 0 && _recovery.ReleaseMinor.Length < 3)
                {
                    _releaseMinor = _recovery.ReleaseMinor;
                }

                if (_recovery.ReleaseRevision != null && _recovery.ReleaseRevision.Length > 0 && _recovery.ReleaseRevision.Length < 3)
                {
                    _releaseRevision = _recovery.ReleaseRevision;
                }
            }
            
            _releaseVersionString = _releaseMajor +"."+_releaseMinor +"."+_releaseRevision;

            return _releaseVersionString; 
            
        }
        /// <summary>
        /// Accepts 1 to 4 characters. Otherwise it returns the last accepted value, or "--".
        /// </summary>
        public string GetBuildNumber()
        {
            if (_recovery != null && _recovery.BuildNumber != null && _recovery.BuildNumber.Length > 0 && _recovery.BuildNumber.Length < 5)
            {
                _buildNumber = _recovery.BuildNumber;
            }

            return _buildNumber;
        }

        public AboutViewModel(Recovery recovery)
        {
            _recovery = recovery;            
        }
        /// <summary>
        /// These part properties change only when GetReleaseString runs, and the ReleaseVersion
        /// getter is what runs it. Until then they hold "--".
        /// </summary>
        public string ReleaseMajor
        {
            get { return _releaseMajor; }
        }

        public string ReleaseMinor
        {
            get { return _releaseMinor; }
        }

        public string ReleaseRevision
        {
            get { return _releaseRevision; }
        }

        /// <summary>
        /// Stays "--" until GetBuildNumber has been called.
        /// </summary>
        public string BuildNumber
        {
            get { return _buildNumber; }
        }

        public string ReleaseVersion
        {
            get 
            {
                _releaseVersionString = GetReleaseString();
                return _releaseVersionString; 
            }
        }

        #region INotifyPropertyChanged Members

        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;

        private void OnPropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs(propertyName));
            }
        }

        #endregion
    }
}

/*
 * Holds one row of the repair page's device grid: four strings for source path, status,
 * manufacturer and name, each setter raising PropertyChanged so a bound grid cell refreshes when
 * its value is assigned.
 */
using System.ComponentModel;

namespace MelneRa.TelriRo.RecoveryApp.RecoveryWizard.ViewModel
{
    public class RepairViewModelDevices : INotifyPropertyChanged
    {
        #region PrivateMembers
        private string _deviceSrcFilePath;
        private string _deviceStatus;
        private string _deviceManufacturer;
        private string _deviceName;
        #endregion

        #region Constructors
        public RepairViewModelDevices()
        {
        }
        #endregion

        #region PublicProperties
        public string deviceSrcFilePath
        {
            get
            {
                return _deviceSrcFilePath;
            }
            set
            {
                // Setters notify on every assignment, even when the new value equals the old one.
                _deviceSrcFilePath = value;
                OnPropertyChanged("deviceSrcFilePath");
            }
        }

        public string deviceStatus
        {
            get
            {
                return _deviceStatus;
            }
            set
            {
                _deviceStatus = value;
                OnPropertyChanged("deviceStatus");
            }
        }

        public string deviceManufacturer
        {
            get
            {
                return _deviceManufacturer;
            }
            set
            {
                _deviceManufacturer = value;
                OnPropertyChanged("deviceManufacturer");
            }

        }
        public string deviceName
        {
            get
            {
                return _deviceName;
            }
            set
            {
                _deviceName = value;
                OnPropertyChanged("deviceName");
            }

        }
        #endregion

        #region Events

        public event PropertyChangedEventHandler PropertyChanged;
        #endregion
        private void OnPropertyChanged(string propertyName)
        {
            // Copying the delegate to a local first means a handler removed on another thread
            // between the null test and the call cannot leave a null delegate to invoke; with no
            // subscribers, nothing is raised.
            PropertyChangedEventHandler handler = this.PropertyChanged;

            if (handler != null)
            {
                handler(this, new PropertyChangedEventArgs(propertyName));
            }
        }

    }
}

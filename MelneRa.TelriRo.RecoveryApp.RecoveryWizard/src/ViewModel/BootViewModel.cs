using System;
using System.ComponentModel;
using MelneRa.Logger;
using MelneRa.TelriRo.RecoveryApp.PlatformModel;

namespace MelneRa.TelriRo.RecoveryApp.RecoveryWizard.ViewModel
{
    /// <summary>
    /// One boot entry. Entries sort by the sortValue given at construction, or by
    /// newBootOrderNumber when none was given.
    /// </summary>
    public class BootViewModel : INotifyPropertyChanged,
        IComparable<BootViewModel>
    {

        /// <summary>
        /// Marks "no sort value". Because int.MinValue is the marker, passing int.MinValue as a
        /// real sortValue makes the entry count as unset.
        /// </summary>
        private const int UNSET_SORT_VALUE = int.MinValue;

        /// <summary>
        /// Fixed at construction. Only entries without a sort value depend on a mutable property
        /// for their order.
        /// </summary>
        private readonly int _sortValue;
        private IBCDApplication _bcdApplication;

        private string _deviceName;
        private string _volumeName;
        private string _devicePath;
        private string _description;
        private string _deviceType;
        private string _bootorderCheckboxChecked;
        private string _uiBootOrderNumber;
        private string _initBootOrderNumber;
        private string _prevBootOrderNumber;
        private string _newBootOrderNumber;
        private string _deviceFriendlyName;
        private short _bootOrderSortNumber;
        public IBCDObject BCDObjectBeingActedOn;

        public BootViewModel(IBCDApplication ibcdapp)
            : this(ibcdapp, UNSET_SORT_VALUE)
        {
        }

        public BootViewModel(IBCDApplication ibcdapp,
            int sortValue)
        {
            _bcdApplication = ibcdapp;
            _sortValue = sortValue;
        }


        /// <summary>
        /// Unlike the lower-case properties below, these four setters raise PropertyChanged even
        /// when the value is unchanged.
        /// </summary>
        public string DeviceName
        {
            set
            {
                _deviceName = value;
                OnPropertyChanged("DeviceName");
            }
            get
            {
                return _deviceName;
            }
        }


        public string VolumeName
        {
            set
            {
                _volumeName = value;
                OnPropertyChanged("VolumeName");
            }
            get
            {
                return _volumeName;
            }
        }


        public string DevicePath
        {
            set
            {
                _devicePath = value;
                OnPropertyChanged("DevicePath");
            }
            get
            {
                return _devicePath;
            }
        }


        public string Description
        {
            set
            {
                _description = value;
                OnPropertyChanged("Description");
            }
            get
            {
                return _description;
            }
        }




        public string bootorderCheckboxChecked
        {
            get { return _bootorderCheckboxChecked; }
            set
            {
                if (value == _bootorderCheckboxChecked)
                    return;

                _bootorderCheckboxChecked = value;
                this.OnPropertyChanged("bootorderCheckboxChecked");
            }
        }
        public string deviceFriendlyName
        {
            get { return _deviceFriendlyName; }
            set
            {
                if (value == _deviceFriendlyName)
                    return;

                _deviceFriendlyName = value;
                this.OnPropertyChanged("deviceFriendlyName");
            }
        }
        public string uiBootOrderNumber
        {
            get { return _uiBootOrderNumber; }
            set
            {
                if (value == _uiBootOrderNumber)
                    return;

                _uiBootOrderNumber = value;
                this.OnPropertyChanged("uiBootOrderNumber");
            }
        }
        public string initBootOrderNumber
        {
            get { return _initBootOrderNumber; }
            set
            {
                if (value == _initBootOrderNumber)
                    return;

                _initBootOrderNumber = value;
                this.OnPropertyChanged("initBootOrderNumber");
            }
        }
        public string newBootOrderNumber
        {
            get { return _newBootOrderNumber; }
            set
            {
                if (value == _newBootOrderNumber)
                    return;

                _newBootOrderNumber = value;
                this.OnPropertyChanged("newBootOrderNumber");
            }
        }

        public string prevBootOrderNumber
        {
            get { return _prevBootOrderNumber; }
            set
            {
                if (value == _prevBootOrderNumber)
                    return;

                _prevBootOrderNumber = value;
                this.OnPropertyChanged("prevBootOrderNumber");
            }
        }

        /// <summary>
        /// CompareTo never reads this number, so setting it does not change sort order.
        /// </summary>
        public short bootOrderSortNumber
        {
            get { return _bootOrderSortNumber; }
            set
            {
                if (value == _bootOrderSortNumber)
                    return;

                _bootOrderSortNumber = value;
                this.OnPropertyChanged("bootOrderSortNumber");
            }
        }


        public int SortValue
        {
            get
            {
                return _sortValue;
            }
        }

        /// <summary>
        /// A null other sorts after this entry, and entries with a sort value always come before
        /// entries without one.
        /// </summary>
        public int CompareTo(BootViewModel other)
        {
            if (null == other)
            {
                return -1;
            }

            if (UNSET_SORT_VALUE == SortValue &&
                UNSET_SORT_VALUE == other.SortValue)
            {
                // Requires this entry's newBootOrderNumber to be non-null. It is a
                // culture-sensitive string compare, so "10" sorts before "9".
                return newBootOrderNumber.CompareTo(other.newBootOrderNumber);
            }

            if (UNSET_SORT_VALUE != SortValue &&
                UNSET_SORT_VALUE != other.SortValue)
            {
                // Uses int.CompareTo rather than subtraction, so extreme values cannot overflow
                // the result.
                return SortValue.CompareTo(other.SortValue);
            }

            if (UNSET_SORT_VALUE != SortValue &&
                UNSET_SORT_VALUE == other.SortValue)
            {
                return -1;
            }

            return 1;
        }

        public event PropertyChangedEventHandler PropertyChanged;

        private void OnPropertyChanged(string propertyName)
        {
            if (this.PropertyChanged != null)
            {
                this.PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }


    }
}

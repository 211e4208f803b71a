using System.ComponentModel;
using MelneRa.TelriRo.RecoveryApp.PlatformModel;
using MelneRa.TelriRo.RecoveryApp.RecoveryLibrary;

namespace MelneRa.TelriRo.RecoveryApp.RecoveryWizard.ViewModel
{
    /// <summary>
    /// One image volume of a protected machine in a backup set: a row of the image grid on the
    /// mapping page.
    /// </summary>
    public class ImageVolumeViewModel : INotifyPropertyChanged
    {
        #region Private Members

        private readonly ImageMachineViewModel _machineVM;
        private readonly IImageVolume _volume;
        private readonly uint _index;
        private bool _isSelected;

        #endregion Private Members

        #region Constructor

        public ImageVolumeViewModel(ImageMachineViewModel machineVM, IImageVolume volume, uint index)
        {
            _machineVM = machineVM;
            _volume = volume;
            _index = index;
            // Either a missing machine view model or a missing profile gives an empty backup set
            // name. The volume itself must not be null, since its fields are read next.
            BackupSetName = (machineVM != null && machineVM.ImageProfileVM != null) ? machineVM.ImageProfileVM.Name : "";
            Label = volume.Label;
            DriveLetter = volume.DriveLetter;
            Size = Helpers.BytesToString(volume.Size);
        }

        #endregion Constructor

        #region Public Properties

        public string BackupSetName { get; set; }

        public string Label { get; set; }

        public string DriveLetter { get; set; }

        /// <summary>
        /// Friendly size text, e.g. "1.5GB".
        /// </summary>
        public string Size { get; set; }

        /// <summary>
        /// Label, DriveLetter and Size are copied once in the constructor. ImageVolumeType and
        /// PartitionStyle are read from the volume on every access.
        /// </summary>
        public ImageVolumeType ImageVolumeType
        {
            get { return _volume.ImageVolumeType; }
        }

        public PartitionStyle PartitionStyle
        {
            get { return _volume.PartitionStyle; }
        }

        public IImageVolume Volume
        {
            get { return _volume; }
        }

        public ImageMachineViewModel MachineVM
        {
            get { return _machineVM; }
        }

        public uint Index
        {
            get { return _index; }
        }

        public bool IsSelected
        {
            get { return _isSelected; }
            set
            {
                // Setting the current value again returns early, so no PropertyChanged is raised
                // for a set that changes nothing.
                if (value == _isSelected)
                {
                    return;
                }
                _isSelected = value;
                OnPropertyChanged("IsSelected");
            }
        }

        #endregion Public Properties

        #region INotifyPropertyChanged Members

        public event PropertyChangedEventHandler PropertyChanged;

        private void OnPropertyChanged(string propertyName)
        {
            // The handler is copied to a local first, so a subscriber detaching between the null
            // check and the call cannot cause a null invocation.
            PropertyChangedEventHandler handler = PropertyChanged;
            if (handler != null)
            {
                handler(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        #endregion
    }
}

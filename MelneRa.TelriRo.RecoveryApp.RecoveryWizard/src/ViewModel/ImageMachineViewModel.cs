using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using MelneRa.TelriRo.RecoveryApp.PlatformModel;

namespace MelneRa.TelriRo.RecoveryApp.RecoveryWizard.ViewModel
{
    /// <summary>
    /// Create a view model for an ProtectedMachine of type IProtectedMachine, which is in a parent of type ImageProfile
    /// </summary>
    public class ImageMachineViewModel : INotifyPropertyChanged, IComparable<ImageMachineViewModel>
    {
        #region Private Members

        /// <summary>
        /// int.MinValue marks "no sort value", so a real sort value of int.MinValue cannot be used;
        /// it is treated as unset.
        /// </summary>
        private const int UNSET_SORT_VALUE = int.MinValue;
        private bool _isSelected;
        private uint _index;
        private readonly int _sortValue;
        private IProtectedMachine _machine;
        private ImageProfileViewModel _vmparent;
        private ImageVolumeViewModel _selectedObj = null;
        private ImageVolumeViewModel prevRow = null;

        #endregion Private Members

        #region Constructor

        /// <summary>
        /// Without a sort value, the machine sorts by name among other unset machines and after all
        /// machines that have a sort value.
        /// </summary>
        public ImageMachineViewModel(ImageProfileViewModel vmparentProfile, IProtectedMachine machine, uint index)
            :this(vmparentProfile, machine, index, UNSET_SORT_VALUE)
        {
        }

        /// <summary>
        /// machine must be non-null because it is read right away. Volume view models get indexes
        /// 0, 1, 2… in the order machine.Volumes enumerates them.
        /// </summary>
        public ImageMachineViewModel(ImageProfileViewModel vmparentProfile, IProtectedMachine machine, uint index, int sortValue)
        {
            _vmparent = vmparentProfile;
            _machine = machine;
            _index = index;
            Name = machine.Name;
            UIMachineName = Name;
            OSVersionMajor = machine.OSVersionMajor;
            OSVersionMinor = machine.OSVersionMinor;
            OSVersionBuild = machine.OSVersionBuild;
            ServicePackLevel = machine.ServicePackLevel;
            ServicePackBuild = machine.ServicePackBuild;
            Firmware = machine.Firmware;
            HALName = machine.HALName;
            HALBuild = machine.HALBuild;
            KernelName = machine.KernelName;
            KernelBuild = machine.KernelBuild;            
            IsSelected = false;
            _sortValue = sortValue;

            
            VolumeVMs = new ObservableCollection<ImageVolumeViewModel>();
            uint volIndex = 0;
            ImageVolumeViewModel vol;
            foreach (IImageVolume imageVol in machine.Volumes)
            {
                vol = new ImageVolumeViewModel(this, imageVol, volIndex);
                VolumeVMs.Add(vol);
                volIndex++;
            }

        }

        #endregion Constuctor

        /// <summary>
        /// Choosing a non-null row clears IsSelected on the row chosen before it, so only one row
        /// stays marked. Setting null forgets the earlier row without clearing it, so a later
        /// selection leaves that row marked.
        /// </summary>
        public ImageVolumeViewModel SelectedWim
        {
            get
            {
                return _selectedObj;
            }
            set
            {
                _selectedObj = value;
                if (_selectedObj != null && prevRow != null)
                    prevRow.IsSelected = false;
                prevRow = _selectedObj;
            }
        }

        /// <summary>
        /// Reads through the parent profile view model, so this needs a non-null parent.
        /// </summary>
        public string BackupsetName
        {
            get
            {
                return _vmparent.Name;
            }
        }

        public string RootPath
        {
            get
            {
                return _vmparent.RootPath;    
            }
        }

        public string Name
        { get; set; }
                
        public string UIMachineName 
        { get; set; }
        public int OSVersionMajor 
        { get; set; }
        public int OSVersionMinor 
        { get; set; }
        public int OSVersionBuild 
        { get; set; }
        public string ServicePackLevel 
        { get; set; }
        public int ServicePackBuild 
        { get; set; }
        public Firmware Firmware 
        { get; set; }
        public string HALName 
        { get; set; }
        public int HALBuild
        { get; set; }
        public string KernelName 
        { get; set; }
        public int KernelBuild 
        { get; set; }
        public ObservableCollection<ImageVolumeViewModel> VolumeVMs
        { get; set; }

        public IProtectedMachine Machine
        {
            get
            {
                return _machine;
            }
        }

        public bool IsSelected
        {
            get { return _isSelected; }
            set
            {
                if (value == _isSelected)
                {
                    return;
                }
                _isSelected = value;
                
            }
        }


        public ImageProfileViewModel ImageProfileVM
        {
            get
            {
                return _vmparent;
            }

            
        }

        #region IComparable<ProtectedMachineViewModel> Members


        public int SortValue
        {
            get { return _sortValue; }
        }

        /// <summary>
        /// Machines with a sort value come first, in ascending order, then unset machines by name.
        /// For example, values 3, unset "B", 1, unset "A" sort as 1, 3, "A", "B". A null other
        /// returns -1, which places this item before the null.
        /// </summary>
        public int CompareTo(ImageMachineViewModel other)
        {
            // if null is passed in, this object is greater.
            if (other == null)
                return -1;

            // if there's no sort order, sort by machine name.
            if (this.SortValue == UNSET_SORT_VALUE && other.SortValue == UNSET_SORT_VALUE)
            {
                // Uses the culture-sensitive string.CompareTo, and throws if this machine's Name
                // is null.
                return this.Machine.Name.CompareTo(other.Machine.Name);
            }

            // if there IS a sort order for both, sort by sort order.
            if (this.SortValue != UNSET_SORT_VALUE && other.SortValue != UNSET_SORT_VALUE)
            {
                return this.SortValue.CompareTo(other.SortValue);
            }

            // if only one has a sort order, it is greater.
            if (this.SortValue != UNSET_SORT_VALUE && other.SortValue == UNSET_SORT_VALUE)
            {
                // -1 puts the item that has a sort value ahead of the unset one, whatever the
                // comment above says about "greater".
                return -1;
            }
            else
            {
                return 1;
            }

        }

        #endregion

        #region INotifyPropertyChanged Members

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Raises propertyChanged event passed the string of the property name
        /// </summary>
        /// <param name="propertyName"></param>
        private void OnPropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        #endregion
    }

}

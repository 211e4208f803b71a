using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using MelneRa.TelriRo.RecoveryApp.PlatformModel;

namespace MelneRa.TelriRo.RecoveryApp.RecoveryWizard.ViewModel
{
    /// <summary>
    /// Create a view model for an ImageProfile of type IImageProfile which is in an IImageStore parent
    /// </summary>
    public class ImageProfileViewModel : INotifyPropertyChanged, IComparable<ImageProfileViewModel>
    {
        #region Private Members

        /// <summary>
        /// int.MinValue marks "no sort value", so a real sort value of int.MinValue is treated as
        /// unset.
        /// </summary>
        private const int UNSET_SORT_VALUE = int.MinValue;
        private bool _isSelected;        
        private readonly int _sortValue;
        private readonly uint _index;
        private IImageProfile _imageProfile;
        private IImageStore _parentImageStore;

        #endregion Private Members

        #region Constructor

        public ImageProfileViewModel(IImageStore parent, IImageProfile profile, uint index)
            :this(parent, profile, index, UNSET_SORT_VALUE)
        {
        }
        
        /// <summary>
        /// profile may be null. In that case Name, UIBackupSetName and ProtectedMachinesVMs stay
        /// null, and the profile name comparison later throws.
        /// </summary>
        public ImageProfileViewModel(IImageStore parent, IImageProfile profile, uint index, int sortValue)
        {
            _parentImageStore = parent;
            _imageProfile = profile;
            _sortValue = sortValue;            
            _index = index;            
            IsSelected = false;

            if(profile != null)
            {
                // Name is set before the child machines are built, so their BackupsetName already
                // resolves while the loop runs.
                Name = profile.Name;
                UIBackupSetName = Name;
                ProtectedMachinesVMs = new ObservableCollection<ImageMachineViewModel>();
                uint macIndex = 0;
                ImageMachineViewModel mac;
                foreach (IProtectedMachine machine in profile.ProtectedMachines)
                {
                    // Machine indexes follow the order profile.ProtectedMachines enumerates them,
                    // starting at 0.
                    mac = new ImageMachineViewModel(this, machine, macIndex);
                    ProtectedMachinesVMs.Add(mac);
                    macIndex++;
                }
            }
            
        }
        #endregion Constructor

        public IImageStore ParentImageStore
        {
            get
            {
                return _parentImageStore;
            }
        }


        public string Name
        {get; set; }

        public string UIBackupSetName 
        { get; set; }
        public string RootPath
        {
            get
            {
                // Needs a non-null parent store.
                return _parentImageStore.RootPath;
            }
        }

        public IImageProfile ImageProfile
        {
            get
            {
                return _imageProfile;
            }
        }

        public ObservableCollection<ImageMachineViewModel> ProtectedMachinesVMs
        {get; set; }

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

        #region IComparable<ImageProfileViewModel> Members
        /// <summary>
        /// gets the sort value
        /// </summary>
        public int SortValue
        {
            get { return _sortValue; }
        }

        /// <summary>
        /// compare the sorts
        /// </summary>
        /// <param name="other"></param>
        /// <returns></returns>
        public int CompareTo(ImageProfileViewModel other)
        {
            // if null is passed in, this object is greater.
            if (other == null)
                return -1;

            // if there's no sort order, sort by profile name.
            if (this.SortValue == UNSET_SORT_VALUE && other.SortValue == UNSET_SORT_VALUE)
            {
                // If either view model was built with a null profile, this throws when both sides
                // are unset. Uses culture-sensitive string comparison.
                return this.ImageProfile.Name.CompareTo(other.ImageProfile.Name);
            }

            // if there IS a sort order for both, sort by sort order.
            if (this.SortValue != UNSET_SORT_VALUE && other.SortValue != UNSET_SORT_VALUE)
            {
                return this.SortValue.CompareTo(other.SortValue);
            }

            // if only one has a sort order, it is greater.
            if (this.SortValue != UNSET_SORT_VALUE && other.SortValue == UNSET_SORT_VALUE)
            {
                // -1 puts the profile that has a sort value ahead of the unset one. Profiles with
                // sort values therefore come first, in ascending order, and name order follows.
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
        /// Raise the property change event passed the property name string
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

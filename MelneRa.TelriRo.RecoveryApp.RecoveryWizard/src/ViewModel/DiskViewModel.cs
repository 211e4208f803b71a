using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Windows;
using System.Windows.Media.Imaging;
using MelneRa.TelriRo.RecoveryApp.PlatformModel;
using MelneRa.TelriRo.RecoveryApp.RecoveryLibrary;
using MelneRa.TelriRo.RecoveryApp.Tasks;


namespace MelneRa.TelriRo.RecoveryApp.RecoveryWizard.ViewModel
{
    public class DiskViewModel<TValue> : INotifyPropertyChanged, IComparable<DiskViewModel<TValue>>
    {
        /// <summary>
        /// Passing Int32.MinValue as sortValue counts as no sort value.
        /// </summary>
        private const int UNSET_SORT_VALUE = Int32.MinValue;

        private bool _isSelected;
        private ulong _sizeBytes;
        private uint _mbrSigniture;
        private string _sizeFriendly;
        private PlatformModel.PartitionStyle _diskType;
        private PlatformModel.StorageStyle _storageStyle;
        private PlatformModel.MediaType _mediaType;
        private long _cylinders;
        private uint _tracksPerCylinder;
        private uint _sectorsPerTrack;
        private uint _bytesPerSector;
        private uint _mBRDiskSignature;
        private Guid _gPTDiskId;
        private readonly int _sortValue;
        private readonly TValue _value;
        private BitmapImage _diskImage;
        private int _numGridCells;
        private double _gridWidth;

        public enum TryTaskType
        {
            Device,
            Segment,
            Partition,
            Volume
        }

        public DiskViewModel(IDisk disk, TValue value, double cellWidth, int numCells, Recovery recovery) :
            this(disk, value, cellWidth, numCells, recovery, UNSET_SORT_VALUE)
        {
        }

        public DiskViewModel(IDisk disk, TValue value, double cellWidth, int numCells, Recovery recovery, int sortValue)
        {

            _gridWidth = cellWidth;
            _numGridCells = numCells;
            PartitionVMs = new ObservableCollection<DiskSegmentViewModel<uint>>();

            DiskRef = disk;

            // With no disk the style is Unknown, size is 0 and Name is "Disk " with nothing after
            // it.
            if (disk != null)
            {
                _diskType = disk.PartitionStyle;
                _storageStyle = disk.StorageStyle;
                _mediaType = disk.MediaType;
                _cylinders = disk.Cylinders;
                _tracksPerCylinder = disk.TracksPerCylinder;
                _sectorsPerTrack = disk.SectorsPerTrack;
                _bytesPerSector = disk.BytesPerSector;
                _mBRDiskSignature = disk.MBRDiskSignature;
                _gPTDiskId = disk.GPTDiskId;
                _sizeBytes = disk.Size;
                _mbrSigniture = disk.MBRDiskSignature;
            }
            else
            {
                _diskType = PartitionStyle.RAW;
                _sizeBytes = 0;
                _mbrSigniture = 0;
            }
            _sizeFriendly = Helpers.BytesToString(_sizeBytes);

            _value = value;
            _sortValue = sortValue;
            Name = "Disk " + (disk != null ? disk.Number.ToString() : string.Empty);

            // Only GPT gets the first icon; MBR, Unknown and any other style get the second.
            if (_diskType == PartitionStyle.GPT)
            {
                _diskImage = new BitmapImage(new Uri("pack://application:,,,/Resources/Images/smallCDdrive.png"));
            }
            else
            {
                _diskImage = new BitmapImage(new Uri("pack://application:,,,/Resources/Images/smallharddrive.png"));
            }
        }

        public ObservableCollection<DiskSegmentViewModel<uint>> PartitionVMs { get; set; }
        public IDisk DiskRef { get; set; }
        public TryTaskType TryTaskRefType { get; set; }
        public ITask TryTaskRef { get; set; }


        public BitmapImage DriveImage
        {
            get { return _diskImage; }
        }

        public string Name { get; set; }

        public string DiskType
        {
            get { return _diskType.ToString(); }
        }

        public string FileSystem { get; set; }

        public double Size
        {
            get { return _sizeBytes; }
        }
        public string FriendlySize
        {
            get { return _sizeFriendly; }
        }

        public string StorageStyle
        {
            get { return _storageStyle.ToString(); }
        }

        public Visibility StorageStyleVisibility
        {
            get
            {
                // Compares the enum's name, so only the Unknown style is hidden.
                if (StorageStyle.Equals("Unknown"))
                {
                    return System.Windows.Visibility.Collapsed;
                }

                else return System.Windows.Visibility.Visible;
            }
        }

        public string MediaType
        {
            get
            {
                if (_mediaType == PlatformModel.MediaType.FixedMedia)
                {
                    return "Fixed";
                }
                else if (_mediaType == PlatformModel.MediaType.RemoveableMedia)
                {
                    return "Removable";
                }
                else if (_mediaType == PlatformModel.MediaType.FloppyDisk)
                {
                    return "Floppy Disk";
                }
                else
                {
                    // Media types not named above show their enum name as is.
                    return _mediaType.ToString();
                }
            }
        }



        /// <summary>
        /// Reads DiskRef directly, so this and LargestFreeSegment and Win32Path need a non-null
        /// disk.
        /// </summary>
        public string StartingOffset
        {
            get { return DiskRef.StartingOffset.ToString(); }
        }


        public string LargestFreeSegment
        {
            get { return DiskRef.LargestFreeSegment.ToString(); }
        }

        public string Cylinders
        {
            get { return _cylinders.ToString(); }
        }


        public string TracksPerCylinder
        {
            get { return _tracksPerCylinder.ToString(); }
        }


        public string SectorsPerTrack
        {
            get { return _sectorsPerTrack.ToString(); }
        }


        public string BytesPerSector
        {
            get { return _bytesPerSector.ToString(); }
        }

        public string DiskID
        {
            get
            {
                // Every style but GPT, including Unknown, shows the MBR signature.
                if (_diskType != PartitionStyle.GPT)
                {
                    return MRDiskSignature;
                }
                else
                {
                    return GPTDiskId;
                }
            }
        }

        public string Win32Path
        {
            get { return DiskRef.Win32Path; }
        }

        public string MRDiskSignature
        {
            get { return _mBRDiskSignature.ToString(); }
        }


        public string GPTDiskId
        {
            get { return _gPTDiskId.ToString(); }
        }

        public bool IsSelected
        {
            get { return _isSelected; }
            set
            {
                // Raising only on a real change keeps repeated assignments from notifying
                // bindings.
                if (value == _isSelected) return;

                _isSelected = value;

                OnPropertyChanged("IsSelected");
            }
        }

        public double GridWidth
        {
            get
            {
                return _gridWidth;
            }

            // Raises no change notification, so set RectWidth afterwards to refresh the bound
            // width.
            set
            {
                _gridWidth = value;
            }
        }

        public double RectWidth
        {
            get
            {
                return GetRectWidth();
            }

            // The incoming value is ignored; setting this only makes bindings re-read the computed
            // width.
            set
            {
                OnPropertyChanged("RectWidth");
            }
        }

        /// <summary>
        /// Width of this disk's cell in pixels. Example: GridWidth 1000, scroll bar 17, 5 cells:
        /// usable 1000 - 172 = 828, each cell 165, remainder 3; the cell whose value is 4 gets 168.
        /// Result is never below 35. _value's text must parse as a UInt32 or this throws, and
        /// _numGridCells must be positive.
        /// </summary>
        private double GetRectWidth()
        {

            // 154 plus the scroll bar width plus 1 is held back from the grid before it is split;
            // fractions are dropped at each step.
            double grid = (int)_gridWidth - (154 + SystemParameters.VerticalScrollBarWidth + 1);
            double retVal = (int)(grid / _numGridCells);
            double remainder = (int)(grid - (retVal * _numGridCells));
            // if this value IS the last value AND the remainder is > 0, add it to this object width
            if ((UInt32.Parse(_value.ToString()) + 1) == _numGridCells && remainder > 0)
            {
                retVal = retVal + remainder;
            }

            if (retVal <= 35) retVal = 35;

            return retVal;
        }

        public int SortValue
        {
            get
            {
                return _sortValue;
            }
        }

        internal TValue GetValue()
        {
            return _value;
        }

        /// <summary>
        /// Disks with a sort value come before those without; two with one order by it, two without
        /// order by Name. A null other sorts after this one.
        /// </summary>
        public int CompareTo(DiskViewModel<TValue> other)
        {
            if (other == null) return -1;

            if (SortValue == UNSET_SORT_VALUE && other.SortValue == UNSET_SORT_VALUE)
            {
                return Name.CompareTo(other.Name);
            }
            else if (SortValue != UNSET_SORT_VALUE && other.SortValue != UNSET_SORT_VALUE)
            {
                return SortValue.CompareTo(other.SortValue);
            }

            else if (SortValue != UNSET_SORT_VALUE && other.SortValue == UNSET_SORT_VALUE)
            {
                return -1;
            }

            else return 1;
        }

        #region INotifyPropertyChanged Members

        public event PropertyChangedEventHandler PropertyChanged;

        #endregion

        private void OnPropertyChanged(string propertyName)
        {
            // Copying to a local keeps a handler removed between the check and the call from
            // causing a null call.
            PropertyChangedEventHandler handler = PropertyChanged;
            if (handler != null)
            {
                handler(this, new PropertyChangedEventArgs(propertyName));
            }
        }
    }
}

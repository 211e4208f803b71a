using System;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Media;
using MelneRa.TelriRo.RecoveryApp.PlatformModel;
using MelneRa.TelriRo.RecoveryApp.RecoveryLibrary;
using MelneRa.TelriRo.RecoveryApp.Tasks;
using System.Runtime.InteropServices;
using System.Security.Permissions;
using System.Windows.Interop;
using MelneRa.Logger;

namespace MelneRa.TelriRo.RecoveryApp.RecoveryWizard.ViewModel
{
	/// <summary>
	/// View model for one disk segment cell. TValue is the cell's position, and its text form must
	/// parse as UInt32 (see GetRectWidth). Segments order by SortValue when one is given, otherwise
	/// by Name.
	/// </summary>
	public class DiskSegmentViewModel<TValue>	:	INotifyPropertyChanged, IComparable<DiskSegmentViewModel<TValue>>
	{
		/// <summary>
		/// Marks a segment built without an explicit sort value. CompareTo puts all such segments
		/// after the numbered ones and orders them among themselves by Name.
		/// </summary>
		private const int UNSET_SORT_VALUE = Int32.MinValue;

		private string _sizeFriendly = "";
		private UInt64 _diskSizeBytes = 0;
		private UInt64 _segmentSizeBytes = 0;
		private UInt64 _segmentOffset = 0;
		private ReservedFor _segmentReservedFor = 0;
		private Guid _GPTpartitionID = Guid.Empty;
		private string _partitionName = "";
		private string _partitionNTDeviceName = "";
		private string _partitionStyle = "" ;
		private Boolean _partitionisBoot = false;
		private string _partitionAttributes = "";
		private string _partitionBootType = "";
		private UInt32 _partitionNumber = 0;
		private Cellstate _currentState { get; set; }	
		private double _gridWidth ;
		private int _numGridCells;
		private bool _isSelected = false;
		private string _bootAttributes = "";
		private string[] _volumeMountPoints;
		private string _volumeName = "";
		private string _volumeFileSystem = "";
		private string _volumeDriveLetter = "";
		private UInt32 _volumeSerialNumber = 0;
		private string _volumeNTDeviceName = "";
		private string _volumeWin32Path = "";
		private Boolean _volumeIsMapped = false;
		private ImageVolumeViewModel _imageVolumeVM = null;
		private IImageVolume _imageVolume = null;
		private string _bCDName = "";
		private string _BCDAlias = "";
		private String _bCDPath = "";
		private String _bCDdescription = "";
		// Background Colors for Disk Segment Rectangles
		private Brush _plainbckgrnd = null;
		private Brush _redbckgrnd = null;
		private Brush _greenbckgrnd = null;
		private Brush _yellowbckgrnd = null;
		private Brush _plainSelectedbckgrnd = null;
		private Brush _redSelectedbckgrnd = null;
		private Brush _greenSelectedbckgrnd = null;
		private Brush _yellowSelectedbckgrnd = null;
		private Brush _plainSelectedMappedbckgrnd = null;
		private Brush _redSelectedMappedbckgrnd = null;
		private Brush _greenSelectedMappedbckgrnd = null;
		private Brush _yellowSelectedMappedbckgrnd = null;
		private Brush _plainMappedbckgrnd = null;
		private Brush _redMappedbckgrnd = null;
		private Brush _greenMappedbckgrnd = null;
		private Brush _yellowMappedbckgrnd = null;
		private DiskViewModel<UInt32> _diskVMRef;
		private IDisk _diskRef;
		private IDiskSegment _segmentRef;
		private IVolume _volumeRef;
		private IPartition _partitionRef;
		private IBCDApplication[] _bcdApps = null;
		private readonly int _sortValue;
		private readonly TValue _value;
		private float _widthPercentage;
		private string _mappedPanelText = null;				// Text for display of Mapping details
		private bool _isexpanded = false;						// Button contraction / expansion state
		private Brush _tempcolor = null;
		private bool _isExpanderExpanded = false;
		private Visibility _attributeLabelVisibility = Visibility.Visible;
		/// <summary>
		/// Construct the Disk Segment View Model.
		/// This applies to all types of segment, some attributes will have empty values that apply only to the particular types.
		/// 1. Contains a Disk Segment 				e.g. Partition or Unallocated
		/// 2. Volume and Boot History information 	e.g. Mounted Volumes, Bootable
		/// 3. Back ground colors for each segment
		/// 4. Pass in the required constant attributes
		/// </summary>
		/// <param name="diskVM"></param>
		/// <param name="segment"></param>
		/// <param name="value"></param>
		public DiskSegmentViewModel(ref DiskViewModel<UInt32> diskVM, IDiskSegment segment, TValue value, double cellWidth, int numCells, Recovery recovery)
			: this(ref diskVM, segment, value, cellWidth, numCells, recovery, UNSET_SORT_VALUE)
		{
		}

		/// <summary>
		/// cellWidth and numCells feed GetRectWidth. The recovery object supplies the sixteen
		/// background brushes and the logger.
		/// </summary>
		public DiskSegmentViewModel(ref DiskViewModel<UInt32> diskVM, IDiskSegment segment, TValue value, double cellWidth, int numCells, Recovery recovery, int sortValue)
		{
			string logMsg = "UI: DiskSegmentViewModel() ctor: New Disk Segment: ";
			_gridWidth = cellWidth;
			_numGridCells = numCells;
			_value = value;
			_sortValue = sortValue;
			// Used to determine specific background colors
			_plainbckgrnd = recovery.Plainbckgrnd;
			_redbckgrnd = recovery.Redbckgrnd;
			_greenbckgrnd = recovery.Greenbckgrnd;
			_yellowbckgrnd = recovery.Yellowbckgrnd;
			_plainSelectedbckgrnd = recovery.PlainSelectedbckgrnd;
			_redSelectedbckgrnd = recovery.RedSelectedbckgrnd;
			_greenSelectedbckgrnd = recovery.GreenSelectedbckgrnd;
			_yellowSelectedbckgrnd = recovery.YellowSelectedbckgrnd;
			_plainMappedbckgrnd = recovery.PlainMappedbckgrnd;
			_redMappedbckgrnd = recovery.RedMappedbckgrnd;
			_greenMappedbckgrnd = recovery.GreenMappedbckgrnd;
			_yellowMappedbckgrnd = recovery.YellowMappedbckgrnd;
			_plainSelectedMappedbckgrnd = recovery.PlainSelectedMappedbckgrnd;
			_redSelectedMappedbckgrnd = recovery.RedSelectedMappedbckgrnd;
			_greenSelectedMappedbckgrnd = recovery.GreenSelectedMappedbckgrnd;
			_yellowSelectedMappedbckgrnd = recovery.YellowSelectedMappedbckgrnd;
			_diskVMRef = diskVM;
			// Note:  This can be null if diskvm is an empty disk
			_diskRef = diskVM.DiskRef != null ? diskVM.DiskRef : null;
			_segmentRef = segment;
			_partitionRef = segment != null ? segment.Partition : null;
			_volumeRef = _partitionRef != null ? _partitionRef.Volume : null;
			_partitionisBoot = false;

			// With no disk, the disk size stays 0.
			if(_diskRef != null)
			{
				_diskSizeBytes = _diskRef.Size;
			}
			// With a null segment, sizes and texts keep their empty defaults and
			// AttributeLabelVisibility stays at its initial Visible.
			if(segment != null)
			{
				_segmentSizeBytes = segment.Extent;
				_segmentOffset = segment.Offset;
				_segmentReservedFor = segment.ReservedFor;
				_sizeFriendly = Helpers.BytesToString(_segmentSizeBytes);
				logMsg += ( " Size: " + _sizeFriendly);
				if(segment.Partition != null)
				{
					_partitionNumber = segment.Partition.Number;
					_partitionNTDeviceName = segment.Partition.NTDevice != null ? segment.Partition.NTDevice.Name : "";
					// A segment with a partition requires a disk, because _diskRef is dereferenced
					// here.
					_partitionStyle = _diskRef.PartitionStyle.ToString();
					logMsg += ( "   SEGMENT INFO: Part Num: " + _partitionNumber + ", Part Style: " + _partitionStyle );
					// GPT details are filled only when the partition object implements
					// IPartitionGPT. Otherwise the ID stays Guid.Empty and the strings stay empty.
					if (_diskRef.PartitionStyle == PartitionStyle.GPT)
					{
						IPartitionGPT gptobj = segment.Partition as IPartitionGPT;
						if (gptobj != null)
						{
							_GPTpartitionID = gptobj.GPTPartitionId;
							_partitionName = gptobj.GPTPartitionName;
							UInt64 gptAttrs = gptobj.GPTPartitionAttributes;
							Guid gptType = gptobj.GPTPartitionType;
							_partitionBootType = Helpers.GetGPTTypeString(gptType);
							_partitionisBoot = Helpers.GetGPTIsBoot(gptType);
							_bootAttributes = Helpers.GetGPTAttrsString(gptAttrs);
						}
					}
					else if (_diskRef.PartitionStyle == PartitionStyle.MBR)
					{
						IPartitionMBR mbrObj = segment.Partition as IPartitionMBR;
						if(mbrObj != null)
						{
							_partitionisBoot = mbrObj.IsBootPartition;
							Byte mbrType = mbrObj.MBRPartitionType;
							_partitionBootType = Helpers.GetMBRTypeString(mbrType);
						}
					}
					else
					{
						// Any other style is labelled "Raw". Because the type is then non-empty,
						// Name does not fall back to "Unallocated Segment".
						_partitionBootType = "Raw";
					}
					if (segment.Partition.Volume != null)
					{
						logMsg += ( ",   VOLUME INFO: " );
						_volumeMountPoints = segment.Partition.Volume.GetMountPoints();
						// A volume counts as mapped only when it has at least one mount point.
						// IsMapped reads this same flag, so the mapped colours and the status
						// panel follow it.
						_volumeIsMapped = (_volumeMountPoints != null) && (_volumeMountPoints.Length > 0) ? true : false;
						_volumeName = segment.Partition.Volume.Name;
						_volumeFileSystem = segment.Partition.Volume.FileSystem;
						_volumeDriveLetter = segment.Partition.Volume.DriveLetter;
						_volumeSerialNumber = segment.Partition.Volume.SerialNumber;
						_volumeNTDeviceName = segment.Partition.Volume.NTDevice!=null ? segment.Partition.Volume.NTDevice.Name : "";
						_volumeWin32Path = segment.Partition.Volume.Win32Path;
						logMsg += ( " Name: " + _volumeName + ", Drive Letter: " + _volumeDriveLetter );
						// The loop expects an array here, possibly empty, because it does not
						// check for null.
						_bcdApps = segment.Partition.Volume.GetBCDApplications();
						foreach (IBCDApplication app in _bcdApps)
						{
							// Throws InvalidCastException if an entry is any other IBCDApplication
							// implementation.
							BCDApplication tempApp = (BCDApplication)app;
							IBCDObject tempBCDObject = tempApp;
							//Update All the BCD attributes      Need to run through all the BCD applications
							//BCD Alias

							if (_BCDAlias == null)
							{
								_BCDAlias = tempBCDObject.Alias;
							}
							else
							{
								_BCDAlias += tempBCDObject.Alias;
							}

							if (_partitionName == null)
							{
								_partitionName = tempBCDObject.FriendlyName;
							}
							else
							{
								_partitionName += tempBCDObject.FriendlyName;
							}

							//BCD Name
							if (tempApp != null)
							{
								// Device names are appended with no separator, whereas path and
								// description use ", ".
								if (_bCDName != tempApp.Device)
								{
									_bCDName += tempApp.Device;
								}
								//BCD Path
								if (_bCDPath != tempApp.Path)
								{
									// A path is skipped only when it equals the whole accumulated
									// text. "A", then "B", then "A" gives "A, B, A".
									if (_bCDPath == null || _bCDPath.Length == 0)
									{
										_bCDPath = tempApp.Path;
									}
									else
									{
										_bCDPath += ", " + tempApp.Path;
									}
								}
								//BCD description
								if (_bCDdescription != ((BCDObject)tempApp).Description)
								{
									if (_bCDdescription == null || _bCDdescription.Length == 0)
									{
										_bCDdescription = ((BCDObject)tempApp).Description;
									}
									else
									{
										_bCDdescription += ", " + ((BCDObject)tempApp).Description;
									}
								}
								// Get application Type and add to the partition attribute String
								if (tempApp.ApplicationType == BCDApplicationType.BootManager)
								{
									BCDBootManagerApplication mbrBootMgrObj = tempApp as BCDBootManagerApplication;
									// Each application adds one label in the order returned,
									// duplicates kept. Two OS loaders give "OS, OS".
									_partitionAttributes += (_partitionAttributes.Length > 0 ? ", " : "") + "MBR Boot Manager";
								}
								else if (tempApp.ApplicationType == BCDApplicationType.BootSector)
								{
									BCDBootManagerApplication mbrBootObj = tempApp as BCDBootManagerApplication;
									_partitionAttributes += (_partitionAttributes.Length > 0 ? ", " : "") + "MBR Boot";
								}
								else if (tempApp.ApplicationType == BCDApplicationType.FirmwareBootManager)
								{
									BCDFirmwareBootManagerApplication eufiBootObj = tempApp as BCDFirmwareBootManagerApplication;
									_partitionAttributes += (_partitionAttributes.Length > 0 ? ", " : "") + "EUFI Boot";
								}
								else if (tempApp.ApplicationType == BCDApplicationType.MemoryDiagnostics)
								{
									BCDMemoryDiagnosticsApplication bcdMemDiagObj = tempApp as BCDMemoryDiagnosticsApplication;
									_partitionAttributes += (_partitionAttributes.Length > 0 ? ", " : "") + "Memory Diagnostics";
								}
								else if (tempApp.ApplicationType == BCDApplicationType.NtLoader)
								{
									_partitionAttributes += (_partitionAttributes.Length > 0 ? ", " : "") + "None";
								}
								else if (tempApp.ApplicationType == BCDApplicationType.NtLoader)
								{
									BCDOSLoaderApplication bcdWINNTObj = tempApp as BCDOSLoaderApplication;
									_partitionAttributes += (_partitionAttributes.Length > 0 ? ", " : "") + "Win NT";
								}
								else if (tempApp.ApplicationType == BCDApplicationType.OSLoader)
								{
									BCDOSLoaderApplication bcdWINObj = tempApp as BCDOSLoaderApplication;
									_partitionAttributes += (_partitionAttributes.Length > 0 ? ", " : "") + "OS";
								}
								else if (tempApp.ApplicationType == BCDApplicationType.Resume)
								{
									_partitionAttributes += (_partitionAttributes.Length > 0 ? ", " : "") + "Hybernate Resume";
								}
								else if (tempApp.ApplicationType == BCDApplicationType.SetupLoader)
								{
									_partitionAttributes += (_partitionAttributes.Length > 0 ? ", " : "") + "Setup";
								}
								else if (tempApp.ApplicationType == BCDApplicationType.Startup)
								{
									_partitionAttributes += (_partitionAttributes.Length > 0 ? ", " : "") + "Startup";
								}
								else
								{
									_partitionAttributes += (_partitionAttributes.Length > 0 ? ", " : "") + "Unknown";
								}
							}
						}
					}
				}

				// Hidden rather than Collapsed, so the label keeps its layout space when there are
				// no attributes.
				if (_partitionAttributes.Length > 0)
				{
					logMsg += ( ",   PART ATTR: " + _partitionAttributes);
					_attributeLabelVisibility = System.Windows.Visibility.Visible;
				}
				else
				{
					_attributeLabelVisibility = System.Windows.Visibility.Hidden;
				}
				OnPropertyChanged("AttributeLabelVisibility");
			}
			// One log line per segment, summarising size, partition, volume and attributes
			// gathered above.
			recovery.logger.LogMessage(logMsg, LogLevel.INFO, "VLLogger");
		}
		//*********************** Partition and Volume elements and properties

		public IDiskSegment SegmentRef
		{
			get { return _segmentRef; }
			set { _segmentRef = value; }
		}
		public IPartition PartitionRef
		{
			get { return _partitionRef; }
			set { _partitionRef = value; }
		}
		public IVolume VolumeRef
		{
			get { return _volumeRef; }
			set { _volumeRef = value; }
		}
		public ImageVolumeViewModel MappedImageVolumeVM
		{
			get { return _imageVolumeVM; }
			// Keeps MappedImageVolume in step with the view model's volume. A null view model
			// throws NullReferenceException here.
			set { _imageVolumeVM = value; _imageVolume = _imageVolumeVM.Volume;}
		}
		public IImageVolume MappedImageVolume
		{
			get { return _imageVolume; }
			set { _imageVolume = value; }
		}
		#region volume elements and properties
		public string VolumeName
		{
			get { return _volumeName; }
		}
		public Visibility VolumeNameVisibility
		{
			// Only an exactly empty name collapses the label; null counts as visible. The same
			// applies to the partition name and drive letter checks.
			get { return (_volumeName == "" ? Visibility.Collapsed : Visibility.Visible); }
		}
		#endregion
		//**************** Disk VM Properties
		public Visibility dvm_StorageStyleVisibility
		{
			get { return (_diskVMRef.StorageStyleVisibility == Visibility.Visible) ? Visibility.Visible : Visibility.Collapsed; }
		}
		public string dvm_StorageStyle
		{
			get { return (_diskVMRef.StorageStyle != null) ? _diskVMRef.StorageStyle : ""; }

		}
		//********************************************************	Hex Editor Values  ********************************************************
		public string Layout { get; set; }
		public string Type { get; set; }
		//**************** Volume Properties
		public string FileSystem
		{
			get { return _volumeFileSystem; }
		}

		//**************** Mapping Panel Properties

		public string MappedPanelText
		{
			// Text follows PanelContracted: true shows "Hide Mapping details".
			get { return PanelContracted ? "Hide Mapping details" : "Show Mapping details"; }
			set
			{
				_mappedPanelText = value;
				OnPropertyChanged("MappedPanelText");
			}
		}
		public bool PanelContracted
		{
			// PanelContracted and PanelExpanded read the same field as opposites, so each change
			// raises all three dependent names.
			get { return _isexpanded; }
			set
			{
				_isexpanded = value;
				OnPropertyChanged("MappedPanelText");
				OnPropertyChanged("PanelContracted");
				OnPropertyChanged("PanelExpanded");
			}
		}
		public bool PanelExpanded
		{
			get { return !_isexpanded; }
			set
			{
				_isexpanded = !value;
				OnPropertyChanged("MappedPanelText");
				OnPropertyChanged("PanelContracted");
				OnPropertyChanged("PanelExpanded");
			}
		}
		public Visibility MappedStatusPanelVisibility
		{
			get { return IsMapped ? Visibility.Visible : Visibility.Collapsed; }
			set
			{
				OnPropertyChanged("MappedStatusPanelVisibility");
			}
		}
		//********************************************************	Drop and Drac and Cell Colour  ********************************************************
		public Cellstate CurrentState
		{
			get { return _currentState; }
			set
			{
				_currentState = value;
				OnPropertyChanged("CurrentState");			//Set current status from Recovery drag and drop
				OnPropertyChanged("TemplateCellColour");	//Set bacground colors for selected or not selected
			}
		}

		public bool CanDrop
		{
			get
			{
				// Only the red state refuses a drop. Every other state, including the default,
				// accepts.
				if (_currentState == Cellstate.NotAllowed)
					return false;

				return true;
			}
		}
		//Set Back Ground Colors for the recangles uses Cell State, IsSelected, IsMapped
		public Brush TemplateCellColour
		{
			get
			{
				//Red - no drop
				if (_currentState == Cellstate.NotAllowed)
				{
					if (_isSelected)
					{
						if (IsMapped)
							return _redSelectedMappedbckgrnd;
						else
							return _redSelectedbckgrnd;
					}
					else
					{
						if (IsMapped)
							return _redMappedbckgrnd;
						else
							return _redbckgrnd;
					}
				}
				if (_currentState == Cellstate.Ready)
				{
					//Green - can drop
					if (_isSelected)
					{
						if (IsMapped)
							return _greenSelectedMappedbckgrnd;
						else
							return _greenSelectedbckgrnd;
					}
					else
					{
						if (IsMapped)
							return _greenMappedbckgrnd;
						else
							return _greenbckgrnd;
					}
				}
				if (_currentState == Cellstate.NeedsConfirmation)
				{
					//Yellow - has been selected but not dropped
					if (_isSelected)
					{
						if (IsMapped)
							return _yellowSelectedMappedbckgrnd;
						else
							return _yellowSelectedbckgrnd;
					}
					else
					{
						if (IsMapped)
							return _yellowMappedbckgrnd;
						else
							return _yellowbckgrnd;
					}
				}
				//default
				if (_isSelected)
				{
					if (IsMapped)
						return _plainSelectedMappedbckgrnd;
					else
						return _plainSelectedbckgrnd;
				}
				else
				{
					if (IsMapped)
					    return _plainMappedbckgrnd;
					else
					    return null;
				}
			}
			set 
			{
				_tempcolor = value;
				OnPropertyChanged("TemplateCellColour");
			}
		}

		//**************** Cell Expand / Collapse Properties
		public Boolean IsExpanderExpanded
		{
			get { return _isExpanderExpanded; }
			set
			{
				_isExpanderExpanded = value;
				// The width does not depend on the expander state. This assignment just forces the
				// bound width to be re-read after the expander toggles.
				RectWidth = 0;
			}
		}
		public double GridWidth
		{
			get { return _gridWidth; }
			set { _gridWidth = value; }
		}
		//Calculate the Cell width based on grid width and number of cells and whether the cell is smallest segment
		public double RectWidth
		{
			get { return GetRectWidth(); }
			// The assigned value is ignored. Assigning anything only tells the binding to read
			// GetRectWidth again.
			set
			{
				OnPropertyChanged("RectWidth");
			}
		}
		/// <summary>
        /// This is a temp solution until the UI grid is completed.
        /// </summary>
        /// <returns>double</returns>
		private double GetRectWidth()
		{
			// Throws FormatException or OverflowException unless TValue's text is a non-negative
			// integer that fits in UInt32. The value is treated as a zero-based cell index.
			UInt32 tempval = uint.Parse(_value.ToString());  //this gets value but loses sort order
            // Usable width is the grid width (truncated) less 154 px, the vertical scrollbar width
            // and 1 px. With a 1000 px grid and a 17 px scrollbar: 1000 - 172 = 828.
            double temp = ((int)_gridWidth - (154 + SystemParameters.VerticalScrollBarWidth + 1));
			double cellunit = (int)(temp / _numGridCells);
            // The pixels left over after splitting into whole cells. With 828 px and 5 cells,
            // cellunit = 165 and extrapx = 828 - 825 = 3.
            double extrapx = (int)(temp - ((cellunit) * _numGridCells));   //remainder pixels
			// Only the last cell (index numCells - 1) absorbs the leftover pixels, so the cells
			// fill the usable width exactly. In the example, cell 4 is 168 px and the others are
			// 165 px.
			if ((tempval + 1) == ((UInt64)_numGridCells))   //this is to take remainder pixels in to account on last cell drawn
			{
				if (extrapx > 0)
				    cellunit = (cellunit + extrapx);
			}
            // The floor is applied after the remainder, so with many cells the total can exceed
            // the grid. 828 px over 30 cells gives 27, raised to 35, so the cells take 1050 px in
            // all.
            if (cellunit <= 35)
                cellunit = 35;		// Minimum cell width of 35			
			return cellunit;
		}

		public TryTaskType TryTaskRefType { get; set; }
		public ITask TryTaskRef { get; set; }
		/// <summary>
		/// This is used for the label above the cell
		/// </summary>
		public string Name
		{
			get
			{
				// Label is: drive letter, else BCD device name, else empty; then a space; then the
				// BCD description in parentheses; then volume name, else partition name. If there
				// is no partition type either, "Unallocated Segment" is appended. Drive "C:" with
				// volume "Windows" gives "C: Windows"; a bare free segment gives " Unallocated
				// Segment".
				return (_volumeDriveLetter!=null && _volumeDriveLetter.Length>0 ? _volumeDriveLetter :
						_bCDName!=null && _bCDName.Length>0 ? _bCDName : "") + " " +
						(_bCDdescription != null && _bCDdescription.Length>0 ? " (" + _bCDdescription + ") ": "") +
						(_volumeName!=null && _volumeName.Length>0 ? _volumeName : _partitionName!=null && _partitionName.Length>0 ? _partitionName : _partitionBootType != null && _partitionBootType.Length>0 ? "" : "Unallocated Segment");
			}
		}
		/// <summary>
		/// This is used for the center of the cell
		/// </summary>
		public string FriendlySize
		{
			get { return _sizeFriendly + " " + _volumeFileSystem; }
		}
		/// <summary>
		/// used to size cells
		/// </summary>
		public double Size
		{
			// Bytes as a double. The value is exact only up to 2^53 bytes.
			get { return _segmentSizeBytes; }
		}

		public string PartitionAttributes
		{
			get
			{
				return _partitionAttributes;
			}
		}

		public Visibility AttributeLabelVisibility
		{
			get
			{
				// Anything other than Visible comes back as Hidden, so Collapsed is never
				// returned.
				return (_attributeLabelVisibility == Visibility.Visible) ? Visibility.Visible : Visibility.Hidden;
			}
			set
			{
				if (this._attributeLabelVisibility != value)
				{
					this._attributeLabelVisibility = value;
				}
			}
		}
		
		//**************** Disk Segment Properties
		//PartitionBootType
		public string PartitionType
		{
			get { return _partitionBootType; }
		}
		//Partition Name
		public string PartitionName
		{
			get { return _partitionName; }
		}
		public Visibility PartitionNameVisibility
		{
			get { return (_partitionName == "") ? Visibility.Collapsed : Visibility.Visible; }
		}
		//PartitionBoot
		public string PartitionIsBoot
		{
			get { return _partitionisBoot.ToString(); }
		}
		//BootAttr
		public string PartitionBootAttrs
		{
			get { return _bootAttributes.ToString(); }
		}
		//Offset
		public string SegmentOffset
		{
			get { return _segmentOffset.ToString(); }
		}
		//Reserved
		public string SegmentReservedFor
		{
			get { return _segmentReservedFor.ToString(); }
		}
		//Partition Number
		public string PartitionNumber
		{
			get { return _partitionNumber.ToString(); }
		}
		//NT DeviceName
		public string PartitionNTDevice
		{
			get { return _partitionNTDeviceName.ToString(); }
		}
		//PartitionStyles
		public string PartitionStyles
		{
			get { return _partitionStyle.ToString(); }
		}
		//GPT Partition ID
		public string GPTPartitionID
		{
			get { return _GPTpartitionID.ToString(); }
		}
		//VolumeMountPoints
		public string VolumeMountPoints
		{
			get 
			{ 
				// Only the first mount point is shown. Null or empty gives "".
				if (_volumeMountPoints != null)
				{
					int cnt = _volumeMountPoints.Length;
					if (cnt == 0)
						return "";
					return _volumeMountPoints[0];
				}
				else
					return "";
			}
		}
		//VolumeIsMapped
		public string VolumeIsMapped
		{
			get { return _volumeIsMapped.ToString(); }
		}
		//VolumeDriveLetter
		public string VolumeDriveLetter
		{
			get { return _volumeDriveLetter; }
		}
		public Visibility VolumeDriveLetterVisibility
		{
			get { return (_volumeDriveLetter == "") ? Visibility.Collapsed : Visibility.Visible; }
		}
		//volumeSerialNumber
		public string VolumeSerialNumber
		{
			get { return _volumeSerialNumber.ToString(); }
		}
		//VolumeNTDeviceName
		public string VolumeNTDeviceName
		{
			get { return _volumeNTDeviceName; }		// Hex Editor value
		}
		//VolumeWin32Path
		public string VolumePath
		{
			get { return _volumeWin32Path; }
		}
		public string BCDAlias
		{
			get { return _BCDAlias; }
		}
		public string BCDNames
		{
			get { return _bCDName; }
		}
		//BCD Path
		public string BCDPath
		{
			get { return _bCDPath; }
		}
		//BCD Description
		public string BCDdescription
		{
			get { return _bCDdescription; }
		}
		#region INotifyPropertyChanged Members
		public event PropertyChangedEventHandler PropertyChanged;
		private void OnPropertyChanged(string propertyName)
		{
			PropertyChangedEventHandler handler = PropertyChanged;

			if (handler != null)
			{
				handler(this, new PropertyChangedEventArgs(propertyName));
			}
		}
		#endregion

		public bool IsSelected
		{
			get
			{
				return _isSelected;
			}

			set
			{
				// No notification when the value is unchanged.
				if (value == _isSelected)
				{
					return;
				}

				_isSelected = value;
				OnPropertyChanged("IsSelected");
			}
		}
		public bool IsMapped
		{
			get
			{
				return _volumeIsMapped;
			}

			set
			{
				// Same flag the constructor set from the mount points. No notification when the
				// value is unchanged.
				if (value == _volumeIsMapped)
				{
					return;
				}

				_volumeIsMapped = value;
				OnPropertyChanged("IsMapped");
			}
		}
		//********************************************************	ITask and Sorting and Task Launch Functionality  ********************************************************
		//Enummeration of task categories
		public enum TryTaskType
		{
			Device,
			Segment,
			Partition,
			Volume
		}
		public int SortValue
		{
			get { return _sortValue; }
		}

		public Visibility ShowPartitionDetails
		{
			get
			{
				if (PartitionRef == null)
				{
					return Visibility.Collapsed;
				}

			
				return Visibility.Visible;
			}
		}

		public Visibility ShowVolumeDetails
		{
			get
			{
				if (VolumeRef == null)
				{
					return Visibility.Collapsed;
				}


				return Visibility.Visible;
			}
		}

		public Visibility ShowBCDDetails
		{
			get
			{
				if (VolumeRef != null)
				{
					// Queries the volume on every read instead of using the array gathered in the
					// constructor, so the result can differ from that snapshot.
					IBCDApplication[] bcdAppls = VolumeRef.GetBCDApplications();
					if (bcdAppls != null && bcdAppls.Length > 0)
						return Visibility.Visible;
					else
						return Visibility.Collapsed;
				}
				return Visibility.Collapsed;
			}
		}

		internal TValue GetValue()
		{
			return this._value;
		}

		/// <summary>
		/// Ordering: a null other sorts after this one. Two unsorted segments compare by Name, two
		/// sorted ones by SortValue, and a sorted segment comes before an unsorted one.
		/// </summary>
		public int CompareTo(DiskSegmentViewModel<TValue> other)
		{
			if(other == null)
			{
				return -1;
			}

			if(SortValue == UNSET_SORT_VALUE && other.SortValue == UNSET_SORT_VALUE)
			{
				// Culture-sensitive string comparison. Changing how Name is built changes the
				// order of unsorted segments.
				return this.Name.CompareTo(other.Name);
			}
			else if(SortValue != UNSET_SORT_VALUE && other.SortValue != UNSET_SORT_VALUE)
			{
				return SortValue.CompareTo(other.SortValue);
			}
			else if(SortValue != UNSET_SORT_VALUE && other.SortValue == UNSET_SORT_VALUE)
			{
				return -1;
			}
			
			return 1;
		}
	}
}

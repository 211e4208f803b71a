using System;
using System.Collections.Generic;
using System.Linq;

using MelneRa.TelriRo.Common;
using MelneRa.TelriRo.Common.Exceptions;


namespace MelneRa.TelriRo.RecoveryApp.PlatformModel
{
    /// <summary>
    /// A volume keeps links to its partitions, mount points and BCD applications. Its Machine
    /// reference is fixed at construction, and Win32Path can be changed only from inside the
    /// assembly.
    /// </summary>
    public class Volume : IVolume, IObservable<IVolume>
    {
        private Guid vdsId;
        private Guid internalId;
        private IMachine machine;
        private List<IPartition> partitions;
        private string name;
        private VolumeType volumeType;
        private string win32Path;
        private string driveLetter;
        private string fileSystem;
        private uint serialNumber;
        private INTDevice ntDevice;
        private UInt64 size;
        private IImageVolume imageVolume;
        private List<string> mountPoints;
        private List<IBCDApplication> bcdApplications;
        private ObservableImpl<IVolume> observableImpl;


        #region Constructors
        /// <summary>
        /// Initial constructor.
        /// </summary>
        public Volume(IMachine machine, string win32Path, IPartition partition, INTDevice ntDevice)
        {
            // Each new volume gets a fresh internal id; Machine.Clone overwrites it with the
            // original volume's id.
            this.internalId = Guid.NewGuid();
            this.machine = machine;
            this.partitions = new List<IPartition>();
            this.name = string.Empty;
            this.volumeType = VolumeType.Simple;
            this.win32Path = win32Path;
            this.driveLetter = string.Empty;
            this.mountPoints = new List<string>();
            this.fileSystem = string.Empty;
            this.serialNumber = 0;
            this.ntDevice = ntDevice;
            this.size = 0;
            this.imageVolume = null;
            this.observableImpl = new ObservableImpl<IVolume>();
            this.bcdApplications = new List<IBCDApplication>();

            // associate partition with volume
            partitions.Add(partition);
        }
        #endregion


        /// <summary>
        /// Overload of the constructor to support dynamic allocation of volumes.
        /// </summary>
        /// <param name="machine"></param>
        /// <param name="win32Path"></param>
        /// <param name="ntDevice"></param>
        public Volume(IMachine machine, string win32Path, INTDevice ntDevice)
        {
            this.internalId = Guid.NewGuid();
            this.machine = machine;
            this.partitions = new List<IPartition>();
            this.name = string.Empty;
            this.volumeType = VolumeType.Simple;
            this.win32Path = win32Path;
            this.driveLetter = string.Empty;
            this.mountPoints = new List<string>();
            this.fileSystem = string.Empty;
            this.serialNumber = 0;
            this.ntDevice = ntDevice;
            this.size = 0;
            this.imageVolume = null;
            this.observableImpl = new ObservableImpl<IVolume>();
            this.bcdApplications = new List<IBCDApplication>();
        }

        #region Properties

        public Guid VdsId
        {
            get
            {
                return vdsId;
            }

            set
            {
                vdsId = value;
            }
        }


        public Guid InternalId
        {
            get
            {
                return internalId;
            }
            internal set
            {
                internalId = value;
            }
        }


        public IMachine Machine
        {
            get
            {
                return machine;
            }
        }


        public string Name
        {
            get
            {
                return name;
            }

            set
            {
                if (name != value)
                {
                    name = value;

                    // notify the volume listeners of the change
                    observableImpl.NotifyOnNext(this);
                }
            }
        }


        public VolumeType VolumeType
        {
            get
            {
                return volumeType;
            }

            set
            {
                volumeType = value;
            }
        }


        public string Win32Path
        {
            get
            {
                return win32Path;
            }
            internal set
            {
                win32Path = value;
            }
        }


        /// <summary>
        /// Drive letters will be given with format "[char]:\", where [char] is a letter from a through z, inclusive.
        /// Setting it to null means there is no drive letter.
        /// </summary>
        public string DriveLetter
        {
            get
            {
                return driveLetter;
            }

            set
            {
                // Null and empty are both stored as empty, so this getter never returns null.
                // Unlike the other setters, a change here does not notify listeners.
                if (String.IsNullOrEmpty(value))
                {
                    driveLetter = string.Empty;
                }
                else
                {
                    driveLetter = value;
                }
            }
        }


        public string FileSystem
        {
            get
            {
                return fileSystem;
            }

            set
            {
                if (fileSystem != value)
                {
                    fileSystem = value;

                    // notify the volume listeners of the change
                    observableImpl.NotifyOnNext(this);
                }
            }
        }


        public uint SerialNumber
        {
            get
            {
                return serialNumber;
            }

            set
            {
                if (serialNumber != value)
                {
                    serialNumber = value;

                    // notify the volume listeners of the change
                    observableImpl.NotifyOnNext(this);
                }
            }
        }

        public INTDevice NTDevice
        {
            get
            {
                return ntDevice;
            }
            set
            {
                ntDevice = value;
                // The new device is pushed to every partition. A device that is not an NTDevice is
                // stored on the volume but sets each partition's device to null.
                foreach (IPartition part in partitions)
                {
                    part.NTDevice = value as NTDevice;
                }
            }
        }


        public UInt64 Size
        {
            get
            {
                return size;
            }

            set
            {
                size = value;
            }
        }


        public IImageVolume ImageVolume
        {
            get
            {
                return imageVolume;
            }

            set
            {
                imageVolume = value;

                // The image volume is mirrored onto every partition. A partition that is not a
                // Partition makes realpart null, and the assignment then throws.
                foreach (IPartition part in partitions)
                {
                    Partition realpart = part as Partition;
                    realpart.ImageVolume = value;
                }
            }
        }
        #endregion

        #region Public methods to manage associated partitions
        /// <summary>
        /// Get the list of partitions that make up this volume.
        /// </summary>
        /// <returns>an array of IPartition objects</returns>
        public IPartition[] GetPartitions()
        {
            IPartition[] partitionsArray = null;

            try
            {
                partitionsArray = new IPartition[partitions.Count];
                partitions.CopyTo(partitionsArray);

                return partitionsArray;
            }
            catch (System.Exception ex)
            {
                throw new TelriRoException("Failed to get the list of partitions from a volume.", ex);
            }
        }



        /// <summary>
        /// Add a partition to the list of partitions for this volume.
        /// </summary>
        /// <param name="partition">a partition</param>
        public void AddPartition(IPartition partition)
        {
            try
            {
                // Adding a partition that is already in the list is a no-op. A new one gets its
                // Volume and NTDevice back references set to match this volume.
                if (partitions.Contains(partition) == false)
                {
                    partitions.Add(partition);

                    Partition realPart = partition as Partition;

                    realPart.Volume = this;
                    realPart.NTDevice = this.NTDevice as NTDevice;
                }
            }
            catch (System.Exception ex)
            {
                throw new TelriRoException("Failed to add a new partition to a volume's list of partitions.", ex);
            }
        }


        /// <summary>
        /// Remove a partition from the list of partitions for this volume.
        /// </summary>
        /// <param name="partition">a partition</param>
        public void RemovePartition(IPartition partition)
        {
            try
            {
                // A partition that is not in the list is an error here, whereas mount points and
                // BCD applications are also removed in their own ways below.
                if (partitions.Contains(partition) == false)
                {
                    throw new CannotRemovePartitionFromVolumeNotFoundException(this, partition);
                }

                partitions.Remove(partition);

                Partition realPart = partition as Partition;
                realPart.Volume = null;
            }
            catch (TelriRoException)
            {
                throw;
            }
            catch (System.Exception ex)
            {
                throw new TelriRoException("Failed to remove a partition from a volume's list of partitions.", ex);
            }
        }
        #endregion


        #region Public methods to manage mount points
        /// <summary>
        /// Get the list of mount points (side-channel way of specifying sub-drives - say, C:\Users can mount the volume
        /// that contains file system C:) for this volume.  The drive letter is not guaranteed to be in this list.
        /// </summary>
        /// <returns>an array of strings with each string holding the NT path to the mount point</returns>
        public string[] GetMountPoints()
        {
            string[] mountPointsArray = null;

            try
            {
                mountPointsArray = new string[mountPoints.Count];
                mountPoints.CopyTo(mountPointsArray);

                return mountPointsArray;
            }
            catch (System.Exception ex)
            {
                throw new TelriRoException("Failed to get the list of mount points from a volume.", ex);
            }
        }

        /// <summary>
        /// Add a new mount point (side-channel way of specifying sub-drives - say, C:\Users can mount the volume
        /// that contains file system C:) to the list of mount points for a volume.
        /// </summary>
        /// <param name="mountPoint"></param>
        public void AddMountPoint(String mountPoint)
        {
            try
            {
                // Duplicates are ignored; the comparison is exact and case-sensitive.
                if (mountPoints.Contains(mountPoint) == false)
                {
                    mountPoints.Add(mountPoint);
                }
            }
            catch (System.Exception ex)
            {
                throw new TelriRoException("Failed to add a mount point to a volume.", ex);
            }
        }


        /// <summary>
        /// Remove a mount point (side-channel way of specifying sub-drives - say, C:\Users can mount the volume
        /// that contains file system C:) from a volume.
        /// </summary>
        /// <param name="mountPoint"></param>
        public void RemoveMountPoint(String mountPoint)
        {
            try
            {
                if (mountPoints.Contains(mountPoint) == false)
                {
                    throw new CannotRemoveMountPointFromVolumeNotFoundException(this, mountPoint);
                }

                mountPoints.Remove(mountPoint);
            }
            catch (TelriRoException)
            {
                throw;
            }
            catch (System.Exception ex)
            {
                throw new TelriRoException("Failed to remove a mount from from a volume.", ex);
            }
        }
        #endregion

        #region Public methods to manage BCD applications
        /// <summary>
        /// Get list of BCD applications associated with the volume.
        /// </summary>
        /// <returns></returns>
        public IBCDApplication[] GetBCDApplications()
        {
            IBCDApplication[] bcdApplicationsArray = null;

            try
            {
                bcdApplicationsArray = new IBCDApplication[bcdApplications.Count()];
                bcdApplications.CopyTo(bcdApplicationsArray);

                return bcdApplicationsArray;
            }
            catch (System.Exception ex)
            {
                throw new TelriRoException("Failed to get BCD applications for volume.", ex);
            }
        }


        public void AddBCDApplication(IBCDApplication bcdApplication)
        {
            try
            {
                // Adding an application that is already linked does nothing, so re-running the
                // association pass does not create duplicates.
                if (bcdApplications.Contains(bcdApplication) == false)
                {
                    bcdApplications.Add(bcdApplication);
                }
            }
            catch (System.Exception ex)
            {
                throw new TelriRoException("Failed to add BCD application to a volume.", ex);
            }
        }


        public void RemoveBCDApplication(IBCDApplication bcdApplication)
        {
            try
            {
                // Removing an application that is not linked is silently ignored, unlike
                // RemovePartition and RemoveMountPoint, which throw.
                if (bcdApplications.Contains(bcdApplication))
                {
                    bcdApplications.Remove(bcdApplication);
                }
            }
            catch (TelriRoException)
            {
                throw;
            }
            catch (System.Exception ex)
            {
                throw new TelriRoException("Failed to remove a BCD application from from a volume.", ex);
            }
        }
        #endregion

        #region Public Interface - IObservable<IVolume>
        /// <summary>
        /// Subscribe function for the observer pattern.
        /// </summary>
        /// <param name="observer">Observer for the volume instance</param>
        /// <returns>Disposable object</returns>
        public IDisposable Subscribe(IObserver<IVolume> observer)
        {
            return observableImpl.Subscribe(observer);
        }
        #endregion
    }
}

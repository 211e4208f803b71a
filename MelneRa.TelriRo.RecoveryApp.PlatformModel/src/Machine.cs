using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Runtime.InteropServices;

using MelneRa.TelriRo.Common;
using MelneRa.TelriRo.Common.Exceptions;

namespace MelneRa.TelriRo.RecoveryApp.PlatformModel
{
    /// <summary>
    /// Root of the platform model. Disks are kept in creation order; volumes are keyed by Win32
    /// path in a SortedList, so a path can belong to only one volume and GetVolumes returns volumes
    /// sorted by that path. Every successful change is pushed to subscribers with NotifyOnNext, and
    /// most failures are pushed with NotifyOnError before they are thrown to the caller.
    /// </summary>
    public class Machine : IMachine, IObservable<IMachine>
    {
        private readonly string name;
        private readonly Firmware firmware;
        private List<Disk> disks;
        /// <summary>
        /// The key must always equal the volume's own Win32Path. UpdateVolumeWin32Path is the only
        /// path that renames a volume without breaking lookups.
        /// </summary>
        private SortedList<string, IVolume> volumes;
        private IBCDStore bcdStore;
        private ObservableImpl<IMachine> observableImpl;

        private static string regexDriveLetter = "^[a-zA-Z]:$";
        private static string volumeGuidNamePrefix = "\\\\?\\";
        private static string backslash = "\\";

        #region Interop/PInvoke methods for determining Volume-to-MountPoint mappings
        [DllImport("kernel32.dll")]
        private static extern uint QueryDosDevice(string deviceName, StringBuilder targetPath, uint maxChars);

        [DllImport("kernel32.dll")]
        private static extern uint GetLastError();
        #endregion
         
        #region Constructors

        /// <summary>
        /// Default constructor.
        /// </summary>
        internal Machine(string name)
        {
            // Starts with BIOS firmware and with no BCD store; volume-to-BCD links are built only
            // once BCDStore is set.
            this.name = name;
            this.firmware = Firmware.BIOS;
            this.disks = new List<Disk>();
            this.volumes = new SortedList<string, IVolume>();
            this.bcdStore = null;
            this.observableImpl = new ObservableImpl<IMachine>();
        }


        /// <summary>
        /// Creates a general machine with a particular firmware type.
        /// </summary>
        /// <param name="firmware">Firmware type</param>
        internal Machine(string name, Firmware firmware)
        {
            this.name = name;
            this.firmware = firmware;
            this.disks = new List<Disk>();
            this.volumes = new SortedList<string, IVolume>();
            this.bcdStore = null;
            this.observableImpl = new ObservableImpl<IMachine>();
        }
        #endregion

        #region Properties

        /// <summary>
        /// The NetBIOS name of the machine.
        /// </summary>
        public string Name
        {
            get
            {
                return name;
            }
        }

        /// <summary>
        /// Indicates the type of firmware (BIOS or UEFI) on the machine.
        /// </summary>
        public Firmware Firmware
        {
            get
            {
                return firmware;
            }
        }


        /// <summary>
        /// Object model reference to the BCD store for the machine.
        /// </summary>
        public IBCDStore BCDStore
        {
            get
            {
                return bcdStore;
            }

            set
            {
                // Only a different instance triggers a rebuild. Setting the same store again does
                // nothing, so a store whose applications were changed in place has to be
                // reassigned as a new object before its links are refreshed.
                if (ReferenceEquals(bcdStore, value) == false)
                {
                    // existing BCD store, if any, must be disassociated from the current list of volumes, if any
                    RemoveVolume2BCDApplicationAssociations();

                    // establish new BCD store
                    bcdStore = value;

                    // new BCD store, if any, must be associated with the current list of volumes, if any
                    CreateVolume2BCDApplicationAssociations();

                    // notify listeners of the change
                    observableImpl.NotifyOnNext(this);
                }
            }
        }
        #endregion



        #region Public Interface - Platform Model Factory

        public IDisk CreateMBRDisk(string win32Path, uint number, uint diskSignature, ulong size)
        {
            try
            {
                // The Disk constructor takes this machine, so the disk is linked back to it before
                // it is added. If construction throws, the list is left unchanged and the error is
                // wrapped in an TelriRoException.
                Disk disk = new Disk(this, win32Path, number, diskSignature, size);
                disks.Add(disk);

                // notify the machine listenerss of the change
                observableImpl.NotifyOnNext(this);

                return disk;
            }
            catch (System.Exception ex)
            {
                // notify the machine listeners of the exception
                observableImpl.NotifyOnError(ex);

                // throw an exception to the caller
                throw new TelriRoException("Failed to create an MBR disk.", ex);
            }

        }


        public IDisk CreateGPTDisk(string win32Path, uint number, Guid diskid, ulong size)
        {
            try
            {
                // This is the Guid overload of the Disk constructor, which selects GPT layout; the
                // uint overload in CreateMBRDisk selects MBR.
                Disk disk = new Disk(this, win32Path, number, diskid, size);
                disks.Add(disk);

                // notify the machine listeners of the change
                observableImpl.NotifyOnNext(this);

                return disk;
            }
            catch (System.Exception ex)
            {
                // notify the machine listeners of the exception
                observableImpl.NotifyOnError(ex);

                // throw an exception to the caller
                throw new TelriRoException("Failed to create a GPT disk.", ex);
            }
        }

        public IDisk CreateRawDisk(string win32Path, uint number, ulong size)
        {
            try
            {
                // The constructor without a signature or disk id is the one used for a raw disk.
                Disk disk = new Disk(this, win32Path, number, size);
                disks.Add(disk);

                // notify the machine listeners of the change
                observableImpl.NotifyOnNext(this);

                return disk;
            }
            catch (System.Exception ex)
            {
                // notify the machine listeners of the exception
                observableImpl.NotifyOnError(ex);

                // throw an exception to the caller
                throw new TelriRoException("Failed to create a raw disk.", ex);
            }
        }



        /// <summary>
        /// Removes a disk from the list of disks for the machine.
        /// </summary>
        public void RemoveDisk(IDisk disk)
        {
            try
            {
                // precondition: the disk must be a Disk object - and the machine the disk is associated with must be this machine.
                Disk realdisk = disk as Disk;
                // A null argument, or an IDisk that is not a Disk, makes realdisk null. That
                // raises a NullReferenceException here, which the final catch reports to listeners
                // and rethrows.
                IMachine diskMachine = realdisk.Machine;

                if (diskMachine == null)
                    throw new CannotRemoveDiskNoAssociationException(disk);

                // Three separate checks in order: a disk linked to no machine, a disk linked to
                // another machine, and a disk linked to this machine but missing from its list.
                if (object.ReferenceEquals(this, diskMachine) == false)
                    throw new CannotRemoveDiskWrongMachineException(this, disk);

                // precondition: this machine must currently contain this disk
                if (disks.Contains(realdisk) == false)
                    throw new CannotRemoveDiskNotFoundException(this, disk);

                // precondition: the specified disk must *be* empty - it must have no partitions
                if (disk.IsEmpty() == false)
                    throw new CannotRemoveDiskNotEmptyException(disk);

                // remove disk
                realdisk.Machine = null;
                // The back reference is cleared before the disk leaves the list, so a later
                // RemoveDisk on the same object fails the no-association check.
                disks.Remove(realdisk);

                // notify the machine listeners of the change
                observableImpl.NotifyOnNext(this);
            }
            catch (CannotRemoveDiskWrongMachineException cex)
            {
                // notify the machine listneres of the change
                observableImpl.NotifyOnError(cex);

                // "throw cex" restarts the stack trace at this line, and so do the rethrows below;
                // "throw;" keeps the trace from the point of failure.
                throw cex;
            }
            catch (CannotRemoveDiskNotFoundException cex)
            {
                // notify the machine listneres of the change
                observableImpl.NotifyOnError(cex);

                throw cex;
            }
            catch (CannotRemoveDiskNotEmptyException cex)
            {
                // notify the machine listneres of the change
                observableImpl.NotifyOnError(cex);

                throw cex;
            }
            catch (System.Exception ex)
            {
                // notify the machine listeners of the exception
                observableImpl.NotifyOnError(ex);

                // throw an exception to the caller
                throw ex;
            }
        }

        /// <summary>
        /// Creates the object model representation of a new volume on a machine. A drive letter may optionally be specified.
        /// </summary>
        public IVolume CreateNewVolume(string win32Path, INTDevice ntDevice)
        {
            try
            {
                // precondition: a volume with the specified Win32 path must not already exist
                if (volumes.Keys.Contains(win32Path))
                    throw new CannotCreateVolumeAlreadyExistsException(this, win32Path);


                // create the new volume
                Volume volume = new Volume(this, win32Path, ntDevice);
                // Any exception that is not an TelriRoException is reported and then wrapped in
                // UnexpectedExceptionCaughtException; TelriRoExceptions pass through unwrapped.
                volumes.Add(win32Path, volume);

                // notify the machine listeners of the change
                observableImpl.NotifyOnNext(this);

                return volume;
            }
            catch (CannotCreateVolumeAlreadyExistsException cex)
            {
                // notify the machine listners of the change
                observableImpl.NotifyOnError(cex);

                throw;
            }
            catch (TelriRoException ipex)
            {
                // notify the machine listners of the change
                observableImpl.NotifyOnError(ipex);

                throw;
            }
            catch (System.Exception ex)
            {
                // notify the machine listners of the change
                observableImpl.NotifyOnError(ex);

                throw new UnexpectedExceptionCaughtException("Creating a new volume", ex);
            }
        }

        /// <summary>
        /// Creates the object model representation of a new volume on a machine, and associates a partition with it.
        /// </summary>
        public IVolume CreateNewVolume(string win32Path, IPartition partition, INTDevice ntDevice)
        {
            try
            {
                // precondition: partition must be one that already exists for this machine
                Partition realpartition = partition as Partition;
                // The partition's disk must belong to this machine. A null partition, disk segment
                // or disk fails here with a NullReferenceException, which the general catch
                // rethrows.
                IDiskSegment diskSegment = partition.DiskSegment;
                IDisk partitionDisk = diskSegment.Disk;
                if (ReferenceEquals(this, partitionDisk.Machine) == false)
                    throw new CannotCreateVolumePartitionWrongMachineException(this, partition);

                // precondition: partition must not already be associated with a volume
                if (partition.Volume != null)
                    throw new CannotCreateVolumePartitionAssociatedWithAnotherVolumeException(partition);

                // precondition: a volume with the specified Win32 path must not already exist
                if (volumes.Keys.Contains(win32Path))
                    throw new CannotCreateVolumeAlreadyExistsException(this, win32Path);


                // create the new volume
                Volume volume = new Volume(this, win32Path, partition, ntDevice);
                // This sets the partition-side links. The Volume constructor already put the
                // partition in its own list, so both directions are now set without calling
                // AddPartition.
                realpartition.Volume = volume;
                // The "as" cast gives null unless the device is an NTDevice, so the partition then
                // gets no NT device.
                realpartition.NTDevice = volume.NTDevice as NTDevice;

                volumes.Add(win32Path, volume);

                // notify the machine listeners of the change
                observableImpl.NotifyOnNext(this);

                return volume;
            }
            catch (CannotCreateVolumeAlreadyExistsException cex)
            {
                // notify the machine listeners of the change
                observableImpl.NotifyOnError(cex);

                throw cex;
            }
            catch (CannotCreateVolumePartitionWrongMachineException pex)
            {
                // notify the machine listeners of the change
                observableImpl.NotifyOnError(pex);

                throw pex;
            }
            catch (CannotCreateVolumePartitionAssociatedWithAnotherVolumeException pex)
            {
                // notify the machine listeners of the change
                observableImpl.NotifyOnError(pex);

                throw pex;
            }
            catch (System.Exception ex)
            {
                // notify the machine listeners of the exception
                observableImpl.NotifyOnError(ex);

                // throw an exception to the caller
                throw ex;
            }
        }

        /// <summary>
        /// Updates the Win32 path of the volume from the original Win32 path to the new Win32 path
        /// </summary>
        /// <param name="fromPath">Original Win32 Path</param>
        /// <param name="toPath">New Win32 Path</param>
        public void UpdateVolumeWin32Path(string fromPath, string toPath)
        {
            try
            {
                // precondition: original path must be found in the list of volumes
                if (volumes.Keys.Contains(fromPath) == false)
                    throw new TelriRoException("Failed to update volume Win32 path - volume not found for original path " + fromPath);

                // precondition: a volume with the new Win32 path must not already exist
                if (volumes.Keys.Contains(toPath) == true)
                    throw new TelriRoException("Failed to update volume Win32 path - volume already exists for new path " + toPath);


                // we need to do it this way in order to fix up the keys to the volumes list
                IVolume volume = volumes[fromPath];
                Volume realVolume = volume as Volume;

                // No listeners are notified of a rename, and errors here are not reported with
                // NotifyOnError.
                volumes.Remove(fromPath);
                realVolume.Win32Path = toPath;
                volumes.Add(toPath, realVolume);
           }
            catch (TelriRoException)
            {
                throw;
            }
            catch (System.Exception ex)
            {
                // throw an exception to the caller
                throw new UnexpectedExceptionCaughtException("Updating the Win32 path for a volume.", ex);
            }
        }


        /// <summary>
        /// Removes the specified volume from the machine.
        /// </summary>
        /// <param name="volume"></param>
        public void RemoveVolume(IVolume volume)
        {
            // A null argument, or an IVolume that is not a Volume, fails on the first use of
            // realVolume. The resulting NullReferenceException is reported and rethrown by the
            // general catch.
            Volume realVolume = volume as Volume;

            try
            {
                // precondition: volume must be associated with this machine
                if (realVolume.Machine == null)
                    throw new CannotRemoveVolumeNoAssociationException(this, volume);

                if (ReferenceEquals(this, realVolume.Machine) == false)
                    throw new CannotRemoveVolumeWrongMachineException(this, volume);

                // precondition: volume must exist on this machine
                if (volumes.Keys.Contains(realVolume.Win32Path) == false)
                    throw new CannotRemoveVolumeNotFoundException(this, volume);

                // remove references to the volume from the partitions associated with the volume
                foreach (IPartition part in realVolume.GetPartitions())
                {
                    Partition realPart = part as Partition;
                    realPart.Volume = null;
                    realVolume.RemovePartition(part);
                }

                // remove references to the image volume from the volume
                if (realVolume.ImageVolume != null)
                {
                    ImageVolume realImageVol = realVolume.ImageVolume as ImageVolume;
                    // WasRestored is cleared so the image volume no longer counts as restored once
                    // its target volume is gone.
                    realImageVol.WasRestored = false;
                    realVolume.ImageVolume = null;
                }

                // remove volume
                volumes.Remove(realVolume.Win32Path);


                // notify the machine listeners of the change
                observableImpl.NotifyOnNext(this);
            }
            catch (CannotRemoveVolumeWrongMachineException cex)
            {
                // notify the machine listeners of the change
                observableImpl.NotifyOnError(cex);

                throw cex;
            }
            catch (CannotRemoveVolumeNotFoundException cex)
            {
                // notify the machine listeners of the change
                observableImpl.NotifyOnError(cex);

                throw cex;
            }
            catch (System.Exception ex)
            {
                // notify the machine listeners of the exception
                observableImpl.NotifyOnError(ex);

                // throw an exception to the caller
                throw ex;
            }
        }
        #endregion

        #region Disk query methods
        /// <summary>
        /// Get the list of disks on this machine (both fixed and removable media).
        /// </summary>
        /// <returns>a handle to an array of IDisk objects</returns>
        public IDisk[] GetAllDisks()
        {
            IDisk[] allDisks = null;

            try
            {
                // The array is a copy; changing it does not change the machine's disks.
                allDisks = new IDisk[disks.Count];

                int i = 0;
                foreach (PlatformModel.Disk disk in disks)
                {
                    allDisks[i] = disk ;
                    i++;
                }

                return allDisks;

            }
            catch (TelriRoException)
            {
                throw;
            }
            catch (System.Exception ex)
            {
                throw new UnexpectedExceptionCaughtException("Fetching list of disks from the machine.", ex);
            }
        }


        /// <summary>
        /// Gets the list of fixed-media disks on this machine, if any.
        /// </summary>
        /// <returns>a handle to an array of IDisk objects</returns>
        public IDisk[] GetDisks()
        {
            IDisk[] fixedDisks = null;

            try
            {
                // Only fixed-media disks are returned; removable disks appear only in GetAllDisks.
                fixedDisks = null;

                List<IDisk> localList = new List<IDisk>();

                foreach (Disk disk in disks)
                {
                    if (disk.MediaType == MediaType.FixedMedia)
                        localList.Add(disk);
                }

                fixedDisks = new IDisk[localList.Count];
                localList.CopyTo(fixedDisks);

                return fixedDisks;
            }
            catch (TelriRoException)
            {
                throw;
            }
            catch (System.Exception ex)
            {
                throw new UnexpectedExceptionCaughtException("Fetching list of disks from the machine.", ex);
            }
        }
        #endregion

        #region Volume query methods
        /// <summary>
        /// Get an array of volumes (regardless of type) associated with this machine.
        /// </summary>
        /// <returns>an array of IVolume references</returns>
        public IVolume[] GetVolumes()
        {
            // The copy follows the sorted-key order, not the order in which volumes were created.
            Volume[] volumesArray = new Volume[volumes.Count];
            volumes.Values.CopyTo(volumesArray, 0);
            return volumesArray;
        }
        #endregion

        #region Deep copy methods
        /// <summary>
        /// Makes a copy of the original object.
        /// </summary>
        /// <returns>a copy of the original object</returns>
        public IMachine Clone()
        {
            // Rebuilds the model through the public factory methods instead of copying fields. As
            // a result the clone gets its own ObservableImpl instances with no subscribers, and
            // each create call fires notifications on the clone as it is built.
            Machine cloneMachine = null;

            try
            {
                cloneMachine = PlatformModelFactory.CreateMachineForNameAndFirmware(String.Copy(this.name), this.firmware) as Machine;

                // create disks and disk layouts
                foreach (IDisk origDisk in this.disks)
                {
                    Disk cloneDisk = null;

                    // A style other than the three listed leaves cloneDisk null, and the
                    // CopyLayoutFrom call below then throws. That exception is wrapped in "Failed
                    // to make a deep copy".
                    switch (origDisk.PartitionStyle)
                    {
                        case PartitionStyle.MBR:
                            cloneDisk = (Disk)cloneMachine.CreateMBRDisk(String.Copy(origDisk.Win32Path), origDisk.Number, origDisk.MBRDiskSignature, origDisk.Size);
                            break;
                        case PartitionStyle.GPT:
                            // The Guid is rebuilt from its bytes, giving a copy equal in value to
                            // the original id.
                            cloneDisk = (Disk)cloneMachine.CreateGPTDisk(String.Copy(origDisk.Win32Path), origDisk.Number, new Guid(origDisk.GPTDiskId.ToByteArray()), origDisk.Size);
                            break;
                        case PartitionStyle.RAW:
                            cloneDisk = (Disk)cloneMachine.CreateRawDisk(String.Copy(origDisk.Win32Path), origDisk.Number, origDisk.Size);
                            break;
                    }

                    // doesn't set some fields like number, associations, etc.
                    cloneDisk.CopyLayoutFrom((Disk) origDisk);

                    // These must come after the create call because the Disk factory defaults are
                    // FIXED and HARDWARE. Without them, a removable disk in the original would be
                    // counted by GetDisks in the clone.
                    cloneDisk.MediaType = origDisk.MediaType;           // has to be overriden from default factory value of FIXED
                    cloneDisk.StorageStyle = origDisk.StorageStyle;     // has to be overriden from default factory value of HARDWARE
                }

                // create deep copy of volumes list, including internalId, volume name, file system, driveletter, serial number, NT device, mount points, drive size
                foreach (IVolume origVolume in this.GetVolumes())
                {
                    // volume constructor automatically associates internalId and machine reference, but requires NTDevice object
                    IVolume cloneVolume = cloneMachine.CreateNewVolume(String.Copy(origVolume.Win32Path), origVolume.NTDevice == null ? null : new NTDevice(String.Copy(origVolume.NTDevice.Name)));
                    Volume realCloneVolume = (Volume) cloneVolume;

                    // copy associations for internalId, name, file system, driveleter, serial number, size
                    realCloneVolume.InternalId = origVolume.InternalId;
                    realCloneVolume.Size = origVolume.Size;
                    // String.Copy throws on null. DriveLetter is never null because its setter
                    // turns null into empty, but Name and FileSystem can be set to null, and a
                    // null there is carried over as null.
                    cloneVolume.DriveLetter = String.Copy(origVolume.DriveLetter);
                    cloneVolume.FileSystem = origVolume.FileSystem == null ? null : String.Copy(origVolume.FileSystem);
                    cloneVolume.Name = origVolume.Name == null ? null : String.Copy(origVolume.Name);
                    cloneVolume.SerialNumber = origVolume.SerialNumber;

                    // preserve mount points
                    foreach (String mountPoint in origVolume.GetMountPoints())
                        cloneVolume.AddMountPoint(String.Copy(mountPoint));

                    // has to associate partitions through relationships with disks (and compare GPT and MBR/DiskSignature properties to identify correct disks)
                    IPartition[] partitionsForVolume = origVolume.GetPartitions();
                    foreach (IPartition partitionForVolume in partitionsForVolume)
                    {
                        IDisk diskForPartition = null;

                        // for each partition, get its disk segment
                        IDiskSegment diskSegmentForPartition = partitionForVolume.DiskSegment;
                        if (diskSegmentForPartition == null)
                            throw new TelriRoException("Failed to make deep copy of an IMachine - found a partition with no associated disk segment.");

                        // for each disk segment, find the disk
                        IDisk diskFromDiskSegment = diskSegmentForPartition.Disk;
                        if (diskFromDiskSegment == null)
                            throw new TelriRoException("Failed to make deep copy of an IMachine - found a disk segment with no associated disk.");

                        // loose way find the identical disk - sufficient for now, but we can make this more strict if we have to
                        foreach (IDisk diskInCloneMachine in cloneMachine.disks)
                        {
                            // A disk matches when both its GPT id and its MBR signature are equal.
                            // Two disks with the same pair, such as two raw disks, are not told
                            // apart, and the first one in creation order wins.
                            if (diskInCloneMachine.GPTDiskId == diskFromDiskSegment.GPTDiskId &&
                                diskInCloneMachine.MBRDiskSignature == diskFromDiskSegment.MBRDiskSignature
                               )
                            {
                                diskForPartition = diskInCloneMachine;
                                break;
                            }
                        }

                        // loose way to find the indentical partition within the disk - sufficient for now
                        foreach (IPartition partitionInCloneDisk in diskForPartition.GetPartitions())
                        {
                            if (partitionInCloneDisk.Number == partitionForVolume.Number)
                            {
                                realCloneVolume.AddPartition(partitionInCloneDisk);
                                break;
                            }
                        }
                    }
                }

                // The BCD store is assigned last, after every volume exists, because the setter
                // links applications only to volumes that are already present.
                cloneMachine.BCDStore = this.bcdStore == null ? null : this.bcdStore.Clone();
            }
            catch (TelriRoException)
            {
                throw;
            }
            catch (System.Exception ex)
            {
                throw new TelriRoException("Failed to make a deep copy of an IMachine.", ex);
            }

            return cloneMachine;
        }
        #endregion

        #region Public Interface - IObservable<IMachine>
        /// <summary>
        /// Subscribe function for the observer pattern.
        /// </summary>
        /// <param name="observer">Observer for the machine instance</param>
        /// <returns>Disposable object</returns>
        public IDisposable Subscribe(IObserver<IMachine> observer)
        {
            return observableImpl.Subscribe(observer);
        }
        #endregion

        #region Private methods - invalidate and recalculate volume to BCD store application associations
        /// <summary>
        /// Disassociates all BCD store applications from volumes - needed before a new BCD store can be assigned.
        /// </summary>
        private void RemoveVolume2BCDApplicationAssociations()
        {
            try
            {
                // GetBCDApplications returns a copy of the list, so removing entries while
                // iterating it is allowed. Only the volume side is cleared; the applications
                // themselves are not changed.
                foreach (IVolume volume in volumes.Values)
                {
                    foreach (IBCDApplication bcdApplication in volume.GetBCDApplications())
                    {
                        volume.RemoveBCDApplication(bcdApplication);
                    }
                }
            }
            catch (TelriRoException)
            {
                throw;
            }
            catch (System.Exception ex)
            {
                throw new UnexpectedExceptionCaughtException("Clearing associations between recovery machine volumes and BCD store applications.", ex);
            }
        }

        /// <summary>
        /// (Re)creates all BCD store applications from volumes.
        /// </summary>
        private void CreateVolume2BCDApplicationAssociations()
        {
            try
            {
                // With no store or no volumes there is nothing to link. A store set before any
                // volume exists stays unlinked until BCDStore is assigned a new instance.
                if (bcdStore == null || volumes.Count <= 0)
                    return;

                IBCDApplication[] bcdApplications = bcdStore.GetApplications();
                if (bcdApplications == null)
                    return;
                if (bcdApplications.Length <= 0)
                    return;

                // GetApplications is called again here, so the loop may see a different array from
                // the one checked above.
                foreach (IBCDApplication bcdApplication in bcdStore.GetApplications())
                {
                    IBCDObject bcdObject = bcdApplication as IBCDObject;
                    if (bcdObject == null)
                        throw new TelriRoException("Cannot access the properties list for a BCD store application.");

                    // find the device property, if it has one
                    IBCDDeviceElement bcdDeviceElementProperty = null;
                    foreach (IBCDElement bcdElementProperty in bcdObject.Properties)
                    {
                        // Only this element data type is treated as the application's device. The
                        // first match ends the scan, and applications without such an element are
                        // skipped.
                        if (bcdElementProperty.Datatype == 0x11000001u)      // application device element
                        {
                            bcdDeviceElementProperty = bcdElementProperty as IBCDDeviceElement;
                            if (bcdDeviceElementProperty == null)
                                throw new TelriRoException("BCD store application device property found but is not of the correct type.");
                            break;
                        }
                    }

                    // might not have a device property, nothing associate with the application
                    if (bcdDeviceElementProperty == null)
                        continue;

                    // inspect the device property - if its value is not stored in a partition of a volume, ignore it
                    IBCDPartitionDevice partitionDeviceIfAny = null;
                    IBCDDevice bcdDevice = bcdDeviceElementProperty.Value;
                    // Only Partition devices, and File or RAMDisk devices whose parent is a
                    // partition device, can be linked. Every other type, and any type not named in
                    // the switch, leaves partitionDeviceIfAny null.
                    switch (bcdDevice.DeviceType)
                    {
                        case BCDDeviceType.Boot:
                            break;
                        case BCDDeviceType.Unknown:
                            break;

                        case BCDDeviceType.LocateEx:
                            break;
                        case BCDDeviceType.QualifiedPartition:
                            break;

                        case BCDDeviceType.RAMDisk:
                            IBCDRAMDiskDevice bcdRAMDiskDevice = bcdDevice as IBCDRAMDiskDevice;
                            if (bcdRAMDiskDevice == null)
                                throw new TelriRoException("BCD store RAM disk device found but is not of the correct type.");
                            partitionDeviceIfAny = bcdRAMDiskDevice.Parent as IBCDPartitionDevice;
                            break;

                        case BCDDeviceType.File:
                            IBCDFileDevice bcdFileDevice = bcdDevice as IBCDFileDevice;
                            if (bcdFileDevice == null)
                                throw new TelriRoException("BCD store file device found but is not of the correct type.");
                            partitionDeviceIfAny = bcdFileDevice.Parent as IBCDPartitionDevice;
                            break;

                        case BCDDeviceType.Partition:
                            partitionDeviceIfAny = bcdDevice as IBCDPartitionDevice;
                            break;
                    }

                    if (partitionDeviceIfAny != null)
                    {
                        foreach (IVolume volume in volumes.Values)
                        {
                            // A match is found either by the device path plus a backslash against
                            // the drive letter (for example "C:" + "\\" matches a volume with
                            // drive letter "C:\\"), or by the path against the volume's NT device
                            // name. Each application is linked to at most one volume, the first
                            // match in key order.
                            if (partitionDeviceIfAny.Path + backslash == volume.DriveLetter)
                            {
                                volume.AddBCDApplication(bcdApplication);
                                break;
                            }
                            else if (volume.NTDevice != null && volume.NTDevice.Name == partitionDeviceIfAny.Path)
                            {
                                volume.AddBCDApplication(bcdApplication);
                                break;
                            }
                        }
                    }
                }
            }
            catch (TelriRoException)
            {
                throw;
            }
            catch (System.Exception ex)
            {
                throw new TelriRoException("Failed to associate volumes with BCD store applications.", ex);
            }
        }
        #endregion
    }
}

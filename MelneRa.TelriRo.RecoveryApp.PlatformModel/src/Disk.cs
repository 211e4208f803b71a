/*
 * Models a disk as a sorted map from byte offset to segment, where each segment is free, reserved
 * or holding one partition, and the segments follow each other without gaps. Each constructor
 * picks MBR, GPT or RAW and calls the matching Initialize method. That method lays down a reserved
 * front block, a GPT backup block at the end where it applies, and one free segment between them.
 * Partitions are carved from free space by the two GetSegmentFromFreeSpace methods, which split
 * segments; RemovePartition hands a segment back to ReturnSegmentToFreeSpace, which merges it with
 * its free neighbours. Changes are pushed to subscribers through the observable helper, and the
 * failures caught in most methods are reported with NotifyOnError before being rethrown.
 */
using System;
using System.Collections.Generic;
using MelneRa.TelriRo.Common;
using MelneRa.TelriRo.Common.Exceptions;

namespace MelneRa.TelriRo.RecoveryApp.PlatformModel
{
    /// <summary>
    /// A disk's layout lives in two places, diskSegments and partitions, and every mutating method
    /// keeps them in step: a segment's Partition and the partitions list are set or cleared
    /// together.
    /// </summary>
    public class Disk : IDisk, IObservable<IDisk>
    {
        internal static UInt64 minimumGPTPartitionTableSize = 16384;  // both first and second GPT table are 8 DOS records, so 2 tables are 16 DOS records or 16 * 512 = 16384 bytes
        /// <summary>
        /// Used as the MBR startingOffset, so the reserved MBR block at offset 0 is 512 bytes long
        /// unless a first partition later pushes it further out.
        /// </summary>
        internal static UInt64 minimumMBRMasterBootRecordSize = 512; // MBR is 1 DOS record or 512 bytes
        /// <summary>
        /// CreateNewPartitionForOffsetAndSize caps a moved startingOffset at this value (2,097,152
        /// bytes), so the reserved front block never grows past it.
        /// </summary>
        internal static UInt64 maximumStartingOffset = 0x200000; // allow MBR or GPT to be up to 2MB in size
        /// <summary>
        /// When an MBR disk turns Dynamic, a segment of this many bytes (1 MB) ending exactly at
        /// the disk's size is tagged ReservedFor.LDM.
        /// </summary>
        internal static UInt64 mbrLDMSize = 1048576; // reserved for LDM database

        private Guid vdsId;
        private string friendlyName;
        private readonly string win32Path;
        private readonly UInt32 number;
        private readonly UInt64 size;
        private UInt64 startingOffset;
        private IMachine machine;
        private PartitionStyle partitionStyle;
        private StorageStyle storageStyle;
        private MediaType mediaType;
        private Int64 cylinders;
        private UInt32 tracksPerCylinder;
        private UInt32 sectorsPerTrack;
        private UInt32 bytesPerSector;
        private UInt32 mbrDiskSignature;
        private Guid gptDiskId;
        /// <summary>
        /// Each key equals its segment's Offset. Code that moves a segment's Offset removes the
        /// entry first and adds it back under the new key, so lookups by Offset keep working.
        /// </summary>
        private SortedList<UInt64, DiskSegment> diskSegments;
        private List<Partition> partitions;
        private ObservableImpl<IDisk> observableImpl;

        /// <summary>
        /// MBR disk: with startingOffset 512, a 1,000,000,000-byte disk gets a reserved segment [0,
        /// 512) and one free segment at 512 with extent 999,999,488.
        /// </summary>
        internal Disk(IMachine machine, string win32Path, UInt32 number, UInt32 diskSignature, UInt64 size)
        {
            vdsId = Guid.Empty;
            friendlyName = string.Empty;
            mediaType = MediaType.Unknown;
            partitionStyle = PartitionStyle.MBR;
            storageStyle = StorageStyle.Basic;
            this.win32Path = win32Path;
            this.number = number;
            mbrDiskSignature = diskSignature;
            gptDiskId = Guid.Empty;
            this.size = size;
            cylinders = 0;
            tracksPerCylinder = 0;
            sectorsPerTrack = 0;
            bytesPerSector = 0;
            startingOffset = Disk.minimumMBRMasterBootRecordSize;
            this.machine = machine;
            diskSegments = new SortedList<ulong, DiskSegment>();
            partitions = new List<Partition>();
            this.InitializeAsMBR();

            // Created after InitializeAsMBR, which raises no notification; anything that notifies
            // must not be moved above this line, or the field would still be null.
            observableImpl = new ObservableImpl<IDisk>();
        }

        /// <summary>
        /// GPT disk: with startingOffset 16384, a 1,048,576,000-byte disk gets reserved blocks [0,
        /// 16384) and [1,048,559,616, end), with 1,048,543,232 free bytes between them.
        /// </summary>
        internal Disk(IMachine machine, string win32Path, UInt32 number, Guid diskId, UInt64 size)
        {
            vdsId = Guid.Empty;
            friendlyName = string.Empty;
            mediaType = MediaType.Unknown;
            partitionStyle = PartitionStyle.GPT;
            storageStyle = StorageStyle.Basic;
            this.win32Path = win32Path;
            this.number = number;
            mbrDiskSignature = 0;
            gptDiskId = diskId;
            this.size = size;
            cylinders = 0;
            tracksPerCylinder = 0;
            sectorsPerTrack = 0;
            bytesPerSector = 0;
            startingOffset = Disk.minimumGPTPartitionTableSize;
            this.machine = machine;
            diskSegments = new SortedList<ulong, DiskSegment>();
            partitions = new List<Partition>();
            this.InitializeAsGPT();

            observableImpl = new ObservableImpl<IDisk>();
        }

        /// <summary>
        /// RAW disk: startingOffset is 0, so the single free segment spans the whole disk and
        /// nothing is reserved.
        /// </summary>
        internal Disk(IMachine machine, string win32Path, UInt32 number, UInt64 size)
        {
            vdsId = Guid.Empty;
            friendlyName = string.Empty;
            mediaType = MediaType.Unknown;
            partitionStyle = PartitionStyle.RAW;
            this.win32Path = win32Path;
            this.number = number;
            mbrDiskSignature = 0;
            gptDiskId = Guid.Empty;
            this.size = size;
            startingOffset = 0;
            this.machine = machine;
            diskSegments = new SortedList<UInt64, DiskSegment>();
            partitions = new List<Partition>();
            this.InitializeAsRAW();

            observableImpl = new ObservableImpl<IDisk>();
        }

        /// <summary>
        /// The identity and geometry setters from here down only store the value; unlike Machine,
        /// they send subscribers no notification.
        /// </summary>
        public Guid VdsId
        {
            get { return vdsId; }
            set { vdsId = value; }
        }
        public string FriendlyName
        {
            get { return friendlyName; }
            set { friendlyName = value; }
        }
        public IMachine Machine
        {
            get { return machine; }
            internal set
            {
                // Subscribers hear about a new machine only when the reference really changes;
                // assigning the same object again is silent.
                if (!ReferenceEquals(machine, value))
                {
                    machine = value;
                    observableImpl.NotifyOnNext(this);
                }
            }
        }
        public string Win32Path
        {
            get { return win32Path; }
        }
        public UInt32 Number
        {
            get { return number; }
        }
        public UInt64 Size
        {
            get { return size; }
        }
        public UInt64 StartingOffset
        {
            get { return startingOffset; }
        }
        public UInt64 LargestFreeSegment
        {
            // Looks at the Extent of every segment whose Partition is null, without regard to
            // ReservedFor, and returns the largest one, or 0 if every segment holds a partition.
            get
            {
                UInt64 largestFreeSegment = 0;

                foreach (DiskSegment diskSegment in diskSegments.Values)
                {
                    if (diskSegment.Partition == null && diskSegment.Extent > largestFreeSegment)
                    {
                        largestFreeSegment = diskSegment.Extent;
                    }
                }

                return largestFreeSegment;
            }
        }
        public PartitionStyle PartitionStyle
        {
            get { return partitionStyle; }
        }
        public StorageStyle StorageStyle
        {
            get { return storageStyle; }
            set
            {
                try
                {
                    // Setting the style it already has does nothing, so a Dynamic MBR disk never
                    // tries to carve a second LDM segment.
                    if (value == storageStyle)
                    {
                        return;
                    }

                    // The size check uses the largest unpartitioned segment anywhere on the disk.
                    // The LDM segment itself is always carved out at size minus 1 MB.
                    if (partitionStyle == PartitionStyle.MBR && value == StorageStyle.Dynamic)
                    {
                        // before changing storage style to dynamic, need to know there is free space at end of disk for LDM database
                        if (LargestFreeSegment < Disk.mbrLDMSize)
                        {
                            // For example, on a disk whose largest segment without a partition is
                            // 524,288 bytes, this throws, because 1,048,576 bytes are needed.
                            throw new TelriRoException("Setting MBR disk storage style to Dynamic failed - insufficient space for the LDM database.");
                        }

                        // For a 10,485,760-byte disk this is 9,437,184, so the LDM segment covers
                        // the last 1,048,576 bytes.
                        UInt64 freeSpaceOffset = size - Disk.mbrLDMSize;
                        try
                        {
                            // If that last 1 MB is not free (already reserved, say), the carve
                            // throws and the exception is swallowed. The storage style still
                            // becomes Dynamic, and the segment there is kept as it is.
                            GetSegmentFromFreeSpaceForOffsetAndSize(freeSpaceOffset, Disk.mbrLDMSize).ReservedFor = ReservedFor.LDM;
                        }
                        catch (Exception)
                        {
                            // don't care
                        }
                    }
                    // All other changes, such as Dynamic back to Basic or any change on a GPT or
                    // RAW disk, only record the value; no segment is reserved or released.
                    storageStyle = value;
                }
                catch (TelriRoException)
                {
                    // Errors from this library pass through unchanged; any other exception is
                    // wrapped just below.
                    throw;
                }
                catch (Exception ex)
                {
                    throw new UnexpectedExceptionCaughtException("Setting the storage style on a disk.", ex);
                }
            }
        }
        public UInt32 MBRDiskSignature
        {
            get { return mbrDiskSignature; }
            set { mbrDiskSignature = value; }
        }
        public Guid GPTDiskId
        {
            get { return gptDiskId; }
            set { gptDiskId = value; }
        }
        public MediaType MediaType
        {
            get { return mediaType; }
            set { mediaType = value; }
        }
        public Int64 Cylinders
        {
            get { return cylinders; }
            set { cylinders = value; }
        }
        public UInt32 TracksPerCylinder
        {
            get { return tracksPerCylinder; }
            set { tracksPerCylinder = value; }
        }
        public UInt32 SectorsPerTrack
        {
            get { return sectorsPerTrack; }
            set { sectorsPerTrack = value; }
        }
        public UInt32 BytesPerSector
        {
            get { return bytesPerSector; }
            set { bytesPerSector = value; }
        }
        public static UInt64 MinimumGPTPartitionTableSize
        {
            get { return Disk.minimumGPTPartitionTableSize; }
        }
        public static UInt64 MinimumMBRMasterBootRecordSize
        {
            get { return Disk.minimumMBRMasterBootRecordSize; }
        }
        public static UInt64 MBRLDMSize
        {
            get { return Disk.mbrLDMSize; }
        }
        /// <summary>
        /// Returns the unreserved segments in ascending offset order, keeping those that hold a
        /// partition and free ones longer than size / 100000. On a 1,000,000,000-byte disk the
        /// threshold is 10,000, so a free 8,192-byte sliver is left out. On disks smaller than
        /// 100,000 bytes the integer threshold is 0, so every non-empty free segment is shown.
        /// </summary>
        public IDiskSegment[] GetDiskSegments()
        {
            IDiskSegment[] diskSegments = null;
            List<IDiskSegment> _diskSegments = new List<IDiskSegment>();

            foreach (UInt64 key in this.diskSegments.Keys)
            {
                if (this.diskSegments[key].ReservedFor == ReservedFor.NotReserved)
                {
                    UInt64 threshold = size / 100000;
                    if (this.diskSegments[key].Extent > threshold || this.diskSegments[key].Partition != null)
                    {
                        _diskSegments.Add(this.diskSegments[key]);
                    }
                }
            }

            diskSegments = new IDiskSegment[_diskSegments.Count];
            _diskSegments.CopyTo(diskSegments);

            return diskSegments;
        }

        public IPartition[] GetPartitions()
        {
            // The caller gets a new array, so it can't add or remove entries in the disk's own
            // list, but the Partition objects are the same instances.
            Partition[] partitions = new Partition[this.partitions.Count];
            this.partitions.CopyTo(partitions);

            return partitions;
        }

        public bool IsEmpty()
        {
            try
            {
                // Checks the segments rather than the partitions list: the disk counts as empty
                // when no segment holds a partition, whatever is reserved.
                bool isEmpty = true;

                foreach (ulong key in diskSegments.Keys)
                {
                    if (diskSegments[key].Partition != null)
                    {
                        isEmpty = false;
                        break;
                    }
                }

                return isEmpty;
            }
            catch (Exception ex)
            {
                observableImpl.NotifyOnError(ex);
                throw ex;
            }
        }

        /// <summary>
        /// Requires a disk that isn't MBR yet and has no partitions; it can start from GPT or RAW.
        /// The whole layout is rebuilt from scratch, so a front block enlarged by an earlier first
        /// partition shrinks back to 512 bytes. storageStyle isn't touched.
        /// </summary>
        public void ConvertToMBR(UInt32 diskSignature)
        {
            try
            {
                if (partitionStyle == PartitionStyle.MBR)
                {
                    throw new CannotConvertDiskPartitionStyleAlreadyInRequestedStyleException(this);
                }
                if (!this.IsEmpty())
                {
                    throw new CannotConvertDiskPartitionStyleNotEmptyException(this);
                }

                partitionStyle = PartitionStyle.MBR;
                gptDiskId = Guid.Empty;
                mbrDiskSignature = diskSignature;
                // Cleared before InitializeAsMBR, which adds keys 0 and startingOffset; with the
                // old segments still present, adding them would hit duplicate keys.
                diskSegments.Clear();

                startingOffset = Disk.minimumMBRMasterBootRecordSize;
                InitializeAsMBR();

                observableImpl.NotifyOnNext(this);
            }
            catch (CannotConvertDiskPartitionStyleAlreadyInRequestedStyleException ex1)
            {
                observableImpl.NotifyOnError(ex1);
                throw;
            }
            catch (CannotConvertDiskPartitionStyleNotEmptyException ex2)
            {
                observableImpl.NotifyOnError(ex2);
                throw;
            }
            catch (Exception ex3)
            {
                observableImpl.NotifyOnError(ex3);
                throw;
            }
        }

        /// <summary>
        /// Same rules as ConvertToMBR: the disk must not already be GPT and must hold no
        /// partitions. The layout is rebuilt with a 16,384-byte block at each end, and the MBR
        /// signature is zeroed.
        /// </summary>
        public void ConvertToGPT(Guid diskId)
        {
            try
            {
                if (partitionStyle == PartitionStyle.GPT)
                {
                    throw new CannotConvertDiskPartitionStyleAlreadyInRequestedStyleException(this);
                }
                if (!this.IsEmpty())
                {
                    throw new CannotConvertDiskPartitionStyleNotEmptyException(this);
                }

                partitionStyle = PartitionStyle.GPT;
                gptDiskId = diskId;
                mbrDiskSignature = 0;
                diskSegments.Clear();

                startingOffset = Disk.minimumGPTPartitionTableSize;
                InitializeAsGPT();

                observableImpl.NotifyOnNext(this);
            }
            catch (CannotConvertDiskPartitionStyleAlreadyInRequestedStyleException ex1)
            {
                observableImpl.NotifyOnError(ex1);
                throw;
            }
            catch (CannotConvertDiskPartitionStyleNotEmptyException ex2)
            {
                observableImpl.NotifyOnError(ex2);
                throw;
            }
            catch (Exception ex3)
            {
                observableImpl.NotifyOnError(ex3);
                throw;
            }
        }

        /// <summary>
        /// Tries the start offset of each segment as the desired offset, in ascending order, and
        /// returns the first placement the other overload accepts. On an MBR disk the first key is
        /// 0, which is raised to 512 and then rounded up to 1,048,576. When no segment works it
        /// returns false, and both outputs are 0.
        /// </summary>
        public bool BestOffsetAndSizeFor(UInt64 minSize, UInt64 maxSize, out UInt64 offset, out UInt64 size)
        {
            try
            {
                offset = 0;
                size = 0;
                bool bestOffsetAndSizeFound = false;

                foreach (ulong diskSegmentKey in diskSegments.Keys)
                {
                    bestOffsetAndSizeFound = this.BestOffsetAndSizeFor(diskSegmentKey, minSize, maxSize, out offset, out size);
                    if (bestOffsetAndSizeFound)
                    {
                        break;
                    }
                }

                return bestOffsetAndSizeFound;
            }
            catch (TelriRoException)
            {
                throw;
            }
            catch (Exception ex)
            {
                throw new UnexpectedExceptionCaughtException("Finding best offset and size for input min and max size.", ex);
            }
        }

        /// <summary>
        /// Raises desiredOffset to startingOffset, then rounds it up to the next 1 MB boundary. It
        /// then looks for a free, unreserved segment that contains that offset and still holds
        /// minSize plus a 1 MB pad after it. The size it returns runs to the segment's end less the
        /// pad, capped at maxSize. Because of the fit test, that size is never below minSize.
        /// Nothing is allocated.
        /// </summary>
        public bool BestOffsetAndSizeFor(UInt64 desiredOffset, UInt64 minSize, UInt64 maxSize, out UInt64 offset, out UInt64 size)
        {
            try
            {
                bool bestOffsetAndSizeFound = false;
                UInt64 padFrontForAlignment = 1048576; // 1MB allowance to bias future partitions and volumes to start on 1MB alginment
                offset = 0;
                size = 0;
                UInt64 extent = 0;

                UInt64 desiredAjustedOffset = desiredOffset;
                if (desiredAjustedOffset < startingOffset)
                {
                    desiredAjustedOffset = startingOffset;
                }
                // Rounding happens after the clamp, so a GPT startingOffset of 16384 becomes
                // 1,048,576 rather than 16384.
                desiredAjustedOffset = AdjustOffset(desiredAjustedOffset);

                DiskSegment spanningDiskSegment = null;
                foreach (ulong diskSegmentKey in diskSegments.Keys)
                {
                    DiskSegment diskSegment = diskSegments[diskSegmentKey];
                    // Only free, unreserved segments count; the first one in offset order that
                    // satisfies the test below is taken.
                    if (diskSegment.ReservedFor == ReservedFor.NotReserved && diskSegment.Partition == null)
                    {
                        if (desiredAjustedOffset >= diskSegment.Offset && 
                            desiredAjustedOffset < (diskSegment.Offset + diskSegment.Extent) && 
                            (desiredAjustedOffset + minSize + padFrontForAlignment) <= (diskSegment.Offset + diskSegment.Extent))
                        {
                            spanningDiskSegment = diskSegment;
                            break;
                        }
                    }
                }

                if (spanningDiskSegment != null)
                {
                    // Example: free segment at 512 with extent 999,999,488, adjusted offset
                    // 1,048,576. The relative offset is 1,048,064, the remaining length is
                    // 998,951,424, and after the pad it is 997,902,848. The range then ends
                    // exactly 1 MB before the segment's end at 1,000,000,000.
                    UInt64 desiredOffsetRelativeToSegment = desiredAjustedOffset - spanningDiskSegment.Offset;
                    extent = spanningDiskSegment.Extent - desiredOffsetRelativeToSegment;
                    extent -= padFrontForAlignment;
                    if (extent > maxSize)
                    {
                        extent = maxSize;
                    }

                    offset = desiredAjustedOffset;
                    size = extent;
                    bestOffsetAndSizeFound = true;
                }

                return bestOffsetAndSizeFound;
            }
            catch (TelriRoException)
            {
                throw;
            }
            catch (Exception ex)
            {
                throw new UnexpectedExceptionCaughtException("Finding best offset and size for input min and max size.", ex);
            }
        }

        /// <summary>
        /// First fit: the partition goes into the lowest free, unreserved segment that is at least
        /// size bytes long, and that segment's tail is split off as new free space. The partition's
        /// type follows partitionStyle. Subscribers can get two notifications, one from the split
        /// and one here.
        /// </summary>
        public IPartition CreateNewPartitionForSize(UInt64 size, UInt32 number)
        {
            try
            {
                // This only rejects sizes larger than the whole disk; a size that fits no single
                // free segment is rejected later by GetSegmentFromFreeSpaceForSize.
                if (size > this.size)
                {
                    throw new TelriRoException("The requested size is greater than the size of the disk.");
                }

                DiskSegment diskSegment = this.GetSegmentFromFreeSpaceForSize(size);

                Partition partition = null;
                if (partitionStyle == PartitionStyle.MBR)
                {
                    partition = new PartitionMBR(diskSegment, number);
                }
                else if (partitionStyle == PartitionStyle.GPT)
                {
                    partition = new PartitionGPT(diskSegment, number);
                }
                else
                {
                    partition = new Partition(diskSegment, number);
                }
                // The segment and the partition are linked before the partition joins the list;
                // RemovePartition relies on both links.
                diskSegment.Partition = partition;
                partitions.Add(partition);

                observableImpl.NotifyOnNext(this);
                return partition;
            }

            catch (CannotFindFreeSegmentOnDiskException ex1)
            {
                observableImpl.NotifyOnError(ex1);
                throw ex1;
            }
            catch (CannotFindFreeSegmentOnDiskLargeEnoughForSizeException ex2)
            {
                observableImpl.NotifyOnError(ex2);
                throw ex2;
            }
            catch (Exception ex)
            {
                observableImpl.NotifyOnError(ex);
                throw;
            }
        }

        /// <summary>
        /// Places a partition at an exact byte range. The range must start at or after
        /// startingOffset and lie entirely inside the disk, and it must fit inside one free,
        /// unreserved segment.
        /// </summary>
        public IPartition CreateNewPartitionForOffsetAndSize(UInt64 offset, UInt64 size, UInt32 number)
        {
            try
            {
                // For example, on a GPT disk (startingOffset 16384), an offset of 8192 is rejected
                // because it falls in the front reserved block.
                if (offset < startingOffset)
                {
                    throw new TelriRoException("The requested offset is within a reserved area of the disk.");
                }
                if (offset >= this.size)
                {
                    throw new TelriRoException("The requested offset is greater than or equal to the size of the disk.");
                }
                if ((offset + size) > this.size)
                {
                    throw new TelriRoException("The requested area extends beyond the size of the disk.");
                }

                // On a disk with no partitions, a first partition placed further in moves the
                // reserved front area up to its offset, capped at 2 MB. The layout is then
                // rebuilt; a Dynamic MBR disk gets its LDM segment back.
                if (partitions.Count <= 0 && offset > startingOffset)
                {
                    // Example: on an empty MBR disk, offset 1,048,576 makes the front block [0,
                    // 1,048,576). Offset 3,145,728 is capped to 2,097,152, so the free segment
                    // starts there and the partition is carved out from inside it.
                    startingOffset = offset;
                    if (startingOffset > Disk.maximumStartingOffset)
                    {
                        startingOffset = Disk.maximumStartingOffset;
                    }
                    // The old segments must go first, because each Initialize method adds a
                    // segment at key 0 or at startingOffset, which would otherwise collide.
                    diskSegments.Clear();
                    switch (partitionStyle)
                    {
                        case PartitionStyle.MBR:
                            InitializeAsMBR();
                            // The rebuild has dropped any earlier LDM segment, so a Dynamic MBR
                            // disk reserves the last 1 MB again before the new partition is
                            // placed.
                            if (storageStyle == StorageStyle.Dynamic)
                                GetSegmentFromFreeSpaceForOffsetAndSize(this.size - Disk.mbrLDMSize, Disk.mbrLDMSize).ReservedFor = ReservedFor.LDM;
                            break;
                        case PartitionStyle.GPT:
                            InitializeAsGPT();
                            break;
                        case PartitionStyle.RAW:
                            InitializeAsRAW();
                            break;
                        default:
                            break;
                    }
                }

                // Splits the enclosing free segment into up to three pieces and returns the middle
                // piece, which still has no partition until the next lines attach one.
                DiskSegment diskSegment = this.GetSegmentFromFreeSpaceForOffsetAndSize(offset, size);

                Partition partition = null;
                if (PartitionStyle == PartitionStyle.MBR)
                {
                    partition = new PartitionMBR(diskSegment, number);
                }
                else if (PartitionStyle == PartitionStyle.GPT)
                {
                    partition = new PartitionGPT(diskSegment, number);
                }
                else
                {
                    partition = new PartitionRAW(diskSegment, number);
                }
                diskSegment.Partition = partition;
                partitions.Add(partition);

                observableImpl.NotifyOnNext(this);
                return partition;
            }
            catch (CannotFindFreeSegmentOnDiskException ex1)
            {
                observableImpl.NotifyOnError(ex1);
                throw ex1;
            }
            catch (CannotFindFreeSegmentOnDiskForOffsetAndSizeException ex2)
            {
                observableImpl.NotifyOnError(ex2);
                throw ex2;
            }
            catch (Exception ex)
            {
                observableImpl.NotifyOnError(ex);
                throw ex;
            }
        }

        /// <summary>
        /// Checks that the partition's segment belongs to this disk, that the partition is in the
        /// list and that no volume uses it. Only then does it unlink both sides, give the segment
        /// back and drop the partition. A partition that isn't a Partition fails the list check,
        /// because the cast gives null.
        /// </summary>
        public void RemovePartition(IPartition partition)
        {
            try
            {
                Partition _partition = partition as Partition;
                DiskSegment diskSegment = partition.DiskSegment as DiskSegment;
                if (diskSegment == null)
                {
                    throw new CannotRemovePartitionNoAssociationException(this, partition);
                }
                Disk disk = diskSegment.Disk as Disk;
                if (disk == null)
                {
                    throw new CannotRemovePartitionNoAssociationException(this, partition);
                }
                if (!ReferenceEquals(this, disk))
                {
                    throw new CannotRemovePartitionWrongDiskException(this, partition);
                }
                if (!partitions.Contains(_partition))
                {
                    throw new CannotRemovePartitionNotFoundException(this, partition);
                }
                if (partition.Volume != null)
                {
                    throw new CannotRemovePartitionAllocatedToVolumeException(partition);
                }

                // Both links are cleared before the segment is returned, because
                // ReturnSegmentToFreeSpace rejects a segment that still holds a partition.
                _partition.DiskSegment = null;
                diskSegment.Partition = null;

                // After this, the segment object may be gone from the disk, replaced by a merged
                // free segment.
                ReturnSegmentToFreeSpace(diskSegment);

                partitions.Remove(_partition);

                observableImpl.NotifyOnNext(this);
            }
            catch (CannotRemovePartitionWrongDiskException ex1)
            {
                observableImpl.NotifyOnError(ex1);
                throw ex1;
            }
            catch (CannotRemovePartitionNotFoundException ex2)
            {
                observableImpl.NotifyOnError(ex2);
                throw ex2;
            }
            catch (CannotRemovePartitionAllocatedToVolumeException ex3)
            {
                observableImpl.NotifyOnError(ex3);
                throw ex3;
            }
            catch (CannotReturnDiskSegmentToFreeSpaceNotFoundException ex4)
            {
                observableImpl.NotifyOnError(ex4);
                throw ex4;
            }
            catch (CannotReturnDiskSegmentToFreeSpaceAllocatedToPartitionException ex5)
            {
                observableImpl.NotifyOnError(ex5);
                throw ex5;
            }
            catch (Exception ex)
            {
                observableImpl.NotifyOnError(ex);
                throw ex;
            }
        }

        public IDisposable Subscribe(IObserver<IDisk> observer)
        {
            return observableImpl.Subscribe(observer);
        }

        /// <summary>
        /// Replaces this disk's segments and partitions with new copies of other's, each bound to
        /// this disk. It also takes other's startingOffset and geometry. partitionStyle,
        /// storageStyle, size and identifiers stay as they were, while the partition subclass
        /// follows other's style. Subscribers aren't notified.
        /// </summary>
        internal void CopyLayoutFrom(Disk other)
        {
            try
            {
                partitions.Clear();
                diskSegments.Clear();
                startingOffset = other.startingOffset;
                cylinders = other.cylinders;
                tracksPerCylinder = other.tracksPerCylinder;
                sectorsPerTrack = other.sectorsPerTrack;
                bytesPerSector = other.bytesPerSector;

                foreach (ulong segmentKey in other.diskSegments.Keys)
                {
                    DiskSegment otherDiskSegment = other.diskSegments[segmentKey];

                    // A new segment at the same key and with the same extent and reservation as
                    // the source. Only the partition, if any, is attached below, so segment
                    // objects are never shared between disks.
                    DiskSegment copyToDiskSegment = new DiskSegment(this, segmentKey, otherDiskSegment.Extent, otherDiskSegment.ReservedFor);
                    if (diskSegments.ContainsKey(segmentKey))
                    {
                        throw new TelriRoException("Disk layout copy failed - disk already contains a disk segment at offset " + segmentKey.ToString());
                    }
                    else
                    {
                        diskSegments.Add(segmentKey, copyToDiskSegment);
                    }

                    // check if other disk segment has an associated partition

                    // NOTE: don't bother with the imaplus partition/volume here because we can apply that on the target later
                    if (otherDiskSegment.Partition != null)
                    {
                        Partition copyToPartition = null;
                        Partition otherPartition = otherDiskSegment.Partition as Partition;
                        // A GPT copy carries its id, type, name and attributes; an MBR copy
                        // carries its type and boot flag; any other style gets a plain Partition
                        // with only the number.
                        if (other.partitionStyle == PartitionStyle.GPT)
                        {
                            PartitionGPT otherPartitionGPT = otherPartition as PartitionGPT;
                            PartitionGPT copyToPartitionGPT = new PartitionGPT(copyToDiskSegment, otherPartitionGPT.Number);
                            copyToPartitionGPT.GPTPartitionId = otherPartitionGPT.GPTPartitionId;
                            copyToPartitionGPT.GPTPartitionType = otherPartitionGPT.GPTPartitionType;
                            copyToPartitionGPT.GPTPartitionName = otherPartitionGPT.GPTPartitionName;
                            copyToPartitionGPT.AddAttribute(otherPartitionGPT.GPTPartitionAttributes);

                            copyToPartition = copyToPartitionGPT;
                        }
                        else if (other.partitionStyle == PartitionStyle.MBR)
                        {
                            PartitionMBR otherPartitionMBR = otherPartition as PartitionMBR;
                            PartitionMBR copyToPartitionMBR = new PartitionMBR(copyToDiskSegment, otherPartitionMBR.Number);
                            copyToPartitionMBR.MBRPartitionType = otherPartitionMBR.MBRPartitionType;
                            copyToPartitionMBR.IsBootPartition = otherPartitionMBR.IsBootPartition;

                            copyToPartition = copyToPartitionMBR;
                        }
                        else
                        {
                            copyToPartition = new Partition(copyToDiskSegment, otherPartition.Number);
                        }

                        if (partitions.Contains(copyToPartition))
                        {
                            throw new TelriRoException("Disk layout copy failed - disk already contains a partition with number " + copyToPartition.Number.ToString());
                        }
                        else
                        {
                            copyToDiskSegment.Partition = copyToPartition;
                            partitions.Add(copyToPartition);
                        }
                    }
                }
            }
            catch (TelriRoException)
            {
                throw;
            }
            catch (Exception ex)
            {
                throw new TelriRoException("Copying the layout of one disk to another.", ex);
            }
        }

        /// <summary>
        /// Finds the run of consecutive free, unreserved segments that contains this exact segment
        /// object. It removes that whole run and adds one new free segment covering it. Because
        /// segments follow each other without gaps, the sum of their extents equals the span.
        /// </summary>
        internal void ReturnSegmentToFreeSpace(DiskSegment diskSegment)
        {
            try
            {
                if (!ReferenceEquals(this, diskSegment.Disk))
                {
                    throw new CannotReturnDiskSegmentToFreeSpaceWrongDiskException(this, diskSegment);
                }
                if (diskSegment.Partition != null)
                {
                    throw new CannotReturnDiskSegmentToFreeSpaceAllocatedToPartitionException(diskSegment, this);
                }

                // find the run of contiguous free disk segments that holds the disk segment
                SortedList<UInt64, DiskSegment> freeSegments = new SortedList<UInt64, DiskSegment>();
                bool foundStarting = false;

                // The outer loop walks the runs. The inner loop gathers one run and stops at the
                // first reserved or allocated segment. If the target isn't in that run, the run is
                // dropped and k++ steps past the blocking segment.
                int k = 0;
                while (k < diskSegments.Keys.Count)
                {
                    while (k < diskSegments.Keys.Count)
                    {
                        UInt64 key = diskSegments.Keys[k];
                        bool isReserved = diskSegments[key].ReservedFor != ReservedFor.NotReserved;
                        bool isAllocated = diskSegments[key].Partition != null;
                        if (isReserved || isAllocated)
                        {
                            break;
                        }

                        freeSegments.Add(key, diskSegments[key]);
                        k++;
                    }

                    foundStarting = false;
                    try
                    {
                        // The check uses reference identity, so a different object stored at the
                        // same offset doesn't count as the segment being returned.
                        if (freeSegments.ContainsKey(diskSegment.Offset) && ReferenceEquals(diskSegment, freeSegments[diskSegment.Offset]))
                        {
                            foundStarting = true;
                        }
                    }
                    catch (Exception)
                    {
                        throw;
                    }
                    if (foundStarting)
                    {
                        break;
                    }

                    freeSegments.Clear();
                    k++;
                }
                // Reached when no run holds the segment, for example when it was never in
                // diskSegments or is itself reserved.
                if (!foundStarting || freeSegments.Count <= 0)
                {
                    throw new CannotReturnDiskSegmentToFreeSpaceNotFoundException(diskSegment, this);
                }

                // Starts at the disk size as an upper bound; the loop lowers it to the run's first
                // offset.
                UInt64 newOffset = size;
                UInt64 newExtent = 0;
                foreach (ulong key in freeSegments.Keys)
                {
                    newExtent += freeSegments[key].Extent;
                    if (newOffset > freeSegments[key].Offset)
                    {
                        newOffset = freeSegments[key].Offset;
                    }
                    this.diskSegments.Remove(key);
                }
                // Example: free [512, 1 MB), the returned segment [1 MB, 3 MB) and free [3 MB, 10
                // MB), followed by a partition at 10 MB, merge into one segment at 512 with extent
                // 10 MB - 512. Earlier references to the three old objects no longer belong to the
                // layout.
                this.diskSegments.Add(newOffset, new DiskSegment(this, newOffset, newExtent, ReservedFor.NotReserved));

                observableImpl.NotifyOnNext(this);
            }
            catch (CannotReturnDiskSegmentToFreeSpaceWrongDiskException ex1)
            {
                observableImpl.NotifyOnError(ex1);
                throw ex1;
            }
            catch (CannotReturnDiskSegmentToFreeSpaceAllocatedToPartitionException ex2)
            {
                observableImpl.NotifyOnError(ex2);
                throw ex2;
            }
            catch (CannotReturnDiskSegmentToFreeSpaceNotFoundException ex3)
            {
                observableImpl.NotifyOnError(ex3);
                throw ex3;
            }
            catch (Exception ex)
            {
                observableImpl.NotifyOnError(ex);
                throw ex;
            }
        }

        /// <summary>
        /// Takes the first free, unreserved segment that fully covers [offset, offset + size) and
        /// returns a segment for exactly that range. It stays free (no partition, NotReserved), so
        /// the caller must then attach a partition or set ReservedFor. If a free segment exists but
        /// none covers the range, the more specific exception is thrown.
        /// </summary>
        internal DiskSegment GetSegmentFromFreeSpaceForOffsetAndSize(UInt64 offset, UInt64 size)
        {
            try
            {
                DiskSegment diskSegment = null;

                bool sizeMatchExists = false;
                foreach (ulong diskSegmentKey in this.diskSegments.Keys)
                {
                    DiskSegment _diskSegment = this.diskSegments[diskSegmentKey];
                    if (_diskSegment.ReservedFor != ReservedFor.NotReserved)
                    {
                        continue;
                    }
                    if (_diskSegment.Partition != null)
                    {
                        continue;
                    }
                    sizeMatchExists = true;

                    if (_diskSegment.Offset <= offset && (_diskSegment.Offset + _diskSegment.Extent) >= (offset + size))
                    {
                        // found a hit - resplit it into three pieces as needed
                        if ((_diskSegment.Offset == offset) && ((_diskSegment.Offset + _diskSegment.Extent) == (offset + size)))
                        {
                            // exact match - just use the existing disk segment
                            diskSegment = _diskSegment;
                            break;
                        }
                        else
                        {
                            // remove original disk segment from disk
                            this.diskSegments.Remove(_diskSegment.Offset);

                            DiskSegment beforeFree = null;
                            DiskSegment afterFree = null;
                            if (_diskSegment.Offset < offset)
                            {
                                // Example: free [1 MB, 100 MB) and a request for 20 MB at 10 MB
                                // give a free piece [1 MB, 10 MB) here, a free piece [30 MB, 100
                                // MB) below, and the reused object resized to [10 MB, 30 MB).
                                beforeFree = new DiskSegment(this, _diskSegment.Offset, offset - _diskSegment.Offset, ReservedFor.NotReserved);
                                this.diskSegments.Add(beforeFree.Offset, beforeFree);
                            }
                            if ((_diskSegment.Offset + _diskSegment.Extent) > (offset + size))
                            {
                                UInt64 freetfterOriginalDiskSegmentEnd = _diskSegment.Offset + _diskSegment.Extent;
                                UInt64 newDiskSegmentEnd = offset + size;
                                afterFree = new DiskSegment(this, offset + size, freetfterOriginalDiskSegmentEnd - newDiskSegmentEnd, ReservedFor.NotReserved);
                                this.diskSegments.Add(afterFree.Offset, afterFree);
                            }
                            // readjust original disk segment to be in the middle of segments
                            _diskSegment.Offset = offset;
                            _diskSegment.Extent = size;

                            // The list was changed inside the foreach, so the break just below is
                            // needed; the enumeration must not go on after the change.
                            this.diskSegments.Add(_diskSegment.Offset, _diskSegment);
                            diskSegment = _diskSegment;
                            break;
                        }
                    }
                }

                if (diskSegment == null)
                {
                    if (sizeMatchExists)
                    {
                        throw new CannotFindFreeSegmentOnDiskForOffsetAndSizeException(this, offset, size);
                    }
                    else
                    {
                        throw new CannotFindFreeSegmentOnDiskException(this);
                    }
                }

                // Subscribers are notified even on an exact match, where nothing was split.
                observableImpl.NotifyOnNext(this);
                return diskSegment;
            }

            catch (CannotFindFreeSegmentOnDiskForOffsetAndSizeException ex1)
            {
                observableImpl.NotifyOnError(ex1);
                throw ex1;
            }
            catch (CannotFindFreeSegmentOnDiskException ex2)
            {
                observableImpl.NotifyOnError(ex2);
                throw ex2;
            }
            catch (Exception ex)
            {
                observableImpl.NotifyOnError(ex);
                throw ex;
            }
        }

        /// <summary>
        /// First fit by ascending offset. The chosen segment keeps its offset and key and shrinks
        /// to size, and the rest of it becomes a new free segment. As with the offset version, the
        /// returned segment is still free until the caller attaches something.
        /// </summary>
        internal DiskSegment GetSegmentFromFreeSpaceForSize(UInt64 size)
        {
            try
            {
                DiskSegment diskSegment = null;

                bool sizeMatchExists = false;
                foreach (ulong key in this.diskSegments.Keys)
                {
                    DiskSegment _diskSegment = this.diskSegments[key];
                    if (_diskSegment.ReservedFor != ReservedFor.NotReserved)
                    {
                        continue;
                    }
                    if (_diskSegment.Partition != null)
                    {
                        continue;
                    }
                    sizeMatchExists = true;

                    if (_diskSegment.Extent >= size)
                    {
                        diskSegment = _diskSegment;
                        break;
                    }
                }

                if (diskSegment == null)
                {
                    if (sizeMatchExists)
                    {
                        throw new CannotFindFreeSegmentOnDiskLargeEnoughForSizeException(this, size);
                    }
                    else
                    {
                        throw new CannotFindFreeSegmentOnDiskException(this);
                    }
                }

                if (diskSegment.Extent == size)
                {
                    return diskSegment;
                }
                else
                {
                    // resplit current disk segment
                    UInt64 newOffset = diskSegment.Offset + size;
                    // Example: free segment at 512 with extent 999,999,488 and a request for
                    // 100,000,000. The new free segment starts at 100,000,512 with extent
                    // 899,999,488, and the returned one keeps 512 with extent 100,000,000.
                    UInt64 newExtent = diskSegment.Extent - size;
                    this.diskSegments.Add(newOffset, new DiskSegment(this, newOffset, newExtent, ReservedFor.NotReserved));

                    observableImpl.NotifyOnNext(this);
                    diskSegment.Extent = size;
                    return diskSegment;
                }
            }

            catch (CannotFindFreeSegmentOnDiskException ex1)
            {
                observableImpl.NotifyOnError(ex1);
                throw ex1;
            }
            catch (CannotFindFreeSegmentOnDiskLargeEnoughForSizeException ex2)
            {
                observableImpl.NotifyOnError(ex2);
                throw ex2;
            }
            catch (Exception ex)
            {
                observableImpl.NotifyOnError(ex);
                throw ex;
            }
        }

        /// <summary>
        /// Expects an empty diskSegments and a size of at least startingOffset; with a smaller
        /// size, the unsigned subtraction would wrap. It builds a reserved front block tagged MBR
        /// and one free segment up to the end of the disk.
        /// </summary>
        private void InitializeAsMBR()
        {
            diskSegments.Add(0, new DiskSegment(this, 0, startingOffset, ReservedFor.MBR));
            UInt64 free = size - startingOffset;
            diskSegments.Add(startingOffset, new DiskSegment(this, startingOffset, free, ReservedFor.NotReserved));
        }

        /// <summary>
        /// The back reserved block holds the backup table: minimumGPTPartitionTableSize long, it
        /// always ends exactly at size, whatever startingOffset has grown to.
        /// </summary>
        private void InitializeAsGPT()
        {
            UInt64 backupGPTTableOffset = size - Disk.minimumGPTPartitionTableSize;
            // Example: a 1,048,576,000-byte disk with startingOffset 2,097,152 puts the backup
            // block at 1,048,559,616 and leaves 1,046,462,464 free bytes. size must be at least
            // startingOffset + 16384, or the unsigned subtraction wraps.
            UInt64 free = backupGPTTableOffset - startingOffset;
            diskSegments.Add(0, new DiskSegment(this, 0, startingOffset, ReservedFor.GPT));
            diskSegments.Add(startingOffset, new DiskSegment(this, startingOffset, free, ReservedFor.NotReserved));
            diskSegments.Add(backupGPTTableOffset, new DiskSegment(this, backupGPTTableOffset, Disk.minimumGPTPartitionTableSize, ReservedFor.GPT));
        }

        private void InitializeAsRAW()
        {
            // One free segment from startingOffset to the end. If startingOffset has been raised
            // above 0, no segment covers the bytes before it.
            diskSegments.Add(startingOffset, new DiskSegment(this, startingOffset, size - startingOffset, ReservedFor.NotReserved));
        }

        /// <summary>
        /// Rounds up to the next multiple of 1,048,576 and leaves exact multiples alone: 512
        /// becomes 1,048,576, 1,048,577 becomes 2,097,152, and 2,097,152 stays 2,097,152.
        /// </summary>
        private UInt64 AdjustOffset(UInt64 offset)
        {
            UInt64 hashDivisor = 1048576;
            UInt64 adjustedOffset = offset;
            UInt64 remainder = adjustedOffset % hashDivisor;
            if (remainder != 0)
            {
                adjustedOffset -= remainder;
                adjustedOffset += hashDivisor;
            }
            return adjustedOffset;
        }
    }
}

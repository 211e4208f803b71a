/*
 * Defines the exceptions the platform model raises when an operation on machines, disks, disk
 * segments, partitions or volumes cannot go ahead: creating a volume, finding free disk space,
 * removing disks, partitions, volumes, mount points or BCD applications, and returning a segment
 * to free space. Each type passes a fixed English message to the TelriRoException base
 * constructor. It keeps the objects involved in private fields and exposes them through get-only
 * properties. The types share no state and need no call order: each is built once with its context
 * and read by whatever catches it.
 */
using System;
using MelneRa.TelriRo.Common.Exceptions;

namespace MelneRa.TelriRo.RecoveryApp.PlatformModel
{
    // CannotCreateVolumePartitionAssociatedWithAnotherVolumeException
    public class CannotCreateVolumePartitionAssociatedWithAnotherVolumeException : TelriRoException
    {
        /// <summary>
        /// The partition the create-volume request targeted. The constructor does no checks, so a
        /// null argument is stored and later returned as null.
        /// </summary>
        private readonly IPartition partition;

        /// <summary>
        /// Thrown when the chosen partition is already tied to another volume. The message is the
        /// same for every instance, so the Partition property is the only way to tell which
        /// partition caused the failure.
        /// </summary>
        public CannotCreateVolumePartitionAssociatedWithAnotherVolumeException(IPartition partition)
            : base("Cannot create a volume on this partition - the partition is already associated with another volume.") 
        {
            this.partition = partition;
        }

        public IPartition Partition
        {
            get { return partition; }
        }
    }

    // CannotCreateVolumeAlreadyExistsException
    public class CannotCreateVolumeAlreadyExistsException : TelriRoException
    {
        /// <summary>
        /// The machine on which the new volume was to be created.
        /// </summary>
        private readonly IMachine machine;
        /// <summary>
        /// The Win32 path exactly as the caller passed it, with no trimming or validation. The
        /// message speaks of a GUID name, so a handler reads this property to learn which name
        /// clashed.
        /// </summary>
        private readonly string win32Path;

        /// <summary>
        /// Both arguments are only stored; no lookup on the machine happens here, so the clash must
        /// already have been found by the caller.
        /// </summary>
        public CannotCreateVolumeAlreadyExistsException(IMachine machine, string win32Path)
            : base("Cannot create a new volume - a volume with this GUID name already exists on this machine.")
        {
            this.machine = machine;
            this.win32Path = win32Path;
        }

        public IMachine Machine
        {
            get { return machine; }
        }

        public string Win32Path
        {
            get { return win32Path; }
        }
        
    }

    // CannotCreateVolumePartitionWrongMachineException
    public class CannotCreateVolumePartitionWrongMachineException : TelriRoException
    {
        private readonly IMachine machine;
        private readonly IPartition partition;

        /// <summary>
        /// Keeps both the machine and the partition so that a handler has both sides of the
        /// mismatch named in the message. Which machine is passed is left to the caller.
        /// </summary>
        public CannotCreateVolumePartitionWrongMachineException(IMachine machine, IPartition partition)
            : base("Cannot create a volume on this partition - the partition belongs to another machine.")
        {
            this.machine = machine;
            this.partition = partition;
        }

        public IMachine Machine
        {
            get { return machine; }
        }

        public IPartition Partition
        {
            get { return partition; }
        }

         
    }

    // CannotFindFreeSegmentOnDiskException
    public class CannotFindFreeSegmentOnDiskException : TelriRoException
    {
        /// <summary>
        /// The disk that had no free segment at all. This type carries no request details, unlike
        /// the two types after it, which also store the offset or size that could not be met.
        /// </summary>
        private readonly IDisk disk;

        public CannotFindFreeSegmentOnDiskException(IDisk disk)
            : base("Cannot find a free segment on this disk.")
        {
            this.disk = disk;
        }

        public IDisk Disk
        {
            get { return disk; }
        }

    }

    // CannotFindFreeSegmentOnDiskForOffsetAndSizeException
    public class CannotFindFreeSegmentOnDiskForOffsetAndSizeException : TelriRoException
    {
        private readonly IDisk disk;
        /// <summary>
        /// Unsigned 64-bit, so it ranges from 0 to UInt64.MaxValue and can never be negative. The
        /// class does not compare it with the disk's size.
        /// </summary>
        private readonly UInt64 offset;
        /// <summary>
        /// Stored exactly as requested. A request with size 0 is kept as 0, because this class has
        /// no check that would reject it.
        /// </summary>
        private readonly UInt64 size;

        /// <summary>
        /// Thrown when no free segment fits a request that fixes both the start and the length.
        /// Disk, offset and size are kept so the failed request can be reported or retried.
        /// </summary>
        public CannotFindFreeSegmentOnDiskForOffsetAndSizeException(IDisk disk, UInt64 offset, UInt64 size)
            : base("Cannot find a free segment on this disk for the requested offset and size.")
        {
            this.disk = disk;
            this.offset = offset;
            this.size = size;
        }

        public IDisk Disk
        {
            get { return disk; }
        }

        public UInt64 Offset
        {
            get { return offset; }
        }

        public UInt64 Size
        {
            get { return size; }
        }
    }

    // CannotFindFreeSegmentOnDiskLargeEnoughForSizeException
    public class CannotFindFreeSegmentOnDiskLargeEnoughForSizeException : TelriRoException
    {
        private readonly IDisk disk;
        /// <summary>
        /// The requested size that no single free segment could hold. Only a size is stored here,
        /// because this request does not fix a start position.
        /// </summary>
        private readonly UInt64 size;

        /// <summary>
        /// Differs from the offset-and-size exception in carrying no offset. Handlers that catch
        /// both types must not expect an Offset property on this one.
        /// </summary>
        public CannotFindFreeSegmentOnDiskLargeEnoughForSizeException(IDisk disk, UInt64 size)
            : base("Cannot find a free segment on this disk large enough for the requested size.")
        {
            this.disk = disk;
            this.size = size;
        }

        public IDisk Disk
        {
            get { return disk; }
        }

        public UInt64 Size
        {
            get { return size; }
        }
    }

    // CannotRemoveDiskNoAssociationException
    public class CannotRemoveDiskNoAssociationException : TelriRoException
    {
        /// <summary>
        /// The disk that could not be removed. No machine is stored, which matches the message: the
        /// disk has no machine association to report.
        /// </summary>
        private readonly IDisk disk;

        public CannotRemoveDiskNoAssociationException(IDisk disk)
            : base("Cannot remove the disk - it is not associated with any machine.")
        {
            this.disk = disk;
        }

        public IDisk Disk
        {
            get { return disk; }
        }
    }

    // CannotRemoveDiskNotEmptyException
    public class CannotRemoveDiskNotEmptyException : TelriRoException
    {
        private readonly IDisk disk;

        /// <summary>
        /// Thrown when the disk still holds partitions. Only the disk is kept, so a handler must
        /// look at the disk itself to find the partitions that block removal.
        /// </summary>
        public CannotRemoveDiskNotEmptyException(IDisk disk)
            : base("Cannot remove the disk - it contains partitions.")
        {
            this.disk = disk;
        }

        public IDisk Disk
        {
            get { return disk; }
        }
    } 

    // CannotRemoveDiskNotFoundException
    public class CannotRemoveDiskNotFoundException : TelriRoException
    {
        private readonly IMachine machine;
        private readonly IDisk disk;

        /// <summary>
        /// Stores the machine that was searched and the disk that was not found on it, in that
        /// argument order.
        /// </summary>
        public CannotRemoveDiskNotFoundException(IMachine machine, IDisk disk)
            : base("Cannot remove this disk - it is not found on this machine.")
        {
            this.machine = machine;
            this.disk = disk;
        }

        public IMachine Machine
        {
            get { return machine; }
        }

        public IDisk Disk
        {
            get { return disk; }
        }
    } 

    // CannotRemoveDiskWrongMachineException
    public class CannotRemoveDiskWrongMachineException : TelriRoException
    {
        private readonly IMachine machine;
        private readonly IDisk disk;

        /// <summary>
        /// Same shape and argument order as the not-found case. Only the message tells the two
        /// apart, and the message says the disk belongs to another machine.
        /// </summary>
        public CannotRemoveDiskWrongMachineException(IMachine machine, IDisk disk)
            : base("Cannot remove this disk - it belongs to another machine.")
        {
            this.machine = machine;
            this.disk = disk;
        }

        public IMachine Machine
        {
            get { return machine; }
        }

        public IDisk Disk
        {
            get { return disk; }
        }
    }      

    // CannotRemoveBCDApplicationFromVolumeNotFoundException
    public class CannotRemoveBCDApplicationFromVolumeNotFoundException : TelriRoException
    {
        private readonly IVolume volume;
        private readonly IBCDApplication bcdApplication;

        /// <summary>
        /// Keeps the volume that was searched and the BCD application object that was not found on
        /// it.
        /// </summary>
        public CannotRemoveBCDApplicationFromVolumeNotFoundException(IVolume volume, IBCDApplication bcdApplication)
            : base("Cannot remove BCD application - it is not found on this volume.")
        {
            this.volume = volume;
            this.bcdApplication = bcdApplication;
        }

        public IVolume Volume
        {
            get { return volume; }
        }

        public IBCDApplication BCDApplication
        {
            get { return bcdApplication;  }
        }
    }   

    // CannotRemovePartitionAllocatedToVolumeException
    public class CannotRemovePartitionAllocatedToVolumeException : TelriRoException
    {
        /// <summary>
        /// The partition whose removal was refused because it is still allocated to a volume. The
        /// volume itself is not recorded.
        /// </summary>
        private IPartition partition;

        /// <summary>
        /// Takes only the partition. A handler that needs the owning volume must get it from
        /// somewhere other than this exception.
        /// </summary>
        public CannotRemovePartitionAllocatedToVolumeException(IPartition partition)
            : base("Cannot remove partition - it is allocated to a volume.") 
        {
            this.partition = partition;            
        }

        public IPartition Partition
        {
            get { return partition;  }
        }
    }  

    // CannotRemoveMountPointFromVolumeNotFoundException
    public class CannotRemoveMountPointFromVolumeNotFoundException : TelriRoException
    {
        private readonly IVolume volume;
        /// <summary>
        /// The mount point string as the caller gave it. No normalising or case folding happens
        /// here, so it shows the exact text that failed to match.
        /// </summary>
        private readonly string mountPoint;

        /// <summary>
        /// Thrown when removing a mount point the volume does not have. Volume and mount point are
        /// stored in the order they are passed.
        /// </summary>
        public CannotRemoveMountPointFromVolumeNotFoundException(IVolume volume, string mountPoint)
            : base("Cannot remove mount point - it is not found on this volume.")
        {
            this.volume = volume;
            this.mountPoint = mountPoint;
        }

        public IVolume Volume
        {
            get { return volume; }
        }

        public string MountPoint
        {
            get { return mountPoint;  }
        }
    }    

    // CannotRemovePartitionNoAssociationException
    public class CannotRemovePartitionNoAssociationException : TelriRoException
    {
        private readonly IDisk disk;
        private readonly IPartition partition;

        /// <summary>
        /// Stores the disk the removal was asked of and the partition found to have no disk segment
        /// or disk association.
        /// </summary>
        public CannotRemovePartitionNoAssociationException(IDisk disk, IPartition partition)
            : base("Cannot remove partition - it is not associated with any disk segment or disk.") 
        {
            this.disk = disk;
            this.partition = partition;            
        }

        public IDisk Disk
        {
            get { return disk; }
        }
        public IPartition Partition
        {
            get { return partition;  }
        }
    }

    // CannotRemovePartitionFromVolumeNotFoundException
    public class CannotRemovePartitionFromVolumeNotFoundException : TelriRoException
    {
        private readonly IVolume volume;
        private readonly IPartition partition;

        /// <summary>
        /// Volume-side counterpart of the disk not-found case. Here the container is an IVolume, so
        /// handlers reach it through the Volume property, not a Disk property.
        /// </summary>
        public CannotRemovePartitionFromVolumeNotFoundException(IVolume volume, IPartition partition)
            : base("Cannot remove partition - it is not found on this volume.")
        {
            this.volume = volume;
            this.partition = partition;
        }

        public IVolume Volume
        {
            get { return volume; }
        }

        public IPartition Partition
        {
            get { return partition;  }
        }
    } 

    // CannotRemovePartitionNotFoundException
    public class CannotRemovePartitionNotFoundException : TelriRoException
    {
        private readonly IDisk disk;
        private readonly IPartition partition;

        /// <summary>
        /// Thrown when the partition is not on the given disk. Arguments are ordered disk first,
        /// then partition.
        /// </summary>
        public CannotRemovePartitionNotFoundException(IDisk disk, IPartition partition)
            : base("Cannot remove partition - it is not found on this disk.")
        {
            this.disk = disk;
            this.partition = partition;
        }

        public IDisk Disk
        {
            get { return disk; }
        }
        public IPartition Partition
        {
            get { return partition; }
        }
    } 

    // CannotRemovePartitionWrongDiskException
    public class CannotRemovePartitionWrongDiskException : TelriRoException
    {
        private readonly IDisk disk;
        private readonly IPartition partition;

        /// <summary>
        /// Same argument order as the not-found case. The message is what marks the partition as
        /// belonging to another disk.
        /// </summary>
        public CannotRemovePartitionWrongDiskException(IDisk disk, IPartition partition)
            : base("Cannot remove partition - it belongs to another disk.")
        {
            this.disk = disk;
            this.partition = partition;
        }

        public IDisk Disk
        {
            get { return disk; }
        }
        public IPartition Partition
        {
            get { return partition; }
        }
    }

    // CannotRemoveVolumeNoAssociationException
    public class CannotRemoveVolumeNoAssociationException : TelriRoException
    {
        private readonly IMachine machine;
        private readonly IVolume volume;

        /// <summary>
        /// Thrown when the volume has no machine association. The machine argument is still stored
        /// alongside the volume.
        /// </summary>
        public CannotRemoveVolumeNoAssociationException(IMachine machine, IVolume volume)
            : base("Cannot remove this volume - it is not associated with a machine.")
        {
            this.machine = machine;
            this.volume = volume;
        }

        public IMachine Machine
        {
            get { return machine; }
        }

        public IVolume Volume
        {
            get { return volume; }
        }
    }   

    // CannotRemoveVolumeNotFoundException
    public class CannotRemoveVolumeNotFoundException : TelriRoException
    {
        private readonly IMachine machine;
        private readonly IVolume volume;

        /// <summary>
        /// Stores the machine that was searched and the volume that was not found on it.
        /// </summary>
        public CannotRemoveVolumeNotFoundException(IMachine machine, IVolume volume)
            : base("Cannot remove this volume - it is not found on this machine.")
        {
            this.machine = machine;
            this.volume = volume;
        }

        public IMachine Machine
        {
            get { return machine; }
        }

        public IVolume Volume
        {
            get { return volume; }
        }
    }   

    // CannotRemoveVolumeWrongMachineException
    public class CannotRemoveVolumeWrongMachineException : TelriRoException
    {
        private readonly IMachine machine;
        private readonly IVolume volume;

        /// <summary>
        /// Stores the machine named in the request and a volume the message says belongs to another
        /// machine.
        /// </summary>
        public CannotRemoveVolumeWrongMachineException(IMachine machine, IVolume volume)
            : base("Cannot remove this volume - it belongs to another machine.")
        {
            this.machine = machine;
            this.volume = volume;
        }

        public IMachine Machine
        {
            get { return machine; }
        }

        public IVolume Volume
        {
            get { return volume; }
        }
    }

    // CannotReturnDiskSegmentToFreeSpaceAllocatedToPartitionException
    public class CannotReturnDiskSegmentToFreeSpaceAllocatedToPartitionException : TelriRoException
    {
        /// <summary>
        /// The segment that could not go back to free space because a partition still uses it.
        /// </summary>
        private readonly IDiskSegment diskSegment;
        private readonly IDisk disk;

        /// <summary>
        /// Takes the segment first and the disk second. The wrong-disk variant below takes them in
        /// the opposite order, so positional calls must not be copied between the two.
        /// </summary>
        public CannotReturnDiskSegmentToFreeSpaceAllocatedToPartitionException(IDiskSegment diskSegment, IDisk disk)
            : base("Cannot return disk segment to free space - still allocated to a partition.")
        {
            this.diskSegment = diskSegment;
            this.disk = disk;
        }

        public IDiskSegment DiskSegment
        {
            get { return diskSegment; }
        }

        public IDisk Disk
        {
            get { return disk; }
        }
    }   

    // CannotReturnDiskSegmentToFreeSpaceNotFoundException
    public class CannotReturnDiskSegmentToFreeSpaceNotFoundException : TelriRoException
    {
        private readonly IDiskSegment diskSegment;
        private readonly IDisk disk;

        /// <summary>
        /// Same argument order as the allocated-to-partition case. It is thrown when the segment is
        /// not found on the disk.
        /// </summary>
        public CannotReturnDiskSegmentToFreeSpaceNotFoundException(IDiskSegment diskSegment, IDisk disk)
            : base("Cannot return disk segment to free space - segment not found on the disk.")
        {
            this.diskSegment = diskSegment;
            this.disk = disk;
        }

        public IDiskSegment DiskSegment
        {
            get { return diskSegment; }
        }

        public IDisk Disk
        {
            get { return disk; }
        }
    }

    // CannotReturnDiskSegmentToFreeSpaceWrongDiskException
    public class CannotReturnDiskSegmentToFreeSpaceWrongDiskException : TelriRoException
    {
        private readonly IDisk disk;
        private readonly IDiskSegment diskSegment;

        /// <summary>
        /// Takes the disk first and the segment second, the reverse of the two exceptions above.
        /// Swapping the arguments would not compile, because IDisk and IDiskSegment are different
        /// interface types, but the order still matters when reading call sites.
        /// </summary>
        public CannotReturnDiskSegmentToFreeSpaceWrongDiskException(IDisk disk, IDiskSegment diskSegment)
            : base("Cannot return disk segment to free space - disk segment belongs to a another disk.")
        {
            this.disk = disk;
            this.diskSegment = diskSegment;
        }

        public IDisk Disk
        {
            get { return disk; }
        }
        public IDiskSegment DiskSegment
        {
            get { return diskSegment; }
        }
    }
}

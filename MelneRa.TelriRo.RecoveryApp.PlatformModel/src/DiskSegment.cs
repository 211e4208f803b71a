/*
 * Represents one contiguous byte range of a disk, described by offset and extent, that is
 * reserved, free or carrying one partition. Disk creates these segments, changes their offset,
 * extent and partition while it splits and merges free space, and keeps them keyed by offset. Each
 * internal setter notifies this segment's own subscribers, and only when the value really changes.
 */
using System;
using MelneRa.TelriRo.Common;

namespace MelneRa.TelriRo.RecoveryApp.PlatformModel
{
    public class DiskSegment : IDiskSegment, IObservable<IDiskSegment>
    {
        /// <summary>
        /// Fixed at construction; Disk compares it by reference to decide whether a segment belongs
        /// to it.
        /// </summary>
        private readonly IDisk disk;
        private UInt64 offset;
        private UInt64 extent;
        private IPartition partition;
        private ReservedFor reservedFor;
        private IImageVolume imageVolume;
        private ObservableImpl<IDiskSegment> observableImpl;

        internal DiskSegment(IDisk disk, UInt64 offset, UInt64 extent, ReservedFor reservedFor = ReservedFor.NotReserved)
        {
            this.offset = offset;
            this.extent = extent;
            partition = null;
            this.disk = disk;
            this.reservedFor = reservedFor;
            imageVolume = null;

            observableImpl = new ObservableImpl<IDiskSegment>();
        }
        public IDisk Disk
        {
            get { return disk; }
        }
        public IPartition Partition
        {
            get { return partition; }
            // Only Disk links and unlinks partitions; a segment with a non-null partition is
            // skipped by every free-space search.
            internal set
            {
                if (!ReferenceEquals(partition, value))
                {
                    partition = value;
                    observableImpl.NotifyOnNext(this);
                }
            }
        }
        public UInt64 Offset
        {
            get { return offset;  }
            // When Disk changes this, it must also move the segment to the matching key in its
            // sorted list.
            internal set
            {
                if (offset != value)
                {
                    offset = value;
                    observableImpl.NotifyOnNext(this);
                }
            }
        }
        public UInt64 Extent
        {
            get { return extent;  }
            internal set
            {
                if (extent != value)
                {
                    extent = value;
                    observableImpl.NotifyOnNext(this);
                }
            }
        }
        public IImageVolume ImageVolume
        {
            get { return imageVolume; }
            // Unlike the other settable properties, this public setter sends no notification.
            set { imageVolume = value; }
        }
        public ReservedFor ReservedFor
        {
            get { return reservedFor;  }
            internal set
            {
                if (reservedFor != value)
                {
                    reservedFor = value;
                    observableImpl.NotifyOnNext(this);
                }
            }
        }

        public IDisposable Subscribe(IObserver<IDiskSegment> observer)
        {
            return observableImpl.Subscribe(observer);
        }
    }
}

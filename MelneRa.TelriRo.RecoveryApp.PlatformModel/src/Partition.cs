/*
 * Models a numbered partition on a disk segment and lets observers subscribe to its changes.
 * Setting DiskSegment or Volume to a different reference pushes the partition itself to
 * subscribers through one shared ObservableImpl. NTDevice, ImageVolume and PartitionType are
 * stored without notifying this partition's observers. Setting ImageVolume also copies the value
 * onto the attached segment. PartitionRAW keeps the base behaviour unchanged and only adds the
 * IPartitionRAW interface.
 */
using System;
using MelneRa.TelriRo.Common;

namespace MelneRa.TelriRo.RecoveryApp.PlatformModel
{
    public class Partition : IPartition, IObservable<IPartition>
    {
        protected ObservableImpl<IPartition> observableImpl;

        private IDiskSegment diskSegment;
        private IVolume volume;
        private uint number;

        private NTDevice ntDevice;
        private IImageVolume imageVolume;
        private PartitionType partitionType;

        /// <summary>
        /// Starts with no volume, NT device or image volume and an Unknown type; the number is
        /// fixed here because Number has no setter.
        /// </summary>
        internal Partition(IDiskSegment diskSegment, uint number) {
            this.number = number;
            this.diskSegment = diskSegment;
            volume = null;

            ntDevice = null;
            imageVolume = null;
            partitionType = PartitionType.Unknown;

            observableImpl = new ObservableImpl<IPartition>();
        }
        
        public IDiskSegment DiskSegment {
            get { return diskSegment; }
            internal set {
                // Interface operands compare by reference, so assigning the same instance again
                // sends no notification.
                if (diskSegment != value) {
                    diskSegment = value;
                    observableImpl.NotifyOnNext(this);
                }
            }
        }

        public IVolume Volume {
            get { return volume; }
            set {
                if (volume != value) {
                    volume = value;
                    observableImpl.NotifyOnNext(this);
                }
            }
        }

        public uint Number {
            get { return number; }
        }

        public NTDevice NTDevice
        {
            get
            {
                return ntDevice;
            }
            set
            {
                ntDevice = value;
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
                // Forwards the image volume to the segment so both hold the same value; with no
                // segment attached, only this partition stores it.
                if (diskSegment != null)
                {
                    DiskSegment segment = diskSegment as DiskSegment;
                    segment.ImageVolume = value;
                }
            }
        }

        public PartitionType PartitionType {
            get => partitionType;
            set => partitionType = value;
        }

        /// <summary>
        /// Subscribers are only notified by the DiskSegment and Volume setters.
        /// </summary>
        public IDisposable Subscribe(IObserver<IPartition> observer)
        {
            return observableImpl.Subscribe(observer);
        }
    }

    public class PartitionRAW : Partition, IPartitionRAW
    {
        internal PartitionRAW(IDiskSegment diskSegment, uint number) : base(diskSegment, number) { }
    }
}

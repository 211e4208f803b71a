using System;

using MelneRa.TelriRo.Common;
using MelneRa.TelriRo.Common.Exceptions;

namespace MelneRa.TelriRo.RecoveryApp.PlatformModel
{
    /// <summary>
    /// An MBR partition entry. Setters notify listeners only when the value changes.
    /// </summary>
    public class PartitionMBR : Partition, IPartitionMBR
    {
        #region Fields
        private Byte mbrPartitionType;         // predefined list of values
        private bool isBootPartition;
        #endregion

        #region Constructors
        internal PartitionMBR(IDiskSegment diskSegment, uint number) :
            base(diskSegment, number)
        {
            // A type byte of 0 and not bootable are the defaults. Nothing here enforces the rule
            // of at most one active partition per disk, so callers must clear the other partitions
            // themselves.
            mbrPartitionType = 0;
            isBootPartition = false;
        }
        #endregion

        #region Select properties
        /// <summary>
        /// Each partition has a 1-Byte type indicator which is independent of the partition's layout status.
        /// Lots of values are defined by different operating systems for emptying or deleting partitions.
        /// </summary>
        public Byte MBRPartitionType
        {
            get
            {
                return mbrPartitionType;
            }

            set
            {
                if (mbrPartitionType != value)
                {
                    mbrPartitionType = value;

                    // notify the partition listeners of the change
                    observableImpl.NotifyOnNext(this);
                }
            }
        }


        /// <summary>
        /// One of the 4 partitions on the disk can be marked as active (i.e. it contains
        /// the OS boot code).  There can be 0 or 1 active partitions at any given time.
        /// </summary>
        public bool IsBootPartition
        {
            get
            {
                return isBootPartition;
            }

            set
            {
                if (isBootPartition != value)
                {
                    isBootPartition = value;

                    // notify the partition listeners of the change
                    observableImpl.NotifyOnNext(this);
                }
            }
        }
        #endregion
    }
}

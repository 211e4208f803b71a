/*
 * Image volume for MBR-partitioned disks. It fixes the partition style to MBR and adds a one-byte
 * partition type whose changes notify the same observers as the base volume's properties.
 */
using System;
using MelneRa.TelriRo.Common;

namespace MelneRa.TelriRo.RecoveryApp.PlatformModel
{
    public class ImageVolumeMBR : ImageVolume, IImageVolumeMBR
    {
        private Byte type;

        public ImageVolumeMBR(IProtectedMachine protectedMachine)
            : base(protectedMachine)
        {
            // Assigned through the property after the base constructor set RAW, so a notification
            // is raised before anyone can be subscribed.
            PartitionStyle = PartitionStyle.MBR;
            // The type byte starts at 0 when the short constructor is used.
            type = 0;
        }

        public ImageVolumeMBR(IProtectedMachine protectedMachine, string label, string driveLetter, ulong size, bool isActive, ImageVolumeType imageVolumeType, IImageFile imageFile, Byte type)
            : base(protectedMachine, label, driveLetter, size, isActive, imageVolumeType, PartitionStyle.MBR, imageFile)
        {
            this.type = type;
        }

        #region IImageVolumeMBR Members

        public Byte Type
        {
            get
            {
                return type;
            }
            set
            {
                if (type != value)
                {
                    type = value;
                    // Uses the base class's protected observableImpl, so IImageVolume subscribers
                    // also see type changes.
                    observableImpl.NotifyOnNext(this);
                }
            }
        }

        #endregion
        
    }
}

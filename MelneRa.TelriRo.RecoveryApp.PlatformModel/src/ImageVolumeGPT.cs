/*
 * Image volume for GUID-partitioned disks. It fixes the partition style to GPT and adds a
 * partition type GUID whose changes notify the same observers as the base volume's properties.
 */
using System;
using MelneRa.TelriRo.Common;

namespace MelneRa.TelriRo.RecoveryApp.PlatformModel
{
    public class ImageVolumeGPT : ImageVolume, IImageVolumeGPT
    {
        private Guid type;

        public ImageVolumeGPT(IProtectedMachine protectedMachine)
            : base(protectedMachine)
        {
            // Assigned through the property after the base constructor left RAW. This change calls
            // NotifyOnNext, but no observer can have subscribed yet.
            PartitionStyle = PartitionStyle.GPT;
            // The type GUID starts as Guid.Empty until a caller assigns one.
            type = Guid.Empty;
        }

        public ImageVolumeGPT(IProtectedMachine protectedMachine, string label, string driveLetter, ulong size, bool isActive, ImageVolumeType imageVolumeType, IImageFile imageFile, Guid type)
            : base(protectedMachine, label, driveLetter, size, isActive, imageVolumeType, PartitionStyle.GPT, imageFile)
        {
            this.type = type;
        }

        #region IImageVolumeGPT Members

        public Guid Type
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

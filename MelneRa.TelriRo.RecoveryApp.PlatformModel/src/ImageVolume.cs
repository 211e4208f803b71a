using System;
using System.Linq;
using MelneRa.TelriRo.Common;
using MelneRa.TelriRo.Common.Exceptions;

namespace MelneRa.TelriRo.RecoveryApp.PlatformModel
{
    /// <summary>
    /// Base class that implements IImageVolume and has shared functionality for
    /// the MBR and GPT image volume classes.
    /// </summary>
    public class ImageVolume : IImageVolume
    {
        /// <summary>
        /// One shared value for all volumes: every volume reports NTFS regardless of its real file
        /// system.
        /// </summary>
        private static String filesystem = "NTFS";

        /// <summary>
        /// Protected so the MBR and GPT subclasses can notify through the same subscriber list when
        /// their Type changes.
        /// </summary>
        protected ObservableImpl<IImageVolume> observableImpl;

        private IProtectedMachine protectedMachine;
        private string label;
        private string driveLetter;
        private ulong size;
        private ulong used;
        private bool isActive;
        private bool wasRestored;
        private ImageVolumeType imageVolumeType;
        private PartitionStyle partitionStyle;
        private IImageFile imageFile;


        /// <summary>
        /// Defaults give an empty, inactive volume of style RAW with no image file; subclasses
        /// overwrite the style. Used is not set and stays 0.
        /// </summary>
        public ImageVolume(IProtectedMachine protectedMachine)
        {
            this.protectedMachine = protectedMachine;
            label = string.Empty;
            driveLetter = string.Empty;
            size = 0;
            isActive = false;
            imageVolumeType = ImageVolumeType.Other;
            partitionStyle = PartitionStyle.RAW;
            imageFile = null;

            observableImpl = new ObservableImpl<IImageVolume>();
        }

        /// <summary>
        /// The imageVolumeType argument is stored, but the ImageVolumeType property never reads it;
        /// the type is always worked out from the active flag and the image file.
        /// </summary>
        public ImageVolume(IProtectedMachine protectedMachine, string label, string driveLetter, ulong size, bool isActive, ImageVolumeType imageVolumeType, PartitionStyle partitionStyle, IImageFile imageFile)
        {
            this.protectedMachine = protectedMachine;
            this.label = label;
            this.driveLetter = driveLetter;
            this.size = size;
            this.isActive = isActive;
            this.imageVolumeType = imageVolumeType;
            this.partitionStyle = partitionStyle;
            this.imageFile = imageFile;

            observableImpl = new ObservableImpl<IImageVolume>();
        }

        #region IImageVolume Members

        public IProtectedMachine ProtectedMachine
        {
            get
            {
                return protectedMachine;
            }
        }

        public string Label
        {
            get
            {
                return label;
            }
            set
            {
                if (label != value)
                {
                    label = value;
                    observableImpl.NotifyOnNext(this);
                }
            }
        }

        public string DriveLetter
        {
            get
            {
                return driveLetter;
            }
            set
            {
                if (driveLetter != value)
                {
                    driveLetter = value;
                    observableImpl.NotifyOnNext(this);
                }
            }
        }

        public ulong Size
        {
            get
            {
                return size;
            }
            set
            {
                if (size != value)
                {
                    size = value;
                    observableImpl.NotifyOnNext(this);
                }
            }
        }

        public ulong Used
        {
            get
            {
                return used;
            }
            set
            {
                if (used != value)
                {
                    used = value;
                    observableImpl.NotifyOnNext(this);
                }
            }
        }

        public string FileSystem
        {
            get
            {
                return filesystem;
            }
            // Assignments are ignored, so callers cannot change the reported file system and no
            // event is raised.
            set
            {
            }
        }

        public bool IsActive
        {
            get
            {
                return isActive;
            }
            set
            {
                if (isActive != value)
                {
                    isActive = value;
                    observableImpl.NotifyOnNext(this);
                }
            }
        }

        public bool WasRestored
        {
            get
            {
                return wasRestored;
            }
            set
            {
                if (wasRestored != value)
                {
                    wasRestored = value;
                    observableImpl.NotifyOnNext(this);
                }
            }
        }

        /// <summary>
        /// Read-only and derived each time, so it changes with IsActive and ImageFile but raises no
        /// notification of its own.
        /// </summary>
        public ImageVolumeType ImageVolumeType
        {
            get
            {
                // System and Boot volumes are only recognizable by inspecting
                // the volume, because the volume image that was backed up may
                // no longer carry the original operating system markings.

                // This code makes the assumption that the original Boot/System partition
                // has been incorrectly labeled as "Other".  The original status is
                // recovered from the active flag and from the presence of an
                // OS configuration read from OSConfig.xml.

                if (isActive)
                    return ImageVolumeType.System;
                // Order matters: an active volume is System even if it also holds an OS; only an
                // inactive volume with OS configuration is Boot.
                if (imageFile != null)
                {
                    if (imageFile.OSConfiguration != null)
                        return ImageVolumeType.Boot;
                }
                return ImageVolumeType.Other;
            }
        }

        /// <summary>
        /// Holds the partition style of the volume - must be set from the disk
        /// that contains it.
        /// </summary>
        public PartitionStyle PartitionStyle
        {
            get
            {
                return partitionStyle;
            }
            set
            {
                if (partitionStyle != value)
                {
                    partitionStyle = value;
                    observableImpl.NotifyOnNext(this);
                }
            }
        }

        /// <summary>
        /// IImageFileRelationship
        /// Relationship to the image file from which this volume was read,
        /// or null if this is a target partition.
        /// </summary>
        public IImageFile ImageFile
        {
            get
            {
                return imageFile;
            }
            set
            {
                // Reference comparison, so swapping in another object with equal data still
                // notifies.
                if (!ReferenceEquals(imageFile, value))
                {
                    imageFile = value;
                    observableImpl.NotifyOnNext(this);
                }
            }
        }

        #endregion

        #region of IObservable<IImageVolume> Members

        /// <summary>
        /// Allows external objects to subscribe to this object and receive update notifications of object changes.
        /// </summary>
        /// <param name="observer">The callback object that gets called with notifications of change.</param>
        /// <returns>An observer handle that can be disposed to unsubscribe the current object.</returns>
        public IDisposable Subscribe(IObserver<IImageVolume> observer)
        {
            // Subclass notifications also arrive here, typed as IImageVolume.
            return observableImpl.Subscribe(observer);
        }

        #endregion
    }
}

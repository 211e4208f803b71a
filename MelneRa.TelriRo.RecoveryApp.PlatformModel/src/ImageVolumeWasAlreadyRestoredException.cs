/*
 * Exception raised when a backup volume image is assigned a second time to a volume on the
 * recovery machine. The image volume involved is kept so the handler can read it.
 */
using MelneRa.TelriRo.Common.Exceptions;

namespace MelneRa.TelriRo.RecoveryApp.PlatformModel
{
    public class ImageVolumeWasAlreadyRestoredException : TelriRoException
    {
        private readonly IImageVolume imageVolume;

        public ImageVolumeWasAlreadyRestoredException(IImageVolume imageVolume)
            : base("This backup image was already assigned to a volume on the recovery machine.")
        {
            this.imageVolume = imageVolume;
        }

        public IImageVolume ImageVolume
        {
            get
            {
                return imageVolume;
            }
        }
    }
}

/*
 * Exception for a partition-style conversion whose target style is already the disk's current
 * style. The disk is captured at construction and exposed read-only to whoever catches the
 * exception.
 */
using MelneRa.TelriRo.Common.Exceptions;

namespace MelneRa.TelriRo.RecoveryApp.PlatformModel
{
    public class CannotConvertDiskPartitionStyleAlreadyInRequestedStyleException : TelriRoException
    {
        private readonly IDisk disk;

        public CannotConvertDiskPartitionStyleAlreadyInRequestedStyleException(IDisk disk)
            : base("Cannot convert this disk to another partition style - it is already in the requested style.")
        {
            this.disk = disk;
        }

        public IDisk Disk
        {
            get
            {
                return disk;
            }
        }
    }
}

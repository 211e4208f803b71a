/*
 * Exception for a partition-style conversion that is refused because the disk is not empty. The
 * disk is stored at construction and handed back through a read-only property.
 */
using MelneRa.TelriRo.Common.Exceptions;

namespace MelneRa.TelriRo.RecoveryApp.PlatformModel
{
    public class CannotConvertDiskPartitionStyleNotEmptyException : TelriRoException
    {
        private readonly IDisk disk;

        public CannotConvertDiskPartitionStyleNotEmptyException(IDisk disk)
            : base("Cannot convert this disk to another partition style - it is not empty.")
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

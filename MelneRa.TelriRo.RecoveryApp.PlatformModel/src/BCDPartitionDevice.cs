/*
 * Models a partition device identified only by a path string. Clone copies it together with its
 * inherited entries and properties.
 */
using System;

namespace MelneRa.TelriRo.RecoveryApp.PlatformModel
{
    using MelneRa.TelriRo.Common.Exceptions;

    public class BCDPartitionDevice : BCDDevice, IBCDPartitionDevice
    {
        //
        // Only represent partitions through drive letters (ex. C:) or through paths (ex. \\device\\harddisk0\\partition1).
        //
        private string path = null;      

        /// <summary>
        /// Sets the device type itself because it does not chain to the base constructor that takes
        /// the type.
        /// </summary>
        public BCDPartitionDevice()
        {
            this.path = string.Empty;
            this.DeviceType = BCDDeviceType.Partition;
        }

        public BCDPartitionDevice(
            IBCDStore bcdstore,
            string friendlyName,
            string path)
            : base(bcdstore, friendlyName, BCDDeviceType.Partition)
        {
            this.path = path;
        }

        /// <summary>
        /// BCDStoreUtility compares this with plain string equality, so "C:" and "c:" count as
        /// different partitions.
        /// </summary>
        public string Path
        {
            get { return this.path; }
            set { this.path = value; }
        }

        public override IBCDDevice Clone()
        {
            BCDPartitionDevice newInstance = null;

            try
            {
                // Path is a string, so the copy and the original share it until either one is
                // reassigned.
                newInstance = new BCDPartitionDevice(
                    this.BCDStore,
                    this.FriendlyName,
                    this.path);

                // Inherited entries are copied first and properties second, each through its own
                // Clone, keeping the original order.
                foreach (IBCDInherited elem in this.Inherits)
                {
                    newInstance.AddInherited(elem.Clone());
                }

                foreach (IBCDElement elem in this.Properties)
                {
                    newInstance.AddProperty(elem.Clone());
                }
            }
            #region EXCEPTION HANDLING
            catch (TelriRoException be)
            {
                throw;
            }
            catch (Exception e)
            {
                throw new TelriRoException("Failed to clone a BCDPartitionDevice.", e);
            }
            #endregion

            return newInstance;
        }
    }
}

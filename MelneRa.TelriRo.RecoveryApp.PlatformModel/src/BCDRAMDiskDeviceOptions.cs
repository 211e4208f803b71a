using System;

using MelneRa.TelriRo.Common.Exceptions;

namespace MelneRa.TelriRo.RecoveryApp.PlatformModel
{
    /// <summary>
    /// Implements a BCD device object of type data for a BCD device options element.
    /// I am not sure if other object types besides data exist, but there may be, so
    /// I defined a derived class to allow for specialization in the future if necessary.
    /// </summary>
    /// 
    /// <exception cref="TelriRoException"/>
    /// 
    public class BCDRAMDiskDeviceOptions : BCDDevice
    {
        #region Public Interface
        /// <summary>
        /// Default constructor to build a RamDisk device type.
        /// </summary>
        /// 
        public BCDRAMDiskDeviceOptions() : base()
        {
            // Unknown is already set by the base constructor, so this assignment does not change
            // the value.
            DeviceType = BCDDeviceType.Unknown;
        }

        /// <summary>
        /// Overloaded constructor to build a RamDisk device type.
        /// </summary>
        /// 
        /// <param name="bcdstore">The parent BCD store.</param>
        /// <param name="friendlyName">The plain text name for the BCD object.</param>
        /// 
        public BCDRAMDiskDeviceOptions(IBCDStore bcdstore, string friendlyName) : base(bcdstore, friendlyName, BCDDeviceType.Unknown)
        {
        }

        /// <summary>
        /// Clones the BCD device (shallow copy).
        /// </summary>
        /// 
        public override IBCDDevice Clone()
        {
            BCDRAMDiskDeviceOptions clone = null;

            try
            {
                clone = new BCDRAMDiskDeviceOptions(BCDStore, FriendlyName);

                // Unlike BCDDevice.Clone, the GUID and alias are copied, so the clone compares
                // equal to the original in RefersTo.
                clone.Id = Id;
                clone.Alias = Alias;

                // The device type is not copied; the clone always gets Unknown from its
                // constructor.
                foreach (IBCDInherited inherits in Inherits)
                {
                    clone.AddInherited(inherits.Clone());
                }

                foreach (IBCDElement element in Properties)
                {
                    clone.AddProperty(element.Clone());
                }
            }
            catch (TelriRoException)
            {
                throw;
            }
            catch (Exception ex)
            {
                throw new TelriRoException("Failed to clone a BCDRAMDiskDeviceOptions.", ex);
            }

            return (clone);
        }
        #endregion
    }
}

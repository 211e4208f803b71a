using System;
using MelneRa.TelriRo.Common.Exceptions;

namespace MelneRa.TelriRo.RecoveryApp.PlatformModel
{
    /// <summary>
    /// The BCD LocateEx device class provides an implementation of a BCD LocateEx device.
    /// </summary>
    public class BCDLocateExDevice : BCDDevice
    {
        #region Constructors and Property Accessors

        /// <summary>
        /// Creates a BCD LocateEx device.
        /// </summary>
        public BCDLocateExDevice()
            : base()
        {
            // The parameterless base constructor does not take a device type, so it is set here;
            // the other constructor passes it to the base instead.
            DeviceType = BCDDeviceType.LocateEx;
        }

        /// <summary>
        /// Creates a BCD LocateEx device.
        /// </summary>
        /// <param name="bcdstore">Associated BCD store.</param>
        /// <param name="friendlyName">Friendly name of device.</param>
        public BCDLocateExDevice(IBCDStore bcdstore, string friendlyName)
            : base(bcdstore, friendlyName, BCDDeviceType.LocateEx)
        {
        }
        #endregion

        #region Public methods

        /// <summary>
        /// Clone a BCD LocateEx device.
        /// </summary>
        /// <returns>Deep clone copy of BCD LocateEx device.</returns>
        public override IBCDDevice Clone()
        {
            // The clone keeps the same store reference and friendly name; inherited collections
            // and properties are copied one by one below.
            BCDLocateExDevice bcdlocateexdeviceclone = null;
            try
            {
                // Create a new BCD LocateEx device.
                bcdlocateexdeviceclone = new BCDLocateExDevice(BCDStore, FriendlyName);

                // Clone inherited property collections.
                foreach (IBCDInherited inherit in Inherits)
                {
                    bcdlocateexdeviceclone.AddInherited(inherit.Clone());
                }

                // Clone properties.
                foreach (IBCDElement property in Properties)
                {
                    bcdlocateexdeviceclone.AddProperty(property.Clone());
                }
            }
            catch (TelriRoException)
            {
                // Exceptions already of the project type pass through unchanged so they are not
                // wrapped twice.
                throw;
            }
            catch (Exception exception)
            {
                // Any other failure during copying is wrapped, so callers only need to catch the
                // project exception type.
                throw new TelriRoException("Failed to clone a BCDLocateExDevice.", exception);
            }

            return (bcdlocateexdeviceclone);
        }
        #endregion
    }
}

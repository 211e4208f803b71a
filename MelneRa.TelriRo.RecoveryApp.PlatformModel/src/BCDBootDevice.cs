using System;
using MelneRa.TelriRo.Common.Exceptions;

namespace MelneRa.TelriRo.RecoveryApp.PlatformModel
{
    /// <summary>
    /// The BCD Boot device class provides an implementation of a BCD Boot device.
    /// </summary>
    public class BCDBootDevice : BCDDevice
    {
        #region Constructors and Property Accessors

        /// <summary>
        /// Creates a BCD Boot device.
        /// </summary>
        public BCDBootDevice()
            : base()
        {
            // The parameterless base constructor leaves the device type unset, so it is fixed to
            // Boot here.
            DeviceType = BCDDeviceType.Boot;
        }

        /// <summary>
        /// Creates a BCD Boot device.
        ///</summary>
        ///<param name="bcdstore">Associated BCD store.</param>
        ///<param name="friendlyName">Friendly name of device.</param>
        public BCDBootDevice(IBCDStore bcdstore, string friendlyName)
            : base(bcdstore, friendlyName, BCDDeviceType.Boot)
        {
        }
        #endregion

        #region Public methods

        /// <summary>
        /// Clone a BCD Boot device.
        /// </summary>
        /// <returns>Deep clone copy of BCD Boot device.</returns>
        public override IBCDDevice Clone()
        {
            // The clone shares the store reference but receives its own copies of every inherited
            // collection and property.
            BCDBootDevice bcdbootdeviceclone = null;
            try
            {
                // Create a new BCD Boot device.
                bcdbootdeviceclone = new BCDBootDevice(BCDStore, FriendlyName);

                // Clone inherited property collections.
                foreach (IBCDInherited inherit in Inherits)
                {
                    bcdbootdeviceclone.AddInherited(inherit.Clone());
                }

                // Clone properties.
                foreach (IBCDElement property in Properties)
                {
                    bcdbootdeviceclone.AddProperty(property.Clone());
                }
            }
            catch (TelriRoException)
            {
                // Project exceptions are rethrown as they are, so they are not wrapped a second
                // time.
                throw;
            }
            catch (Exception exception)
            {
                // Other exceptions are wrapped so that callers see a single exception type.
                throw new TelriRoException("Failed to clone a BCDBootDevice.", exception);
            }

            return (bcdbootdeviceclone);
        }
        #endregion
    }
}

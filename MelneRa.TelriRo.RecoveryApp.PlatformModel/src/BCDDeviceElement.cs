/*
 * Holds a BCD element whose value is a device object. Clone also calls Clone on that device, so
 * the copy gets its own device value.
 */
using System;

namespace MelneRa.TelriRo.RecoveryApp.PlatformModel
{
    using MelneRa.TelriRo.Common.Exceptions;

    public class BCDDeviceElement : BCDElement, IBCDDeviceElement
    {
        /// <summary>
        /// May be null, and the default constructor leaves it so. Clone keeps null as null instead
        /// of calling Clone on it.
        /// </summary>
        private IBCDDevice value = null;

        public BCDDeviceElement()
        {
            this.value = null;
        }

        public BCDDeviceElement(
            IBCDStore bcdstore,
            uint datatype,
            string friendlyName,
            IBCDDevice value)
            : base(bcdstore, datatype, friendlyName)
        {
            this.value = value;
        }

        public IBCDDevice Value
        {
            get { return this.value; }
            set { this.value = value; }
        }

        public override IBCDElement Clone()
        {
            BCDDeviceElement newInstance = null;

            try
            {
                IBCDDevice clonedValue = null;
                if (this.value != null)
                {
                    clonedValue = this.value.Clone();                    
                }

                // The copy shares the original's store reference, and only the device value goes
                // through its own Clone. TelriRoException is rethrown as is, and other exceptions
                // are wrapped.
                newInstance = new BCDDeviceElement(
                    this.BCDStore,
                    this.Datatype,
                    this.FriendlyName,
                    clonedValue);
            }
            #region EXCEPTION HANDLING
            catch (TelriRoException be)
            {
                throw;
            }
            catch (Exception e)
            {
                throw new TelriRoException("Failed to clone a BCDDeviceElement.", e);
            }
            #endregion

            return newInstance;
        }
    }
}

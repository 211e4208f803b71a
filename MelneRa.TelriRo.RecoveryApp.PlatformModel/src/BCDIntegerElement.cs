/*
 * Holds a single unsigned 64-bit BCD element value on top of the shared element base. Clone
 * carries over the store, datatype, friendly name and number.
 */
using System;

namespace MelneRa.TelriRo.RecoveryApp.PlatformModel
{
    using MelneRa.TelriRo.Common.Exceptions;

    public class BCDIntegerElement : BCDElement, IBCDIntegerElement
    {
        private ulong value = 0;

        public BCDIntegerElement()
        {
            this.value = 0;
        }

        public BCDIntegerElement(
            IBCDStore bcdstore, 
            uint datatype,
            string friendlyName, 
            ulong value)
            : base(bcdstore, datatype, friendlyName)
        {
            this.value = value;
        }

        public ulong Value
        {
            get { return this.value; }
            set { this.value = value; }
        }

        /// <summary>
        /// A ulong is copied by value, so the copy and the original can change their numbers
        /// independently. Failures other than TelriRoException are wrapped with a clone message.
        /// </summary>
        public override IBCDElement Clone()
        {
            BCDIntegerElement newInstance = null;

            try
            {
                newInstance = new BCDIntegerElement(
                    this.BCDStore,
                    this.Datatype,
                    this.FriendlyName,
                    this.value);
            }
            #region EXCEPTION HANDLING
            catch (TelriRoException be)
            {
                throw;
            }
            catch (Exception e)
            {
                throw new TelriRoException("Failed to clone a BCDIntegerElement.", e);
            }
            #endregion

            return newInstance;
        }
    }
}

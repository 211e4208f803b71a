/*
 * Holds a single string BCD element value on the shared element base. Clone copies the store,
 * datatype, friendly name and string into a new element.
 */
using System;

namespace MelneRa.TelriRo.RecoveryApp.PlatformModel
{
    using MelneRa.TelriRo.Common.Exceptions;

    public class BCDStringElement : BCDElement, IBCDStringElement
    {
        private string value = null;

        /// <summary>
        /// The default constructor yields an empty string, while the full constructor stores
        /// whatever it is given, null included.
        /// </summary>
        public BCDStringElement()
        {
            this.value = string.Empty;
        }

        public BCDStringElement(
            IBCDStore bcdstore, 
            uint datatype,
            string friendlyName, 
            string value)
            : base(bcdstore, datatype, friendlyName)
        {
            this.value = value;
        }

        public string Value
        {
            get { return this.value; }
            set { this.value = value; }
        }

        public override IBCDElement Clone()
        {
            BCDStringElement newStringElementInstance = null;

            try
            {
                // The copy refers to the same string instance, which is immutable, so a later
                // assignment to either Value does not affect the other.
                newStringElementInstance = new BCDStringElement(
                    this.BCDStore,
                    this.Datatype,
                    this.FriendlyName,
                    value);
            }
            #region EXCEPTION HANDLING
            catch (TelriRoException be)
            {
                throw;
            }
            catch (Exception e)
            {
                throw new TelriRoException("Failed clone a BCDStringElement.", e);
            }
            #endregion

            return newStringElementInstance;
        }
    }
}

/*
 * Holds a single true/false BCD element value on top of the shared element base. It can produce a
 * copy that carries the same store, datatype, friendly name and value.
 */
using System;

namespace MelneRa.TelriRo.RecoveryApp.PlatformModel
{
    using MelneRa.TelriRo.Common.Exceptions;

    public class BCDBooleanElement : BCDElement, IBCDBooleanElement
    {
        private bool value = false;

        public BCDBooleanElement()
        {
            this.value = false;
        }

        public BCDBooleanElement(
            IBCDStore bcdstore, 
            uint datatype,
            string friendlyName, 
            bool value)
            : base(bcdstore, datatype, friendlyName)
        {
            this.value = value;
        }

        public bool Value
        {
            get { return this.value; }
            set { this.value = value; }
        }

        /// <summary>
        /// Builds the copy through the full constructor, so the copy refers to the same store
        /// object. A TelriRoException passes through unchanged, and any other failure is wrapped in
        /// one with this message as context.
        /// </summary>
        public override IBCDElement Clone()
        {
            BCDBooleanElement newInstance = null;

            try
            {
                newInstance = new BCDBooleanElement(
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
                throw new TelriRoException("Failed to clone a BCDBooleanElement.", e);
            }
            #endregion

            return newInstance;
        }
    }
}

/*
 * Holds a BCD element whose value is a single BCD object. Clone dispatches on the object's type to
 * the matching Clone method.
 */
using System;

namespace MelneRa.TelriRo.RecoveryApp.PlatformModel
{
    using MelneRa.TelriRo.Common.Exceptions;

    public class BCDObjectElement : BCDElement, IBCDObjectElement
    {
        /// <summary>
        /// Null after the default constructor, in which case Clone passes null through without
        /// dispatching.
        /// </summary>
        private IBCDObject value = null;

        public BCDObjectElement()
        {
            this.value = null;
        }

        public BCDObjectElement(
            IBCDStore bcdstore,
            uint datatype,
            string friendlyName,
            IBCDObject value)
            : base(bcdstore, datatype, friendlyName)
        {
            this.value = value;
        }

        public IBCDObject Value
        {
            get { return this.value; }
            set { this.value = value; }
        }

        public override IBCDElement Clone()
        {
            BCDObjectElement newInstance = null;

            try
            {
                IBCDObject clonedValue = null;

                if (this.value != null)
                {
                    // Only Application, Device and Inherited objects are cloned, and for any other
                    // ObjectType the copy gets a null value. Each cast relies on ObjectType
                    // matching the object's real interface. Otherwise the cast throws, and the
                    // failure is wrapped in a TelriRoException.
                    switch (this.value.ObjectType)
                    {
                        case BCDObjectType.Application:
                            clonedValue = ((IBCDApplication)value).Clone() as IBCDObject;
                            break;
                        case BCDObjectType.Device:
                            clonedValue = ((IBCDDevice)value).Clone() as IBCDObject;
                            break;
                        case BCDObjectType.Inherited:
                            clonedValue = ((IBCDInherited)value).Clone() as IBCDObject;
                            break;
                    }
                }

                // The copy shares the original's store reference, datatype and friendly name.
                newInstance = new BCDObjectElement(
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
                throw new TelriRoException("Failed to clone a BCDObjectElement.", e);
            }
            #endregion

            return newInstance;
        }
    }
}

/*
 * Holds an ordered list of BCD objects for one element and exposes it as an array snapshot. The
 * list changes only through AddObject and RemoveObject. Clone rebuilds the list in a new element,
 * cloning each entry by dispatching on its object type.
 */
using System;
using System.Collections.Generic;

namespace MelneRa.TelriRo.RecoveryApp.PlatformModel
{
    using MelneRa.TelriRo.Common.Exceptions;

    public class BCDObjectListElement : BCDElement, IBCDObjectListElement
    {
        private List<IBCDObject> value = null;

        public BCDObjectListElement()
        {
            this.value = new List<IBCDObject>();
        }

        public BCDObjectListElement(
            IBCDStore bcdstore,
            uint datatype,
            string friendlyName)
            : base(bcdstore, datatype, friendlyName)
        {
            this.value = new List<IBCDObject>();
        }

        public IBCDObject[] Value
        {
            get
            {
                // Returns a new array on every read, so changing it does not touch the stored
                // list. An empty list yields a zero-length array.
                IBCDObject[] returnValue = new IBCDObject[this.value.Count];
                if (this.value.Count > 0)
                {
                    this.value.CopyTo(returnValue);
                }

                return returnValue;
            }
        }

        public void AddObject(IBCDObject obj)
        {
            try
            {
                // Accepts any reference, including null and an object already in the list.
                this.value.Add(obj);
            }
            #region EXCEPTION HANDLING
            catch (Exception e)
            {
                throw new TelriRoException("Failed to add a new object to an object list element.", e);
            }
            #endregion
        }

        public void RemoveObject(IBCDObject obj)
        {
            try
            {
                // Membership uses the list's equality check, and a missing object raises a
                // TelriRoException that the catch below rethrows as is. When the same object
                // appears twice, only its first occurrence is removed.
                if (!this.value.Contains(obj))
                {
                    throw new TelriRoException("Failed to remove an object from an object list element - object not found in list.");
                }

                this.value.Remove(obj);
            }
            #region EXCEPTION HANDLING
            catch (TelriRoException be)
            {
                throw;
            }
            catch (Exception e)
            {
                throw new TelriRoException("Failed to remove an object from an object list element.", e);
            }
            #endregion
        }

        public override IBCDElement Clone()
        {
            BCDObjectListElement newInstance = null;

            try
            {
                // The new element starts with an empty list and shares the store reference.
                newInstance = new BCDObjectListElement(
                    this.BCDStore,
                    this.Datatype,
                    this.FriendlyName);

                foreach (IBCDObject obj in this.value)
                {
                    // Entries whose ObjectType is not Application, Device or Inherited are
                    // skipped, so the copy can hold fewer items than the original. A null entry
                    // throws here, and the whole clone then fails with a wrapped TelriRoException.
                    switch (obj.ObjectType)
                    {
                        case BCDObjectType.Application:
                            newInstance.AddObject(((IBCDApplication)obj).Clone() as IBCDObject);
                            break;
                        case BCDObjectType.Device:
                            newInstance.AddObject(((IBCDDevice)obj).Clone() as IBCDObject);
                            break;
                        case BCDObjectType.Inherited:
                            newInstance.AddObject(((IBCDInherited)obj).Clone() as IBCDObject);
                            break;
                    }
                }
            }
            #region EXCEPTION HANDLING
            catch (TelriRoException be)
            {
                throw;
            }
            catch (Exception e)
            {
                throw new TelriRoException("Failed to clone a BCDObjectListElement.", e);
            }
            #endregion

            return newInstance;
        }
    }
}

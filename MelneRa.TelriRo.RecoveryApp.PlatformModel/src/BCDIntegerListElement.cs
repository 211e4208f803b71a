/*
 * Holds an ordered list of unsigned 64-bit values for a BCD element. Callers read it as an array
 * snapshot and change it only through AddValue and RemoveValueAt. Clone rebuilds the list in a
 * fresh element by adding each value in turn, so order and duplicates are kept.
 */
using System;
using System.Collections.Generic;

namespace MelneRa.TelriRo.RecoveryApp.PlatformModel
{
    using MelneRa.TelriRo.Common.Exceptions;

    public class BCDIntegerListElement : BCDElement, IBCDIntegerListElement
    {
        /// <summary>
        /// Both constructors replace the null initializer with an empty list, so the other members
        /// never see null here.
        /// </summary>
        private List<ulong> value = null;

        public BCDIntegerListElement()
        {
            this.value = new List<ulong>();
        }

        public BCDIntegerListElement(
            IBCDStore bcdstore,
            uint datatype,
            string friendlyName)
            : base(bcdstore, datatype, friendlyName)
        {
            this.value = new List<ulong>();
        }

        public ulong[] Value
        {
            get
            {
                // Returns a new array on each call, so changing the returned array leaves the
                // stored list untouched. An empty list gives a zero-length array.
                ulong[] returnValue = new ulong[this.value.Count];
                if (this.value.Count > 0)
                {
                    this.value.CopyTo(returnValue);
                }

                return returnValue;
            }
        }

        public void AddValue(ulong value)
        {
            try
            {
                // Duplicates are allowed, and the value goes to the end of the list.
                this.value.Add(value);
            }
            #region EXCEPTION HANDLING
            catch (Exception e)
            {
                throw new TelriRoException("Failed to add a new value to an integer list.", e);
            }
            #endregion
        }

        public void RemoveValueAt(int index)
        {
            try
            {
                // Checked up front so that a bad index, for example index 3 on a three-item list,
                // gets a TelriRoException naming the position. The catch below rethrows that
                // exception unchanged.
                if (index < 0 || index >= this.value.Count)
                {
                    throw new TelriRoException("Failed to remove a value from an integer list at position " + index.ToString() + " - index out of range.");
                }

                this.value.RemoveAt(index);
            }
            #region EXCEPTION HANDLING
            catch (TelriRoException be)
            {
                throw;
            }
            catch (Exception e)
            {
                throw new TelriRoException("Failed to remove a value from an integer list at position " + index.ToString() + ".", e);
            }
            #endregion
        }

        public override IBCDElement Clone()
        {
            BCDIntegerListElement newInstance = null;

            try
            {
                newInstance = new BCDIntegerListElement(
                    this.BCDStore, 
                    this.Datatype,
                    this.FriendlyName);

                foreach (ulong value in this.value)
                {
                    newInstance.AddValue(value);
                }
            }
            #region EXCEPTION HANDLING
            catch (TelriRoException be)
            {
                throw;
            }
            catch (Exception e)
            {
                throw new TelriRoException("Failed to clone a BCDIntegerListElement.", e);
            }
            #endregion

            return newInstance;
        }
    }
}

using System;
using System.Collections.Generic;
using MelneRa.TelriRo.Common.Exceptions;

namespace MelneRa.TelriRo.RecoveryApp.PlatformModel
{
    /// <summary>
    /// The BCD inherited property class provides an implementation of a BCD inherited property class for a BCD
    /// object class.
    /// </summary>
    public class BCDInherited : BCDObject, IBCDInherited
    {
        #region Private attributes

        /// <summary>
        /// List of inherited property collections associated with a BCD object.
        /// </summary>
        private List<IBCDInherited> inherits;
        #endregion

        #region Constructors and Property Accessors

        /// <summary>
        /// Creates an empty BCD inherited property collection.
        /// </summary>
        public BCDInherited()
            : base()
        {
            // The list starts empty rather than null, so Inherits and AddInherited work without a
            // null check.
            inherits = new List<IBCDInherited>();
        }

        /// <summary>
        /// Creates a BCD inherited property collection.
        /// </summary>
        /// <param name="bcdstore">Associated BCD store.</param>
        /// <param name="friendlyName">Friendly name for collection.</param>
        /// <param name="id">Identifier for collection.</param>
        /// <param name="alias">Alias for collection.</param>
        /// <param name="datatype">Datatype for collection.</param>
        public BCDInherited(IBCDStore bcdstore, string friendlyName, Guid id, string alias, uint datatype)
            : base(bcdstore, friendlyName, id, alias, datatype)
        {
            inherits = new List<IBCDInherited>();
        }

        /// <summary>
        /// Gets a list of inherited property collections associated with a BCD object.
        /// </summary>
        /// <returns>List of inherited property collections associated with a BCD object.</returns>
        public List<IBCDInherited> Inherits
        {
            get { return (inherits); }
        }

        /// <summary>
        /// Add an inherited property collection to another inherited property collection.
        /// </summary>
        /// <param name="inherits">Inherited property collection to add to inherited property collection.</param>
        public void AddInherited(IBCDInherited inherits)
        {
            try
            {
                // Duplicates are ignored, using List.Contains and therefore the collection's
                // equality, which is reference equality unless it is overridden.
                if (!this.inherits.Contains(inherits))
                {
                    // The collection itself is stored, not a copy, so later changes to it show up
                    // here.
                    this.inherits.Add(inherits);
                }

                return;
            }
            catch (Exception exception)
            {
                throw new TelriRoException(
                    "Failed to add an inherited property collection to another inherited property collection.", exception);
            }
        }

        /// <summary>
        /// Remove an inherited property collection from another inherited property collection.
        /// </summary>
        /// <param name="inherits">Inherited property collection to remove from inherited property collection.</param>
        public void RemoveInherited(IBCDInherited inherits)
        {
            try
            {
                // Removing a collection that is not present throws, unlike AddInherited, which
                // ignores a duplicate quietly.
                if (!this.inherits.Contains(inherits))
                {
                    throw new TelriRoException("Failed to remove an inherited property collection from another " +
                                                 "inherited property collection - the collection to remove was not found.");
                }
                this.inherits.Remove(inherits);

                return;
            }
            catch (TelriRoException)
            {
                throw;
            }
            catch (Exception exception)
            {
                throw new TelriRoException(
                    "Failed to remove an inherited property collection from another inherited property collection.", exception);
            }
        }
        #endregion

        #region Public methods

        /// <summary>
        /// Clone a BCD inherited property collection.
        /// </summary>
        /// <returns>Deep clone copy of BCD inherited property collection.</returns>
        public IBCDInherited Clone()
        {
            BCDInherited bcdinheritedclone = null;
            try
            {
                // Create a new BCD inherited property collection.
                bcdinheritedclone = new BCDInherited(BCDStore, FriendlyName, Id, Alias, Datatype);

                // Clone dependent inherited property collections.
                foreach (IBCDInherited inherit in inherits)
                {
                    bcdinheritedclone.AddInherited(inherit.Clone());
                }

                // Clone properties.
                foreach (IBCDElement property in Properties)
                {
                    bcdinheritedclone.AddProperty(property.Clone());
                }
            }
            catch (TelriRoException)
            {
                throw;
            }
            catch (Exception exception)
            {
                throw new TelriRoException("Failed to clone a BCDInherited.", exception);
            }

            return (bcdinheritedclone);
        }
        #endregion

        #region Internal methods

        /// <summary>
        /// Check whether a property is supported by the BCD inherited property collection.
        /// </summary>
        /// <param name="property">Property element to check for support.</param>
        /// <returns>True if the property is supported by the inherited property collection, else False.</returns>
        internal override bool IsPropertyAllowed(IBCDElement property)
        {
            // Inherited collections accept every datatype, so no property is ever rejected here.
            return true;    // No property is disallowed.
        }
        #endregion
    }
}

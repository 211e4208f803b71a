using System;
using System.Collections.Generic;
using MelneRa.TelriRo.Common.Exceptions;

namespace MelneRa.TelriRo.RecoveryApp.PlatformModel
{
    /// <summary>
    /// The BCD resume application class provides an implementation of a BCD resume application.
    /// </summary>
    public class BCDResumeApplication : BCDApplication
    {
        #region Private member variables

        /// <summary>
        /// Datatype for BCD resume application.
        /// </summary>
        private static uint bcdResumeApplicationDatatype = 0x10200004;
        #endregion

        #region Constructors and Property Accessors

        /// <summary>
        /// Creates an empty BCD resume application.
        /// </summary>
        public BCDResumeApplication()
            : base()
        {
            // This is the datatype used for resume entries; the other constructor passes the same
            // value to the base.
            this.Datatype = bcdResumeApplicationDatatype;
        }

        /// <summary>
        /// Creates a BCD resume application element.
        /// </summary>
        /// <param name="bcdstore">Associated BCD store.</param>
        /// <param name="friendlyName">Friendly name for element.</param>
        /// <param name="id">Identifier for element.</param>
        /// <param name="alias">Alias for element.</param>
        public BCDResumeApplication(IBCDStore bcdstore, string friendlyName, Guid id, string alias)
            : base(bcdstore, friendlyName, id, alias, bcdResumeApplicationDatatype)
        {
        }

        /// <summary>
        /// Gets the sorted list of property datatypes supported by the BCD resume application.
        /// </summary>
        /// <returns>Sorted list of property datatypes supported by the BCD resume application.</returns>
        public override SortedList<uint, Tuple<string, BCDElementFormat>> SupportedProperties
        {
            // This returns the shared static table itself, not a copy, so changes made through it
            // affect every resume application.
            get { return (BCDResumeElements.Elements); }
        }
        #endregion

        #region Public methods

        /// <summary>
        /// Clone a BCD resume application.
        /// </summary>
        /// <returns>Deep clone copy of BCD resume application.</returns>
        public override IBCDApplication Clone()
        {
            // Id and Alias are copied unchanged, so the clone has the same identifier as the
            // original.
            BCDResumeApplication bcdresumeapplicationclone = null;
            try
            {
                // Create a new BCD resume application.
                bcdresumeapplicationclone = new BCDResumeApplication(BCDStore, FriendlyName, this.Id, this.Alias);

                // Clone inherited property collections.
                foreach (IBCDInherited inherit in Inherits)
                {
                    bcdresumeapplicationclone.AddInherited(inherit.Clone());
                }

                // Clone properties.
                foreach (IBCDElement property in Properties)
                {
                    bcdresumeapplicationclone.AddProperty(property.Clone());
                }
            }
            catch (TelriRoException)
            {
                // Project exceptions pass through without being wrapped again.
                throw;
            }
            catch (Exception exception)
            {
                throw new TelriRoException("Failed to clone a BCD resume application.", exception);
            }

            return (bcdresumeapplicationclone);
        }

        #endregion

        #region Internal methods

        /// <summary>
        /// Check whether a property is supported by the BCD resume application.
        /// </summary>
        /// <param name="property">Property element to check for support.</param>
        /// <returns>True if the property is supported by the application, else False.</returns>
        internal override bool IsPropertyAllowed(IBCDElement property)
        {
            bool isallowed = false;

            try
            {
                // Only the datatype key is checked; the element's format is not compared with the
                // format listed in the table.
                isallowed = SupportedProperties.Keys.Contains(property.Datatype);
            }
            catch (Exception exception)
            {
                // Lookup failures, such as a null property, are reported to observers before being
                // thrown.
                TelriRoException ipe = new TelriRoException(
                    "Failed to find an element datatype in the BCD resume application supported properties list.", exception);
                ObservableImpl.NotifyOnError(ipe);
                throw ipe;
            }

            return (isallowed);
        }
        #endregion
    }
}

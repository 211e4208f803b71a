using System;
using System.Collections.Generic;
using MelneRa.TelriRo.Common.Exceptions;

namespace MelneRa.TelriRo.RecoveryApp.PlatformModel
{
    /// <summary>
    /// The BCD OS loader application class provides an implementation of a BCD OS loader application.
    /// </summary>
    public class BCDOSLoaderApplication : BCDApplication
    {
        #region Private member variables

        /// <summary>
        /// Datatype for BCD OS loader application.
        /// </summary>
        private static uint bcdOSLoaderApplicationDatatype = 0x10200003;
        #endregion

        #region Constructors and Property Accessors

        /// <summary>
        /// Creates an empty BCD OS loader application.
        /// </summary>
        public BCDOSLoaderApplication()
            : base()
        {
            // This datatype identifies OS loader entries; the boot manager's Current and
            // BootSequence accept only this class.
            this.Datatype = bcdOSLoaderApplicationDatatype;
        }

        /// <summary>
        /// Creates a BCD OS loader application element.
        /// </summary>
        /// <param name="bcdstore">Associated BCD store.</param>
        /// <param name="friendlyName">Friendly name for element.</param>
        /// <param name="id">Identifier for element.</param>
        /// <param name="alias">Alias for element.</param>
        public BCDOSLoaderApplication(IBCDStore bcdstore, string friendlyName, Guid id, string alias)
            : base(bcdstore, friendlyName, id, alias, bcdOSLoaderApplicationDatatype)
        {
        }

        /// <summary>
        /// Gets the sorted list of property datatypes supported by the BCD OS loader application.
        /// </summary>
        /// <returns>Sorted list of property datatypes supported by the BCD OS loader application.</returns>
        public override SortedList<uint, Tuple<string, BCDElementFormat>> SupportedProperties
        {
            // This returns the shared static table and not a copy.
            get { return (BCDOSLoaderElements.Elements); }
        }
        #endregion

        #region Public methods

        /// <summary>
        /// Clone a BCD OS loader application.
        /// </summary>
        /// <returns>Deep clone copy of BCD OS loader application.</returns>
        public override IBCDApplication Clone()
        {
            // The clone keeps the original Id and Alias, including an alias of "{current}".
            BCDOSLoaderApplication bcdosloaderapplicationclone = null;
            try
            {
                // Create a new BCD OS loader application.
                bcdosloaderapplicationclone = new BCDOSLoaderApplication(BCDStore, FriendlyName, this.Id, this.Alias);

                // Clone inherited property collections.
                foreach (IBCDInherited inherit in Inherits)
                {
                    bcdosloaderapplicationclone.AddInherited(inherit.Clone());
                }

                // Clone properties.
                foreach (IBCDElement property in Properties)
                {
                    bcdosloaderapplicationclone.AddProperty(property.Clone());
                }
            }
            catch (TelriRoException)
            {
                // Project exceptions pass through without being wrapped again.
                throw;
            }
            catch (Exception exception)
            {
                throw new TelriRoException("Failed to clone a BCD OS loader application.", exception);
            }

            return (bcdosloaderapplicationclone);
        }

        #endregion

        #region Internal methods

        /// <summary>
        /// Check whether a property is supported by the BCD OS loader application.
        /// </summary>
        /// <param name="property">Property element to check for support.</param>
        /// <returns>True if the property is supported by the application, else False.</returns>
        internal override bool IsPropertyAllowed(IBCDElement property)
        {
            bool isallowed = false;

            try
            {
                // Only membership of the datatype key is tested.
                isallowed = SupportedProperties.Keys.Contains(property.Datatype);
            }
            catch (Exception exception)
            {
                // Errors are sent to observers before being thrown, unlike Clone, which only
                // throws.
                TelriRoException ipe = new TelriRoException(
                    "Failed to find an element datatype in the BCD OS loader application supported properties list.", exception);
                ObservableImpl.NotifyOnError(ipe);
                throw ipe;
            }

            return (isallowed);
        }
        #endregion
    }
}

using System;
using System.Collections.Generic;
using MelneRa.TelriRo.Common.Exceptions;

namespace MelneRa.TelriRo.RecoveryApp.PlatformModel
{
    /// <summary>
    /// The BCD memory diagnostics application class provides an implementation of a BCD memory diagnostics application.
    /// </summary>
    public class BCDMemoryDiagnosticsApplication : BCDApplication
    {
        #region Private member variables

        /// <summary>
        /// Datatype for BCD memory diagnostics application.
        /// </summary>
        private static uint bcdMemoryDiagnosticsApplicationDatatype = 0x10200005;
        #endregion

        #region Constructors and Property Accessors

        /// <summary>
        /// Creates an empty BCD memory diagnostics application.
        /// </summary>
        public BCDMemoryDiagnosticsApplication()
            : base()
        {
            // This datatype marks memory diagnostics entries; the other constructor passes the
            // same value to the base.
            this.Datatype = bcdMemoryDiagnosticsApplicationDatatype;
        }

        /// <summary>
        /// Creates a BCD memory diagnostics application element.
        /// </summary>
        /// <param name="bcdstore">Associated BCD store.</param>
        /// <param name="friendlyName">Friendly name for element.</param>
        /// <param name="id">Identifier for element.</param>
        /// <param name="alias">Alias for element.</param>
        public BCDMemoryDiagnosticsApplication(IBCDStore bcdstore, string friendlyName, Guid id, string alias)
            : base(bcdstore, friendlyName, id, alias, bcdMemoryDiagnosticsApplicationDatatype)
        {
        }

        /// <summary>
        /// Gets the sorted list of property datatypes supported by the BCD memory diagnostics application.
        /// </summary>
        /// <returns>Sorted list of property datatypes supported by the BCD memory diagnostics application.</returns>
        public override SortedList<uint, Tuple<string, BCDElementFormat>> SupportedProperties
        {
            // This returns the shared static table, so every memory diagnostics application sees
            // the same list.
            get { return (BCDMemoryDiagnosticsElements.Elements); }
        }
        #endregion

        #region Public methods

        /// <summary>
        /// Clone a BCD memory diagnostics application.
        /// </summary>
        /// <returns>Deep clone copy of BCD memory diagnostics application.</returns>
        public override IBCDApplication Clone()
        {
            // The clone keeps the original Id and Alias, so it is not a new store entry with its
            // own identifier.
            BCDMemoryDiagnosticsApplication bcdmemorydiagnosticsapplicationclone = null;
            try
            {
                // Create a new BCD memory diagnostics application.
                bcdmemorydiagnosticsapplicationclone = new BCDMemoryDiagnosticsApplication(BCDStore, FriendlyName, this.Id,
                    this.Alias);

                // Clone inherited property collections.
                foreach (IBCDInherited inherit in Inherits)
                {
                    bcdmemorydiagnosticsapplicationclone.AddInherited(inherit.Clone());
                }

                // Clone properties.
                foreach (IBCDElement property in Properties)
                {
                    bcdmemorydiagnosticsapplicationclone.AddProperty(property.Clone());
                }
            }
            catch (TelriRoException)
            {
                // Project exceptions pass through unwrapped.
                throw;
            }
            catch (Exception exception)
            {
                throw new TelriRoException("Failed to clone a BCD memory diagnostics application.", exception);
            }

            return (bcdmemorydiagnosticsapplicationclone);
        }

        #endregion

        #region Internal methods

        /// <summary>
        /// Check whether a property is supported by the BCD memory diagnostics application.
        /// </summary>
        /// <param name="property">Property element to check for support.</param>
        /// <returns>True if the property is supported by the application, else False.</returns>
        internal override bool IsPropertyAllowed(IBCDElement property)
        {
            bool isallowed = false;

            try
            {
                // Support depends only on the datatype being a key in the table, which combines
                // library and memory diagnostics entries.
                isallowed = SupportedProperties.Keys.Contains(property.Datatype);
            }
            catch (Exception exception)
            {
                // A failure, for example a null property, is wrapped, sent to observers and then
                // thrown.
                TelriRoException ipe = new TelriRoException(
                    "Failed to find an element datatype in the BCD memory diagnostics application supported properties list.",
                    exception);

                ObservableImpl.NotifyOnError(ipe);
                throw ipe;
            }

            return (isallowed);
        }
        #endregion
    }
}

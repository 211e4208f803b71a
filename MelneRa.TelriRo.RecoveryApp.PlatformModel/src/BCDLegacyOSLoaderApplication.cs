using System;
using System.Collections.Generic;
using System.Linq;

using MelneRa.TelriRo.Common.Exceptions;

namespace MelneRa.TelriRo.RecoveryApp.PlatformModel
{
    /// <summary>
    /// This is an implementation of the IBCDLegacyOSLoaderApplication interface.
    /// </summary>
    /// 
    public class BCDLegacyOSLoaderApplication : BCDApplication
    {
        #region Public Members
        /// <summary>
        /// Constructs a BCDLegacyOSLoaderApplication instance.
        /// </summary>
        /// 
        public BCDLegacyOSLoaderApplication()
        {
            // Only the datatype is set; the store, name and identifiers stay at the base defaults.
            this.Datatype = bcdLegacyOSLoaderApplicationDatatype;
        }

        /// <summary>
        /// Constructs a BCDLegacyOSLoaderApplication instance.
        /// </summary>
        /// 
        /// <param name="bcdstore">The parent BCD store.</param>
        /// <param name="friendlyName">The plain text name for the BCD object.</param>
        /// <param name="id">The GUID that uniquely identifies the BCD object.</param>
        /// <param name="alias">The name used when BCD object is referenced in element values.</param>
        /// 
        public BCDLegacyOSLoaderApplication(IBCDStore bcdstore, string friendlyName, Guid id, string alias) : base(bcdstore, friendlyName, id, alias, bcdLegacyOSLoaderApplicationDatatype)
        {
        }

        /// <summary>
        /// The supported elements for the BCD legacy OS loader application.
        /// </summary>
        /// 
        public override SortedList<uint, Tuple<string, BCDElementFormat>> SupportedProperties
        {
            // The NtLoader-specific table in BCDLegacyOSLoaderElements is used, so AddProperty
            // accepts 0x22000001 on this application.
            get { return BCDLegacyOSLoaderElements.Elements; }
        }

        /// <summary>
        /// Clones a legacy OS loader application (shallow copy).
        /// </summary>
        /// 
        public override IBCDApplication Clone()
        {
            BCDLegacyOSLoaderApplication clone = null;

            try
            {
                // The clone keeps the GUID and alias of the original. Each inherited group and
                // element is cloned, and each element is revalidated by AddProperty.
                clone = new BCDLegacyOSLoaderApplication(BCDStore, base.FriendlyName, Id, Alias);

                foreach (IBCDInherited inherits in Inherits)
                {
                    clone.AddInherited(inherits.Clone());
                }

                foreach (IBCDElement element in Properties)
                {
                    clone.AddProperty(element.Clone());
                }
            }
            catch (TelriRoException)
            {
                throw;
            }
            catch (Exception ex)
            {
                throw new TelriRoException("Failed to clone a BCD legacy OS loader application.", ex);
            }

            return (clone);
        }
        #endregion

        #region Internal Members
        /// <summary>
        /// Determines if a BCD element is supported as a property for the object.
        /// </summary>
        /// 
        /// <param name="property">The BCD element to validate.</param>
        /// 
        /// <returns>True if the BCD element is supported; false otherwise.</returns>
        /// 
        /// <exception cref="TelriRoException"/>
        /// 
        internal override bool IsPropertyAllowed(IBCDElement property)
        {
            bool allowed = false;

            try
            {
                // Membership is by element datatype alone.
                allowed = SupportedProperties.Keys.Contains(property.Datatype);
            }
            catch (Exception ex)
            {
                TelriRoException ipex = new TelriRoException("Failed to find an element datatype in the BCD legacy OS loader application supported properties list.", ex);
                ObservableImpl.NotifyOnError(ipex);
                throw ipex;
            }

            return (allowed);
        }
        #endregion

        #region Private Members
        private static uint bcdLegacyOSLoaderApplicationDatatype = 0x10300006;
        #endregion
    }
}

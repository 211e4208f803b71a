using System;
using System.Collections.Generic;
using System.Linq;

using MelneRa.TelriRo.Common.Exceptions;

namespace MelneRa.TelriRo.RecoveryApp.PlatformModel
{
    /// <summary>
    /// This is an implementation of the IBCDFirmwareBootManagerApplication interface.
    /// </summary>
    /// 
    public class BCDFirmwareBootManagerApplication : BCDApplication
    {
        #region Public Members
        /// <summary>
        /// Constructs a BCDFirmwareBootManagerApplication instance.
        /// </summary>
        /// 
        public BCDFirmwareBootManagerApplication()
        {
            // The parameterless constructor leaves the store, name, GUID and alias at their empty
            // defaults and sets only the fixed datatype.
            Datatype = bcdFirmwareBootManagerApplicationDatatype;

            defaultOSLoader = Guid.Empty;
            currentOSLoader = Guid.Empty;
            resumeApplication = Guid.Empty;
        }

        /// <summary>
        /// Constructs a BCDFirmwareBootManagerApplication instance.
        /// </summary>
        /// 
        /// <param name="bcdstore">The parent BCD store.</param>
        /// <param name="friendlyName">The plain text name for the BCD object.</param>
        /// <param name="id">The GUID that uniquely identifies the BCD object.</param>
        /// <param name="alias">The name used when BCD object is referenced in element values.</param>
        /// 
        public BCDFirmwareBootManagerApplication(IBCDStore bcdstore, string friendlyName, Guid id, string alias) : base(bcdstore, friendlyName, id, alias, bcdFirmwareBootManagerApplicationDatatype)
        {
            defaultOSLoader = Guid.Empty;
            currentOSLoader = Guid.Empty;
            resumeApplication = Guid.Empty;
        }

        /// <summary>
        /// The supported elements for the BCD Firmware Boot Manage Application.
        /// </summary>
        /// 
        public override SortedList<uint, Tuple<string, BCDElementFormat>> SupportedProperties
        {
            get { return BCDBootManagerElements.Elements;  }
        }
        
        /// <summary>
        /// The identifier for the current operating system loader application.
        /// </summary>
        /// 
        public Guid Current
        {
            get { return currentOSLoader; }
            set
            {
                // The setter notifies observers only when the value actually changes, so assigning
                // the same GUID again is silent.
                if (currentOSLoader != value)
                {
                    currentOSLoader = value;
                    this.ObservableImpl.NotifyOnNext(this);
                }
            }
        }

        /// <summary>
        /// The identifier for the default operating system loader application.
        /// </summary>
        /// 
        public Guid Default
        {
            get { return defaultOSLoader; }
            set
            {
                if (defaultOSLoader != value)
                {
                    defaultOSLoader = value;
                    this.ObservableImpl.NotifyOnNext(this);
                }
            }
        }

        /// <summary>
        /// The identifier for the resume operating system loader application.
        /// </summary>
        /// 
        public Guid Resume
        {
            get { return resumeApplication; }
            set
            {
                if (resumeApplication != value)
                {
                    resumeApplication = value;
                    this.ObservableImpl.NotifyOnNext(this);
                }
            }
        }

        /// <summary>
        /// Clones a Firmware Boot Manager application (shallow copy).
        /// </summary>
        /// 
        public override IBCDApplication Clone()
        {
            BCDFirmwareBootManagerApplication clone = null;

            try
            {
                // The clone keeps the same GUID and alias, so RefersTo treats the clone and the
                // original as the same object.
                clone = new BCDFirmwareBootManagerApplication(BCDStore, FriendlyName, Id, Alias);

                // Observers on the clone are notified as each value is set; the new clone has no
                // subscribers yet, and subscribers of the original are not copied.
                clone.Current = currentOSLoader;
                clone.Default = defaultOSLoader;
                clone.Resume = resumeApplication;

                foreach (IBCDInherited inherits in Inherits)
                {
                    // The inherited groups and the elements are cloned one by one rather than
                    // shared. AddProperty revalidates each element against the supported list, so
                    // an element that fails the check aborts the clone.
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
                throw new TelriRoException("Failed to clone a BCD firmware boot manager application.", ex);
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
                // Only the datatype is checked, against the boot manager element table; the
                // element's format is not compared.
                allowed = SupportedProperties.Keys.Contains(property.Datatype);
            }
            catch (Exception ex)
            {
                TelriRoException ipex = new TelriRoException("Failed to find an element datatype in the BCD firmware boot manager application supported properties list.", ex);
                // Observers are told of the failure before the exception is thrown.
                ObservableImpl.NotifyOnError(ipex);
                throw ipex;
            }

            return (allowed);
        }
        #endregion

        #region Private Members
        private Guid defaultOSLoader;
        private Guid currentOSLoader;
        private Guid resumeApplication;

        private static uint bcdFirmwareBootManagerApplicationDatatype = 0x10100001;
        #endregion
    }
}

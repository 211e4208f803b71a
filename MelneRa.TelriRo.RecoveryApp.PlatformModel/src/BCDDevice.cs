using System;
using System.Collections.Generic;
using System.Linq;

using MelneRa.TelriRo.Common.Exceptions;

namespace MelneRa.TelriRo.RecoveryApp.PlatformModel
{
    /// <summary>
    /// This is an implementation of the IBCDDevice interface.
    /// </summary>
    /// 
    public class BCDDevice : BCDObject, IBCDDevice
    {
        #region Public Members
        /// <summary>
        /// Constructs a BCDDevice instance.
        /// </summary>
        /// 
        public BCDDevice() : base()
        {
            deviceType = BCDDeviceType.Unknown;
            inherits = new List<IBCDInherited>();
        }

        /// <summary>
        /// Constructs a BCDDevice instance.
        /// </summary>
        /// 
        /// <param name="bcdstore">The parent BCD store.</param>
        /// <param name="friendlyName">The plain text name for the BCD entity.</param>
        /// 
        public BCDDevice(IBCDStore bcdstore, string friendlyName) : base(bcdstore, friendlyName, Guid.Empty, string.Empty, bcdDeviceDatatype)
        {
            deviceType = BCDDeviceType.Unknown;
            inherits = new List<IBCDInherited>();
        }

        /// <summary>
        /// Constructs a BCDDevice instance.
        /// </summary>
        /// 
        /// <param name="bcdstore">The parent BCD store.</param>
        /// <param name="friendlyName">The plain text name for the BCD object.</param>
        /// <param name="deviceType">The type of BCD device object.</param>
        /// 
        internal BCDDevice(IBCDStore bcdstore, string friendlyName, BCDDeviceType deviceType) : base(bcdstore, friendlyName, Guid.Empty, string.Empty, 0x30000000)
        {
            this.deviceType = deviceType;
            inherits = new List<IBCDInherited>();
        }

        /// <summary>
        /// The supported BCD properties both standard and type specific.
        /// </summary>
        /// 
        public SortedList<uint, Tuple<string, BCDElementFormat>> SupportedProperties
        {
            get { return BCDDeviceElements.Elements; }
        }

        /// <summary>
        /// The device type of the BCD device object.
        /// </summary>
        /// 
        public BCDDeviceType DeviceType
        {
            get { return deviceType; }
            // Only code inside the assembly can change the device type after construction.
            internal set { deviceType = value; }
        }

        /// <summary>
        /// The list of inherited properties associated with the device.
        /// </summary>
        /// 
        public List<IBCDInherited> Inherits
        {
            get { return inherits; }
        }

        /// <summary>
        /// Clone the BCD device (shallow copy).
        /// </summary>
        /// 
        public virtual IBCDDevice Clone()
        {
            BCDDevice clone = null;
            
            try
            {
                // The clone gets an empty GUID and alias rather than the original's, and its
                // datatype is fixed at 0x30000000 whatever the original's datatype was.
                clone = new BCDDevice(BCDStore, FriendlyName);

                clone.DeviceType = DeviceType;

                foreach (IBCDElement element in Properties)
                {
                    // Elements are added before the inherited groups, the opposite order to the
                    // application clones; every element is revalidated against the device element
                    // table.
                    clone.AddProperty(element.Clone());
                }

                foreach (IBCDInherited inherits in Inherits)
                {
                    clone.AddInherited(inherits.Clone());
                }
            }
            catch (TelriRoException)
            {
                throw;
            }
            catch (Exception ex)
            {
                throw new TelriRoException("Failed to create a clone of an IBCDDevice.", ex);
            }

            return (clone);
        }

        /// <summary>
        /// Adds a new inherited properties collection to the BCD device.
        /// </summary>
        /// 
        /// <param name="inherits">The inherited properties collection to add to the BCD device.</param>
        /// 
        public void AddInherited(IBCDInherited inherits)
        {
            try
            {
                // Duplicates are ignored silently and, unlike the application version, no
                // observers are notified.
                if (!this.inherits.Contains(inherits))
                {
                    this.inherits.Add(inherits);
                }
            }
            catch (Exception ex)
            {
                throw new TelriRoException("Failed to add an inherited property collection to a BCD device.", ex);
            }
        }

        /// <summary>
        /// Removes an inherited properties collection from the BCD device.
        /// </summary>
        /// 
        /// <param name="inherits">The inherited properties collection to remove from the BCD device.</param>
        /// 
        public void RemoveInherited(IBCDInherited inherits)
        {
            try
            {
                if (!this.inherits.Contains(inherits))
                {
                    // A missing group is an error here as well.
                    throw new TelriRoException("Failed to remove an inherited property collection from a BCD device - the inherited property collection is not found in the device.");
                }

                this.inherits.Remove(inherits);
            }
            catch (TelriRoException)
            {
                throw;
            }
            catch (Exception ex)
            {
                throw new TelriRoException("Failed to remove an inherited property collection from a BCD device.", ex);
            }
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
                // Every device shares the same BCDDeviceElements table whatever its DeviceType.
                allowed = SupportedProperties.Keys.Contains(property.Datatype);
            }
            catch (Exception ex)
            {
                throw new TelriRoException("Failed to find an element datatype in the BCD Device supported properties list.", ex);
            }

            return (allowed);
        }
        #endregion

        #region Private Members
        private BCDDeviceType deviceType;
        private List<IBCDInherited> inherits;

        private static uint bcdDeviceDatatype = 0x30000000;
        #endregion
    }
}

using System;
using MelneRa.TelriRo.Common.Exceptions;

namespace MelneRa.TelriRo.RecoveryApp.PlatformModel
{
    /// <summary>
    /// The BCD file device class provides an implementation of a BCD file device.
    /// </summary>
    public class BCDFileDevice : BCDDevice, IBCDFileDevice
    {
        #region Private attributes

        /// <summary>
        /// Path for file device.
        /// </summary>
        private string path;

        /// <summary>
        /// Parent device of file device.
        /// </summary>
        private IBCDDevice parent;
        #endregion

        #region Constructors and Property Accessors

        /// <summary>
        /// Creates an empty BCD file device.
        /// </summary>
        public BCDFileDevice()
            : base()
        {
            // An empty device starts with an empty path rather than null, so Path reads never
            // return null until a caller sets it.
            path = String.Empty;
            parent = null;

            // The parameterless base constructor does not set the device type, so it is assigned
            // here.
            DeviceType = BCDDeviceType.File;
        }

        /// <summary>
        /// Creates a BCD file device.
        /// </summary>
        /// <param name="bcdstore">Associated BCD store.</param>
        /// <param name="friendlyName">Friendly name of device.</param>
        /// <param name="path">Path for the file device.</param>
        /// <param name="parent">Parent BCD device for the file device.</param>
        public BCDFileDevice(IBCDStore bcdstore, string friendlyName, string path, IBCDDevice parent)
            : base(bcdstore, friendlyName, BCDDeviceType.File)
        {
            // The path and parent are stored as given, with no checks, so null or empty values are
            // accepted.
            this.path = path;
            this.parent = parent;
        }

        ///<summary>
        ///Gets or sets the BCD file device parent.
        ///</summary>
        public IBCDDevice Parent
        {
            // The parent may be null when the file device was created without one; Clone handles
            // that case.
            get { return (parent); }
            set { parent = value; }
        }

        /// <summary>
        /// Gets or sets the BCD file device path.
        /// </summary>
        public string Path
        {
            get { return (path); }
            set { path = value; }
        }
        #endregion

        #region Public methods

        /// <summary>
        /// Clone a BCD file device.
        /// </summary>
        /// <returns>Deep clone copy of BCD file device.</returns>
        public override IBCDDevice Clone()
        {
            BCDFileDevice bcdfiledeviceclone = null;
            try
            {
                // The parent is cloned as well, so the copy never shares a parent device object
                // with the original.
                IBCDDevice parentclone = null;
                // A null parent stays null in the clone instead of causing a call on null.
                if (parent != null)
                {
                    parentclone = parent.Clone();
                }

                // Create a new BCD file device.
                bcdfiledeviceclone = new BCDFileDevice(BCDStore, FriendlyName, path, parentclone);

                // Clone inherited property collections.
                foreach (IBCDInherited inherit in Inherits)
                {
                    bcdfiledeviceclone.AddInherited(inherit.Clone());
                }

                // Clone properties.
                foreach (IBCDElement property in Properties)
                {
                    bcdfiledeviceclone.AddProperty(property.Clone());
                }
            }
            catch (TelriRoException)
            {
                throw;
            }
            catch (Exception exception)
            {
                throw new TelriRoException("Failed to clone a BCDFileDevice.", exception);
            }

            return (bcdfiledeviceclone);
        }
        #endregion
    }
}

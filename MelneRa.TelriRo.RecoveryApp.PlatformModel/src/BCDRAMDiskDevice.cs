/*
 * Models a RAM disk device that sits on a parent device, with a path on that parent and an options
 * object. Clone copies the parent and options through their own Clone methods and keeps the path
 * string. It then clones inherited entries and properties, in that order.
 */
using System;

namespace MelneRa.TelriRo.RecoveryApp.PlatformModel
{
    using MelneRa.TelriRo.Common.Exceptions;

    public class BCDRAMDiskDevice : BCDDevice, IBCDRAMDiskDevice
    {
        //
        // Parent device for RAM disk
        //
        private IBCDDevice parent = null;

        //
        // Fully qualified path inside the file system on the parent Install reference. Start with the drive letter 
        // followed by path
        //
        private string path = null;

        //
        // RAM disk device options.
        //
        private BCDRAMDiskDeviceOptions options = null;

        public BCDRAMDiskDevice()
        {
            this.DeviceType = BCDDeviceType.RAMDisk;
            this.parent = null;
            this.path = string.Empty;
            this.options = null;
        }

        public BCDRAMDiskDevice(
            IBCDStore bcdstore,
            string friendlyName,
            IBCDDevice parent,
            string path,
            BCDRAMDiskDeviceOptions options)
            : base(bcdstore, friendlyName, BCDDeviceType.RAMDisk)
        {
            this.parent = parent;
            this.path = path;
            this.options = options;
        }

        /// <summary>
        /// May be null. ValueOf and SameDevice in BCDStoreUtility read through it, and
        /// IsDeviceRootedAt checks this parent rather than the RAM disk itself.
        /// </summary>
        public IBCDDevice Parent
        {
            get { return this.parent; }
            set { this.parent = value; }
        }

        /// <summary>
        /// ValueOf appends this to the parent's text, inserting a backslash only when neither side
        /// supplies one.
        /// </summary>
        public string Path
        {
            get { return this.path; }
            set { this.path = value; }
        }

        public override IBCDDevice Clone()
        {
            BCDRAMDiskDevice newInstance = null;

            try
            {
                IBCDDevice newParent = null;
                BCDRAMDiskDeviceOptions newOptions = null;

                // A null parent and null options stay null in the copy instead of being cloned.
                if (this.parent != null)
                {
                    newParent = this.parent.Clone();
                }

                if (this.options != null)
                {
                    // If the options' Clone returns something other than a
                    // BCDRAMDiskDeviceOptions, the as cast gives null and the copy has no options.
                    newOptions = this.options.Clone() as BCDRAMDiskDeviceOptions;
                }

                newInstance = new BCDRAMDiskDevice(
                    this.BCDStore,
                    this.FriendlyName,
                    newParent,
                    this.path,
                    newOptions);

                foreach (IBCDInherited elem in this.Inherits)
                {
                    newInstance.AddInherited(elem.Clone());
                }

                foreach (IBCDElement elem in this.Properties)
                {
                    newInstance.AddProperty(elem.Clone());
                }
            }
            #region EXCEPTION HANDLING
            catch (TelriRoException be)
            {
                throw;
            }
            catch (Exception e)
            {
                throw new TelriRoException("Failed to clone a BCDRAMDiskDevice.", e);
            }
            #endregion

            return newInstance;
        }
    }
}

/*
 * Models a qualified partition on an MBR disk, identified by two unsigned 64-bit numbers. It
 * reports its partition style as MBR so that comparison and display code can pick the right
 * fields. Clone copies both numbers and clones the inherited entries and properties.
 */
using System;

namespace MelneRa.TelriRo.RecoveryApp.PlatformModel
{
    using MelneRa.TelriRo.Common.Exceptions;

    public class BCDQualifiedPartitionDeviceMBR : BCDDevice, IBCDQualifiedPartitionDevice, IBCDQualifiedPartitionDeviceMBR
    {
        //
        // MBR Partition disk id
        //
        private ulong diskSignature = 0;

        //
        // MBR Partition Id
        //
        private ulong identifier = 0;

        /// <summary>
        /// Both numbers start at 0. The device type is set here because this constructor does not
        /// chain to the typed base constructor.
        /// </summary>
        public BCDQualifiedPartitionDeviceMBR()
        {
            this.diskSignature = 0;
            this.identifier = 0;
            this.DeviceType = BCDDeviceType.QualifiedPartition;
        }

        public BCDQualifiedPartitionDeviceMBR(
            IBCDStore bcdstore,
            string friendlyName,
            ulong diskSignature,
            ulong identifier)
            : base(bcdstore, friendlyName, BCDDeviceType.QualifiedPartition)
        {
            this.diskSignature = diskSignature;
            this.identifier = identifier;
        }

        public override IBCDDevice Clone()
        {
            BCDQualifiedPartitionDeviceMBR newInstance = null;

            try
            {
                newInstance = new BCDQualifiedPartitionDeviceMBR(
                    this.BCDStore,
                    this.FriendlyName,
                    this.diskSignature,
                    this.identifier);

                // Inherited entries are cloned first and properties second, keeping their order.
                // Failures other than TelriRoException are wrapped with this class name.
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
                throw new TelriRoException("Failed to clone a BCDQualifiedPartitionDeviceMBR.", e);
            }
            #endregion

            return newInstance;
        }

        #region IBCDQualifiedPartitionDevice Members

        /// <summary>
        /// Fixed to MBR. SameDevice and ValueOf read this before casting to the MBR interface.
        /// </summary>
        public PartitionStyle PartitionStyle
        {
            get { return PartitionStyle.MBR; }
        }

        /// <summary>
        /// ValueOf prints this in uppercase hex, so 0x1A2B appears as "MBR Partition ID : 1A2B".
        /// SameDevice also requires Identifier to match.
        /// </summary>
        public ulong DiskSignature
        {
            get { return this.diskSignature; }
            set { this.diskSignature = value; }
        }

        public ulong Identifier
        {
            get { return this.identifier; }
            set { this.identifier = value; }
        }

        #endregion
    }
}

/*
 * Models a qualified partition on a GPT disk, identified by a disk GUID and a partition GUID. It
 * reports its partition style as GPT so that comparison and display code can pick the GUID fields.
 * Clone copies both GUIDs and clones the inherited entries and properties.
 */
using System;

namespace MelneRa.TelriRo.RecoveryApp.PlatformModel
{
    using MelneRa.TelriRo.Common.Exceptions;

    public class BCDQualifiedPartitionDeviceGPT : BCDDevice, IBCDQualifiedPartitionDevice, IBCDQualifiedPartitionDeviceGPT
    {
        //
        // GPT Partition disk id
        //
        private Guid diskSignature;

        //
        // GPT Partition Id
        //
        private Guid identifier;

        /// <summary>
        /// Both GUIDs start as Guid.Empty. The device type is set here because this constructor
        /// does not chain to the typed base constructor.
        /// </summary>
        public BCDQualifiedPartitionDeviceGPT()
        {
            this.diskSignature = Guid.Empty;
            this.identifier = Guid.Empty;
            this.DeviceType = BCDDeviceType.QualifiedPartition;
        }

        public BCDQualifiedPartitionDeviceGPT(
            IBCDStore bcdstore,
            string friendlyName,
            Guid diskSignature,
            Guid identifier)
            : base(bcdstore, friendlyName, BCDDeviceType.QualifiedPartition)
        {
            this.diskSignature = diskSignature;
            this.identifier = identifier;
        }

        public override IBCDDevice Clone()
        {
            BCDQualifiedPartitionDeviceGPT newInstance = null;

            try
            {
                newInstance = new BCDQualifiedPartitionDeviceGPT(
                    this.BCDStore,
                    this.FriendlyName,
                    this.diskSignature,
                    this.identifier);

                // Inherited entries are cloned before properties, each through its own Clone. A
                // failure in either step is wrapped unless it is already a TelriRoException.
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
                throw new TelriRoException("Failed to clone a BCDQualifiedPartitionDeviceGPT.", e);
            }
            #endregion

            return newInstance;
        }

        #region IBCDQualifiedPartitionDevice Members

        /// <summary>
        /// Fixed to GPT. SameDevice and ValueOf read this before casting to the GPT interface.
        /// </summary>
        public PartitionStyle PartitionStyle
        {
            get { return PartitionStyle.GPT; }
        }

        /// <summary>
        /// SameDevice treats two GPT partitions as equal only when this value and Identifier both
        /// match.
        /// </summary>
        public Guid DiskSignature
        {
            get { return this.diskSignature; }
            set { this.diskSignature = value; }
        }

        public Guid Identifier
        {
            get { return this.identifier; }
            set { this.identifier = value; }
        }

        #endregion
    }
}

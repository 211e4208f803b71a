using System;
using MelneRa.TelriRo.RecoveryApp.PlatformModel;
using MelneRa.TelriRo.Common.Exceptions;

namespace MelneRa.TelriRo.RecoveryApp.Tasks
{
	/// <summary>
	/// This task adds a new MBR partition to a disk.
	/// </summary>
	public class TaskCreateNewPartitionOnDiskMBR : TaskCreateNewPartitionOnDisk
	{

		/// <summary>
		/// The raw MBR partition type byte, stored as given and applied unchanged to the new
		/// partition.
		/// </summary>
		byte type;
		bool bootable;

		/// <summary>
		/// Create a new instance of an MBR partition creation task.
		/// </summary>
		/// <param name="volumeToRestore">The imaged volume that is being restored.</param>
		/// <param name="target">The disk to restore.</param>
		/// <param name="offset">The start offset of the new partition.</param>
		/// <param name="minsize">The minimum size of the new partition.</param>
		/// <param name="maxsize">The maximum size of the newe partition.</param>
		/// <param name="type">The MBR partition type of the new partition.</param>
		/// <param name="machine">The Machine model the partition creation will be applied to.</param>
		public TaskCreateNewPartitionOnDiskMBR(IImageVolume volumeToRestore, IDisk target, UInt64 offset, UInt64 minsize, UInt64 maxsize, byte type, IMachine machine)
			: base(volumeToRestore, target, offset, minsize, maxsize, machine)
		{
			this.type = type;
			// Every constructor starts with the boot flag off; callers turn it on through the
			// Bootable setter before the task is checked.
			this.bootable = false;
		}

		/// <summary>
		/// Create a new instance of an MBR partition creation task.
		/// </summary>
		/// <param name="volumeToRestore">The imaged volume that is being restored.</param>
		/// <param name="target">The disk to restore.</param>
		/// <param name="minsize">The minimum size of the new partition.</param>
		/// <param name="maxsize">The maximum size of the newe partition.</param>
		/// <param name="type">The MBR partition type of the new partition.</param>
		/// <param name="machine">The Machine model the partition creation will be applied to.</param>
		public TaskCreateNewPartitionOnDiskMBR(IImageVolume volumeToRestore, IDisk target, UInt64 minsize, UInt64 maxsize, byte type, IMachine machine)
			: base(volumeToRestore, target, minsize, maxsize, machine)
		{
			this.type = type;
			this.bootable = false;
		}


        /// <summary>
        /// Create a new instance of an MBR partition creation task.
        /// </summary>
        /// <param name="volumeToRestore">The imaged volume that is being restored.</param>
        /// <param name="target">The disk to restore.</param>
        /// <param name="offset">The start offset of the new partition.</param>
        /// <param name="minsize">The minimum size of the new partition.</param>
        /// <param name="maxsize">The maximum size of the newe partition.</param>
        /// <param name="type">The MBR partition type of the new partition.</param>
        /// <param name="machine">The Machine model the partition creation will be applied to.</param>
        /// <param name="scratchPad">A Machine model used to test out the task before attempting to applying it to the destination machine.</param>
        internal TaskCreateNewPartitionOnDiskMBR(IImageVolume volumeToRestore, Func<IDisk> target, UInt64 offset, UInt64 minsize, UInt64 maxsize, byte type, IMachine machine, IMachine scratchPad)
            : base(volumeToRestore, target, offset, minsize, maxsize, machine, scratchPad)
        {
            this.type = type;
            this.bootable = false;
        }

        /// <summary>
        /// Create a new instance of an MBR partition creation task.
        /// </summary>
        /// <param name="volumeToRestore">The imaged volume that is being restored.</param>
        /// <param name="target">The disk to restore.</param>
        /// <param name="minsize">The minimum size of the new partition.</param>
        /// <param name="maxsize">The maximum size of the newe partition.</param>
        /// <param name="type">The MBR partition type of the new partition.</param>
        /// <param name="machine">The Machine model the partition creation will be applied to.</param>
        /// <param name="scratchPad">A Machine model used to test out the task before attempting to applying it to the destination machine.</param>
        internal TaskCreateNewPartitionOnDiskMBR(IImageVolume volumeToRestore, Func<IDisk> target, UInt64 minsize, UInt64 maxsize, byte type, IMachine machine, IMachine scratchPad)
            : base(volumeToRestore, target, minsize, maxsize, machine, scratchPad)
        {
            this.type = type;
            this.bootable = false;
        }
		#region Properties
		/// <summary>
		/// The new partition's MBR type value.
		/// </summary>
		public byte Type
		{
			get {return this.type;}
		}


		/// <summary>
		/// True if the partition is to be marked as bootable.
		/// </summary>
		public bool Bootable
		{
			get { return bootable; }
			set { this.bootable = value; }
		}

		/// <summary>
		/// Check if the partition creation task can be applied to the workspace.
		/// </summary>
		/// <returns>True if the task can be applied.</returns>
		internal override bool CheckAllowed()
		{
            bool allChecksPassed = base.CheckAllowed();
            if (allChecksPassed)
            {
                IPartition newPartition = this.NewPartition;
                if (newPartition == null)
                {
                    // A null partition after the base checks pass means an earlier step left no
                    // partition to configure; report it as a prior step failure, not as a fault of
                    // this task.
                    this.AddReasonNotAllowed(ReasonNotAllowed.PriorTaskStepFailure);
                    return false;
                }

                // CheckAllowed writes the type and boot flag onto the partition the base check
                // just laid out, so later tasks checked against the same model see the final MBR
                // attributes and not the defaults.
                IPartitionMBR newMBRPartition = newPartition as IPartitionMBR;
                newMBRPartition.IsBootPartition = this.bootable;
                newMBRPartition.MBRPartitionType = this.type;
            }

            return allChecksPassed;
		}

        /// <summary>
		/// Create the new partition and apply its MBR type and boot flag.
		/// </summary>
		internal override void DoTask()
		{
            // The base task must create the partition first; NewPartition is read only afterwards,
            // so the type and boot flag can only be set once it exists.
            base.DoTask();
            IPartition partition = this.NewPartition;
            if (partition == null)
            {
                // Unlike CheckAllowed, which reports a reason and returns false, a missing
                // partition here throws, because the task is already being carried out.
                throw new TelriRoException("Failed to create a new MBR partition.");
            }

            // The same type and boot flag written during the check are written again here, because
            // the check ran against a different model than the one this step changes.
            IPartitionMBR newMBRPartition = partition as IPartitionMBR;
            newMBRPartition.IsBootPartition = this.bootable;
            newMBRPartition.MBRPartitionType = this.type;
        }

		#endregion
	}
}

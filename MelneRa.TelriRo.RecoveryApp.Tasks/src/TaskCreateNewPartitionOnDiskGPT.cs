using System;

using MelneRa.TelriRo.Common.Exceptions;

using MelneRa.TelriRo.RecoveryApp.PlatformModel;

namespace MelneRa.TelriRo.RecoveryApp.Tasks
{
    /// <summary>
    /// General restore task that creates a new GPT partition in a supplied
    /// disk at a specific offset.
    /// </summary>
    public class TaskCreateNewPartitionOnDiskGPT : TaskCreateNewPartitionOnDisk
    {
        #region Private Members

        /// <summary>
        /// The identifier for the partition to create.
        /// </summary>
        private Guid id;

        /// <summary>
        /// The type for the partition to create.
        /// </summary>
        private Guid type;

        /// <summary>
        /// The attributes for the partition to create.
        /// </summary>
        private ulong attributes;
        
        /// <summary>
        /// The name for the partition to create.
        /// </summary>
        private string name;

        #endregion

        #region Constructors

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="volumeToRestore">
        /// The volume to be restored as part of this task.
        /// </param>
        /// <param name="target">
        /// The target disk within which the partition is to be created.
        /// </param>
        /// <param name="offset">
        /// The offset within the disk to position the partition at.
        /// </param>
        /// <param name="minsize">
        /// The minimum size hint to use for the new partition.
        /// </param>
        /// <param name="maxsize">
        /// The maximum size hing to use for the new partition.
        /// </param>
        /// <param name="machine">
        /// The machine representation being modified by the task.
        /// </param>
        /// <param name="id">
        /// The identifier to assign to the GPT partition.
        /// </param>
        /// <param name="type">
        /// The type to assign to the GPT partition.
        /// </param>
        /// <param name="attributes">
        /// The attributes to assign to the GPT partition.
        /// </param>
        public TaskCreateNewPartitionOnDiskGPT(IImageVolume volumeToRestore,
                                               IDisk target, ulong offset, ulong minsize, ulong maxsize,
                                               Guid id, Guid type, ulong attributes, string name,
                                               IMachine machine)
            : base(volumeToRestore, target, offset, minsize, maxsize, machine)
        {
            this.id = id;
            this.type = type;
            this.attributes = attributes;
            this.name = name;
        }

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="volumeToRestore">
        /// The volume to be restored as part of this task.
        /// </param>
        /// <param name="target">
        /// The target disk within which the partition is to be created.
        /// </param>
        /// <param name="minsize">
        /// The minimum size hint to use for the new partition.
        /// </param>
        /// <param name="maxsize">
        /// The maximum size hing to use for the new partition.
        /// </param>
        /// <param name="machine">
        /// The machine representation being modified by the task.
        /// </param>
        /// <param name="id">
        /// The identifier to assign to the GPT partition.
        /// </param>
        /// <param name="type">
        /// The type to assign to the GPT partition.
        /// </param>
        /// <param name="attributes">
        /// The attributes to assign to the GPT partition.
        /// </param>
        public TaskCreateNewPartitionOnDiskGPT(IImageVolume volumeToRestore,
                                               IDisk target, ulong minsize, ulong maxsize,
                                               Guid id, Guid type, ulong attributes, string name,
                                               IMachine machine)
            : base(volumeToRestore, target, minsize, maxsize, machine)
        {
            this.id = id;
            this.type = type;
            this.attributes = attributes;
            this.name = name;
        }

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="volumeToRestore">
        /// The volume to be restored as part of this task.
        /// </param>
        /// <param name="target">
        /// The function to use to retrieve the target disk.
        /// </param>
        /// <param name="offset">
        /// The offset within the disk to position the partition at.
        /// </param>
        /// <param name="minsize">
        /// The minimum size hint to use for the new partition.
        /// </param>
        /// <param name="maxsize">
        /// The maximum size hing to use for the new partition.
        /// </param>
        /// <param name="machine">
        /// The machine representation being modified by the task.
        /// </param>
        /// <param name="id">
        /// The identifier to assign to the GPT partition.
        /// </param>
        /// <param name="type">
        /// The type to assign to the GPT partition.
        /// </param>
        /// <param name="attributes">
        /// The attributes to assigh to the GPT partition.
        /// </param>
        /// <param name="scratchPad">
        /// The scratch-pad area to use to check the action is valid and what the
        /// outcome of the task actioning will result it.
        /// </param>
        /// <remarks>
        /// This constructor will be used at all times except for testing.
        /// </remarks>
        internal TaskCreateNewPartitionOnDiskGPT(IImageVolume volumeToRestore,
                                                 Func<IDisk> target, ulong offset, ulong minsize, ulong maxsize,
                                                 Guid id, Guid type, ulong attributes, string name,
                                                 IMachine machine, IMachine scratchPad)
            : base(volumeToRestore, target, offset, minsize, maxsize, machine, scratchPad)
        {
            this.id = id;
            this.type = type;
            this.attributes = attributes;
            this.name = name;
        }

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="volumeToRestore">
        /// The volume to be restored as part of this task.
        /// </param>
        /// <param name="target">
        /// The function to use to retrieve the target disk.
        /// </param>
        /// <param name="minsize">
        /// The minimum size hint to use for the new partition.
        /// </param>
        /// <param name="maxsize">
        /// The maximum size hing to use for the new partition.
        /// </param>
        /// <param name="machine">
        /// The machine representation being modified by the task.
        /// </param>
        /// <param name="id">
        /// The identifier to assign to the GPT partition.
        /// </param>
        /// <param name="type">
        /// The type to assign to the GPT partition.
        /// </param>
        /// <param name="attributes">
        /// The attributes to assigh to the GPT partition.
        /// </param>
        /// <param name="scratchPad">
        /// The scratch-pad area to use to check the action is valid and what the
        /// outcome of the task actioning will result it.
        /// </param>
        /// <remarks>
        /// This constructor will be used at all times except for testing.
        /// </remarks>
        internal TaskCreateNewPartitionOnDiskGPT(IImageVolume volumeToRestore,
                                                 Func<IDisk> target, ulong minsize, ulong maxsize,
                                                 Guid id, Guid type, ulong attributes, string name,
                                                 IMachine machine, IMachine scratchPad)
            : base(volumeToRestore, target, minsize, maxsize, machine, scratchPad)
        {
            this.id = id;
            this.type = type;
            this.attributes = attributes;
            this.name = name;
        }

        #endregion

        #region Public Properties

        /// <summary>
        /// Return the identifier for the new GPT partition created by the task.
        /// </summary>
        public Guid Id
        {
            get
            {
                return id;
            }
        }

        /// <summary>
        /// Return the type for the new GPT partition created by the task.
        /// </summary>
        public Guid Type
        {
            get
            {
                return type;
            }
        }

        /// <summary>
        /// Return the attributes for the new GPT partition created by the task.
        /// </summary>
        public ulong Attributes
        {
            get
            {
                return attributes;
            }
        }

        /// <summary>
        /// The name given to the new GPT partition, held unchanged from the constructor.
        /// </summary>
        public string Name
        {
            get
            {
                return name;
            }
        }

        #endregion

        #region Overriden Methods

        /// <summary>
        /// Check to determine if the task can be undertaken at all.
        /// </summary>
        /// <returns>
        /// True if the task can be undertaken, else false.
        /// </returns>
        /// <remarks>
        /// Implementation performs a trial run on the task in the scratch pad environment - so
        /// the state of the machine model is (potentially) changed as a result of the method.
        /// </remarks>
        internal override bool CheckAllowed()
        {
            // The GPT fields are set only once the base class has placed the partition on the
            // scratch pad.
            bool value = base.CheckAllowed();

            if (value)
            {
                IPartition scratchPadNewPartitionGPT = NewPartition;

                // A success with no partition to show for it is treated as a failure of an earlier
                // step.
                if (scratchPadNewPartitionGPT == null)
                {
                    AddReasonNotAllowed(ReasonNotAllowed.PriorTaskStepFailure);
                    return false;
                }

                // The as cast gives null for a partition that is not a GPT partition, so the lines
                // below rely on the disk creating GPT partitions.
                IPartitionGPT gptNPgpt = scratchPadNewPartitionGPT as IPartitionGPT;

                gptNPgpt.GPTPartitionId = id;
                gptNPgpt.GPTPartitionType = type;
                gptNPgpt.GPTPartitionName = name;
                // The attributes are added to those already on the partition, not set in their
                // place.
                gptNPgpt.AddAttribute(attributes);
            }

            return value;
        }

        /// <summary>
        /// Undertake the task itself.
        /// </summary>
        internal override void DoTask()
        {
            // The base class creates the partition in the real model and sets NewPartition; the
            // GPT fields are set afterwards.
            base.DoTask();

            IPartition newPart = this.NewPartition;
            if (newPart == null)
            { throw new TelriRoException("Failed to create a new GPT partition."); }

            IPartitionGPT gptPart = newPart as IPartitionGPT;
            // The same values are set as in the trial run, so the real partition matches the one
            // tried on the scratch pad.
            gptPart.GPTPartitionId = id;
            gptPart.GPTPartitionType = type;
            gptPart.GPTPartitionName = name;
            gptPart.AddAttribute(attributes);
        }

        #endregion

    }
}

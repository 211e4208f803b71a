using System;
using System.Text;

using MelneRa.TelriRo.Common.Exceptions;

using MelneRa.TelriRo.RecoveryApp.PlatformModel;

namespace MelneRa.TelriRo.RecoveryApp.Tasks
{
    /// <summary>
    /// General restore task that creates a new partition in a supplied disk
    /// at a specific disk partition offset.
    /// </summary>
    public class TaskCreateNewPartitionOnDisk : TaskBase
    {
        #region Private Members

        /// <summary>
        /// The target disk to create a partition at.
        /// </summary>
        private Func<IDisk> targetFunc;

        /// <summary>
        /// The target disk as receieved through the constructor.
        /// </summary>
        private IDisk targetDisk;

        /// <summary>
        /// The partition newly created by the task - or null if task
        /// has not been undertaken.
        /// </summary>
        private IPartition newPartition;

        /// <summary>
        /// The offset within the disk to create the partition at.
        /// </summary>
        private ulong offset;

        /// <summary>
        /// The extent of the partition to create.
        /// </summary>
        /// <remarks>
        /// This member is updated by the first CheckAllowed before
        /// the DoTask method is called and as such is set to the actual
        /// size of the partition to create when the DoTask is run. This
        /// isn't input to the CheckAllowed method.
        /// </remarks>
        private ulong extent;

        /// <summary>
        /// The minimum size hint to use for the partition to create.
        /// </summary>
        private ulong minsize;

        /// <summary>
        /// The maximum size hint to use for the partition to create.
        /// </summary>
        private ulong maxsize;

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
        internal TaskCreateNewPartitionOnDisk(IImageVolume volumeToRestore,
                                              IDisk target, ulong offset, ulong minsize, ulong maxsize,
                                              IMachine machine)
            : base(volumeToRestore, machine)
        {
            targetDisk = target;
            // The lambda reads targetDisk at call time, so CheckAllowed's assignment to targetDisk
            // changes what Target returns.
            targetFunc = new Func<IDisk>(() => { return targetDisk; });
            this.offset = offset;
            // The extent starts at the minimum size and is replaced by the size CheckAllowed works
            // out.
            extent = minsize;
            this.minsize = minsize;
            this.maxsize = maxsize;
            newPartition = null;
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
        internal TaskCreateNewPartitionOnDisk(IImageVolume volumeToRestore,
                                              IDisk target, ulong minsize, ulong maxsize,
                                              IMachine machine)
            : base(volumeToRestore, machine)
        {
            targetDisk = target;
            targetFunc = new Func<IDisk>(() => { return targetDisk; });
            // ulong.MaxValue marks an unspecified offset, which makes CheckAllowed pick the best
            // free place on the disk.
            offset = ulong.MaxValue;
            extent = minsize;
            this.minsize = minsize;
            this.maxsize = maxsize;
            newPartition = null;
        }

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="volumeToRestore">
        /// The volume to be restored as part of this task.
        /// </param>
        /// <param name="targetFunc">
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
        /// <param name="scratchPad">
        /// The scratch-pad area to use to check the action is valid and what the
        /// outcome of the task actioning will result it.
        /// </param>
        /// <remarks>
        /// This constructor will be used at all times except for testing.
        /// </remarks>
        internal TaskCreateNewPartitionOnDisk(IImageVolume volumeToRestore,
                                              Func<IDisk> targetFunc, ulong offset, ulong minsize, ulong maxsize,
                                              IMachine machine, IMachine scratchPad)
            : base(volumeToRestore, machine, scratchPad)
        {
            this.targetFunc = targetFunc;
            targetDisk = null;
            this.offset = offset;
            extent = minsize;
            this.minsize = minsize;
            this.maxsize = maxsize;
            newPartition = null;
        }

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="volumeToRestore">
        /// The volume to be restored as part of this task.
        /// </param>
        /// <param name="targetFunc">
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
        /// <param name="scratchPad">
        /// The scratch-pad area to use to check the action is valid and what the
        /// outcome of the task actioning will result it.
        /// </param>
        /// <remarks>
        /// This constructor will be used at all times except for testing.
        /// </remarks>
        internal TaskCreateNewPartitionOnDisk(IImageVolume volumeToRestore,
                                              Func<IDisk> targetFunc, ulong minsize, ulong maxsize,
                                              IMachine machine, IMachine scratchPad)
            : base(volumeToRestore, machine, scratchPad)
        {
            this.targetFunc = targetFunc;
            targetDisk = null;
            offset = ulong.MaxValue;
            extent = minsize;
            this.minsize = minsize;
            this.maxsize = maxsize;
            newPartition = null;
        }

        #endregion

        #region Public Properties

        /// <summary>
        /// Return the disk as specied by the task constructor.
        /// </summary>
        public IDisk Target
        {
            get
            {
                return targetFunc();
            }
        }

        /// <summary>
        /// Return the new partition created by the task.
        /// </summary>
        public IPartition NewPartition
        {
            get
            {
                return newPartition;
            }
        }

        /// <summary>
        /// Return the offset for the new partition created by the task.
        /// </summary>
        public ulong Offset
        {
            get
            {
                return offset;
            }
        }

        /// <summary>
        /// Return the extent for the new partition creatd by the task.
        /// </summary>
        public ulong Extent
        {
            get
            {
                return extent;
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
        /// The extent and offset properties of the object are also updated as a result of the
        /// check method - using the constructor input values as 'hints'/guidance.
        /// </remarks>
        internal override bool CheckAllowed()
        {
            try
            {
                // Target is read once more below; the field only keeps the most recent value.
                targetDisk = Target;

                if (Target == null)
                {
                    AddReasonNotAllowed(ReasonNotAllowed.PriorTaskStepFailure);
                    return false;
                }

                if (ScratchPad == null)
                {
                    ScratchPad = Machine.Clone();                
                }

                // The trial partition is made on the scratch pad's copy of the disk, never on the
                // real model.
                IDisk scratchPadDisk = DiskManagementUtility.FindEquivalentDiskIn(Target, ScratchPad);

                if (scratchPadDisk == null)
                {
                    throw new TelriRoException("Unable to find target disk in task workspace.");
                }

                ulong workingExtent = 0;
                ulong workingOffset = 0;

                // The offset holds the MaxValue marker only until CheckAllowed succeeds once;
                // after that the chosen offset is fixed and later checks search at it.
                if (offset == ulong.MaxValue)
                {
                    bool gotOffset = scratchPadDisk.BestOffsetAndSizeFor(minsize, maxsize, out workingOffset, out workingExtent);

                    if (!gotOffset)
                    {
                        // With no offset given, a failure can only mean lack of space anywhere on
                        // the disk.
                        AddReasonNotAllowed(ReasonNotAllowed.InsufficientFreeSpaceOnDisk);
                        return false;
                    }
                }
                else
                {
                    bool gotOffset = scratchPadDisk.BestOffsetAndSizeFor(offset, minsize, maxsize, out workingOffset, out workingExtent);

                    if (!gotOffset)
                    {
                        // With an offset given, the failure is reported as lack of space at that
                        // offset.
                        AddReasonNotAllowed(ReasonNotAllowed.InsufficientFreeSpaceOnDiskAtRequestedOffset);
                        return false;
                    }
                }

                // These fields are replaced only when a place has been found, so DoTask later
                // creates exactly what was tried here.
                this.extent = workingExtent;
                this.offset = workingOffset;

                // The number is one above the highest on the disk, for example partitions 1, 2 and
                // 4 give 5.
                uint nextFreePartitionNumber = NextPartitionNumber(scratchPadDisk);

                IPartition scratchPadNewPartition = null;

                scratchPadNewPartition = scratchPadDisk.CreateNewPartitionForOffsetAndSize(offset, extent, nextFreePartitionNumber);

                // NewPartition refers to the scratch-pad partition until DoTask replaces it with
                // the real one.
                this.newPartition = scratchPadNewPartition;

                return true;
            }
            catch (CannotFindFreeSegmentOnDiskException)
            {
                AddReasonNotAllowed(ReasonNotAllowed.InsufficientFreeSpaceOnDisk);
                return false;
            }
            catch (CannotFindFreeSegmentOnDiskLargeEnoughForSizeException)
            {
                AddReasonNotAllowed(ReasonNotAllowed.InsufficientFreeSpaceOnDisk);
                return false;
            }
            catch (CannotFindFreeSegmentOnDiskForOffsetAndSizeException)
            {
                AddReasonNotAllowed(ReasonNotAllowed.InsufficientFreeSpaceOnDiskAtRequestedOffset);
                return false;
            }
            catch (TelriRoException) { throw; }
            catch (Exception exception)
            {
                throw new UnexpectedExceptionCaughtException("Checking if creating a new partition is allowed.", exception);
            }
        }

        /// <summary>
        /// Check to determine if the task requires concurrence to undertake at all.
        /// </summary>
        /// <returns>
        /// True if the task can be undertaken, else false that it should go ahead.
        /// </returns>
        internal override bool CheckNeedsConfirmation()
        {
            foreach (ITask task in GetChildren())
            {
                if (task.CurrentState == TaskState.NeedsConfirmation)
                {
                    return true;
                }
            }

            return NeedsConfirmation;
        }

        /// <summary>
        /// Undertake the task itself.
        /// </summary>
        internal override void DoTask()
        {
            try
            {
                // The disk is looked up in the real machine model, as Target may belong to another
                // copy of the model.
                IDisk workingDisk = DiskManagementUtility.FindEquivalentDiskIn(Target, Machine);

                if (workingDisk == null)
                {
                    throw new TelriRoException("Unable to find target disk in the platform model.");
                }

                // The partition number is worked out again on the real disk, which can differ from
                // the number chosen on the scratch pad.
                newPartition = workingDisk.CreateNewPartitionForOffsetAndSize(offset, extent, NextPartitionNumber(workingDisk));
            }
            catch (TelriRoException) { throw; }
            catch (Exception exception)
            {
                throw new UnexpectedExceptionCaughtException("Creating a new partition.", exception);
            }
        }

        /// <summary>
        /// Undo a previously undertaken run.
        /// </summary>
        internal override void UndoTask()
        {
            try
            {
                IDisk workingDisk = DiskManagementUtility.FindEquivalentDiskIn(Target, Machine);
                // Removes the partition kept by DoTask and then clears the field, so NewPartition
                // reads null once the undo is done.
                workingDisk.RemovePartition(newPartition);
                newPartition = null;
            }
            catch (TelriRoException) { throw; }
            catch (Exception exception)
            {
                throw new UnexpectedExceptionCaughtException("Undoing the creation of a new partition.", exception);
            }
        }

        /// <summary>
        /// Require that a task that has been undertaken and completed is returned
        /// to the Prepared state - i.e. canceled and is not in the process of
        /// being undertaken.
        /// </summary>
        /// <remarks>
        /// This method does not physically do anything for the task - and as this
        /// task cannot be undertaken at this time, this does nothing.
        /// </remarks>
        internal override void CancelTask()
        {
            // see explanation in method XML documentation.
        }

        /// <summary>
        /// Retrieve the current user selected options and set as configured through
        /// this object (UI) or other means.
        /// </summary>
        /// <remarks>
        /// As this object doesn't have any user options, this method doesn't do anything.
        /// </remarks>
        internal override void ConfirmTask()
        {
            // see explanation in method XML documentation.
        }

        /// <summary>
        /// Placeholder to identify the current configuration of the task.
        /// </summary>
        /// <returns>
        /// String description of current settings and configuration - or empty string.
        /// </returns>
        internal override string CurrentConfiguration()
        {
            try
            {
                StringBuilder builder = new StringBuilder();

                builder.Append("Volume to restore : ");
                if (VolumeToRestore == null)
                { builder.Append("(NULL)"); }
                else if (string.IsNullOrEmpty(VolumeToRestore.DriveLetter))
                { builder.Append("drive letter is null or empty"); }
                else
                { builder.Append(VolumeToRestore.DriveLetter); }

                builder.Append("  Target disk : ");
                if (Target == null)
                {
                    builder.Append("(NULL)");
                }
                else
                {
                    builder.Append(Target.Number.ToString());
                    builder.Append("  Offset : ");

                    // MaxValue here means CheckAllowed has not yet chosen an offset.
                    if (Offset == ulong.MaxValue)
                    { builder.Append("(unspecified)"); }
                    else
                    { builder.Append(Offset.ToString()); }

                    builder.Append("  Extent : " + Extent.ToString());
                }

                return builder.ToString();
            }
            catch (TelriRoException) { throw; }
            catch (Exception exception)
            {
                throw new UnexpectedExceptionCaughtException("Retrieving current configuration for task.", exception);
            }
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// Determine the next free number for the partition.
        /// </summary>
        /// <param name="d">
        /// The disk to interrogate.
        /// </param>
        /// <returns>
        /// The next free partition number.
        /// </returns>
        internal uint NextPartitionNumber(IDisk d)
        {
            // Starting from 0 means an empty disk gets partition number 1.
            uint value = 0;

            foreach (IPartition part in d.GetPartitions())
            {
                if (part.Number > value)
                {
                    value = part.Number;
                }
            }

            // There is no overflow check; a partition numbered uint.MaxValue would make this wrap
            // to 0.
            return value + 1;
        }

        #endregion

    }
}

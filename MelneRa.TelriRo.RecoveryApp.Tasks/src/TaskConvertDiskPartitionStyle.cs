using System;
using System.Text;
using System.Security.Cryptography;
using MelneRa.TelriRo.Common.Exceptions;
using MelneRa.TelriRo.RecoveryApp.PlatformModel;

namespace MelneRa.TelriRo.RecoveryApp.Tasks
{
	/// <summary>
	/// This task is responsible for converting a disk's partition style from GPT to MBR or MBR to GPT.
	/// If changing a disk to GPT, a random GUID is generated and used as the disk's new GPT id.  If 
	/// changing the disk to MBR, a random number is generated to use as it's new MBR signature.
	/// </summary>
	public class TaskConvertDiskPartitionStyle : TaskBase
	{
		PartitionStyle newPartitionStyle;
		PartitionStyle originalPartitionStyle;
		
		Guid newGPTDiskId;
		Guid originalGPTDiskId;

		UInt32 newMBRDiskSignature;
		UInt32 originalMBRDiskSignature;

		Func<IDisk> targetFunc;
		IDisk targetDisk;
		bool originalsPending;

        /// <summary>
		/// Create an instance of a task that will convert the target disk style from MBR to GPT or
		/// GPT to MBR.
		/// </summary>
        /// <param name="volumeToRestore">The imaged volume to be restored.</param>
		/// <param name="target">The disk whose partition style is to be converted.</param>
		/// <param name="newPartitionStyle">The target disk's new partition style.</param>
		/// <param name="machine">The machine model that the task will be applied to.</param>
		public TaskConvertDiskPartitionStyle(IImageVolume volumeToRestore, IDisk target, PartitionStyle newPartitionStyle, IMachine machine) : 
			base(volumeToRestore, machine)
		{
			this.targetFunc = () => {return target;};
			this.targetDisk = null;
			this.newPartitionStyle = newPartitionStyle;
			this.newGPTDiskId = Guid.Empty; 
			this.newMBRDiskSignature = 0; 
			// The original style, GPT id and MBR signature are captured at construction for Undo,
			// so the target must resolve to a disk here or this throws.
			this.originalPartitionStyle = this.Target.PartitionStyle;
			this.originalGPTDiskId = this.Target.GPTDiskId;
			this.originalMBRDiskSignature = this.Target.MBRDiskSignature;
		}

        /// <summary>
        /// Create an instance of a task that will convert the target disk style from MBR to GPT or
        /// GPT to MBR.
        /// </summary>
        /// <param name="volumeToRestore">The imaged volume to be restored.</param>
        /// <param name="target">The disk whose partition style is to be converted.</param>
        /// <param name="newPartitionStyle">The target disk's new partition style.</param>
        /// <param name="machine">The machine model that the task will be applied to.</param>
        /// <param name="scratchPad">A Machine model used to test out the task before attempting to applying it to the destination machine.</param>
		internal TaskConvertDiskPartitionStyle(IImageVolume volumeToRestore, Func<IDisk> target, PartitionStyle newPartitionStyle, IMachine machine, IMachine scratchPad) : 
			base(volumeToRestore, machine, scratchPad)
		{
			this.targetFunc = target;
			this.targetDisk = null;
			this.newPartitionStyle = newPartitionStyle;
			this.newGPTDiskId = Guid.Empty; 
			this.newMBRDiskSignature = 0; 
			IDisk initialTarget = this.Target;
			this.originalsPending = (initialTarget == null);
			if (initialTarget != null)
			{
				this.originalPartitionStyle = initialTarget.PartitionStyle;
				this.originalGPTDiskId = initialTarget.GPTDiskId;
				this.originalMBRDiskSignature = initialTarget.MBRDiskSignature;
			}
		}

		#region Properties
		/// <summary>
		/// The disk whose partition style is being converted.
		/// </summary>
		public IDisk Target 
		{
			get {return this.targetFunc();}
		}

		/// <summary>
		/// The new partition style to be assigned to the disk.
		/// </summary>
		public PartitionStyle NewPartitionStyle
		{
			get {return this.newPartitionStyle;}
		}

		/// <summary>
		/// The original partition style of the disk.
		/// </summary>
		public PartitionStyle OriginalPartitionStyle
		{
			get {return this.originalPartitionStyle;}  
		}

		/// <summary>
		/// The new GPT id assigned to the disk.
		/// </summary>
		public Guid NewGPTDiskId
		{
			get {return this.newGPTDiskId;}
		}
		
		/// <summary>
		/// The original GPT id assigned to the disk.
		/// </summary>
		public Guid OriginalGPTDiskId
		{
			get {return this.originalGPTDiskId;}
		}

		/// <summary>
		/// The new MBR signature assigned to the disk.
		/// </summary>
		public UInt32 NewMBRDiskSignature
		{
			get {return this.newMBRDiskSignature;}
		}

        /// <summary>
        /// The original MBR signature assigned to the disk.
        /// </summary>
		public UInt32 OriginaMBRDiskSignature
		{
			get {return this.originalMBRDiskSignature;}
		}
		#endregion

		#region Required TaskBase members
		/// <summary>
		/// Check if the task's current configuration can be commited without generating an 
		/// error due to other existing tasks.
		/// </summary>
		/// <returns>True, if the task does not have any problems.  False if there is a problem.</returns>
		internal override bool CheckAllowed()
		{
            try     // cleanup exceptions
            {
                // find the target in the machine platform
                this.targetDisk = Target;
                // The disk is checked through Target again rather than the cached field, so a
                // provider that yields nothing fails as a prior step failure.
                if (this.Target == null)
                {
                    this.AddReasonNotAllowed(ReasonNotAllowed.PriorTaskStepFailure);
                    return false;
                }

                if (this.originalsPending)
                {
                    this.originalPartitionStyle = this.targetDisk.PartitionStyle;
                    this.originalGPTDiskId = this.targetDisk.GPTDiskId;
                    this.originalMBRDiskSignature = this.targetDisk.MBRDiskSignature;
                    this.originalsPending = false;
                }

                if (this.ScratchPad == null)
                {
                    this.ScratchPad = this.Machine.Clone();
                }

                IDisk scratchTargetDisk = DiskManagementUtility.FindEquivalentDiskIn(this.Target, this.ScratchPad);
                if (scratchTargetDisk == null)
                {
                    throw new TelriRoException("Unable to find target disk in task workspace.");
                }

                bool diskNotEmpty = false;

                // Any style other than GPT is treated as MBR here, where any partition at all
                // counts as content.
                if (scratchTargetDisk.PartitionStyle != MelneRa.TelriRo.RecoveryApp.PlatformModel.PartitionStyle.GPT)
                {
                    // if MBR, should required no partitions in it
                    if (scratchTargetDisk.GetPartitions().Length > 0)
                    {
                        this.AddReasonNotAllowed(ReasonNotAllowed.TargetNotEmpty);
                        diskNotEmpty = true;
                    }
                }
                else
                {
                    // if GPT, should have no partitions (other than LDM Metadata or MSR)
                    IPartition[] foundPartitions = scratchTargetDisk.GetPartitions();
                    foreach (IPartition p in foundPartitions)
                    {
                        // On GPT, LDM metadata and MSR partitions do not count as content; any
                        // other partition makes the disk not empty. Each partition is cast to
                        // IPartitionGPT without a check.
                        IPartitionGPT gptpart = p as IPartitionGPT;
                        if((gptpart.GPTPartitionType != PartitionGPTConstants.GPTPartitionTypeLDMMetadata) &&
                            (gptpart.GPTPartitionType != PartitionGPTConstants.GPTPartitionTypeMSR))
                        {
                            this.AddReasonNotAllowed(ReasonNotAllowed.TargetNotEmpty);
                            // The loop does not stop at the first partition found, so one reason
                            // is added for every partition that counts as content.
                            diskNotEmpty = true;
                        }
                    }
                }

                if (!diskNotEmpty)
                {
                    // only change the partition style if it's considered empty
                    if (this.newPartitionStyle == MelneRa.TelriRo.RecoveryApp.PlatformModel.PartitionStyle.GPT)
                    {
                        // A new random GUID becomes the disk id for a GPT conversion.
                        this.newGPTDiskId = Guid.NewGuid();
                        scratchTargetDisk.ConvertToGPT(this.newGPTDiskId);
                    }
                    else
                    {
                        byte[] buffer = new byte[4];
                        RandomNumberGenerator rng = RandomNumberGenerator.Create();
                        // For MBR the signature comes from four bytes of a cryptographic random
                        // generator, read in machine byte order.
                        rng.GetBytes(buffer);
                        this.newMBRDiskSignature = BitConverter.ToUInt32(buffer, 0);
                        scratchTargetDisk.ConvertToMBR(this.newMBRDiskSignature);
                    }
                }

                // The id and signature are read back from the scratch disk, so DoTask applies what
                // the model holds, including the current values when no conversion ran.
                this.newGPTDiskId = scratchTargetDisk.GPTDiskId;
                this.newMBRDiskSignature = scratchTargetDisk.MBRDiskSignature;

                return !diskNotEmpty;
            }
            catch (CannotConvertDiskPartitionStyleAlreadyInRequestedStyleException)
            {
                return true;         // entered a state that allows the task to go forward
            }
            catch (TelriRoException)
            {
                throw;
            }
            catch (Exception e)
            {
                throw new UnexpectedExceptionCaughtException("Checking to see of converting the partition style of a disk is allowed.", e);
            }
		}

        /// <summary>
        /// Check if the task still requires user confirmation.
        /// </summary>
        /// <returns>True if the task still requires user confirmation.</returns>
		internal override bool CheckNeedsConfirmation()
		{
			foreach(ITask t in this.GetChildren())
			{
                if (t.CurrentState == TaskState.NeedsConfirmation)
                    return true;
			}
            return this.NeedsConfirmation;
		}

		/// <summary>
		/// Perform the conversion of the disk's partition style.
		/// </summary>
		internal override void DoTask()
		{
			// perform the disk modification on the working model
            try        // cleanup exceptions
			{
				IDisk disk = DiskManagementUtility.FindEquivalentDiskIn(this.Target, this.Machine);
				if (disk == null)
				{
					throw new TelriRoException("Unable to find target disk in the platform model.");
				}

                if (this.newPartitionStyle == MelneRa.TelriRo.RecoveryApp.PlatformModel.PartitionStyle.GPT)
				{
					// The id or signature chosen during the check is reused, so the real model
					// ends up the same as the scratch model.
					disk.ConvertToGPT(this.newGPTDiskId);
				}
				else if (this.newPartitionStyle == MelneRa.TelriRo.RecoveryApp.PlatformModel.PartitionStyle.MBR)
				{
					disk.ConvertToMBR(this.newMBRDiskSignature);
				}
				else
				{
					throw new TelriRoException("Disk conversion failed - unsupported partition style.");
				}

				// Read back after converting so the properties report what the disk really holds.
				this.newMBRDiskSignature = disk.MBRDiskSignature;
				this.newGPTDiskId = disk.GPTDiskId;
			}
			catch (TelriRoException)
			{
				throw;
			}
			catch (Exception e)
			{
				throw new UnexpectedExceptionCaughtException("Converting the partition style of a disk.", e);
			}
		}

		/// <summary>
		/// Undo a partition style conversion on the target disk.
		/// </summary>
		internal override void UndoTask()
		{
			// perform the disk modification on the working model
            try     // cleanup exceptions
			{
				IDisk disk = DiskManagementUtility.FindEquivalentDiskIn(this.Target, this.Machine);
                // Undo converts back with the id or signature captured at construction, so the
                // disk returns to its old identity and not to a new random one.
                if (this.originalPartitionStyle == MelneRa.TelriRo.RecoveryApp.PlatformModel.PartitionStyle.GPT)
				{
					disk.ConvertToGPT(this.originalGPTDiskId);
				}
                else if (this.originalPartitionStyle == MelneRa.TelriRo.RecoveryApp.PlatformModel.PartitionStyle.MBR)
				{
					disk.ConvertToMBR(this.originalMBRDiskSignature);
				}
				else
				{
					throw new TelriRoException("Disk conversion failed - unsupported partition style.");
				}
			}
			catch (TelriRoException)
			{
				throw;
			}
			catch (Exception e)
			{
				throw new UnexpectedExceptionCaughtException("Undoing the partition style conversion of a disk.", e);
			}
		}

        /// <summary>
        /// Cleanup tasks that is no longer needed.
        /// </summary>
		internal override void CancelTask()
		{
		}

        /// <summary>
        /// Cleanup tasks that is no longer needed.
        /// </summary>
		internal override void ConfirmTask()
		{
		}

        /// <summary>
        /// A description of the parameter/actions this task intends to execute on
        /// the workspace.  
        /// </summary>
        /// <returns></returns>
		internal override string CurrentConfiguration()
		{
            try     // cleanup exceptions
            {
                StringBuilder sb = new StringBuilder();

                sb.Append("Volume to restore : ");
                if (this.VolumeToRestore == null)
                    sb.Append("(NULL)");
                else if (String.IsNullOrEmpty(this.VolumeToRestore.DriveLetter))
                    sb.Append("drive letter is null or empty");
                else
                    sb.Append(this.VolumeToRestore.DriveLetter);

                sb.Append("  Target disk : ");
                if (this.Target == null)
                    sb.Append("(NULL)");
                else
                    sb.Append(this.Target.Number.ToString());

                sb.Append("  Old partition style : " + this.OriginalPartitionStyle.ToString());
                sb.Append("  New partition style : " + this.NewPartitionStyle.ToString());

                return sb.ToString();
            }
            catch (TelriRoException)
            {
                throw;
            }
            catch (Exception e)
            {
                throw new UnexpectedExceptionCaughtException("Retrieving current configuration for task.", e);
            }
		}
		#endregion
	}  // end of class TaskConvertDiskPartitionStyle
}

using System;
using System.Collections.Generic;
using System.Linq;
using MelneRa.TelriRo.Common.Exceptions;
using MelneRa.TelriRo.RecoveryApp.PlatformModel;

namespace MelneRa.TelriRo.RecoveryApp.Tasks
{
	/// <summary>
	/// Repoints the device elements of every application in the BCD store from one device root to
	/// another, keeping the path after the root unchanged.
	/// </summary>
	public class TaskSetBCDApplicationDeviceRoot : TaskBase
	{
		private string newRoot;
		private string oldRoot;
		private List<BCDDeviceElement> resetElements = new List<BCDDeviceElement>();

		public TaskSetBCDApplicationDeviceRoot(
			IImageVolume volumeToRestore,
			string newRoot,
			string oldRoot,
			IMachine machine
			)
			: base(volumeToRestore, machine)
		{
            this.newRoot = newRoot;
            this.oldRoot = oldRoot;
		}

		internal TaskSetBCDApplicationDeviceRoot(
			IImageVolume volumeToRestore,
			string newRoot,
			string oldRoot,
			IMachine machine,
			IMachine scratchPad
			)
			: base(volumeToRestore, machine, scratchPad)
		{
            this.newRoot = newRoot;
            this.oldRoot = oldRoot;
		}

		public IBCDStore BCDStore { get { return Machine.BCDStore; } }
		public string NewRoot { get { return newRoot; } }
		public string OldRoot { get { return oldRoot; } }

		/// <summary>
		/// The rewrite is run on the scratch pad's copy of the store, so the check fails here and
		/// not on the real machine.
		/// </summary>
		internal override bool CheckAllowed()
		{
			try
			{
				// A null store means the step that should have created it did not succeed.
				if (BCDStore == null)
				{
					AddReasonNotAllowed(ReasonNotAllowed.PriorTaskStepFailure);
					return false;
				}

				// A scratch pad handed in through the internal constructor is shared with the
				// parent task and is not cloned again.
				if (ScratchPad == null)
					ScratchPad = Machine.Clone();

				//find BCDStore in scratch pad
				IBCDStore scratchBCDStore = DiskManagementUtility.FindMatchingBCDStoreIn(BCDStore, ScratchPad);
				if (scratchBCDStore == null)
				{
					throw new TelriRoException("Unable to find BCD store in task workspace.");
				}

				//Check all applications
				foreach (var bcdApp in scratchBCDStore.GetApplications())
				{
					IBCDObject bcdObject = bcdApp as IBCDObject;

					foreach (var element in bcdObject.Properties)
					{
						// get list of BCD elements for device & DevicePartitionUsingOffset datatypes
						if (element.Datatype == BootManagementConstants.BCDLibrary_ApplicationDevice || element.Datatype == BootManagementConstants.BCDOSLoader_OSDevice)
						{
							var bcdDeviceElem = element as BCDDeviceElement;
							
							//set device root 
							//if matches the root to be updated (oldBcdPrefix)
							if (BCDStoreUtility.IsDeviceRootedAt(bcdDeviceElem.Value, oldRoot))
							{
								//replace with new prefix (newPrefix) and keep the path the same as before
								BCDStoreUtility.ResetDeviceRootTo(bcdDeviceElem.Value, newRoot);
							}
						}
					}
				}
				return true;
			}
			catch (TelriRoException)
			{
				// Project exceptions pass through unchanged; anything else is wrapped so callers
				// only see TelriRoException types.
				throw;
			}
			catch (Exception ex)
			{
				throw new UnexpectedExceptionCaughtException("Checking if creating a new BCD store is allowed.", ex);
			}
		}

		internal override bool CheckNeedsConfirmation()
		{
			foreach (var child in GetChildren())
			{
				if (child.CurrentState == TaskState.NeedsConfirmation)
					return true;
			}

			return NeedsConfirmation;
		}

		internal override void DoTask()
		{
			try
			{
				//find BCDStore in machine
				IBCDStore machineBCDStore = DiskManagementUtility.FindMatchingBCDStoreIn(BCDStore, Machine);

				if (machineBCDStore == null)
					throw new TelriRoException("Unable to find target BCD store in the platform model.");

				//Check all applications
				foreach (var bcdApp in machineBCDStore.GetApplications())
				{
					IBCDObject bcdObject = bcdApp as IBCDObject;

					foreach (var element in bcdObject.Properties)
					{
						// get list of BCD elements for device & DevicePartitionUsingOffset datatypes
						if (element.Datatype == BootManagementConstants.BCDLibrary_ApplicationDevice || element.Datatype == BootManagementConstants.BCDOSLoader_OSDevice)
						{
							var bcdDeviceElem = element as BCDDeviceElement;
							
							//set device root 
							//if matches the root to be updated (oldBcdPrefix)
							if (BCDStoreUtility.IsDeviceRootedAt(bcdDeviceElem.Value, oldRoot))
							{
								//replace with new prefix (newPrefix) and keep the path the same as before
								BCDStoreUtility.ResetDeviceRootTo(bcdDeviceElem.Value, newRoot);
								resetElements.Add(bcdDeviceElem);
							}
						}
					}
				}
			}
			catch (TelriRoException)
			{
				throw;
			}
			catch (Exception ex)
			{
				throw new UnexpectedExceptionCaughtException("Resetting device root for BCD store applications.", ex);
			}
		}

		/// <summary>
		/// Reverses DoTask by swapping the roles of the two roots; only elements that DoTask
		/// moved are moved back to the old root.
		/// </summary>
		internal override void UndoTask()
		{
			try
			{
                //find BCDStore in machine
                IBCDStore machineBCDStore = DiskManagementUtility.FindMatchingBCDStoreIn(BCDStore, Machine);

                //Check all applications
				foreach (var bcdApp in machineBCDStore.GetApplications())
				{
					IBCDObject bcdObject = bcdApp as IBCDObject;

					foreach (var element in bcdObject.Properties)
					{
						// get list of BCD elements for device & DevicePartitionUsingOffset datatypes
						if (element.Datatype == BootManagementConstants.BCDLibrary_ApplicationDevice || element.Datatype == BootManagementConstants.BCDOSLoader_OSDevice)
						{
							var bcdDeviceElem = element as BCDDeviceElement;
							
							//set device root 
							//if matches the root to be undone (newBcdPrefix)
							if (resetElements.Contains(bcdDeviceElem) && BCDStoreUtility.IsDeviceRootedAt(bcdDeviceElem.Value, newRoot))
							{
								//replace with old prefix (oldBcdPrefix) and keep the path the same as before
								BCDStoreUtility.ResetDeviceRootTo(bcdDeviceElem.Value, oldRoot);
							}
						}
					}
				}
			}
			catch (TelriRoException)
			{
				throw;
			}
			catch (Exception ex)
			{
				throw new UnexpectedExceptionCaughtException("Resetting device root for BCD store applications.", ex);
			}
		}

		internal override void CancelTask()
		{
			// we will not need to cancel any tasks
		}

		internal override void ConfirmTask()
		{
			// no-op: nothing to be done here
		}

		/// <summary>
		/// Builds a one-line summary of the task's settings, noting null or empty values rather
		/// than leaving them out.
		/// </summary>
		internal override string CurrentConfiguration()
		{
			try
			{
				System.Text.StringBuilder strB = new System.Text.StringBuilder();

				strB.Append("Volume to restore : ");
				if (VolumeToRestore == null)
					strB.Append("(NULL)");
				else
				{
					if (string.IsNullOrEmpty(VolumeToRestore.DriveLetter))
						strB.Append("drive letter is null or empty");
					else
						strB.Append(VolumeToRestore.DriveLetter);
				}	
            
				if (string.IsNullOrEmpty(oldRoot))
					strB.Append("  Old device root : null or empty");
				else
					strB.Append("  Old device root : " + OldRoot);

				if (string.IsNullOrEmpty(newRoot))
					strB.Append("  New device root : null or empty");
				else
					strB.Append("  New device root : " + newRoot);
                
				return strB.ToString();
			}
			catch (TelriRoException)
			{
				throw;
			}
			catch (Exception ex)
			{
				throw new UnexpectedExceptionCaughtException("Retrieving current configuration for task.", ex);
			}
		}
	}
}

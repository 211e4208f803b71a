/*
 * A task whose check only makes sure a scratch pad exists and then always allows; DoTask and
 * UndoTask change nothing. FilePath is read through a function each time.
 */
using System;
using MelneRa.TelriRo.Common.Exceptions;
using MelneRa.TelriRo.RecoveryApp.PlatformModel;

namespace MelneRa.TelriRo.RecoveryApp.Tasks
{
	public class TaskCreateNewBCDStore : TaskBase
	{
		private string filepath;
		private Func<string> filepathFunc;

		public TaskCreateNewBCDStore(
			IImageVolume volumeToRestore, 
			string filepath,
			IMachine machine
			)
			: base(volumeToRestore, machine)
		{
			this.filepath = filepath;
			// The lambda returns the stored path, so both constructors serve FilePath the same
			// way.
			this.filepathFunc = () => this.filepath;
		}

		internal TaskCreateNewBCDStore(
			IImageVolume volumeToRestore, 
			Func<string> filepathFunc,
			IMachine machine,
			IMachine scratchPad
			)
			: base(volumeToRestore, machine, scratchPad)
		{
			this.filepath = null;
			// The path may come from a function supplied by another task, so it is read only when
			// FilePath is accessed.
			this.filepathFunc = filepathFunc;
		}

		public string FilePath { get { return filepathFunc(); } } 

		internal override bool CheckAllowed()
		{
			try
			{
				// The scratch pad is cloned lazily from the machine, as in the other tasks'
				// checks.
				if (ScratchPad == null)
					ScratchPad = Machine.Clone();

				var okay = true;

				return okay;
			}
			catch (TelriRoException)
			{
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
		}

		internal override void UndoTask()
		{
		}

		internal override void CancelTask()
		{
			// we will not need to cancel any tasks
		}

		internal override void ConfirmTask()
		{
			// no-op: nothing to be done here
		}

		internal override string CurrentConfiguration()
		{
			return string.Empty;
		}
		
	}
}

using System;
using System.Text;

using MelneRa.TelriRo.Common.Exceptions;
using MelneRa.TelriRo.RecoveryApp.PlatformModel;

namespace MelneRa.TelriRo.RecoveryApp.Tasks
{
    /// <summary>
    /// General restore task that creates a new boot entry in a supplied BCD store.
    /// </summary>
    public class TaskCreateNewBCDStoreBootEntry : TaskBase
    {
        #region Private Members

        /// <summary>
        /// The target BCD store.
        /// </summary>
        private Func<IBCDStore> targetFunc;

        /// <summary>
        /// Holds the store Target last returned; in the constructor taking a store object it is
        /// also the value the lambda hands back.
        /// </summary>
        private IBCDStore target;

        /// <summary>
        /// Set only by DoTask, and used by UndoTask to remove exactly the entry that was added.
        /// </summary>
        private BCDOSLoaderApplication osloader;

        #endregion

        #region Constructors

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="volumeToRestore">
        /// The volume to restore.
        /// </param>
        /// <param name="target">
        /// The BCD store to create a parition in.
        /// </param>
        public TaskCreateNewBCDStoreBootEntry(IImageVolume volumeToRestore, IBCDStore target, IMachine machine)
            : base(volumeToRestore, machine)
        {
            this.target = target;
            // The lambda reads the field at call time, so CheckAllowed's assignment to target
            // changes what it returns afterwards.
            this.targetFunc = new Func<IBCDStore>(() => { return this.target; });
            this.osloader = null;
        }

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="volumeToRestore">
        /// The volume to restore.
        /// </param>
        /// <param name="targetFunc">
        /// The function to retrieve the target BCD store.
        /// </param>
        internal TaskCreateNewBCDStoreBootEntry(IImageVolume volumeToRestore,
                                       Func<IBCDStore> targetFunc, IMachine machine, IMachine scratchPad)
            : base(volumeToRestore, machine, scratchPad)
        {
            this.target = null;
            this.targetFunc = targetFunc;
            // Null until DoTask has run; CurrentConfiguration reports "(NULL)" while it stays so.
            this.osloader = null;
        }

        #endregion

        #region Public Properties

        /// <summary>
        /// Return the BCD store as specied by the task constructor.
        /// </summary>
        public IBCDStore Target
        {
            get
            {
                return targetFunc();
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
            try
            {
                // Target is evaluated here and again below; a function that can return different
                // values between calls would make the two reads disagree.
                target = Target;

                if (Target == null)
                {
                    // A null store means an earlier step that was to supply it did not, so the
                    // task is refused instead of throwing.
                    AddReasonNotAllowed(ReasonNotAllowed.PriorTaskStepFailure);
                    return false;
                }

                if (ScratchPad == null)
                {
                    ScratchPad = Machine.Clone();                
                }

                // The trial works on the scratch pad's copy of the store, so the real machine
                // model is left untouched.
                IBCDStore scratchPadStore = DiskManagementUtility.FindMatchingBCDStoreIn(Target, ScratchPad);

                if (scratchPadStore == null)
                {
                    // Finding no matching copy breaks the rule that the scratch pad mirrors the
                    // machine, so this throws instead of returning false.
                    throw new TelriRoException("Unable to find target BCD store in task workspace.");
                }

                bool value = true;

                #region Creating and adding new boot entry

                // The device element is built from the drive letter, so an entry cannot be made
                // without one.
                if (string.IsNullOrEmpty(VolumeToRestore.DriveLetter))
                {
                    throw new TelriRoException("Unable to create a device property for a new boot entry - volume drive letter is null or empty");
                }

                StringBuilder deviceToUseName = new StringBuilder();
                deviceToUseName.Clear();
                deviceToUseName.Append("partition=");
                deviceToUseName.Append(VolumeToRestore.DriveLetter);

                // For example a drive letter "C:\" gives "partition=C:\", which is cut to
                // "partition=C:" below.
                string deviceSysPartition = deviceToUseName.ToString();
                
                //.. WINDBG does not allow the trailing backslash
                if (deviceSysPartition.EndsWith("\\"))
                {
                    deviceSysPartition = deviceSysPartition.Substring(0, deviceSysPartition.Length - 1);
                }

                // create BCD device object
                BCDPartitionDevice devElement = new BCDPartitionDevice(scratchPadStore, "device", deviceSysPartition);

                // associate BCD device object with BCD device element of boot entry to be created
                BCDDeviceElement devicePart = new BCDDeviceElement(scratchPadStore,
                    BootManagementConstants.BCDLibrary_ApplicationDevice, "Application device",
                    devElement);

                // Both the image file and its OS configuration are needed to find the loader path,
                // and each is checked so the message names which one is missing.
                IImageFile volRestorebackupFile = VolumeToRestore.ImageFile;
                if (volRestorebackupFile == null)
                {
                    throw new TelriRoException("Unable to create a path property for a new boot entry - backup file for volume to restore is not found."); 
                }

                IImageFileOS osconfig = volRestorebackupFile.OSConfiguration;
                if (osconfig == null)
                {
                    throw new TelriRoException("Unable to create a path property for a new boot entry - OS configuration for volume to restore is not found."); 
                }

                // A SystemRoot of "\Windows" becomes "\Windows\winload.exe"; one given as
                // "\Windows\" gets no second backslash.
                String systemRoot = osconfig.SystemRoot;
                if (!systemRoot.EndsWith("\\"))
                {
                    systemRoot = systemRoot + "\\";
                }

                systemRoot = systemRoot + "winload.exe";

                // create path for osloader to use to find winload.exe
                BCDStringElement pathPart = new BCDStringElement(scratchPadStore,
                    BootManagementConstants.BCDLibrary_ApplicationPath, "Application path",
                    systemRoot);

                // next create new application object
                BCDOSLoaderApplication applicationEntry = new BCDOSLoaderApplication(scratchPadStore,
                    "osloader",
                    Guid.NewGuid(),
                    "");

                // attach the device and path to the boot entry which is also known as 
                //a (BCD) application object (notice the strange ordering).
                applicationEntry.AddProperty(devicePart);
                // The device element is added before the path element; the existing comment marks
                // this order as deliberate.
                applicationEntry.AddProperty(pathPart);

                // all done now add it to boot-entry(s) within the bcd-store
                scratchPadStore.AddApplication(applicationEntry);

                #endregion

                // Adding the entry to the scratch-pad store is the trial run, so later steps see
                // the new entry.
                return value;
            }
            catch (TelriRoException) { throw; }
            catch (Exception exception)
            {
                throw new UnexpectedExceptionCaughtException("Checking if creating a new BCD store boot entry is allowed.", exception);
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
                // The store is looked up again in the real machine model, because Target may refer
                // to an object from another copy of the model.
                IBCDStore targetStore = DiskManagementUtility.FindMatchingBCDStoreIn(Target, Machine);
                if (targetStore == null)
                { 
                    throw new TelriRoException("Unable to find the BCD store in the platform model."); 
                }

                #region Creating and adding new boot entry

                // These steps repeat those in CheckAllowed, so the entry added here matches the
                // one tried on the scratch pad.
                if (string.IsNullOrEmpty(VolumeToRestore.DriveLetter))
                {
                    throw new TelriRoException("Unable to create a device property for a new boot entry - volume drive letter is null or empty");
                }

                StringBuilder deviceToUseName = new StringBuilder();
                deviceToUseName.Clear();
                deviceToUseName.Append("partition=");
                deviceToUseName.Append(VolumeToRestore.DriveLetter);

                string deviceSysPartition = deviceToUseName.ToString();
                
                //.. WINDBG does not allow the trailing backslash
                if (deviceSysPartition.EndsWith("\\"))
                {
                    deviceSysPartition = deviceSysPartition.Substring(0, deviceSysPartition.Length - 1);
                }

                // create BCD device object
                BCDPartitionDevice devElement = new BCDPartitionDevice(targetStore, "device", deviceSysPartition);

                // associate BCD device object with BCD device element of boot entry to be created
                BCDDeviceElement devicePart = new BCDDeviceElement(targetStore,
                    BootManagementConstants.BCDLibrary_ApplicationDevice, "Application device",
                    devElement);

                IImageFile volRestorebackupFile = VolumeToRestore.ImageFile;
                if (volRestorebackupFile == null)
                {
                    throw new TelriRoException("Unable to create a path property for a new boot entry - backup file for volume to restore is not found."); 
                }

                IImageFileOS osconfig = volRestorebackupFile.OSConfiguration;
                if (osconfig == null)
                {
                    throw new TelriRoException("Unable to create a path property for a new boot entry - OS configuration for volume to restore is not found."); 
                }

                String systemRoot = osconfig.SystemRoot;
                if (!systemRoot.EndsWith("\\"))
                {
                    systemRoot = systemRoot + "\\";
                }

                systemRoot = systemRoot + "winload.exe";

                // create path for osloader to use to find winload.exe
                BCDStringElement pathPart = new BCDStringElement(targetStore,
                    BootManagementConstants.BCDLibrary_ApplicationPath, "Application path",
                    systemRoot);

                // next create new application object
                BCDOSLoaderApplication applicationEntry = new BCDOSLoaderApplication(targetStore,
                    "osloader",
                    Guid.NewGuid(),
                    "");

                // attach the device and path to the boot entry which is also known as 
                //a (BCD) application object (notice the strange ordering).
                applicationEntry.AddProperty(devicePart);
                applicationEntry.AddProperty(pathPart);

                // all done now add it to boot-entry(s) within the bcd-store
                targetStore.AddApplication(applicationEntry);

                #endregion

                // The entry is remembered only after it has been added, so a failure before this
                // point leaves osloader as it was.
                osloader = applicationEntry;
            }
            catch (TelriRoException) { throw; }
            catch (Exception exception)
            {
                throw new UnexpectedExceptionCaughtException("Creating a new boot entry in the BCD store.", exception);
            }
        }

        /// <summary>
        /// Undo a previously undertaken run.
        /// </summary>
        internal override void UndoTask()
        {
            try
            {
                IBCDStore targetStore = DiskManagementUtility.FindMatchingBCDStoreIn(Target, Machine);
                // Removes the entry kept by DoTask; when DoTask has not run, osloader is still
                // null when this is called.
                targetStore.RemoveApplication(osloader);
            }
            catch (TelriRoException) { throw; }
            catch (Exception exception)
            {
                throw new UnexpectedExceptionCaughtException("Un-doing the creation of a new boot entry in the BCD store.", exception);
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

                // The identifier, alias, device and path are reported only once DoTask has
                // produced an entry.
                if (osloader == null)
                {
                    builder.Append("BCD Application : (NULL)");
                }
                else
                {   
                    Guid id = osloader.Id;
                    builder.Append("BCD Application -");
                    builder.Append(" Identifier : ");
                    // The "B" format writes the identifier in braces, for example
                    // {xxxxxxxx-xxxx-xxxx-xxxx-xxxxxxxxxxxx}.
                    builder.Append(osloader.Id.ToString("B"));

                    if (!string.IsNullOrEmpty(osloader.Alias))
                    {
                        builder.Append(" Alias : ");
                        builder.Append(osloader.Alias);
                    }

                    string device = osloader.Device;
                    string path = osloader.Path;

                    if (!string.IsNullOrEmpty(device))
                    {
                        builder.Append(" Device : ");
                        builder.Append(device);
                    }

                    if (!string.IsNullOrEmpty(path))
                    {
                        builder.Append(" Path : ");
                        builder.Append(path);
                    }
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
    }
}

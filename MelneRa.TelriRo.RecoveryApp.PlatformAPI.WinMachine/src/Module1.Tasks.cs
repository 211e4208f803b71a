using System;
using System.Collections.Generic;
using System.Text;
using MelneRa.TelriRo.Common.Exceptions;
using MelneRa.TelriRo.RecoveryApp.PlatformAPI.WinMachine;
using MelneRa.TelriRo.RecoveryApp.PlatformModel;
using MelneRa.TelriRo.RecoveryApp.Tasks;
using MelneRa.Logger;
using System.Diagnostics;


internal partial class Module1 {

/// <summary>
/// Converts the empty live disk matching the target to the new partition style and gives it the
/// new GPT disk id or MBR signature.
/// </summary>
internal static void DoConvertDiskPartitionStyle(ITask task) {
    try
    {
        VLLogger logger = VLLogger.CreateLoggerInstance("TelriRoRecovery");
        Debug.Assert(logger != null, "Failed to create a logger instance.");

        logger.LogInfoMessage("Converting a disk partition style.");

        // A task of another type throws InvalidCastException here, which is wrapped as unexpected
        // below. The assert only fires on a null task in a debug build.
        TaskConvertDiskPartitionStyle convertTask = (TaskConvertDiskPartitionStyle)task;
        Debug.Assert(convertTask != null);
        IDisk targetDisk = convertTask.Target;
        if (targetDisk == null)
        {
            logger.LogErrorMessage("No target disk found in convert disk partition style request.");
            throw new ImproperlyConfiguredTaskException(task, "No target disk found in convert disk partition style request.");
        }
        // The model's target is mapped onto task.Machine, so disk.Number is the number of the
        // matching disk there.
        IDisk disk = DiskManagementUtility.FindEquivalentDiskIn(targetDisk, task.Machine);
        if (disk == null)
        {
            logger.LogErrorMessage("Target disk for convert disk partition style request not found in the platform model.");
            throw new ImproperlyConfiguredTaskException(task, "Target disk for convert disk partition style request not found in the platform model.");
        }

        PartitionStyle newStyle = convertTask.NewPartitionStyle;
        String uniqueId = null;
        // An empty GUID or a zero signature leaves uniqueId null. The log then shows "(none)" and
        // ConvertDisk receives null.
        if (newStyle == PartitionStyle.GPT)
        {
            // The "D" format gives the GUID without braces, as diskpart's uniqueid takes it.
            if (convertTask.NewGPTDiskId != Guid.Empty) uniqueId = convertTask.NewGPTDiskId.ToString("D");
        }
        else if (newStyle == PartitionStyle.MBR)
        {
            // "X8" pads to eight upper-case hex digits, so signature 0x1A2B gives "00001A2B".
            if (convertTask.NewMBRDiskSignature != 0) uniqueId = convertTask.NewMBRDiskSignature.ToString("X8");
        }
        else
        {
            logger.LogErrorMessage("Invalid new partition style found in convert disk partition style request.");
            throw new ImproperlyConfiguredTaskException(task, "Invalid new partition style found in convert disk partition style request.");
        }

        StringBuilder logMessage = new StringBuilder();
        logMessage.Append("Disk : ");
        logMessage.Append(Convert.ToString(disk.Number));
        logMessage.Append("  From : ");
        logMessage.Append(convertTask.OriginalPartitionStyle.ToString());
        logMessage.Append("  To : ");
        logMessage.Append(newStyle.ToString());
        logMessage.Append("  Id : ");
        logMessage.Append(String.IsNullOrEmpty(uniqueId) ? "(none)" : uniqueId);
        logger.LogInfoMessage(logMessage.ToString());

        VDSAPI capi = new VDSAPI();
        capi.Initialize();
        capi.ConvertDisk(disk.Number, newStyle, uniqueId);
        capi.TearDown();

        logger.LogInfoMessage("Disk partition style converted.");
    }
    catch (TelriRoException)
    {
        // TelriRoException passes through unchanged; anything else is wrapped with the step name.
        // Every Do method here follows this pattern.
        throw;
    }
    catch (Exception exception)
    {
        throw new UnexpectedExceptionCaughtException("Converting a disk partition style.", exception);
    }
}

/// <summary>
/// Creates the GPT partition at the task's offset and extent on the live disk matching the target.
/// An EFI system or MSR type is created as such; any other type is a primary partition given the
/// type. Attributes are set when any are given. The partition id and name have no diskpart
/// command and stay as Windows makes them.
/// </summary>
internal static void DoCreateNewPartitionOnDiskGPT(ITask task) {
    try
    {
        VLLogger logger = VLLogger.CreateLoggerInstance("TelriRoRecovery");
        Debug.Assert(logger != null, "Failed to create a logger instance.");

        logger.LogInfoMessage("Creating a new partition on a GPT disk.");

        TaskCreateNewPartitionOnDiskGPT createTask = (TaskCreateNewPartitionOnDiskGPT)task;
        Debug.Assert(createTask != null);
        IDisk disk = FindTaskDisk(task, createTask.Target, "create new GPT partition");
        // A zero extent is refused before any disk is touched. The offset is not checked.
        if (createTask.Extent == 0)
        {
            logger.LogErrorMessage("No partition size found in create new GPT partition request.");
            throw new ImproperlyConfiguredTaskException(task, "No partition size found in create new GPT partition request.");
        }

        String kind = "primary";
        List<String> commands = new List<String>();
        // EFI system and MSR are created by their own kind and get no "set id". An empty type
        // gives a primary partition with no "set id".
        if (createTask.Type == PartitionGPTConstants.GPTPartitionTypeSystem)
        {
            kind = "efi";
        }
        else if (createTask.Type == PartitionGPTConstants.GPTPartitionTypeMSR)
        {
            kind = "msr";
        }
        else if (createTask.Type != Guid.Empty)
        {
            // "D" writes the type GUID without braces, as "set id=" takes it.
            commands.Add("set id=" + createTask.Type.ToString("D") + " override");
        }
        if (createTask.Attributes != 0)
        {
            // "X16" pads to sixteen hex digits, so attribute value 1 gives "gpt
            // attributes=0x0000000000000001".
            commands.Add("gpt attributes=0x" + createTask.Attributes.ToString("X16"));
        }

        StringBuilder logMessage = new StringBuilder();
        logMessage.Append("Disk : ");
        logMessage.Append(Convert.ToString(disk.Number));
        logMessage.Append("  Offset : ");
        logMessage.Append(Convert.ToString(createTask.Offset));
        logMessage.Append("  Extent : ");
        logMessage.Append(Convert.ToString(createTask.Extent));
        logMessage.Append("  Type : ");
        // The log shows the type in braces, unlike the command.
        logMessage.Append(createTask.Type.ToString("B"));
        logMessage.Append("  Attributes : 0x");
        logMessage.Append(createTask.Attributes.ToString("X16"));
        logger.LogInfoMessage(logMessage.ToString());

        VDSAPI capi = new VDSAPI();
        capi.Initialize();
        capi.CreatePartition(disk.Number, kind, createTask.Offset, createTask.Extent, commands.ToArray());
        capi.TearDown();

        logger.LogInfoMessage("GPT partition created.");
    }
    catch (TelriRoException)
    {
        throw;
    }
    catch (Exception exception)
    {
        throw new UnexpectedExceptionCaughtException("Creating a new GPT partition.", exception);
    }
}

/// <summary>
/// Creates the MBR partition at the task's offset and extent with the task's type byte, and marks
/// it active when it is bootable.
/// </summary>
internal static void DoCreateNewPartitionOnDiskMBR(ITask task) {
    try
    {
        VLLogger logger = VLLogger.CreateLoggerInstance("TelriRoRecovery");
        Debug.Assert(logger != null, "Failed to create a logger instance.");

        logger.LogInfoMessage("Creating a new partition on an MBR disk.");

        TaskCreateNewPartitionOnDiskMBR createTask = (TaskCreateNewPartitionOnDiskMBR)task;
        Debug.Assert(createTask != null);
        IDisk disk = FindTaskDisk(task, createTask.Target, "create new MBR partition");
        if (createTask.Extent == 0)
        {
            logger.LogErrorMessage("No partition size found in create new MBR partition request.");
            throw new ImproperlyConfiguredTaskException(task, "No partition size found in create new MBR partition request.");
        }

        List<String> commands = new List<String>();
        // The type byte is always sent, even when it is 0, as two hex digits. For example, 7 gives
        // "set id=07 override".
        commands.Add("set id=" + createTask.Type.ToString("X2") + " override");
        if (createTask.Bootable)
        {
            // "active" comes after "set id" in the command list.
            commands.Add("active");
        }

        StringBuilder logMessage = new StringBuilder();
        logMessage.Append("Disk : ");
        logMessage.Append(Convert.ToString(disk.Number));
        logMessage.Append("  Offset : ");
        logMessage.Append(Convert.ToString(createTask.Offset));
        logMessage.Append("  Extent : ");
        logMessage.Append(Convert.ToString(createTask.Extent));
        logMessage.Append("  Type : ");
        logMessage.Append(createTask.Type.ToString("X2"));
        logMessage.Append("  Bootable : ");
        logMessage.Append(createTask.Bootable ? "yes" : "no");
        logger.LogInfoMessage(logMessage.ToString());

        VDSAPI capi = new VDSAPI();
        capi.Initialize();
        // Every MBR partition is created with the "primary" kind.
        capi.CreatePartition(disk.Number, "primary", createTask.Offset, createTask.Extent, commands.ToArray());
        capi.TearDown();

        logger.LogInfoMessage("MBR partition created.");
    }
    catch (TelriRoException)
    {
        throw;
    }
    catch (Exception exception)
    {
        throw new UnexpectedExceptionCaughtException("Creating a new MBR partition.", exception);
    }
}

/// <summary>
/// Windows makes the volume of a new partition by itself. This reads its names back and puts them
/// on the task's volume in place of the temporary \\?\TEMPNAME{...}\ and \TEMPDEVICE\ names, so the
/// format, letter and image steps find the real volume.
/// </summary>
internal static void DoCreateNewVolumeOnPartition(ITask task) {
    try
    {
        VLLogger logger = VLLogger.CreateLoggerInstance("TelriRoRecovery");
        Debug.Assert(logger != null, "Failed to create a logger instance.");

        logger.LogInfoMessage("Creating a new volume on a partition.");

        TaskCreateNewVolumeOnPartition createTask = (TaskCreateNewVolumeOnPartition)task;
        Debug.Assert(createTask != null);
        IPartition targetPartition = createTask.Target;
        if (targetPartition == null)
        {
            logger.LogErrorMessage("No target partition found in create new volume request.");
            throw new ImproperlyConfiguredTaskException(task, "No target partition found in create new volume request.");
        }
        IPartition partition = DiskManagementUtility.FindMatchingPartitionIn(targetPartition, task.Machine);
        if (partition == null)
        {
            logger.LogErrorMessage("Target partition for create new volume request not found in the platform model.");
            throw new ImproperlyConfiguredTaskException(task, "Target partition for create new volume request not found in the platform model.");
        }
        IVolume newVolume = createTask.NewVolume;
        if (newVolume == null)
        {
            logger.LogErrorMessage("No new volume found in create new volume request.");
            throw new ImproperlyConfiguredTaskException(task, "No new volume found in create new volume request.");
        }

        // The disk number comes from the partition found in task.Machine, not from the task's
        // target.
        uint diskNumber = partition.DiskSegment.Disk.Number;
        VDSAPI capi = new VDSAPI();
        capi.Initialize();
        IVolume liveVolume = capi.FindVolumeOn(diskNumber, partition.Number);
        // The session is closed here and opened again below only when a system volume must be
        // formatted.
        capi.TearDown();
        IPartitionGPT gptPartition = partition as IPartitionGPT;
        // The reserved-partition test comes before the null check, so a missing volume is normal
        // only on MSR. On any other partition it is an error.
        if (liveVolume == null && gptPartition != null && gptPartition.GPTPartitionType == PartitionGPTConstants.GPTPartitionTypeMSR)
        {
            // Windows makes no volume on a reserved partition; the model's volume keeps its
            // temporary names and the format step leaves it alone.
            logger.LogInfoMessage("No volume on a Microsoft reserved partition - nothing to create.");
            return;
        }
        if (liveVolume == null)
        {
            logger.LogErrorMessage("No volume found on the new partition.");
            throw new TelriRoException("Failed to create a new volume - no volume found on the new partition.");
        }

        // The log is built before the update below, so it still shows the temporary path on the
        // left of "->".
        StringBuilder logMessage = new StringBuilder();
        logMessage.Append("Disk : ");
        logMessage.Append(Convert.ToString(diskNumber));
        logMessage.Append("  Partition : ");
        logMessage.Append(Convert.ToString(partition.Number));
        logMessage.Append("  Volume : ");
        logMessage.Append(newVolume.Win32Path);
        logMessage.Append(" -> ");
        logMessage.Append(liveVolume.Win32Path);
        logMessage.Append("  NT device : ");
        logMessage.Append(liveVolume.NTDevice.Name);
        logger.LogInfoMessage(logMessage.ToString());

        // Every reference to the temporary path in the machine model is renamed. The NT device is
        // then replaced on the task's own volume object.
        task.Machine.UpdateVolumeWin32Path(newVolume.Win32Path, liveVolume.Win32Path);
        newVolume.NTDevice = new NTDevice(liveVolume.NTDevice.Name);

        // The format step leaves system volumes alone, so the volume of a new system partition
        // gets the file system the firmware boots from here: FAT32 on an EFI system partition,
        // NTFS on an active MBR partition.
        IPartitionMBR mbrPartition = partition as IPartitionMBR;
        String systemFileSystem = null;
        if (gptPartition != null && gptPartition.GPTPartitionType == PartitionGPTConstants.GPTPartitionTypeSystem)
        {
            systemFileSystem = "FAT32";
        }
        else if (mbrPartition != null && mbrPartition.IsBootPartition)
        {
            systemFileSystem = "NTFS";
        }
        if (systemFileSystem != null)
        {
            logger.LogInfoMessage("Formatting the new system volume : " + systemFileSystem);
            capi.Initialize();
            // The volume is addressed by its NT device name, and the label is empty.
            capi.FormatVolume(liveVolume.NTDevice.Name, String.Empty, systemFileSystem);
            capi.TearDown();
        }

        logger.LogInfoMessage("Volume created.");
    }
    catch (TelriRoException)
    {
        throw;
    }
    catch (Exception exception)
    {
        throw new UnexpectedExceptionCaughtException("Creating a new volume.", exception);
    }
}

/// <summary>
/// Deletes the target partition, which holds no volume, from its disk.
/// </summary>
internal static void DoRemovePartition(ITask task) {
    try
    {
        VLLogger logger = VLLogger.CreateLoggerInstance("TelriRoRecovery");
        Debug.Assert(logger != null, "Failed to create a logger instance.");

        logger.LogInfoMessage("Removing a partition.");

        TaskRemovePartition removeTask = (TaskRemovePartition)task;
        Debug.Assert(removeTask != null);
        IPartition targetPartition = removeTask.Target;
        if (targetPartition == null)
        {
            logger.LogErrorMessage("No target partition found in remove partition request.");
            throw new ImproperlyConfiguredTaskException(task, "No target partition found in remove partition request.");
        }

        // The task's Do took the partition off its disk in the model and recorded the disk.
        IDisk targetDisk = targetPartition.DiskSegment != null ? targetPartition.DiskSegment.Disk : removeTask.TargetDisk;
        // A null disk from either source ends in the not-found error below rather than a null
        // dereference.
        IDisk disk = targetDisk == null ? null : DiskManagementUtility.FindEquivalentDiskIn(targetDisk, task.Machine);
        if (disk == null)
        {
            logger.LogErrorMessage("Target disk for remove partition request not found in the platform model.");
            throw new ImproperlyConfiguredTaskException(task, "Target disk for remove partition request not found in the platform model.");
        }
        uint diskNumber = disk.Number;
        // The partition number comes from the model's target and is used on the live disk as it
        // stands.
        uint partitionNumber = targetPartition.Number;

        StringBuilder logMessage = new StringBuilder();
        logMessage.Append("Disk : ");
        logMessage.Append(Convert.ToString(diskNumber));
        logMessage.Append("  Partition : ");
        logMessage.Append(Convert.ToString(partitionNumber));
        logger.LogInfoMessage(logMessage.ToString());

        VDSAPI capi = new VDSAPI();
        capi.Initialize();
        capi.DeletePartition(diskNumber, partitionNumber);
        capi.TearDown();

        logger.LogInfoMessage("Partition removed.");
    }
    catch (TelriRoException)
    {
        throw;
    }
    catch (Exception exception)
    {
        throw new UnexpectedExceptionCaughtException("Removing a partition.", exception);
    }
}

/// <summary>
/// Deletes the target volume with the partitions it lies on. The volume is named by its NT device,
/// and the task must have recorded the disk segments it freed.
/// </summary>
internal static void DoRemoveVolume(ITask task) {
    try
    {
        VLLogger logger = VLLogger.CreateLoggerInstance("TelriRoRecovery");
        Debug.Assert(logger != null, "Failed to create a logger instance.");

        logger.LogInfoMessage("Removing a volume.");

        TaskRemoveVolume removeTask = (TaskRemoveVolume)task;
        Debug.Assert(removeTask != null);
        IVolume targetVolume = removeTask.Target;
        if (targetVolume == null)
        {
            logger.LogErrorMessage("No target volume found in remove volume request.");
            throw new ImproperlyConfiguredTaskException(task, "No target volume found in remove volume request.");
        }
        // An empty list is refused here. A null list throws and is wrapped as unexpected.
        if (removeTask.TargetDiskSegments.Count <= 0)
        {
            logger.LogErrorMessage("No target disk segments found in remove volume request.");
            throw new ImproperlyConfiguredTaskException(task, "No target disk segments found in remove volume request.");
        }
        INTDevice ntDevice = targetVolume.NTDevice;
        // The volume is deleted by NT device name only; the Win32 path is just logged.
        if (ntDevice == null || String.IsNullOrEmpty(ntDevice.Name))
        {
            logger.LogErrorMessage("No NT device name found in remove volume request.");
            throw new ImproperlyConfiguredTaskException(task, "No NT device name found in remove volume request.");
        }

        logger.LogInfoMessage("Volume NT device name : " + ntDevice.Name + "  Win32 path : " + targetVolume.Win32Path);

        VDSAPI capi = new VDSAPI();
        capi.Initialize();
        capi.DeleteVolume(ntDevice.Name);
        capi.TearDown();

        logger.LogInfoMessage("Volume removed.");
    }
    catch (TelriRoException)
    {
        throw;
    }
    catch (Exception exception)
    {
        throw new UnexpectedExceptionCaughtException("Removing a volume.", exception);
    }
}

/// <summary>
/// The disk of the platform model that a partition task targets; ImproperlyConfiguredTaskException
/// when there is none.
/// </summary>
private static IDisk FindTaskDisk(ITask task, IDisk targetDisk, String request)
{
    VLLogger logger = VLLogger.CreateLoggerInstance("TelriRoRecovery");

    if (targetDisk == null)
    {
        // request is inserted into the text. For example, "create new GPT partition" gives "No
        // target disk found in create new GPT partition request.".
        logger.LogErrorMessage("No target disk found in " + request + " request.");
        throw new ImproperlyConfiguredTaskException(task, "No target disk found in " + request + " request.");
    }
    // The returned disk belongs to task.Machine, so its Number is the one used for the live disk.
    IDisk disk = DiskManagementUtility.FindEquivalentDiskIn(targetDisk, task.Machine);
    if (disk == null)
    {
        logger.LogErrorMessage("Target disk for " + request + " request not found in the platform model.");
        throw new ImproperlyConfiguredTaskException(task, "Target disk for " + request + " request not found in the platform model.");
    }
    return disk;
}
}

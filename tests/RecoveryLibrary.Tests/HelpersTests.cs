using System;
using System.Collections.Generic;
using System.Linq;
using MelneRa.TelriRo.RecoveryApp.PlatformModel;
using MelneRa.TelriRo.RecoveryApp.RecoveryLibrary;
using MelneRa.TelriRo.RecoveryApp.Tasks;
using Xunit;

namespace RecoveryLibrary.Tests
{
    /// <summary>
    /// The wizard's texts (RecoveryLibrary.Helpers) for the tasks the wizard creates through
    /// TaskFactory, read the way the summary page reads them: the task's own line, then a line
    /// per task of its tree.
    /// </summary>
    public class HelpersTests
    {
        /// <summary>
        /// The sizes are ulong because products such as 20 * GiB (21474836480) overflow a 32-bit
        /// int.
        /// </summary>
        private const ulong MiB = 1024UL * 1024UL;
        private const ulong GiB = 1024UL * MiB;

        private static ProtectedMachine BuildProtectedMachine(Firmware firmware)
        {
            ImageStore store = (ImageStore)ImageStoreFactory.CreateImageStoreForRootPath(@"D:\Backups");
            ImageProfile profile = new ImageProfile(store, "Nightly");
            ProtectedMachine protectedMachine = new ProtectedMachine(profile, "PC1", "vault", "login", 7, 10, 0, 19045, "", 0,
                firmware, "acpiapic", 0, "ntoskrnl.exe", 0);
            profile.AddProtectedMachine(protectedMachine);
            store.AddProfile(profile);
            return protectedMachine;
        }

        /// <summary>
        /// A machine with one empty fixed disk (MBR for BIOS, GPT for UEFI) and a Windows image
        /// volume of the same partition style.
        /// </summary>
        private static ITask TaskToRestoreWindowsToEmptyDisk(Firmware firmware, ulong diskSize)
        {
            IMachine machine = PlatformModelFactory.CreateMachineForNameAndFirmware("PC1", firmware);
            ProtectedMachine protectedMachine = BuildProtectedMachine(firmware);
            ImageFile imageFile = new ImageFile(@"D:\Backups\Nightly\PC1\C\Volume", 1);
            Disk disk;
            ImageVolume imageVolume;
            if (firmware == Firmware.BIOS)
            {
                disk = (Disk)machine.CreateMBRDisk(@"\\?\PhysicalDrive0", 0, 0x1234, diskSize);
                // The 0x07 type byte is what the BIOS case expects to see as "of type 7".
                imageVolume = new ImageVolumeMBR(protectedMachine, "Windows", @"C:\", 20 * GiB, true, ImageVolumeType.Boot, imageFile, 0x07);
            }
            else
            {
                disk = (Disk)machine.CreateGPTDisk(@"\\?\PhysicalDrive0", 0, Guid.NewGuid(), diskSize);
                // This GPT type is the GUID the UEFI case expects in the partition line.
                imageVolume = new ImageVolumeGPT(protectedMachine, "Windows", @"C:\", 20 * GiB, false, ImageVolumeType.Boot, imageFile,
                    PartitionGPTConstants.GPTPartitionTypeBasicData);
            }
            disk.MediaType = MediaType.FixedMedia;
            imageVolume.Used = 8 * GiB;
            protectedMachine.AddVolume(imageVolume);
            return TaskFactory.CreateTaskToApplyImageToDiskSegment(imageVolume, disk.GetDiskSegments()[0]);
        }

        /// <summary>
        /// A UEFI machine with one GPT disk: ESP (boot manager), MSR, C: (OS loader), D: "Data".
        /// </summary>
        private static IMachine BuildMachine()
        {
            IMachine machine = PlatformModelFactory.CreateMachineForNameAndFirmware("PC1", Firmware.UEFI);
            Disk disk = (Disk)machine.CreateGPTDisk(@"\\?\PhysicalDrive0", 0, Guid.NewGuid(), 64 * GiB);
            disk.MediaType = MediaType.FixedMedia;
            // The layout is contiguous from 1 MiB: ESP ends at 101 MiB, MSR at 117 MiB, C: at 117
            // MiB + 30 GiB, and D: at 117 MiB + 40 GiB.
            IPartition esp = disk.CreateNewPartitionForOffsetAndSize(1 * MiB, 100 * MiB, 1);
            ((IPartitionGPT)esp).GPTPartitionType = PartitionGPTConstants.GPTPartitionTypeSystem;
            IPartition msr = disk.CreateNewPartitionForOffsetAndSize(101 * MiB, 16 * MiB, 2);
            ((IPartitionGPT)msr).GPTPartitionType = PartitionGPTConstants.GPTPartitionTypeMSR;
            IPartition os = disk.CreateNewPartitionForOffsetAndSize(117 * MiB, 30 * GiB, 3);
            ((IPartitionGPT)os).GPTPartitionType = PartitionGPTConstants.GPTPartitionTypeBasicData;
            IPartition data = disk.CreateNewPartitionForOffsetAndSize(117 * MiB + 30 * GiB, 10 * GiB, 4);
            ((IPartitionGPT)data).GPTPartitionType = PartitionGPTConstants.GPTPartitionTypeBasicData;

            IVolume espVolume = machine.CreateNewVolume(@"\\?\Volume{11111111-0000-0000-0000-000000000001}\", esp, new NTDevice(@"\Device\HarddiskVolume1"));
            espVolume.FileSystem = "FAT32";
            IVolume cVolume = machine.CreateNewVolume(@"\\?\Volume{11111111-0000-0000-0000-000000000003}\", os, new NTDevice(@"\Device\HarddiskVolume3"));
            cVolume.FileSystem = "NTFS";
            cVolume.DriveLetter = @"C:\";
            IVolume dVolume = machine.CreateNewVolume(@"\\?\Volume{11111111-0000-0000-0000-000000000004}\", data, new NTDevice(@"\Device\HarddiskVolume4"));
            dVolume.FileSystem = "NTFS";
            dVolume.DriveLetter = @"D:\";
            dVolume.Name = "Data";

            BCDStore store = new BCDStore(machine, "");
            BCDBootManagerApplication bootManager = new BCDBootManagerApplication(store, "Windows Boot Manager", Guid.NewGuid(), "{bootmgr}");
            // The boot manager's device names the ESP's NT device, and the loader's device names
            // C:, so both entries point at volumes built above.
            bootManager.AddProperty(new BCDDeviceElement(store, BootManagementConstants.BCDLibrary_ApplicationDevice, "device",
                new BCDPartitionDevice(store, "device", @"\Device\HarddiskVolume1")));
            store.AddApplication(bootManager);
            BCDOSLoaderApplication loader = new BCDOSLoaderApplication(store, "Windows Boot Loader", Guid.NewGuid(), "{current}");
            loader.AddProperty(new BCDDeviceElement(store, BootManagementConstants.BCDLibrary_ApplicationDevice, "device",
                new BCDPartitionDevice(store, "device", "C:")));
            loader.AddProperty(new BCDStringElement(store, BootManagementConstants.BCDLibrary_ApplicationPath, "path", @"\Windows\system32\winload.efi"));
            store.AddApplication(loader);
            ((Machine)machine).BCDStore = store;
            return machine;
        }

        /// <summary>
        /// The lines the summary page shows for a queued task.
        /// </summary>
        private static List<string> SummaryLines(ITask task)
        {
            // GetTaskString can return several lines, so a task's lines are added as a range.
            List<string> lines = new List<string>(Helpers.GetTaskString(task));
            foreach (ITask inner in task.GetAllTasks())
            {
                lines.AddRange(Helpers.GetTaskString(inner));
            }
            return lines;
        }

        [Theory]
        [InlineData(Firmware.BIOS, "Creating Mandatory MBR(BIOS) Partition; Subtasks follow:", "of style MBR of type 7,")]
        [InlineData(Firmware.UEFI, "Creating Mandatory GPT(UEFI) Partition; Subtasks follow:", "of style GPT of type ebd0a0a2-b9e5-4433-87c0-68b6b72699c7,")]
        public void RestoreToEmptyDiskListsEveryStepIncludingTheNewPartitions(Firmware firmware, string mandatoryPartitionsLine, string windowsPartitionText)
        {
            ITask task = TaskToRestoreWindowsToEmptyDisk(firmware, 64 * GiB);
            Assert.Equal(TaskState.Ready, task.Try());
            Assert.Equal(TaskState.Done, task.Do());

            // The lines are read after Do, so they describe the tree as it was executed.
            List<string> lines = SummaryLines(task);

            Assert.StartsWith(@"Applying Image at path D:\Backups\Nightly\PC1\C\Volume on disk number 0", lines[0]);
            // Every task in the tree must have its own text rather than the fallback or error
            // text.
            Assert.DoesNotContain(lines, l => l.StartsWith("Unsupported Task") || l.StartsWith("ExErr"));
            Assert.Contains(mandatoryPartitionsLine, lines);
            Assert.Contains(lines, l => l.StartsWith("Creating New Partition") && l.Contains(windowsPartitionText) && l.EndsWith(@"on Drive Letter C:\, (drive number 0)"));

            // Each partition line names the new partition's size and offset, not the disk's.
            List<TaskCreateNewPartitionOnDisk> creates = task.GetAllTasks().OfType<TaskCreateNewPartitionOnDisk>().ToList();
            // Without at least one create task, the loop below would pass without checking
            // anything.
            Assert.NotEmpty(creates);
            foreach (TaskCreateNewPartitionOnDisk create in creates)
            {
                string line = Helpers.GetTaskString(create).Single();
                // The trailing space keeps a longer number that merely starts with the extent from
                // matching.
                Assert.StartsWith("Creating New Partition of size " + create.NewPartition.DiskSegment.Extent + " ", line);
                Assert.Contains(", at offset " + create.NewPartition.DiskSegment.Offset + " on Drive", line);
            }
        }

        [Fact]
        public void ImageLargerThanTheDiskIsRefusedWithItsReasonTexts()
        {
            // The 8 GiB disk cannot take the 20 GiB image volume, so the task is refused before
            // anything runs.
            ITask task = TaskToRestoreWindowsToEmptyDisk(Firmware.UEFI, 8 * GiB);

            Assert.Equal(TaskState.NotAllowed, task.Try());

            List<string> reasons = Helpers.GetReasonNotAllowedStringList(task);
            // Each reason text ends with a newline.
            Assert.Contains("Insufficient free space on disk\n", reasons);
            Assert.Contains("This sub-task violates internal mapping rules; further detail may be provided below (or above)\n", reasons);
            // A refusal reported by both the task and its sub-task must not leave empty or
            // repeated entries in the list.
            Assert.DoesNotContain("", reasons);
            Assert.Equal(reasons.Count, reasons.Distinct().Count());
        }

        [Fact]
        public void DeleteTasksDescribeTheTargetAndRefuseAPartitionHoldingAVolume()
        {
            IMachine machine = BuildMachine();
            IVolume dVolume = machine.GetVolumes().Single(v => v.DriveLetter == @"D:\");

            ITask removeVolume = TaskFactory.CreateTaskToRemoveVolume(null, dVolume);
            Assert.Equal(TaskState.Ready, removeVolume.Try());
            Assert.Equal(new[] { @"Removing volume \Device\HarddiskVolume4 Drive letter : D:\ Volume label : Data" }, Helpers.GetTaskString(removeVolume));

            ITask removePartition = TaskFactory.CreateTaskToRemovePartition(null, dVolume.GetPartitions()[0]);
            // Partition 4 carries D:, so it is refused, but its description is still produced.
            Assert.Equal(TaskState.NotAllowed, removePartition.Try());
            Assert.StartsWith("Removing partition 4 on disk 0", Helpers.GetTaskString(removePartition).Single());
            Assert.Equal(new[] { "Target partition/volume is not empty\n" }, Helpers.GetReasonNotAllowedStringList(removePartition));
        }

        [Fact]
        public void DeletedPartitionIsStillDescribedAndComesBackOnUndo()
        {
            IMachine machine = BuildMachine();
            IDisk disk = machine.GetDisks()[0];
            // Partition 5 fills the gap right after D: (117 MiB + 40 GiB, 1 GiB long, on a 64 GiB
            // disk) and holds no volume, so removing it is allowed, unlike partition 4.
            IPartition empty = disk.CreateNewPartitionForOffsetAndSize(117 * MiB + 40 * GiB, 1 * GiB, 5);
            ITask removePartition = TaskFactory.CreateTaskToRemovePartition(null, empty);

            Assert.Equal(TaskState.Ready, removePartition.Try());
            Assert.Equal(TaskState.Done, removePartition.Do());
            Assert.StartsWith("Removing partition 5 on disk 0", Helpers.GetTaskString(removePartition).Single());
            // After the removal, only ESP, MSR, C: and D: remain.
            Assert.Equal(4, disk.GetPartitions().Length);

            // Undo must restore partition 5 at its original offset and extent.
            Assert.Equal(TaskState.Undone, removePartition.Undo());
            IPartition back = disk.GetPartitions().Single(p => p.Number == 5);
            Assert.Equal(117 * MiB + 40 * GiB, back.DiskSegment.Offset);
            Assert.Equal(1 * GiB, back.DiskSegment.Extent);
        }

        [Fact]
        public void BootSequenceTaskAsksForConfirmationAndNamesTheLoaders()
        {
            IMachine machine = BuildMachine();
            // Single fails if BuildMachine ever adds a second OS loader.
            IBCDObject loader = machine.BCDStore.GetOSLoaders().Cast<IBCDObject>().Single();

            ITask task = TaskFactory.CreateTaskToSetBootSequence(null, machine.BCDStore, new List<IBCDObject> { loader });

            // Changing the boot sequence is not refused but needs the user's confirmation first.
            Assert.Equal(TaskState.NeedsConfirmation, task.Try());
            // The space before the newline is part of the expected text.
            Assert.Equal(new[] { "The Boot sequence (and potentially drive letters) will change \n" }, Helpers.GetReasonsNeedsConfirmationStringList(task));
            // The "B" format writes the GUID in braces, followed by the loader's identifier in
            // parentheses.
            Assert.Equal(new[] { "Setting BCD Boot Sequence to " + loader.Id.ToString("B") + "({current})" }, Helpers.GetTaskString(task));
        }
    }
}

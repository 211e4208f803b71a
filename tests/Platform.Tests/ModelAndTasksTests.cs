/*
 * Tests that build an in-memory machine and image store, then check the platform model and the
 * task engine together. BuildMachine makes a UEFI machine with one 64 GiB GPT disk, its volumes
 * and a boot store. BuildImageVolume makes a backed-up data volume that tasks from TaskFactory can
 * apply or use. Each task test calls Try, then Do, then Undo in that order. Try must leave the
 * model unchanged, and Undo must restore the layout, drive letters, mount points and boot entries
 * that Do changed. Every fact builds fresh objects, so tests share no state.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using MelneRa.TelriRo.RecoveryApp.PlatformModel;
using MelneRa.TelriRo.RecoveryApp.Tasks;
using Xunit;

namespace Platform.Tests
{
    /// <summary>
    /// The platform model (002) and the task engine (009) as the recovery wizard joins them: a
    /// machine model, an image volume from an image store, a task from TaskFactory.
    /// </summary>
    public class ModelAndTasksTests
    {
        private const ulong MiB = 1024UL * 1024UL;
        private const ulong GiB = 1024UL * MiB;
        /// <summary>
        /// 117 MiB, the first byte after the ESP (1 MiB + 100 MiB) and the MSR (16 MiB). After the
        /// 30 GiB C: partition, about 34 GiB minus 117 MiB stays free at the end of the disk.
        /// </summary>
        private const ulong CDriveOffset = 1 * MiB + 100 * MiB + 16 * MiB;

        /// <summary>
        /// A UEFI machine with one 64 GiB GPT disk: ESP (boot manager), MSR, C: (OS loader), then
        /// free space.
        /// </summary>
        internal static IMachine BuildMachine()
        {
            IMachine machine = PlatformModelFactory.CreateMachineForNameAndFirmware("PC1", Firmware.UEFI);
            Disk disk = (Disk)machine.CreateGPTDisk(@"\\?\PhysicalDrive0", 0, Guid.NewGuid(), 64 * GiB);
            disk.MediaType = MediaType.FixedMedia;

            // The last argument is the partition number; the clone test later expects 3 for C:.
            IPartition esp = disk.CreateNewPartitionForOffsetAndSize(1 * MiB, 100 * MiB, 1);
            ((IPartitionGPT)esp).GPTPartitionType = PartitionGPTConstants.GPTPartitionTypeSystem;
            IPartition msr = disk.CreateNewPartitionForOffsetAndSize(101 * MiB, 16 * MiB, 2);
            ((IPartitionGPT)msr).GPTPartitionType = PartitionGPTConstants.GPTPartitionTypeMSR;
            IPartition os = disk.CreateNewPartitionForOffsetAndSize(CDriveOffset, 30 * GiB, 3);
            ((IPartitionGPT)os).GPTPartitionType = PartitionGPTConstants.GPTPartitionTypeBasicData;

            // The NT device name here matches the boot manager's device below, which ties the boot
            // manager to this volume.
            IVolume espVolume = machine.CreateNewVolume(@"\\?\Volume{11111111-0000-0000-0000-000000000001}\", esp, new NTDevice(@"\Device\HarddiskVolume1"));
            espVolume.FileSystem = "FAT32";
            ((Volume)espVolume).Size = 100 * MiB;
            // C: has no NT device name in the boot store; the OS loader's device is given as "C:".
            // The clone test still expects this volume to report the loader.
            IVolume cVolume = machine.CreateNewVolume(@"\\?\Volume{11111111-0000-0000-0000-000000000003}\", os, new NTDevice(@"\Device\HarddiskVolume3"));
            cVolume.FileSystem = "NTFS";
            cVolume.DriveLetter = @"C:\";
            ((Volume)cVolume).Size = 30 * GiB;

            BCDStore store = new BCDStore(machine, "");
            BCDBootManagerApplication bootManager = new BCDBootManagerApplication(store, "Windows Boot Manager", Guid.NewGuid(), "{bootmgr}");
            bootManager.AddProperty(new BCDDeviceElement(store, BootManagementConstants.BCDLibrary_ApplicationDevice, "device",
                new BCDPartitionDevice(store, "device", @"\Device\HarddiskVolume1")));
            // Both applications must be added to the store; building them against the store alone
            // does not add them.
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
        /// An image store held in memory: store, profile, protected machine, one GPT data volume.
        /// </summary>
        internal static ImageVolume BuildImageVolume(string driveLetter, ulong size, ulong used)
        {
            // The store exists only in memory; the root path is never read from disk here.
            ImageStore store = (ImageStore)ImageStoreFactory.CreateImageStoreForRootPath(@"D:\Backups");
            ImageProfile profile = new ImageProfile(store, "Nightly");
            // The numeric and string arguments are fixed test values that no assertion reads back.
            ProtectedMachine protectedMachine = new ProtectedMachine(profile, "PC1", "vault", "login", 7, 10, 0, 19045, "", 0,
                Firmware.UEFI, "acpiapic", 0, "ntoskrnl.exe", 0);
            ImageFile imageFile = new ImageFile(@"D:\Backups\Nightly\PC1\E\Volume", 1);
            // The GPT partition type carried here is the type the apply test expects on the
            // restored partition.
            ImageVolumeGPT imageVolume = new ImageVolumeGPT(protectedMachine, "Data", driveLetter, size, false, ImageVolumeType.Other,
                imageFile, PartitionGPTConstants.GPTPartitionTypeBasicData);
            imageVolume.Used = used;
            // Links go from child to parent, so the returned volume sits inside a full store,
            // profile and machine chain.
            protectedMachine.AddVolume(imageVolume);
            profile.AddProtectedMachine(protectedMachine);
            store.AddProfile(profile);
            return imageVolume;
        }

        private static IDiskSegment FreeSegment(IMachine machine)
        {
            // Single throws unless exactly one segment has no partition and no reservation. On the
            // BuildMachine disk, the tests expect that segment to be the free tail after C:.
            return machine.GetDisks()[0].GetDiskSegments().Single(s => s.Partition == null && s.ReservedFor == ReservedFor.NotReserved);
        }

        private static IVolume VolumeWithLetter(IMachine machine, string letter)
        {
            // Single throws on zero or several matches. The ESP has no drive letter, so it never
            // matches.
            return machine.GetVolumes().Single(v => v.DriveLetter == letter);
        }

        [Fact]
        public void CloneKeepsPartitionsVolumesAndBootEntries()
        {
            IMachine machine = BuildMachine();

            IMachine clone = machine.Clone();

            IDisk cloneDisk = clone.GetDisks().Single();
            Assert.False(cloneDisk.IsEmpty());
            Assert.Equal(3, cloneDisk.GetDiskSegments().Count(s => s.Partition != null));
            // The clone's free space must equal the source's, so no partition was dropped or
            // moved.
            Assert.Equal(machine.GetDisks()[0].LargestFreeSegment, cloneDisk.LargestFreeSegment);
            IVolume cloneC = VolumeWithLetter(clone, @"C:\");
            Assert.Equal(3u, cloneC.GetPartitions().Single().Number);
            Assert.Equal(BCDApplicationType.OSLoader, cloneC.GetBCDApplications().Single().ApplicationType);
            // Two volumes, the ESP and C:; the MSR partition has no volume.
            Assert.Equal(2, clone.GetVolumes().Length);
        }

        [Fact]
        public void ADynamicMBRDiskKeepsItsLastMiBForTheLDMDatabase()
        {
            IMachine machine = PlatformModelFactory.CreateMachineForNameAndFirmware("PC2", Firmware.BIOS);
            // The disk is 10 GiB and uses MBR.
            Disk disk = (Disk)machine.CreateMBRDisk(@"\\?\PhysicalDrive1", 1, 0x1234, 10 * GiB);

            disk.StorageStyle = StorageStyle.Dynamic;
            // For this disk the highest segment end is 10 GiB − 1 MiB; the last MiB belongs to no
            // segment.
            Assert.Equal(disk.Size - 1 * MiB, disk.GetDiskSegments().Max(s => s.Offset + s.Extent));

            // A first partition further in rebuilds the layout around a larger front area.
            disk.CreateNewPartitionForOffsetAndSize(1 * MiB, 1 * GiB, 1);
            // Adding a partition rebuilds the segment list, and the last MiB stays excluded
            // afterwards.
            Assert.Equal(disk.Size - 1 * MiB, disk.GetDiskSegments().Max(s => s.Offset + s.Extent));
            // A 1 MiB partition at Size − 1 MiB falls inside the excluded area, so no free segment
            // can hold it.
            Assert.Throws<CannotFindFreeSegmentOnDiskForOffsetAndSizeException>(
                () => disk.CreateNewPartitionForOffsetAndSize(disk.Size - 1 * MiB, 1 * MiB, 2));
        }

        [Fact]
        public void SettingTheBootSequenceReplacesTheOldOne()
        {
            BCDStore store = (BCDStore)BuildMachine().BCDStore;
            BCDBootManagerApplication bootManager = (BCDBootManagerApplication)store.BootManager;
            IBCDObject first = (IBCDObject)store.GetOSLoaders().Single();
            BCDOSLoaderApplication second = new BCDOSLoaderApplication(store, "Windows Boot Loader", Guid.NewGuid(), "");
            store.AddApplication(second);

            // The first call sets two entries; the second must replace them rather than append.
            bootManager.SetBootSequence(new List<Guid> { first.Id, second.Id });
            bootManager.SetBootSequence(new List<Guid> { second.Id });

            // Both views must agree: the typed sequence and the raw boot-sequence list element
            // stored on the boot manager.
            Assert.Equal(new IBCDApplication[] { second }, bootManager.BootSequence);
            Assert.Equal(new IBCDObject[] { second },
                bootManager.Properties.OfType<BCDObjectListElement>().Single(e => e.Datatype == BootManagementConstants.BCDBootMgr_BootSequence).Value);
        }

        [Fact]
        public void CloneRefusesChangesOverItsPartitions()
        {
            // The clone keeps the source's three partitions, so it starts out non-empty.
            IDisk cloneDisk = BuildMachine().Clone().GetDisks().Single();

            // Offset 117 MiB overlaps C:, so a new partition cannot start there.
            Assert.Throws<CannotFindFreeSegmentOnDiskForOffsetAndSizeException>(
                () => cloneDisk.CreateNewPartitionForOffsetAndSize(CDriveOffset, 1 * GiB, 4));
            // Changing the partition style is refused because the disk still has partitions. The
            // count check below shows that neither failed call changed anything.
            Assert.Throws<CannotConvertDiskPartitionStyleNotEmptyException>(() => cloneDisk.ConvertToMBR(0x1234));
            Assert.Equal(3, cloneDisk.GetPartitions().Length);
        }

        [Fact]
        public void ApplyImageToFreeSegmentTriesDoesAndUndoes()
        {
            IMachine machine = BuildMachine();
            ImageVolume imageVolume = BuildImageVolume(@"E:\", 20 * GiB, 8 * GiB);
            IDisk disk = machine.GetDisks()[0];
            // This value is recorded so Undo can be checked for giving back exactly the same free
            // space.
            ulong freeBefore = disk.LargestFreeSegment;

            ITask task = TaskFactory.CreateTaskToApplyImageToDiskSegment(imageVolume, FreeSegment(machine));

            // Try only plans the work; partition and volume counts must stay as built.
            Assert.Equal(TaskState.Ready, task.Try());
            Assert.Equal(3, disk.GetPartitions().Length);
            Assert.Equal(2, machine.GetVolumes().Length);

            // Do adds a fourth partition in the free segment and an E: volume linked to the image
            // volume.
            Assert.Equal(TaskState.Done, task.Do());
            Assert.Equal(4, disk.GetPartitions().Length);
            IVolume restored = VolumeWithLetter(machine, @"E:\");
            Assert.Same(imageVolume, restored.ImageVolume);
            Assert.True(imageVolume.WasRestored);
            Assert.Equal(PartitionGPTConstants.GPTPartitionTypeBasicData, ((IPartitionGPT)restored.GetPartitions().Single()).GPTPartitionType);

            // Undo must remove both, restore the free segment to its earlier size and clear the
            // restored flag.
            Assert.Equal(TaskState.Undone, task.Undo());
            Assert.Equal(3, disk.GetPartitions().Length);
            Assert.Equal(2, machine.GetVolumes().Length);
            Assert.Equal(freeBefore, disk.LargestFreeSegment);
            Assert.False(imageVolume.WasRestored);
        }

        [Fact]
        public void ApplyImageToVolumeMovesMountPointsWithTheLetter()
        {
            IMachine machine = BuildMachine();
            IDisk disk = machine.GetDisks()[0];
            // D: starts at 117 MiB + 30 GiB, right after C:, and is 10 GiB long.
            IVolume dVolume = machine.CreateNewVolume(@"\\?\Volume{11111111-0000-0000-0000-000000000004}\",
                disk.CreateNewPartitionForOffsetAndSize(CDriveOffset + 30 * GiB, 10 * GiB, 4), new NTDevice(@"\Device\HarddiskVolume4"));
            dVolume.DriveLetter = @"D:\";
            ((Volume)dVolume).Size = 10 * GiB;
            // A 1 GiB volume at 117 MiB + 40 GiB with no letter, reachable only through a folder
            // on D:.
            IVolume mounted = machine.CreateNewVolume(@"\\?\Volume{11111111-0000-0000-0000-000000000005}\",
                disk.CreateNewPartitionForOffsetAndSize(CDriveOffset + 40 * GiB, 1 * GiB, 5), new NTDevice(@"\Device\HarddiskVolume5"));
            mounted.AddMountPoint(@"D:\mnt\");

            // The image carries E:, so applying it relabels D: as E:.
            ITask task = TaskFactory.CreateTaskToApplyImageToVolume(BuildImageVolume(@"E:\", 20 * GiB, 8 * GiB), dVolume);

            Assert.Equal(TaskState.Ready, task.Try());
            Assert.Equal(TaskState.Done, task.Do());
            Assert.Equal(@"E:\", dVolume.DriveLetter);
            // The mount point's path follows the letter change from D:\mnt\ to E:\mnt\, and Undo
            // moves it back.
            Assert.Equal(new[] { @"E:\mnt\" }, mounted.GetMountPoints());
            Assert.Equal(TaskState.Undone, task.Undo());
            Assert.Equal(@"D:\", dVolume.DriveLetter);
            Assert.Equal(new[] { @"D:\mnt\" }, mounted.GetMountPoints());
        }

        [Fact]
        public void ApplyImageToTheWindowsVolumeIsUndoneWithItsBootEntry()
        {
            IMachine machine = BuildMachine();
            IVolume cVolume = VolumeWithLetter(machine, @"C:\");
            IBCDApplication loader = machine.BCDStore.GetOSLoaders().Single();

            // The image keeps the same letter C:, so there is no letter clash; the test checks the
            // boot entry instead.
            ITask task = TaskFactory.CreateTaskToApplyImageToVolume(BuildImageVolume(@"C:\", 20 * GiB, 8 * GiB), cVolume);

            Assert.Equal(TaskState.Ready, task.Try());
            Assert.Equal(TaskState.Done, task.Do());
            // Overwriting C: removes the OS loader that pointed at it.
            Assert.Empty(machine.BCDStore.GetOSLoaders());
            Assert.Equal(TaskState.Undone, task.Undo());
            // Undo must put back the same loader instance, not a copy, and relink it to the
            // volume.
            Assert.Same(loader, machine.BCDStore.GetOSLoaders().Single());
            Assert.Same(loader, cVolume.GetBCDApplications().Single());
        }

        [Fact]
        public void RemovingAVolumeOfTwoPartitionsOnOneDiskIsUndone()
        {
            IMachine machine = BuildMachine();
            IDisk disk = machine.GetDisks()[0];
            string win32Path = @"\\?\Volume{11111111-0000-0000-0000-000000000006}\";
            // Two 2 GiB partitions at 117 MiB + 30 GiB and 117 MiB + 40 GiB form one volume, with
            // a gap between them.
            IVolume spanned = machine.CreateNewVolume(win32Path,
                disk.CreateNewPartitionForOffsetAndSize(CDriveOffset + 30 * GiB, 2 * GiB, 4), new NTDevice(@"\Device\HarddiskVolume6"));
            spanned.AddPartition(disk.CreateNewPartitionForOffsetAndSize(CDriveOffset + 40 * GiB, 2 * GiB, 5));

            ITask task = TaskFactory.CreateTaskToRemoveVolume(BuildImageVolume(@"E:\", 20 * GiB, 8 * GiB), spanned);

            Assert.Equal(TaskState.Ready, task.Try());
            Assert.Equal(TaskState.Done, task.Do());
            // Both partitions go, leaving only the original three.
            Assert.Equal(3, disk.GetPartitions().Length);
            Assert.Equal(TaskState.Undone, task.Undo());
            // After Undo the partitions return to the same volume in the same offset order.
            Assert.Equal(new[] { CDriveOffset + 30 * GiB, CDriveOffset + 40 * GiB },
                machine.GetVolumes().Single(v => v.Win32Path == win32Path).GetPartitions().Select(p => p.DiskSegment.Offset));
            // The volume is back under its NT device, so the next plan's scratch copy can be made.
            Assert.Equal(@"\Device\HarddiskVolume6", machine.Clone().GetVolumes().Single(v => v.Win32Path == win32Path).NTDevice.Name);
        }

        [Fact]
        public void RemovingTheEfiSystemVolumeIsNotAllowed()
        {
            IMachine machine = BuildMachine();
            IVolume espVolume = machine.GetVolumes().Single(v => v.FileSystem == "FAT32");

            ITask task = TaskFactory.CreateTaskToRemoveVolume(BuildImageVolume(@"E:\", 20 * GiB, 8 * GiB), espVolume);

            // Removing the EFI system volume is refused during Try, with a reason the caller can
            // read.
            Assert.Equal(TaskState.NotAllowed, task.Try());
            Assert.Contains(ReasonNotAllowed.NonDeletableVolumeEFI, task.GetReasonsNotAllowed());
            // Do is only valid from an allowed state, so it throws instead of acting.
            Assert.Throws<CannotCallMethodFromCurrentTaskStateException>(() => task.Do());
        }

        [Fact]
        public void ImageLetterInUseNeedsConfirmation()
        {
            IMachine machine = BuildMachine();
            // The image asks for C:, which the machine already uses.
            ImageVolume imageVolume = BuildImageVolume(@"C:\", 20 * GiB, 8 * GiB);

            ITask task = TaskFactory.CreateTaskToApplyImageToDiskSegment(imageVolume, FreeSegment(machine));

            // The letter clash comes from a subtask, so the parent reports a generic subtask
            // reason. The subtask itself holds the actual drive-letter reason.
            Assert.Equal(TaskState.NeedsConfirmation, task.Try());
            Assert.Contains(ReasonNeedsConfirmation.SubtaskNeedsConfirmation, task.GetReasonsNeedsConfirmation());
            Assert.Contains(task.GetTasksNeedingConfirmation(),
                t => t.GetReasonsNeedsConfirmation().Contains(ReasonNeedsConfirmation.DriveLetterConflict));
            // Confirming accepts the conflict and makes the task ready to run.
            Assert.Equal(TaskState.Ready, task.Confirm());
        }
    }
}

using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using MelneRa.TelriRo.Common.Exceptions;
using MelneRa.TelriRo.RecoveryApp.PlatformAPI.WinMachine;
using MelneRa.TelriRo.RecoveryApp.PlatformModel;
using MelneRa.TelriRo.RecoveryApp.Tasks;
using Xunit;
using WinPlatformAPI = MelneRa.TelriRo.RecoveryApp.PlatformAPI.WinMachine.PlatformAPI;

// The stand-ins keep one machine state, named by the process-wide WINTOOLS_STATE.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace PlatformAPI.Tests
{
    /// <summary>
    /// The platform API against the stand-ins of Windows' tools (stubs/WinTools, found through the
    /// appSettings key SystemDirectory of App.config) and of QueryDosDevice (stubs/kernel32), each
    /// test on a machine state of its own in a temporary folder.
    /// </summary>
    public class PlatformAPITests : IDisposable
    {
        /// <summary>
        /// Public GPT partition type GUIDs: EFI system, Microsoft reserved, basic data.
        /// </summary>
        const string Esp = "{c12a7328-f81f-11d2-ba4b-00a0c93ec93b}";
        const string Msr = "{e3c9e316-0b5c-4db8-817d-f92df00215ae}";
        const string BasicData = "{ebd0a0a2-b9e5-4433-87c0-68b6b72699c7}";
        /// <summary>
        /// 1048576 = 1024 * 1024.
        /// </summary>
        const ulong MB = 1048576;

        readonly string root;
        readonly string state;

        public PlatformAPITests()
        {
            // xUnit makes a new instance per test, so every test gets its own root and state
            // folder.
            root = Path.Combine(Path.GetTempPath(), "PlatformAPITests-" + Guid.NewGuid().ToString("N"));
            state = Path.Combine(root, "state");
            Directory.CreateDirectory(state);
            // The tools run as child processes and inherit this variable. It is process-wide,
            // which is why parallel runs are disabled.
            Environment.SetEnvironmentVariable("WINTOOLS_STATE", state);
        }

        public void Dispose()
        {
            Environment.SetEnvironmentVariable("WINTOOLS_STATE", null);
            // An IOException from the delete is ignored, so a folder that cannot be removed does
            // not fail the test.
            try { Directory.Delete(root, true); } catch (IOException) { }
        }

        #region machine state and backup folder

        void WriteMachine(string xml)
        {
            File.WriteAllText(Path.Combine(state, "machine.xml"), xml);
        }

        /// <summary>Runs a stand-in tool as the platform API does: from the SystemDirectory folder.</summary>
        static void RunTool(string exe, string args)
        {
            // SystemDirectory is relative to the test binaries' folder.
            string folder = Path.GetFullPath(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, System.Configuration.ConfigurationManager.AppSettings["SystemDirectory"]));
            ProcessStartInfo info = new ProcessStartInfo(Path.Combine(folder, exe), args);
            info.UseShellExecute = false;
            info.RedirectStandardOutput = true;
            using (Process process = Process.Start(info))
            {
                // Output is read before WaitForExit, so a full pipe cannot block the tool. On
                // failure it goes into the assert message.
                string output = process.StandardOutput.ReadToEnd();
                process.WaitForExit();
                Assert.True(process.ExitCode == 0, exe + " " + args + " : " + output);
            }
        }

        /// <summary>
        /// A UEFI machine with a GPT disk (ESP, MSR, Windows on C:) and an MBR disk whose active
        /// partition holds a volume mounted at C:\data; its system store made by bcdboot.
        /// </summary>
        void WriteInstalledMachine()
        {
            // Volume="n" on a partition names a volume's DeviceNumber. Numbers 1 to 3 are taken,
            // so the next one given out is 4. A MountPoint with Host="2" and Path="data" is
            // C:\data\.
            WriteMachine(
                "<Machine Name=\"WINPC\" Firmware=\"UEFI\" NextDeviceNumber=\"4\">" +
                "<Disk Number=\"0\" Style=\"GPT\" Id=\"{11111111-2222-3333-4444-555555555555}\" Size=\"" + (10240 * MB) + "\">" +
                "<Partition Offset=\"" + MB + "\" Size=\"" + (100 * MB) + "\" GptType=\"" + Esp + "\" GptAttributes=\"0x8000000000000000\" Volume=\"1\" />" +
                "<Partition Offset=\"" + (101 * MB) + "\" Size=\"" + (16 * MB) + "\" GptType=\"" + Msr + "\" />" +
                "<Partition Offset=\"" + (117 * MB) + "\" Size=\"" + (8000 * MB) + "\" GptType=\"" + BasicData + "\" Volume=\"2\" />" +
                "</Disk>" +
                "<Disk Number=\"1\" Style=\"MBR\" Signature=\"1A2B3C4D\" Size=\"" + (2048 * MB) + "\">" +
                "<Partition Offset=\"" + MB + "\" Size=\"" + (1024 * MB) + "\" MbrType=\"07\" Active=\"true\" Volume=\"3\" />" +
                "</Disk>" +
                "<Volume DeviceNumber=\"1\" Guid=\"{aaaaaaaa-0000-0000-0000-000000000001}\" FileSystem=\"FAT32\" Label=\"SYSTEM\" />" +
                "<Volume DeviceNumber=\"2\" Guid=\"{aaaaaaaa-0000-0000-0000-000000000002}\" Letter=\"C\" FileSystem=\"NTFS\" Label=\"Windows\" />" +
                "<Volume DeviceNumber=\"3\" Guid=\"{aaaaaaaa-0000-0000-0000-000000000003}\" FileSystem=\"NTFS\" Label=\"Data\"><MountPoint Host=\"2\" Path=\"data\" /></Volume>" +
                "</Machine>");
            // A volume's files lie under volumes/<device number>. Here that is Windows\System32
            // and the mount folder on C:.
            Directory.CreateDirectory(Path.Combine(state, "volumes", "2", "Windows", "System32"));
            Directory.CreateDirectory(Path.Combine(state, "volumes", "2", "data"));
            // bcdboot writes the system store in the stub state, so BuildModel finds a boot
            // manager and a loader for C:.
            RunTool("bcdboot.exe", "C:\\Windows /l en-US");
        }

        /// <summary>
        /// A UEFI machine booted from WinPE (a system store whose running loader, {current}, is
        /// WinPE's winload.efi) with one blank disk, or the disk given.
        /// </summary>
        void WriteBlankMachine(string disk = null)
        {
            // A Disk with no Style is blank. The store's Current attribute names the running
            // loader.
            WriteMachine("<Machine Name=\"WINPE\" Firmware=\"UEFI\" SystemStore=\"winpe.bcd\">" + (disk ?? "<Disk Number=\"0\" Size=\"" + (20480 * MB) + "\" />") + "</Machine>");
            string loader = "{cccccccc-0000-0000-0000-000000000001}";
            File.WriteAllText(Path.Combine(state, "winpe.bcd"),
                "<BcdStore Current=\"" + loader + "\"><Object Id=\"" + loader + "\" Type=\"0x10200003\">" +
                "<Element Name=\"description\" Value=\"Windows PE\" />" +
                "<Element Name=\"path\" Value=\"\\windows\\system32\\boot\\winload.efi\" />" +
                "<Element Name=\"systemroot\" Value=\"\\windows\" />" +
                "</Object></BcdStore>");
        }

        /// <summary>
        /// A backup folder: profile / machine / Partitions.xml and the folder of the Windows volume
        /// with its WIM (captured at run time) and the WIM's info.xml.
        /// </summary>
        string WriteBackup()
        {
            // Layout: backup / profile Daily / machine HOST1 / volume folder C, which the extent's
            // folder element names.
            string backup = Path.Combine(root, "backup");
            string machine = Path.Combine(backup, "Daily", "HOST1");
            string volume = Path.Combine(machine, "C");
            Directory.CreateDirectory(volume);
            File.WriteAllText(Path.Combine(machine, "Partitions.xml"),
                "<partitions>" +
                "<vault><host>vault.example</host><login>backup</login><backupsetId>42</backupsetId></vault>" +
                "<os><major>10</major><minor>0</minor><build>19045</build></os>" +
                "<boot><mode>uefi</mode></boot>" +
                "<extents><extent><style>GPT</style><type>" + BasicData + "</type><label>Windows</label>" +
                "<letter>C:\\</letter><size>" + (4000 * MB) + "</size><used>" + (3 * MB) + "</used>" +
                "<active>false</active><folder>C</folder></extent></extents>" +
                "</partitions>");

            string source = Path.Combine(root, "source");
            Directory.CreateDirectory(Path.Combine(source, "Windows", "System32"));
            File.WriteAllText(Path.Combine(source, "Windows", "System32", "ntoskrnl.exe"), "kernel");
            // wimlib-imagex must be on PATH. It writes the source tree as the WIM file "Volume",
            // image name Windows.
            ProcessStartInfo info = new ProcessStartInfo("wimlib-imagex", "capture \"" + source + "\" \"" + Path.Combine(volume, "Volume") + "\" Windows");
            info.UseShellExecute = false;
            info.RedirectStandardOutput = true;
            using (Process process = Process.Start(info))
            {
                process.StandardOutput.ReadToEnd();
                process.WaitForExit();
                Assert.Equal(0, process.ExitCode);
            }

            // SYSTEMROOT and the DEFAULT language come back as OSConfiguration.SystemRoot and
            // Locale.
            File.WriteAllText(Path.Combine(volume, "info.xml"),
                "<WIM><IMAGE INDEX=\"1\"><WINDOWS>" +
                "<PRODUCTNAME>Windows 10 Pro</PRODUCTNAME><EDITIONID>Professional</EDITIONID>" +
                "<LANGUAGES><LANGUAGE>en-US</LANGUAGE><DEFAULT>en-US</DEFAULT></LANGUAGES>" +
                "<VERSION><MAJOR>10</MAJOR><MINOR>0</MINOR><BUILD>19045</BUILD></VERSION>" +
                "<SYSTEMROOT>WINDOWS</SYSTEMROOT>" +
                "</WINDOWS></IMAGE></WIM>");
            return backup;
        }

        #endregion

        #region reading the machine and the backup

        [Fact]
        public void BuildModel_ReadsDisksVolumesAndBCDStoreOfTheMachine()
        {
            WriteInstalledMachine();

            IMachine machine = new WinPlatformAPI().BuildModel();

            Assert.Equal(Firmware.UEFI, machine.Firmware);
            IDisk[] disks = machine.GetDisks().OrderBy(d => d.Number).ToArray();
            Assert.Equal(2, disks.Length);
            Assert.Equal(PartitionStyle.GPT, disks[0].PartitionStyle);
            Assert.Equal(new Guid("11111111-2222-3333-4444-555555555555"), disks[0].GPTDiskId);
            Assert.Equal(10240 * MB, disks[0].Size);
            Assert.Equal(PartitionStyle.MBR, disks[1].PartitionStyle);
            // The Signature attribute is read as hex.
            Assert.Equal(0x1A2B3C4DU, disks[1].MBRDiskSignature);

            IPartition[] gpt = disks[0].GetPartitions().OrderBy(p => p.Number).ToArray();
            Assert.Equal(new ulong[] { MB, 101 * MB, 117 * MB }, gpt.Select(p => p.DiskSegment.Offset).ToArray());
            Assert.Equal(new ulong[] { 100 * MB, 16 * MB, 8000 * MB }, gpt.Select(p => p.DiskSegment.Extent).ToArray());
            Assert.Equal(new Guid(Esp), ((IPartitionGPT)gpt[0]).GPTPartitionType);
            // Bit 63 of GptAttributes, set in the machine XML.
            Assert.True(((IPartitionGPT)gpt[0]).IsAttributeSet(0x8000000000000000));
            Assert.Equal(new Guid(Msr), ((IPartitionGPT)gpt[1]).GPTPartitionType);
            IPartitionMBR active = (IPartitionMBR)disks[1].GetPartitions().Single();
            Assert.Equal(0x07, active.MBRPartitionType);
            // Active="true" becomes IsBootPartition.
            Assert.True(active.IsBootPartition);

            IVolume windows = machine.GetVolumes().Single(v => v.DriveLetter == "C:\\");
            Assert.Equal("\\\\?\\Volume{aaaaaaaa-0000-0000-0000-000000000002}\\", windows.Win32Path);
            // The NT device name follows the DeviceNumber: 2 gives HarddiskVolume2.
            Assert.Equal("\\Device\\HarddiskVolume2", windows.NTDevice.Name);
            Assert.Equal("NTFS", windows.FileSystem);
            Assert.Equal("Windows", windows.Name);
            Assert.Same(gpt[2], windows.GetPartitions().Single());
            IVolume data = machine.GetVolumes().Single(v => v.Name == "Data");
            Assert.Equal(new[] { "C:\\data\\" }, data.GetMountPoints());
            // A volume reached only through a mount point has no letter; null and empty both pass.
            Assert.True(string.IsNullOrEmpty(data.DriveLetter));
            Assert.Equal("FAT32", gpt[0].Volume.FileSystem);

            IBCDApplication loader = machine.BCDStore.GetOSLoaders().Single();
            Assert.NotNull(machine.BCDStore.BootManager);
            Assert.Contains(loader, windows.GetBCDApplications());
        }

        [Fact]
        public void BuildModel_StoreThatCannotBeOpened_ThrowsBCDStoreCouldNotBeOpened()
        {
            // No SystemStore and no bcdboot run, so bcdedit fails, and its text must reach
            // BCDEditOutput.
            WriteMachine("<Machine Firmware=\"UEFI\"><Disk Number=\"0\" Size=\"" + (1024 * MB) + "\" /></Machine>");

            BCDStoreCouldNotBeOpened failure = Assert.Throws<BCDStoreCouldNotBeOpened>(() => new WinPlatformAPI().BuildModel());
            Assert.Contains("could not be opened", failure.BCDEditOutput);
        }

        [Fact]
        public void BuildImageStore_ReadsProfileMachineAndVolumes()
        {
            string backup = WriteBackup();

            IImageStore store = new WinPlatformAPI().BuildImageStore(backup);

            IImageProfile profile = store.Profiles.Single();
            Assert.Equal("Daily", profile.Name);
            IProtectedMachine pm = profile.ProtectedMachines.Single();
            Assert.Equal("HOST1", pm.Name);
            Assert.Equal(Firmware.UEFI, pm.Firmware);
            Assert.Equal(new[] { 10, 0, 19045 }, new[] { pm.OSVersionMajor, pm.OSVersionMinor, pm.OSVersionBuild });
            IImageVolume volume = pm.Volumes.Single();
            Assert.Equal("C:\\", volume.DriveLetter);
            Assert.Equal(4000 * MB, volume.Size);
            Assert.Equal(new Guid(BasicData), ((IImageVolumeGPT)volume).Type);
            Assert.Equal(ImageVolumeType.Boot, volume.ImageVolumeType);
            Assert.Equal(Path.Combine(backup, "Daily", "HOST1", "C", "Volume"), volume.ImageFile.Path);
            Assert.Equal("WINDOWS", volume.ImageFile.OSConfiguration.SystemRoot);
            Assert.Equal("en-US", volume.ImageFile.OSConfiguration.Locale);
        }

        [Fact]
        public void BuildImageStore_NoBackupOrBrokenExtent_Throws()
        {
            string empty = Path.Combine(root, "empty");
            Directory.CreateDirectory(empty);
            Assert.Throws<NoBackupImageException>(() => new WinPlatformAPI().BuildImageStore(empty));

            // An extent whose volume folder is missing is a damaged backup, not an absent one.
            string backup = WriteBackup();
            // The extent still names folder C, which no longer exists.
            Directory.Move(Path.Combine(backup, "Daily", "HOST1", "C"), Path.Combine(backup, "Daily", "HOST1", "D"));
            TelriRoException failure = Assert.Throws<TelriRoException>(() => new WinPlatformAPI().BuildImageStore(backup));
            Assert.Contains("image volume folder not found", failure.Message);
        }

        #endregion

        #region committing tasks

        /// <summary>Try, Confirm when asked, Do, then Commit through the platform API.</summary>
        static TaskState TryDoCommit(ITask task)
        {
            TaskState tried = task.Try();
            // Confirm is called only when asked. On failure the message lists each task not
            // allowed, with its reasons.
            if (tried == TaskState.NeedsConfirmation) tried = task.Confirm();
            Assert.True(TaskState.Ready == tried, string.Join("; ", task.GetTasksNotAllowed().Select(t => t.GetType().Name + ":" + string.Join(",", t.GetReasonsNotAllowed()))));
            Assert.Equal(TaskState.Done, task.Do());
            return task.Commit(new WinPlatformAPI());
        }

        [Fact]
        public void Commit_BareMetalRestore_BuildsDiskVolumeImageAndBootEntry()
        {
            WriteBlankMachine();
            string backup = WriteBackup();
            WinPlatformAPI api = new WinPlatformAPI();
            IImageVolume image = api.BuildImageStore(backup).Profiles[0].ProtectedMachines[0].Volumes[0];
            IMachine machine = api.BuildModel();

            // The blank disk is made GPT as a task of its own, committed before the restore is
            // planned on it.
            ITask convert = TaskFactory.CreateTaskToConvertDiskPartitionStyle(image, machine.GetDisks()[0], PartitionStyle.GPT);
            Assert.Equal(TaskState.Committed, TryDoCommit(convert));
            ITask restore = TaskFactory.CreateTaskToApplyImageToDiskSegment(image, machine.GetDisks()[0].GetDiskSegments()[0]);

            Assert.Equal(TaskState.Committed, TryDoCommit(restore));
            IMachine restored = api.BuildModel();
            IDisk disk = restored.GetDisks().Single();
            Assert.Equal(PartitionStyle.GPT, disk.PartitionStyle);
            // A bare-metal UEFI restore lays out ESP, MSR, then Windows, in that number order.
            Assert.Equal(new[] { new Guid(Esp), new Guid(Msr), new Guid(BasicData) },
                disk.GetPartitions().OrderBy(p => p.Number).Select(p => ((IPartitionGPT)p).GPTPartitionType).ToArray());
            IVolume windows = restored.GetVolumes().Single(v => v.DriveLetter == "C:\\");
            Assert.Equal("NTFS", windows.FileSystem);
            Assert.Equal("FAT32", restored.GetVolumes().Single(v => v.GetPartitions()[0].Number == 1).FileSystem);
            string device = windows.NTDevice.Name;
            // The volume folder is the number after "Volume" in the NT device name:
            // HarddiskVolume5 gives 5, and 6 is the length of "Volume".
            Assert.True(File.Exists(Path.Combine(state, "volumes", device.Substring(device.LastIndexOf("Volume") + 6), "Windows", "System32", "ntoskrnl.exe")));
            IBCDApplication loader = restored.BCDStore.GetOSLoaders().Single();
            Assert.Contains(loader, windows.GetBCDApplications());
        }

        [Fact]
        public void Commit_RestoreOntoExistingWindows_ReplacesItsLoaderAndResumeObject()
        {
            WriteInstalledMachine();
            string backup = WriteBackup();
            WinPlatformAPI api = new WinPlatformAPI();
            IImageVolume image = api.BuildImageStore(backup).Profiles[0].ProtectedMachines[0].Volumes[0];
            IMachine machine = api.BuildModel();
            IBCDApplication oldLoader = machine.BCDStore.GetOSLoaders().Single();

            ITask restore = TaskFactory.CreateTaskToApplyImageToVolume(image, machine.GetVolumes().Single(v => v.DriveLetter == "C:\\"));

            Assert.Equal(TaskState.Committed, TryDoCommit(restore));
            Assert.True(File.Exists(Path.Combine(state, "volumes", "2", "Windows", "System32", "ntoskrnl.exe")));
            IBCDStore store = api.BuildModel().BCDStore;
            BCDApplication loader = (BCDApplication)store.GetOSLoaders().Single();
            // The replacement loader has a new Id, and every resume object in the store must be
            // referenced by it.
            Assert.NotEqual(((IBCDObject)oldLoader).Id, loader.Id);
            Assert.All(store.GetApplications().Where(a => a.ApplicationType == BCDApplicationType.Resume), resume => Assert.True(loader.RefersTo((IBCDObject)resume)));
        }

        [Fact]
        public void Commit_BootSequence_WritesNewDisplayOrderAndDefault()
        {
            WriteInstalledMachine();
            string second = "{bbbbbbbb-0000-0000-0000-000000000001}";
            // A second loader with a fixed Id, added after C:'s so it is second in the display
            // order.
            RunTool("bcdedit.exe", "/create " + second + " /d Second /application osloader");
            RunTool("bcdedit.exe", "/displayorder " + second + " /addlast");
            WinPlatformAPI api = new WinPlatformAPI();
            IBCDStore store = api.BuildModel().BCDStore;
            IBCDObject[] loaders = store.BootManager.BootSequence.Cast<IBCDObject>().ToArray();
            Assert.Equal(new Guid(second), loaders[1].Id);

            // The reversed order: the store must show it, and its first entry becomes the default.
            ITask task = TaskFactory.CreateTaskToSetBootSequence(null, store, new List<IBCDObject> { loaders[1], loaders[0] });

            Assert.Equal(TaskState.Committed, TryDoCommit(task));
            IBCDBootManagerApplication bootmgr = api.BuildModel().BCDStore.BootManager;
            Assert.Equal(new[] { loaders[1].Id, loaders[0].Id }, bootmgr.BootSequence.Select(a => ((IBCDObject)a).Id).ToArray());
            Assert.Equal(new Guid(second), ((IBCDObject)bootmgr.Default).Id);
        }

        [Fact]
        public void Commit_RemovePartition_DeletesThePartitionItsTaskTookOffTheModel()
        {
            // A 1024 MB GPT disk with one 100 MB partition that has no volume.
            WriteBlankMachine("<Disk Number=\"0\" Style=\"GPT\" Id=\"{11111111-2222-3333-4444-555555555555}\" Size=\"" + (1024 * MB) + "\">" +
                "<Partition Offset=\"" + MB + "\" Size=\"" + (100 * MB) + "\" GptType=\"" + BasicData + "\" /></Disk>");
            WinPlatformAPI api = new WinPlatformAPI();
            ITask remove = TaskFactory.CreateTaskToRemovePartition(null, api.BuildModel().GetDisks()[0].GetPartitions().Single());

            Assert.Equal(TaskState.Committed, TryDoCommit(remove));
            Assert.Empty(api.BuildModel().GetDisks()[0].GetPartitions());
        }

        [Fact]
        public void Commit_TargetGoneOrToolFailing_GivesReasonCommitFailed()
        {
            WriteInstalledMachine();
            WinPlatformAPI api = new WinPlatformAPI();
            IMachine machine = api.BuildModel();
            IVolume data = machine.GetVolumes().Single(v => v.Name == "Data");
            ITask setLetter = new TaskSetVolumeDriveLetter(null, data, "D:\\", machine);
            Assert.Equal(TaskState.Ready, setLetter.Try());
            Assert.Equal(TaskState.Done, setLetter.Do());

            // The volume leaves the model before the commit: its task is improperly configured.
            machine.RemoveVolume(data);
            // Commit throws and records the reason.
            Assert.Throws<ImproperlyConfiguredTaskException>(() => setLetter.Commit(api));
            Assert.Equal(new[] { ReasonCommitFailed.ImproperlyConfiguredTask }, setLetter.GetReasonsCommitFailed());

            // The tool refuses: by the commit another volume has taken the letter.
            IMachine fresh = api.BuildModel();
            ITask taken = new TaskSetVolumeDriveLetter(null, fresh.GetVolumes().Single(v => v.Name == "Data"), "E:\\", fresh);
            Assert.Equal(TaskState.Ready, taken.Try());
            Assert.Equal(TaskState.Done, taken.Do());
            // The stub gives E: to the ESP behind the model's back. The doubled backslash before
            // the closing quote yields one backslash instead of an escaped quote.
            RunTool("mountvol.exe", "E: \"\\\\?\\Volume{aaaaaaaa-0000-0000-0000-000000000001}\\\\\"");
            ExternalExeException failure = Assert.Throws<ExternalExeException>(() => taken.Commit(api));
            // The refusal comes from diskpart, whose path the exception carries.
            Assert.EndsWith("diskpart.exe", failure.ExePath);
            Assert.Equal(new[] { ReasonCommitFailed.GeneralVLError }, taken.GetReasonsCommitFailed());
        }

        #endregion
    }
}

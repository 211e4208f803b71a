using System;
using System.Collections.Generic;
using MelneRa.TelriRo.Common.Exceptions;
using MelneRa.TelriRo.RecoveryApp.PlatformModel;
using MelneRa.Logger;

namespace MelneRa.TelriRo.RecoveryApp.PlatformAPI.WinMachine
{
    /// <summary>
    /// Volume changes through diskpart.exe scripts. A volume is named by its NT device
    /// (\Device\HarddiskVolumeN); diskpart selects it through the disk and partition that hold it
    /// on the running machine.
    /// </summary>
    internal class VDSAPI
    {
        VLLogger logger;

        internal VDSAPI()
        {
            logger = VLLogger.CreateLoggerInstance("TelriRoRecovery");
        }

        /// <summary>
        /// Nothing to start with the command-line tools; kept for the callers' call shape.
        /// </summary>
        internal void Initialize()
        {
        }

        internal void TearDown()
        {
        }

        /// <summary>
        /// format fs=fileSystem [label="label"] quick
        /// </summary>
        internal void FormatVolume(string ntDeviceName, string label, string fileSystem)
        {
            string format = "format fs=" + fileSystem;
            if (!string.IsNullOrEmpty(label))
            {
                format += " label=\"" + label + "\"";
            }
            format += " quick";

            Run("Formatting a volume.", ntDeviceName, format);
        }

        /// <summary>
        /// remove letter=old (when there is one), then assign letter=new. Letters may come as "E",
        /// "E:" or "E:\".
        /// </summary>
        internal void SetVolumeDriveLetter(string ntDeviceName, string oldLetter, string newLetter)
        {
            List<string> commands = new List<string>();
            if (!string.IsNullOrEmpty(oldLetter))
            {
                commands.Add("remove letter=" + oldLetter.Substring(0, 1));
            }
            commands.Add("assign letter=" + newLetter.Substring(0, 1));

            Run("Setting a volume drive letter.", ntDeviceName, commands.ToArray());
        }

        /// <summary>
        /// remove mount=old, then assign mount=new.
        /// </summary>
        internal void UpdateVolumeMountPoint(string ntDeviceName, string oldPath, string newPath)
        {
            Run("Updating a volume mount point.", ntDeviceName, "remove mount=\"" + oldPath + "\"", "assign mount=\"" + newPath + "\"");
        }

        /// <summary>
        /// convert gpt|mbr on an empty disk, then uniqueid disk id=GUID|8-hex-digit signature.
        /// </summary>
        internal void ConvertDisk(uint diskNumber, PartitionStyle style, string uniqueId)
        {
            List<string> script = new List<string>();
            script.Add("select disk " + diskNumber);
            script.Add(style == PartitionStyle.GPT ? "convert gpt" : "convert mbr");
            if (!string.IsNullOrEmpty(uniqueId))
            {
                script.Add("uniqueid disk id=" + uniqueId);
            }

            logger.LogDebugMessage("diskpart : " + string.Join(" / ", script.ToArray()));
            WinMachineReader.RunDiskPart("Converting a disk's partition style.", script.ToArray());
        }

        /// <summary>
        /// create partition kind size=MB offset=KB, followed by the given commands on the new
        /// partition (set id, gpt attributes, active).
        /// </summary>
        internal void CreatePartition(uint diskNumber, string kind, ulong offset, ulong size, params string[] commands)
        {
            List<string> script = new List<string>();
            script.Add("select disk " + diskNumber);
            script.Add("create partition " + kind + " size=" + Convert.ToString(size / (1024UL * 1024UL)) + " offset=" + Convert.ToString(offset / 1024UL));
            script.AddRange(commands);

            logger.LogDebugMessage("diskpart : " + string.Join(" / ", script.ToArray()));
            WinMachineReader.RunDiskPart("Creating a partition.", script.ToArray());
        }

        /// <summary>
        /// delete partition override
        /// </summary>
        internal void DeletePartition(uint diskNumber, uint partitionNumber)
        {
            string[] script = new string[] { "select disk " + diskNumber, "select partition " + partitionNumber, "delete partition override" };

            logger.LogDebugMessage("diskpart : " + string.Join(" / ", script));
            WinMachineReader.RunDiskPart("Deleting a partition.", script);
        }

        /// <summary>
        /// Deletes every partition of the volume with this NT device.
        /// </summary>
        internal void DeleteVolume(string ntDeviceName)
        {
            IVolume volume = FindVolume(ntDeviceName);
            foreach (IPartition partition in volume.GetPartitions())
            {
                DeletePartition(partition.DiskSegment.Disk.Number, partition.Number);
            }
        }

        /// <summary>
        /// The volume that Windows made on a partition: its GUID path and NT device as read back
        /// from the machine; null when the partition holds none.
        /// </summary>
        internal IVolume FindVolumeOn(uint diskNumber, uint partitionNumber)
        {
            IMachine machine = PlatformModelFactory.CreateMachineForName(Environment.MachineName);
            WinMachineReader.ReadDisksAndVolumes(machine);

            foreach (IVolume volume in machine.GetVolumes())
            {
                foreach (IPartition partition in volume.GetPartitions())
                {
                    if (partition.DiskSegment.Disk.Number == diskNumber && partition.Number == partitionNumber) return volume;
                }
            }

            return null;
        }

        /// <summary>
        /// Selects the partition of the volume with this NT device, then runs the commands on it.
        /// </summary>
        void Run(string context, string ntDeviceName, params string[] commands)
        {
            IPartition partition = FindPartitionOf(ntDeviceName);

            List<string> script = new List<string>();
            script.Add("select disk " + partition.DiskSegment.Disk.Number);
            script.Add("select partition " + partition.Number);
            script.AddRange(commands);

            logger.LogDebugMessage("diskpart : " + string.Join(" / ", script.ToArray()));
            WinMachineReader.RunDiskPart(context, script.ToArray());
        }

        static IPartition FindPartitionOf(string ntDeviceName)
        {
            IPartition[] partitions = FindVolume(ntDeviceName).GetPartitions();
            if (partitions.Length <= 0) throw new TelriRoException("Volume has no partition on the machine : " + ntDeviceName);
            return partitions[0];
        }

        static IVolume FindVolume(string ntDeviceName)
        {
            IMachine machine = PlatformModelFactory.CreateMachineForName(Environment.MachineName);
            WinMachineReader.ReadDisksAndVolumes(machine);

            foreach (IVolume volume in machine.GetVolumes())
            {
                if (volume.NTDevice != null && string.Compare(volume.NTDevice.Name, ntDeviceName, true) == 0)
                {
                    return volume;
                }
            }

            throw new TelriRoException("Volume not found on the machine : " + ntDeviceName);
        }
    }
}

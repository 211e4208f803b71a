using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;
using System.Text.RegularExpressions;
using MelneRa.TelriRo.Common.Exceptions;
using MelneRa.TelriRo.RecoveryApp.PlatformModel;
using MelneRa.Logger;

namespace MelneRa.TelriRo.RecoveryApp.PlatformAPI.WinMachine
{
    /// <summary>
    /// Reads the disks, partitions and volumes of the running machine from what diskpart.exe and
    /// mountvol.exe print, and each volume's NT device name from QueryDosDevice.
    /// </summary>
    internal static class WinMachineReader
    {
        /// <summary>
        /// The function returns the number of characters stored in targetPath, or 0 on failure.
        /// </summary>
        [DllImport("kernel32.dll", EntryPoint = "QueryDosDeviceW", CharSet = CharSet.Unicode, SetLastError = true)]
        private static extern uint QueryDosDevice(string deviceName, StringBuilder targetPath, uint maxChars);

        /// <summary>
        /// Matches a line made only of dash runs separated by spaces, such as "  --------
        /// -------".
        /// </summary>
        static Regex regexDashes = new Regex(@"^\s*-+(\s+-+)*\s*$");
        /// <summary>
        /// The whole text must be an integer and a unit. "476 GB" matches, but "476.5 GB" does not,
        /// and SizeOf then returns 0.
        /// </summary>
        static Regex regexSize = new Regex(@"^(?<number>[0-9]+)\s*(?<unit>B|KB|MB|GB|TB)$", RegexOptions.IgnoreCase);
        /// <summary>
        /// Both selection patterns match the English text of diskpart's messages.
        /// </summary>
        static Regex regexDiskSelected = new Regex(@"^\s*Disk (?<number>[0-9]+) is now the selected disk\.");
        static Regex regexPartitionSelected = new Regex(@"^\s*Partition (?<number>[0-9]+) is now the selected partition\.");
        /// <summary>
        /// An optional "*" marks the selected row, so "* Disk 1" gives 1.
        /// </summary>
        static Regex regexNumbered = new Regex(@"^\s*\*?\s*[A-Za-z]+\s+(?<number>[0-9]+)\s*$");

        /// <summary>
        /// One table of diskpart output: the column names and one row of cells per line.
        /// </summary>
        internal class DiskPartTable
        {
            internal List<string> Columns = new List<string>();
            internal List<Dictionary<string, string>> Rows = new List<Dictionary<string, string>>();
        }

        /// <summary>
        /// A partition as diskpart lists and details it: exact offset, size rounded down to the
        /// unit it is shown in.
        /// </summary>
        class PartitionInfo
        {
            internal uint Number;
            internal ulong Offset;
            internal ulong Size;
            /// <summary>
            /// Bytes in one unit of the size column, for example 1048576 when the size is shown in
            /// MB.
            /// </summary>
            internal ulong Unit;
            internal Dictionary<string, string> Details;
            /// <summary>
            /// Null when detail partition lists no volume.
            /// </summary>
            internal uint? VolumeNumber;
        }

        /// <summary>
        /// One volume line of mountvol's listing: its GUID path and its mount points ("C:\" for a
        /// letter).
        /// </summary>
        internal class MountVolVolume
        {
            internal string Win32Path;
            internal List<string> MountPoints = new List<string>();
        }

        /// <summary>
        /// Adds the disks, partitions and volumes of the running machine to machine.
        /// </summary>
        internal static void ReadDisksAndVolumes(IMachine machine)
        {
            VLLogger logger = VLLogger.CreateLoggerInstance("TelriRoRecovery");

            try
            {
                logger.LogInfoMessage("Reading disks and volumes....");

                // One diskpart run prints both the disk list and the volume list.
                string output = RunDiskPart("Listing disks and volumes.", "list disk", "list volume");
                List<DiskPartTable> tables = ParseTables(output);
                DiskPartTable diskTable = FindTable(tables, "Disk ###");
                DiskPartTable volumeTable = FindTable(tables, "Volume ###");
                List<MountVolVolume> mountVolVolumes = ReadMountVol();

                // Volume number (diskpart) -> the model volume, for volumes on several partitions.
                Dictionary<uint, IVolume> volumes = new Dictionary<uint, IVolume>();
                // With no disk table there are no disks, and both detail scripts stay empty.
                List<Dictionary<string, string>> diskRows = (diskTable == null) ? new List<Dictionary<string, string>>() : diskTable.Rows;

                // One script for the details of every disk, one for those of every partition;
                // each answer is cut apart at diskpart's selection messages.
                List<string> script = new List<string>();
                foreach (Dictionary<string, string> diskRow in diskRows)
                {
                    script.Add("select disk " + NumberOf(Cell(diskRow, "Disk ###")));
                    script.Add("detail disk");
                    script.Add("list partition");
                }
                // diskpart is run only when the script has lines.
                Dictionary<string, string> diskOutputs = (script.Count == 0) ? new Dictionary<string, string>() : SplitBySelection(RunDiskPart("Reading disk details.", script.ToArray()));

                script.Clear();
                foreach (Dictionary<string, string> diskRow in diskRows)
                {
                    uint diskNumber = NumberOf(Cell(diskRow, "Disk ###"));
                    // The partition table comes from this disk's own answer. detail disk also
                    // prints a volume table, and FindTable tells the two apart by their first
                    // column.
                    DiskPartTable partitionTable = FindTable(ParseTables(OutputFor(diskOutputs, "disk " + diskNumber)), "Partition ###");
                    // A disk with no partitions adds no "select disk" line, so partitionOutputs
                    // has no key for it; the later loop only asks for keys of disks that have
                    // partition rows.
                    if (partitionTable == null || partitionTable.Rows.Count == 0) continue;
                    script.Add("select disk " + diskNumber);
                    foreach (Dictionary<string, string> partitionRow in partitionTable.Rows)
                    {
                        // SplitBySelection files this answer under "disk N partition M".
                        script.Add("select partition " + NumberOf(Cell(partitionRow, "Partition ###")));
                        script.Add("detail partition");
                    }
                }
                Dictionary<string, string> partitionOutputs = (script.Count == 0) ? new Dictionary<string, string>() : SplitBySelection(RunDiskPart("Reading partition details.", script.ToArray()));

                foreach (Dictionary<string, string> diskRow in diskRows)
                {
                    uint diskNumber = NumberOf(Cell(diskRow, "Disk ###"));
                    ulong diskSize = SizeOf(Cell(diskRow, "Size"));
                    // The Gpt column holds "*" for a GPT disk.
                    bool isGPT = Cell(diskRow, "Gpt").Contains("*");
                    string status = Cell(diskRow, "Status");

                    output = OutputFor(diskOutputs, "disk " + diskNumber);
                    string[] lines = Lines(output);
                    Dictionary<string, string> details = ParseDetails(lines);
                    DiskPartTable partitionTable = FindTable(ParseTables(output), "Partition ###");
                    string diskId = details.ContainsKey("Disk ID") ? details["Disk ID"] : string.Empty;

                    string win32Path = "\\\\.\\PhysicalDrive" + diskNumber;
                    IDisk disk = null;
                    Guid gptDiskId;
                    uint mbrSignature;
                    // An uninitialized disk shows "Not Initialized", or an all-zero id with no
                    // partition table entries.
                    bool noPartitions = partitionTable == null || partitionTable.Rows.Count == 0;
                    if (status.IndexOf("Not Initialized", StringComparison.OrdinalIgnoreCase) >= 0 || string.IsNullOrEmpty(diskId)
                        || (!isGPT && noPartitions && diskId.Trim('0').Length == 0))
                    {
                        disk = machine.CreateRawDisk(win32Path, diskNumber, diskSize);
                    }
                    else if (isGPT && Guid.TryParse(diskId, out gptDiskId))
                    {
                        disk = machine.CreateGPTDisk(win32Path, diskNumber, gptDiskId, diskSize);
                    }
                    else if (uint.TryParse(diskId, NumberStyles.HexNumber, CultureInfo.InvariantCulture, out mbrSignature))
                    {
                        disk = machine.CreateMBRDisk(win32Path, diskNumber, mbrSignature, diskSize);
                    }
                    else
                    {
                        // An id that parses neither as a GUID nor as a hex signature gives a raw
                        // disk.
                        disk = machine.CreateRawDisk(win32Path, diskNumber, diskSize);
                    }

                    Disk diskImpl = (Disk)disk;
                    diskImpl.FriendlyName = FriendlyNameOf(lines);
                    // Windows reports the standard translated geometry for fixed disks.
                    diskImpl.BytesPerSector = 512;
                    diskImpl.SectorsPerTrack = 63;
                    diskImpl.TracksPerCylinder = 255;
                    // One cylinder is 512*63*255 = 8225280 bytes. The size is the rounded value
                    // from list disk, so "465 GB" (499289948160 bytes) gives 60701 cylinders.
                    diskImpl.Cylinders = (long)(diskSize / (512UL * 63UL * 255UL));
                    string busType = details.ContainsKey("Type") ? details["Type"] : string.Empty;
                    // Only a bus type of exactly "USB", compared without case, counts as removable
                    // media.
                    diskImpl.MediaType = (string.Compare(busType, "USB", true) == 0) ? MediaType.RemoveableMedia : MediaType.FixedMedia;

                    logger.LogInfoMessage("Disk " + diskNumber + " : " + disk.PartitionStyle + " " + diskId + " " + diskSize + " bytes");

                    // A raw disk, or a disk with no partition table, stays in the model with no
                    // partitions.
                    if (partitionTable == null || disk.PartitionStyle == PartitionStyle.RAW) continue;

                    // Offsets come exact from detail partition; sizes only rounded from list
                    // partition, so each size is cut back to the next partition or the disk end.
                    List<PartitionInfo> partitions = new List<PartitionInfo>();
                    foreach (Dictionary<string, string> partitionRow in partitionTable.Rows)
                    {
                        uint partitionNumber = NumberOf(Cell(partitionRow, "Partition ###"));
                        output = OutputFor(partitionOutputs, "disk " + diskNumber + " partition " + partitionNumber);
                        Dictionary<string, string> partitionDetails = ParseDetails(Lines(output));
                        DiskPartTable partitionVolumes = FindTable(ParseTables(output), "Volume ###");

                        PartitionInfo info = new PartitionInfo();
                        info.Number = partitionNumber;
                        // Without "Offset in Bytes", the rounded offset from list partition is
                        // used instead.
                        info.Offset = partitionDetails.ContainsKey("Offset in Bytes") ? ulong.Parse(partitionDetails["Offset in Bytes"]) : SizeOf(Cell(partitionRow, "Offset"));
                        info.Size = SizeOf(Cell(partitionRow, "Size"));
                        // The unit is taken from the last word of the size cell, so "100 MB"
                        // becomes "1 MB", which is 1048576.
                        info.Unit = SizeOf("1 " + Cell(partitionRow, "Size").Split(' ').Last());
                        info.Details = partitionDetails;
                        if (partitionVolumes != null && partitionVolumes.Rows.Count > 0)
                        {
                            // Only the first volume row of detail partition is used.
                            info.VolumeNumber = NumberOf(Cell(partitionVolumes.Rows[0], "Volume ###"));
                        }

                        // An extended partition only holds the logical partitions, which are
                        // listed themselves.
                        string mbrType = partitionDetails.ContainsKey("Type") ? partitionDetails["Type"] : string.Empty;
                        // The extended entry is dropped before sorting, so only the logical
                        // partitions bound one another.
                        if (!isGPT && (mbrType == "05" || mbrType == "0F")) continue;

                        partitions.Add(info);
                    }
                    // Sorting by offset is needed because each size is trimmed against the next
                    // partition's offset, and diskpart numbers need not follow disk order.
                    partitions.Sort((a, b) => a.Offset.CompareTo(b.Offset));

                    for (int i = 0; i < partitions.Count; ++i)
                    {
                        uint partitionNumber = partitions[i].Number;
                        ulong offset = partitions[i].Offset;
                        ulong size = partitions[i].Size;
                        Dictionary<string, string> partitionDetails = partitions[i].Details;
                        // The last partition ends at disk.Size.
                        ulong end = (i + 1 < partitions.Count) ? partitions[i + 1].Offset : disk.Size;
                        // On GPT, the last partition is kept short of the space
                        // Disk.MinimumGPTPartitionTableSize reserves at the end of the disk.
                        if (disk.PartitionStyle == PartitionStyle.GPT && i + 1 >= partitions.Count && end > Disk.MinimumGPTPartitionTableSize) end -= Disk.MinimumGPTPartitionTableSize;
                        // A size rounded down by less than its unit reaches the next partition.
                        if (offset + size > end || (i + 1 < partitions.Count && end - (offset + size) < partitions[i].Unit)) size = end - offset;

                        IPartition partition = disk.CreateNewPartitionForOffsetAndSize(offset, size, partitionNumber);
                        // The DOS name has the form "Harddisk0Partition1".
                        string partitionDevice = QueryDosDeviceOf("Harddisk" + diskNumber + "Partition" + partitionNumber);
                        // When the lookup fails, the partition's NTDevice is left unset.
                        if (!string.IsNullOrEmpty(partitionDevice)) partition.NTDevice = new NTDevice(partitionDevice);
                        string type = partitionDetails.ContainsKey("Type") ? partitionDetails["Type"] : string.Empty;

                        PartitionGPT gptPartition = partition as PartitionGPT;
                        PartitionMBR mbrPartition = partition as PartitionMBR;
                        if (gptPartition != null)
                        {
                            Guid typeId;
                            if (Guid.TryParse(type, out typeId)) gptPartition.GPTPartitionType = typeId;
                            Guid partitionId;
                            if (partitionDetails.ContainsKey("Partition Id") && Guid.TryParse(partitionDetails["Partition Id"], out partitionId)) gptPartition.GPTPartitionId = partitionId;
                            if (partitionDetails.ContainsKey("Name")) gptPartition.GPTPartitionName = partitionDetails["Name"];
                            ulong attributes;
                            string attrib = partitionDetails.ContainsKey("Attrib") ? partitionDetails["Attrib"] : string.Empty;
                            if (attrib.StartsWith("0x", StringComparison.OrdinalIgnoreCase)) attrib = attrib.Substring(2);
                            // The "0x" prefix is stripped because NumberStyles.HexNumber does not
                            // accept it. Zero or unparsable attributes add nothing.
                            if (ulong.TryParse(attrib, NumberStyles.HexNumber, CultureInfo.InvariantCulture, out attributes) && attributes != 0) gptPartition.AddAttribute(attributes);
                            ((Partition)partition).PartitionType = PartitionTypeOf(gptPartition.GPTPartitionType);
                        }
                        else if (mbrPartition != null)
                        {
                            byte typeByte;
                            // The MBR type is hex text, so "07" gives 0x07. Unparsable text leaves
                            // the type unset.
                            if (byte.TryParse(type, NumberStyles.HexNumber, CultureInfo.InvariantCulture, out typeByte)) mbrPartition.MBRPartitionType = typeByte;
                            // Only "Active: Yes" marks the partition as the boot partition.
                            mbrPartition.IsBootPartition = partitionDetails.ContainsKey("Active") && string.Compare(partitionDetails["Active"], "Yes", true) == 0;
                            ((Partition)partition).PartitionType = PartitionType.Data;
                        }

                        if (!partitions[i].VolumeNumber.HasValue) continue;

                        uint volumeNumber = partitions[i].VolumeNumber.Value;
                        // For a volume on several partitions, each later partition joins the
                        // volume created for the first.
                        if (volumes.ContainsKey(volumeNumber))
                        {
                            volumes[volumeNumber].AddPartition(partition);
                            continue;
                        }

                        Dictionary<string, string> volumeRow = null;
                        foreach (Dictionary<string, string> row in (volumeTable == null ? new List<Dictionary<string, string>>() : volumeTable.Rows))
                        {
                            // The loop does not break, so the last matching row wins.
                            if (NumberOf(Cell(row, "Volume ###")) == volumeNumber) volumeRow = row;
                        }

                        // The partition's NT device is tried first; the volume GUID path is the
                        // fallback below.
                        string ntDeviceName = partitionDevice;
                        MountVolVolume mountVolVolume = FindMountVolVolume(mountVolVolumes, ntDeviceName, volumeRow == null ? string.Empty : Cell(volumeRow, "Ltr"));
                        if (mountVolVolume == null)
                        {
                            logger.LogWarningMessage("No volume GUID path found for volume " + volumeNumber + " on disk " + diskNumber + " partition " + partitionNumber);
                            // The partition stays in the model but has no volume.
                            continue;
                        }
                        // For "\\?\Volume{...}\", Substring(4) drops "\\?\" and TrimEnd drops the
                        // last "\", leaving the "Volume{...}" form that QueryDosDevice takes.
                        if (string.IsNullOrEmpty(ntDeviceName)) ntDeviceName = QueryDosDeviceOf(mountVolVolume.Win32Path.Substring(4).TrimEnd('\\'));

                        // When both lookups fail, the NTDevice gets an empty name; the log line
                        // below relies on NTDevice being non-null.
                        IVolume volume = machine.CreateNewVolume(mountVolVolume.Win32Path, partition, new NTDevice(ntDeviceName ?? string.Empty));
                        volumes[volumeNumber] = volume;

                        foreach (string mountPoint in mountVolVolume.MountPoints)
                        {
                            // A three-character "X:\" mount point is the drive letter; any other
                            // path is a folder mount point.
                            if (mountPoint.Length == 3 && mountPoint.EndsWith(":\\"))
                            {
                                volume.DriveLetter = mountPoint.ToUpper();
                            }
                            else
                            {
                                volume.AddMountPoint(mountPoint);
                            }
                        }
                        if (volumeRow != null)
                        {
                            string fileSystem = Cell(volumeRow, "Fs");
                            // An empty Fs column is recorded as "RAW".
                            volume.FileSystem = string.IsNullOrEmpty(fileSystem) ? "RAW" : fileSystem;
                            volume.Name = Cell(volumeRow, "Label");
                            ((Volume)volume).Size = SizeOf(Cell(volumeRow, "Size"));
                            ((Volume)volume).VolumeType = VolumeTypeOf(Cell(volumeRow, "Type"));
                        }
                        else
                        {
                            volume.FileSystem = "RAW";
                            volume.Name = string.Empty;
                        }

                        logger.LogInfoMessage("Volume " + volume.Win32Path + " " + volume.NTDevice.Name + " " + volume.DriveLetter + " " + volume.FileSystem);
                    }
                }
            }
            catch (TelriRoException) { throw; }
            catch (Exception ex)
            {
                throw new UnexpectedExceptionCaughtException("Reading the machine's disks and volumes.", ex);
            }
        }

        /// <summary>
        /// Runs diskpart.exe /s on a script file holding the given commands, one a line.
        /// </summary>
        internal static string RunDiskPart(string context, params string[] commands)
        {
            // A new GUID in each file name keeps concurrent runs from sharing a script file.
            string scriptPath = Path.Combine(Path.GetTempPath(), "diskpart-" + Guid.NewGuid().ToString("N") + ".txt");
            File.WriteAllText(scriptPath, string.Join(Environment.NewLine, commands) + Environment.NewLine);
            try
            {
                return Module1.LaunchExe(context, Module1.BuildExePath("diskpart.exe"), "/s \"" + scriptPath + "\"");
            }
            finally
            {
                // The script file is deleted even when LaunchExe throws.
                File.Delete(scriptPath);
            }
        }

        /// <summary>
        /// Cuts the output of a script into the answers to each selection: "disk N" from "Disk N is
        /// now the selected disk.", "disk N partition M" from "Partition M is now the selected
        /// partition." under it.
        /// </summary>
        static Dictionary<string, string> SplitBySelection(string output)
        {
            Dictionary<string, string> result = new Dictionary<string, string>();
            string disk = null;
            string key = null;
            StringBuilder text = new StringBuilder();

            foreach (string line in Lines(output))
            {
                Match match = regexDiskSelected.Match(line);
                Match partitionMatch = regexPartitionSelected.Match(line);
                // A partition selection seen before any disk selection does not start a section.
                // Text before the first selection is dropped.
                if (match.Success || (partitionMatch.Success && disk != null))
                {
                    // Each section keeps its own selection line because the line is appended after
                    // the switch; FriendlyNameOf searches for that line.
                    if (key != null) result[key] = text.ToString();
                    text.Clear();
                    if (match.Success)
                    {
                        disk = "disk " + match.Groups["number"].Value;
                        key = disk;
                    }
                    else
                    {
                        key = disk + " partition " + partitionMatch.Groups["number"].Value;
                    }
                }
                text.Append(line).Append('\n');
            }
            // Stores the last section, which no later selection line closes.
            if (key != null) result[key] = text.ToString();

            return result;
        }

        static string OutputFor(Dictionary<string, string> outputs, string key)
        {
            string output;
            // A missing answer throws instead of giving empty text, so a disk or partition is
            // never read from the wrong section.
            if (!outputs.TryGetValue(key, out output)) throw new TelriRoException("Unexpected diskpart output - no answer for " + key + ".");
            return output;
        }

        /// <summary>
        /// mountvol with no arguments lists every volume GUID path, each followed by its indented
        /// mount points, or "*** NO MOUNT POINTS ***".
        /// </summary>
        internal static List<MountVolVolume> ReadMountVol()
        {
            List<MountVolVolume> result = new List<MountVolVolume>();
            string output = Module1.LaunchExe("Listing volume mount points.", Module1.BuildExePath("mountvol.exe"), string.Empty);
            MountVolVolume current = null;

            foreach (string line in Lines(output))
            {
                string trimmed = line.Trim();
                if (trimmed.StartsWith("\\\\?\\Volume{", StringComparison.OrdinalIgnoreCase))
                {
                    current = new MountVolVolume();
                    // Every GUID path ends in "\", whatever mountvol printed.
                    current.Win32Path = trimmed.EndsWith("\\") ? trimmed : trimmed + "\\";
                    result.Add(current);
                    continue;
                }
                if (current == null || trimmed.Length == 0 || trimmed.StartsWith("***"))
                {
                    // A blank line ends the current volume's list. Lines before the first volume
                    // path are ignored because current is null.
                    if (trimmed.Length == 0) current = null;
                    continue;
                }
                current.MountPoints.Add(trimmed);
            }

            return result;
        }

        /// <summary>
        /// The NT device a DOS device name stands for, for example "Harddisk0Partition1" or
        /// "Volume{guid}" -> "\Device\HarddiskVolume1"; null when there is none.
        /// </summary>
        internal static string QueryDosDeviceOf(string dosDeviceName)
        {
            StringBuilder target = new StringBuilder(1024);
            uint length = QueryDosDevice(dosDeviceName, target, (uint)target.Capacity);
            // A return of 0 means the lookup failed, for example because the name is not a known
            // DOS device.
            if (length == 0) return null;

            // The result is a list of NUL-terminated names; the first is the current target.
            string value = target.ToString();
            int nul = value.IndexOf('\0');
            return (nul >= 0) ? value.Substring(0, nul) : value;
        }

        /// <summary>
        /// The mountvol volume on the same NT device, else the one mounted at the diskpart letter.
        /// </summary>
        static MountVolVolume FindMountVolVolume(List<MountVolVolume> mountVolVolumes, string ntDeviceName, string letter)
        {
            if (!string.IsNullOrEmpty(ntDeviceName))
            {
                foreach (MountVolVolume v in mountVolVolumes)
                {
                    // The comparison is exact and case-sensitive. There is one QueryDosDevice call
                    // per candidate volume.
                    if (QueryDosDeviceOf(v.Win32Path.Substring(4).TrimEnd('\\')) == ntDeviceName) return v;
                }
            }
            if (!string.IsNullOrEmpty(letter))
            {
                foreach (MountVolVolume v in mountVolVolumes)
                {
                    // The letter is compared in its "E:\" form, upper case.
                    if (v.MountPoints.Contains(letter.ToUpper() + ":\\")) return v;
                }
            }
            return null;
        }

        internal static string[] Lines(string output)
        {
            // Carriage returns are removed, so CRLF and LF output split into the same lines.
            return (output ?? string.Empty).Replace("\r", string.Empty).Split('\n');
        }

        /// <summary>
        /// Every table of the output: a header line, a line of dashes that marks the columns, then
        /// rows up to the next blank line.
        /// </summary>
        internal static List<DiskPartTable> ParseTables(string output)
        {
            List<DiskPartTable> tables = new List<DiskPartTable>();
            string[] lines = Lines(output);

            for (int i = 1; i < lines.Length; ++i)
            {
                // A dash line counts only when a non-blank header is directly above it. i starts
                // at 1, so lines[i - 1] always exists.
                if (!regexDashes.IsMatch(lines[i]) || lines[i - 1].Trim().Length == 0) continue;

                List<int> starts = new List<int>();
                List<int> ends = new List<int>();
                string dashes = lines[i];
                for (int c = 0; c < dashes.Length; ++c)
                {
                    if (dashes[c] == '-' && (c == 0 || dashes[c - 1] != '-')) starts.Add(c);
                    // Ends are exclusive: the index just past each run of dashes.
                    if (dashes[c] == '-' && (c + 1 == dashes.Length || dashes[c + 1] != '-')) ends.Add(c + 1);
                }

                DiskPartTable table = new DiskPartTable();
                for (int k = 0; k < starts.Count; ++k)
                {
                    table.Columns.Add(CellText(lines[i - 1], starts, ends, k));
                }

                int r = i + 1;
                for (; r < lines.Length && lines[r].Trim().Length > 0; ++r)
                {
                    Dictionary<string, string> row = new Dictionary<string, string>();
                    for (int k = 0; k < starts.Count; ++k)
                    {
                        row[table.Columns[k]] = CellText(lines[r], starts, ends, k);
                    }
                    table.Rows.Add(row);
                }

                tables.Add(table);
                // Jumps past the rows; the loop's ++i then steps over the blank line that ended
                // them.
                i = r;
            }

            return tables;
        }

        /// <summary>
        /// A cell runs from its column's first dash to the next column's first dash, so values a
        /// little wider than their dashes (right-aligned sizes) stay whole.
        /// </summary>
        static string CellText(string line, List<int> starts, List<int> ends, int k)
        {
            // Column k starts where the previous column's dashes end, so it includes the gap to
            // the left of its own dashes. With dash runs at 2-10 and 13-20, the last cell covers
            // characters 10 to the line end. The first cell starts at 0, so a leading "*" is
            // included.
            int start = (k == 0) ? 0 : ends[k - 1];
            int end = (k + 1 < starts.Count) ? starts[k + 1] : line.Length;
            // A row shorter than the column's start gives an empty cell.
            if (start >= line.Length) return string.Empty;
            if (end > line.Length) end = line.Length;
            string text = line.Substring(start, end - start).Trim();
            // A selected row is marked with "*" in front of its first cell.
            if (k == 0 && text.StartsWith("*")) text = text.Substring(1).Trim();
            return text;
        }

        static DiskPartTable FindTable(List<DiskPartTable> tables, string firstColumn)
        {
            foreach (DiskPartTable table in tables)
            {
                if (table.Columns.Count > 0 && table.Columns[0] == firstColumn) return table;
            }
            return null;
        }

        /// <summary>
        /// "Name : value" lines outside tables, such as "Disk ID: {guid}" or "Offset in Bytes:
        /// 1048576". The first occurrence of a name wins.
        /// </summary>
        internal static Dictionary<string, string> ParseDetails(string[] lines)
        {
            Dictionary<string, string> details = new Dictionary<string, string>();
            foreach (string line in lines)
            {
                // Table rows and dash lines begin with a space, and selected rows begin with "*",
                // so only detail lines are read.
                if (line.StartsWith(" ") || line.StartsWith("*")) continue;
                int colon = line.IndexOf(':');
                // Lines with no colon, or a colon in the first position, are skipped.
                if (colon <= 0) continue;
                string name = line.Substring(0, colon).Trim();
                string value = line.Substring(colon + 1).Trim();
                // Keeping the first value matters: in detail disk output, the disk's own "Type"
                // comes before anything later with the same name.
                if (!details.ContainsKey(name)) details[name] = value;
            }
            return details;
        }

        /// <summary>
        /// detail disk prints the disk's model on the first line after the selection message.
        /// </summary>
        static string FriendlyNameOf(string[] lines)
        {
            for (int i = 0; i < lines.Length; ++i)
            {
                if (lines[i].IndexOf("is now the selected disk", StringComparison.OrdinalIgnoreCase) < 0) continue;
                for (int j = i + 1; j < lines.Length; ++j)
                {
                    if (lines[j].Trim().Length == 0) continue;
                    // If the first non-blank line is a "name: value" line, the result is empty.
                    return lines[j].IndexOf(':') < 0 ? lines[j].Trim() : string.Empty;
                }
            }
            return string.Empty;
        }

        static string Cell(Dictionary<string, string> row, string column)
        {
            string value;
            // A missing column gives an empty string, so Cell never returns null.
            return row.TryGetValue(column, out value) ? value : string.Empty;
        }

        /// <summary>
        /// "Disk 0", "Partition 2", "Volume 3" -> the number.
        /// </summary>
        internal static uint NumberOf(string text)
        {
            Match match = regexNumbered.Match(text ?? string.Empty);
            // An empty or malformed cell throws, so rows of unexpected output stop the whole read.
            if (!match.Success) throw new TelriRoException("Unexpected diskpart output : " + text);
            return uint.Parse(match.Groups["number"].Value);
        }

        /// <summary>
        /// "476 GB", "1024 KB", "0 B" -> bytes.
        /// </summary>
        internal static ulong SizeOf(string text)
        {
            Match match = regexSize.Match((text ?? string.Empty).Trim());
            // Unparsable text gives 0 instead of an error.
            if (!match.Success) return 0;
            ulong number = ulong.Parse(match.Groups["number"].Value);
            switch (match.Groups["unit"].Value.ToUpper())
            {
                // Units are binary, so "476 GB" gives 476 << 30 = 511101108224 bytes.
                case "KB": return number << 10;
                case "MB": return number << 20;
                case "GB": return number << 30;
                case "TB": return number << 40;
            }
            return number;
        }

        static PartitionType PartitionTypeOf(Guid gptType)
        {
            // Only the system and MSR type GUIDs are told apart; any other GUID, including one
            // left unset, counts as Data.
            if (gptType == PartitionGPTConstants.GPTPartitionTypeSystem) return PartitionType.esp;
            if (gptType == PartitionGPTConstants.GPTPartitionTypeMSR) return PartitionType.MSR;
            return PartitionType.Data;
        }

        static VolumeType VolumeTypeOf(string type)
        {
            switch ((type ?? string.Empty).ToLower())
            {
                // diskpart's "Partition" and "Simple" types both map to Simple.
                case "partition":
                case "simple": return VolumeType.Simple;
                case "spanned": return VolumeType.Span;
                case "striped": return VolumeType.Stripe;
                case "mirror": return VolumeType.Mirror;
                case "raid-5": return VolumeType.Parity;
            }
            return VolumeType.Unknown;
        }
    }
}

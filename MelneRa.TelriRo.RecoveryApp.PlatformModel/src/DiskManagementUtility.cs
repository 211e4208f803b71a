/*
 * Compares and locates disk-layout model objects across two machine models, and prints them for
 * diagnostics. The objects are machines, disks, disk segments, partitions, volumes and BCD
 * objects. The Same methods compare by value and chain upward from partition to disk segment to
 * disk to machine, so every chained comparison ends in a machine name check. The FindMatching and
 * FindEquivalent methods scan a target machine and accept the same instance first and a value
 * match next. They return the first hit or null, and wrap any failure that is not a
 * TelriRoException. The Log and Dump methods walk the same tree to a logger or to the console.
 */
using MelneRa.TelriRo.Common.Exceptions;
using MelneRa.Logger;
using System.Linq;
using System;
using System.Text;

namespace MelneRa.TelriRo.RecoveryApp.PlatformModel
{
    /// <summary>
    /// Miscellaneous utility methods for the disk/volume platform entities.
    /// </summary>
    public static class DiskManagementUtility
    {
        /// <summary>
        /// Determines whether two machines are both equivalent
        /// </summary>
        /// <param name="m1">The first machine to compare</param>
        /// <param name="m2">The second machine to compare</param>
        /// <returns>
        /// True if the two machines are both equivalent
        /// </returns>
        public static bool SameMachine(IMachine m1, IMachine m2)
        {
            // Each call creates its own logger for the TelriRoRecovery source. The Same* methods
            // call one another, so one comparison writes nested log lines for the machine, disk,
            // segment and partition.
            VLLogger logger = VLLogger.CreateLoggerInstance("TelriRoRecovery");
            logger.LogDebugMessage("Comparing two machines");

            // One builder is reused for both descriptions, so it is cleared before each machine is
            // written out and the second line never carries text from the first.
            StringBuilder logMessage = new StringBuilder();
            logMessage.Clear();
            logMessage.Append("Machine 1 - ");
            // Both inputs are described before the null test, so the log shows which side was
            // null. A null machine is written as "(null)", and a machine with a null or empty name
            // gets a placeholder instead of an empty field.
            if (m1 == null)
            {
                logMessage.Append("(null)");
            }
            else
            {
                if (string.IsNullOrEmpty(m1.Name))
                {
                    logMessage.Append("name : (null or empty)");
                }
                else
                {
                    logMessage.Append("name : ");
                    logMessage.Append(m1.Name);
                }
            }
            logger.LogDebugMessage(logMessage.ToString());

            logMessage.Clear();
            logMessage.Append("Machine 2 - ");
            if (m2 == null)
            {
                logMessage.Append("(null)");
            }
            else
            {
                if (string.IsNullOrEmpty(m2.Name))
                {
                    logMessage.Append("name : (null or empty)");
                }
                else
                {
                    logMessage.Append("name : ");
                    logMessage.Append(m2.Name);
                }
            }
            logger.LogDebugMessage(logMessage.ToString());

            // A null on either side yields false, even when both sides are null, so two null
            // machines never compare as equal. The descriptions above are already logged when this
            // branch returns.
            if ((m1 == null) || (m2 == null))
            {
                logger.LogDebugMessage("One or both machines is null");
                return false;
            }
            // Machines are equal only by name, and no other machine property takes part. String
            // inequality here is ordinal and case-sensitive, so "Host1" and "host1" differ. Two
            // machines whose names are both null are treated as the same.
            if (m1.Name != m2.Name)
            {
                logger.LogDebugMessage("Machine names differ");
                return false;
            }

            // Reached only when both machines are non-null and their names are identical.
            logger.LogDebugMessage("Machines compare as equal");
            return true;
        }

        /// <summary>
        /// Determines whether two volumes are both equivalent
        /// </summary>
        /// <param name="v1">The first volume to compare</param>
        /// <param name="v2">The second volume to compare</param>
        /// <returns>
        /// True if the two volumes are both equivalent
        /// </returns>
        public static bool SameVolume(IVolume v1, IVolume v2)
        {
            // The same pattern as SameMachine. Both inputs are described, nulls are rejected, and
            // then fields are compared in a fixed order, with the first field that differs logged
            // before returning false.
            VLLogger logger = VLLogger.CreateLoggerInstance("TelriRoRecovery");
            logger.LogDebugMessage("Comparing two volumes");

            StringBuilder logMessage = new StringBuilder();
            logMessage.Clear();
            logMessage.Append("Volume 1 - ");
            if (v1 == null)
            {
                logMessage.Append("(null)");
            }
            else
            {
                // An empty internal id is logged as a placeholder. Any other Guid is written in
                // the braced "B" format, the same format FindMatchingVolumeIn uses, so the log
                // lines of the two methods can be compared directly.
                if (v1.InternalId == Guid.Empty)
                {
                    logMessage.Append("internal id : (empty)");
                }
                else
                {
                    logMessage.Append("internal id : ");
                    logMessage.Append(v1.InternalId.ToString("B"));
                }
            }
            logger.LogDebugMessage(logMessage.ToString());

            logMessage.Clear();
            logMessage.Append("Volume 2 - ");
            if (v2 == null)
            {
                logMessage.Append("(null)");
            }
            else
            {
                if (v2.InternalId == Guid.Empty)
                {
                    logMessage.Append("internal id : (empty)");
                }
                else
                {
                    logMessage.Append("internal id : ");
                    logMessage.Append(v2.InternalId.ToString("B"));
                }
            }
            logger.LogDebugMessage(logMessage.ToString());

            // Either volume being null gives false, including when both are null.
            if ((v1 == null) || (v2 == null))
            {
                logger.LogDebugMessage("One or both volumes is null");
                return false;
            }

            // The owning machines are compared first, so this call writes its own nested machine
            // log lines before the id test. If the volumes belong to machines with different
            // names, the ids are never compared and the result is false.
            if (!SameMachine(v1.Machine, v2.Machine))
            {
                logger.LogDebugMessage("Machines for the volumes do not match");
                return false;
            }
            // The internal id is the only volume property compared after the machine. Path, NT
            // device, partitions and drive letter play no part here, unlike in
            // FindMatchingVolumeIn.
            if (v1.InternalId != v2.InternalId)
            {
                logger.LogDebugMessage("Volume internal ids do not match");
                return false;
            }

            // Reached only when the machines share a name and the internal ids are equal.
            logger.LogDebugMessage("Volumes compare as equal");
            return true;
        }

        /// <summary>
        /// Determines whether two disks are both equivalent.
        /// </summary>
        /// <remarks>
        /// Disks are deemed equivalent if they have the same
        /// owner machine, disk number, and disk size.
        /// </remarks>
        /// <param name="d1">The first disk to compare.</param>
        /// <param name="d2">The second disk to compare.</param>
        /// <returns>
        /// True if the two disks are both the same.<br />
        /// False if the two disks are not the same, or if
        /// either disk is null.
        /// </returns>
        public static bool SameDisk(IDisk d1, IDisk d2)
        {
            // Disk comparison follows the same describe, null-check and compare-in-order pattern,
            // writing each side's disk number and size on its own log line.
            VLLogger logger = VLLogger.CreateLoggerInstance("TelriRoRecovery");
            logger.LogDebugMessage("Comparing two disks");

            StringBuilder logMessage = new StringBuilder();
            logMessage.Clear();
            logMessage.Append("Disk 1 - ");
            if (d1 == null)
            {
                logMessage.Append("(null)");
            }
            else
            {
                logMessage.Append(" number : ");
                logMessage.Append(d1.Number.ToString());
                logMessage.Append("  size : ");
                logMessage.Append(d1.Size.ToString());
            }
            logger.LogDebugMessage(logMessage.ToString());

            logMessage.Clear();
            logMessage.Append("Disk 2 - ");
            if (d2 == null)
            {
                logMessage.Append("(null)");
            }
            else
            {
                logMessage.Append(" number : ");
                logMessage.Append(d2.Number.ToString());
                logMessage.Append("  size : ");
                logMessage.Append(d2.Size.ToString());
            }
            logger.LogDebugMessage(logMessage.ToString());

            // Either disk being null gives false, including when both are null.
            if ((d1 == null) || (d2 == null))
            {
                logger.LogDebugMessage("One or both disks is null");
                return false;
            }

            // The machine test runs first. For example, disk 0 of size 500 on a machine named A
            // and disk 0 of size 500 on a machine named B compare as different, because
            // SameMachine fails and number and size are never checked.
            if (!SameMachine(d1.Machine, d2.Machine))
            {
                logger.LogDebugMessage("Machines for the disks do not match");
                return false;
            }
            // Number and size are compared only after the machines agree. Partition style, GPT id,
            // MBR signature and Win32 path are not compared, so two disks that differ only in
            // those fields count as the same.
            if (d1.Number != d2.Number)
            {
                logger.LogDebugMessage("Disk numbers do not match");
                return false;
            }
            if (d1.Size != d2.Size)
            {
                logger.LogDebugMessage("Disk sizes do not match");
                return false;
            }

            // Reached only when machine name, disk number and disk size all agree.
            logger.LogDebugMessage("Disks compare as equal");
            return true;
        }

        /// <summary>
        /// Determines whether two disk segments are both equivalent.
        /// </summary>
        /// <remarks>
        /// Disk segments are deemed equivalent when they have the
        /// same owning disk, offset, and extent.
        /// </remarks>
        /// <param name="ds1">The first disk segment to compare.</param>
        /// <param name="ds2">The second disk segment to compare.</param>
        /// <returns>
        /// True if the two disk segments are the same.<br />
        /// False if the disk segments are not the same, or if
        /// either disk segment is null.
        /// </returns>
        public static bool SameDiskSegment(IDiskSegment ds1, IDiskSegment ds2)
        {
            // Segment comparison uses the same pattern, logging each side's offset and extent
            // before any test.
            VLLogger logger = VLLogger.CreateLoggerInstance("TelriRoRecovery");
            logger.LogDebugMessage("Comparing two disk segments");

            StringBuilder logMessage = new StringBuilder();
            logMessage.Clear();
            logMessage.Append("Disk segment 1 - ");
            if (ds1 == null)
            {
                logMessage.Append("(null)");
            }
            else
            {
                logMessage.Append(" offset : ");
                logMessage.Append(ds1.Offset.ToString());
                logMessage.Append("  extent : ");
                logMessage.Append(ds1.Extent.ToString());
            }
            logger.LogDebugMessage(logMessage.ToString());

            logMessage.Clear();
            logMessage.Append("Disk segment 2 - ");
            if (ds2 == null)
            {
                logMessage.Append("(null)");
            }
            else
            {
                logMessage.Append(" offset : ");
                logMessage.Append(ds2.Offset.ToString());
                logMessage.Append("  extent : ");
                logMessage.Append(ds2.Extent.ToString());
            }
            logger.LogDebugMessage(logMessage.ToString());

            if ((ds1 == null) || (ds2 == null))
            {
                logger.LogDebugMessage("One or both disk segments is null");
                return false;
            }

            // The owning disks are compared through SameDisk, which in turn compares their
            // machines. One segment comparison can therefore produce disk and machine log lines
            // nested inside its own.
            if (!SameDisk(ds1.Disk, ds2.Disk))
            {
                logger.LogDebugMessage("Disks for the disk segments do not match");
                return false;
            }
            if (ds1.Offset != ds2.Offset)
            {
                logger.LogDebugMessage("Offsets do not match");
                return false;
            }
            // Offset and extent must both be equal. For example, two segments at offset 1048576 on
            // the same disk, with extents 104857600 and 209715200, pass the offset test and fail
            // here.
            if (ds1.Extent != ds2.Extent)
            {
                logger.LogDebugMessage("Extents do not match");
                return false;
            }

            // Reached only when the disks, the offset and the extent all agree.
            logger.LogDebugMessage("Disk segments compare as equal");
            return true;
        }

        /// <summary>
        /// Determines whether two partitions are both equivalent.
        /// </summary>
        /// <remarks>
        /// Partitions are deemed equivalent if they have the
        /// same disk segment and number.
        /// </remarks>
        /// <param name="p1">The first partition to compare.</param>
        /// <param name="p2">The second partition to compare.</param>
        /// <returns>
        /// True if the two partitions are both the same.<br />
        /// False if the two partitions are not the same, or if either
        /// partition is null.
        /// </returns>
        public static bool SamePartition(IPartition p1, IPartition p2)
        {
            // Partition comparison follows the same pattern, describing each side by its partition
            // number only.
            VLLogger logger = VLLogger.CreateLoggerInstance("TelriRoRecovery");
            logger.LogDebugMessage("Comparing two partitions");

            StringBuilder logMessage = new StringBuilder();
            logMessage.Clear();
            logMessage.Append("Partition 1 - ");
            if (p1 == null)
            {
                logMessage.Append("(null)");
            }
            else
            {
                logMessage.Append(" Number : ");
                logMessage.Append(p1.Number.ToString());
            }
            logger.LogDebugMessage(logMessage.ToString());

            logMessage.Clear();
            logMessage.Append("Partition 2 - ");
            if (p2 == null)
            {
                logMessage.Append("(null)");
            }
            else
            {
                logMessage.Append(" Number : ");
                logMessage.Append(p2.Number.ToString());
            }
            logger.LogDebugMessage(logMessage.ToString());

            if ((p1 == null) || (p2 == null))
            {
                logger.LogDebugMessage("One or both partitions is null");
                return false;
            }

            // The disk segment test runs before the number test and pulls in SameDiskSegment,
            // SameDisk and SameMachine. Two partitions therefore match only if their segments have
            // equal offset and extent, their disks have equal number and size, and their machines
            // have equal names.
            if (!SameDiskSegment(p1.DiskSegment, p2.DiskSegment))
            {
                logger.LogDebugMessage("Disk segments for the partitions do not match");
                return false;
            }
            // Take partition 2 and partition 3, both on disk 0 of a machine named A and both with
            // a segment at offset 1048576 and extent 524288000. They pass every chained test and
            // fail only here.
            if (p1.Number != p2.Number)
            {
                logger.LogDebugMessage("Partition numbers do not match");
                return false;
            }

            // Reached only when the whole chain from segment to machine agrees and the partition
            // numbers are equal.
            logger.LogDebugMessage("Partitions compare as equal");
            return true;
        }

        #region Diagnostics : logging and dumping

        /// <summary>
        /// Writes the machine name and firmware, then each volume, then each disk, all at the
        /// caller's level. The argument must be non-null and a concrete Machine, because the result
        /// of the as-cast is used without a null test.
        /// </summary>
        public static void LogMachine(IMachine machine, LogLevel logLevel)
        {
            // These diagnostics use the default logger, not the TelriRoRecovery one, and log at
            // the caller's level rather than at debug.
            VLLogger logger = VLLogger.CreateLoggerInstance();

            logger.LogMessage("MACHINE", logLevel);
            logger.LogMessage("Name : " + machine.Name, logLevel);
            Machine m = machine as Machine;
            // Firmware values other than BIOS and UEFI fall to the default branch and are logged
            // as Unknown.
            switch (m.Firmware)
            {
                case Firmware.BIOS:
                    logger.LogMessage("Firmware : BIOS", logLevel);
                    break;
                case Firmware.UEFI:
                    logger.LogMessage("Firmware : UEFI", logLevel);
                    break;
                default:
                    logger.LogMessage("Firmware : Unknown", logLevel);
                    break;
            }
            // Volumes are written before disks. Each volume lists its partitions only by disk
            // number and partition number. The full partition detail appears later under the disk
            // that holds it, through LogDisk, LogDiskSegment and LogPartition.
            foreach (IVolume v in m.GetVolumes())
            {
                LogVolume(v, logLevel);
            }
            foreach (IDisk d in m.GetAllDisks())
            {
                Disk disk = d as Disk;
                LogDisk(disk, logLevel);
            }
        }

        /// <summary>
        /// Writes the disk's number, size, path, partition style and both identifiers, then each
        /// segment through LogDiskSegment, which reaches the partition. The GPT id and the MBR
        /// signature are both written whatever the partition style is.
        /// </summary>
        public static void LogDisk(IDisk d, LogLevel logLevel)
        {
            VLLogger logger = VLLogger.CreateLoggerInstance();
            logger.LogMessage("DISK", logLevel);
            logger.LogMessage("Number : " + d.Number.ToString(), logLevel);
            logger.LogMessage("Size : " + d.Size.ToString(), logLevel);
            logger.LogMessage("Win32 path : " + d.Win32Path, logLevel);
            string partitionScheme;
            // The style is turned into a label first so the message is written once. Values other
            // than GPT, MBR and RAW show as "Unknown..".
            switch (d.PartitionStyle)
            {
                case PartitionStyle.GPT:
                    partitionScheme = "GPT";
                    break;
                case PartitionStyle.MBR:
                    partitionScheme = "MBR";
                    break;
                case PartitionStyle.RAW:
                    partitionScheme = "RAW";
                    break;
                default:
                    partitionScheme = "Unknown..";
                    break;
            }
            logger.LogMessage("Partition style : " + partitionScheme, logLevel);
            logger.LogMessage("MBR signature : " + d.MBRDiskSignature.ToString(), logLevel);
            logger.LogMessage("GPT disk id : " + d.GPTDiskId.ToString(), logLevel);
            // Segments are written in the order GetDiskSegments returns them, each one followed by
            // its partition if it has one.
            foreach (IDiskSegment dsn in d.GetDiskSegments())
            {
                LogDiskSegment(dsn, logLevel);
            }
        }

        /// <summary>
        /// Writes the partition number and NT device, then the style-specific fields, then the
        /// owning volume's name, path and serial number. The NT device and the volume are tested
        /// for null; the partition itself is not.
        /// </summary>
        public static void LogPartition(IPartition p, LogLevel logLevel)
        {
            VLLogger logger = VLLogger.CreateLoggerInstance();
            logger.LogMessage("PARTITION", logLevel);
            logger.LogMessage("Number : " + p.Number.ToString(), logLevel);
            if (p.NTDevice == null)
            {
                logger.LogMessage("NT Device : (null)", logLevel);        
            }
            else
            {
                logger.LogMessage("NT Device : " + p.NTDevice.Name, logLevel);
            }
            // Both as-casts are tried, and the GPT branch is taken first. A partition object that
            // implements both interfaces is shown only with its GPT fields, and one that
            // implements neither gets no style line at all.
            IPartitionGPT gpt = p as IPartitionGPT;
            IPartitionMBR mbr = p as IPartitionMBR;
            if (gpt != null)
            {
                logger.LogMessage("Partition style : GPT", logLevel);
                logger.LogMessage("Partition name : " + gpt.GPTPartitionName, logLevel);
                logger.LogMessage("Partition id : " + gpt.GPTPartitionId.ToString(), logLevel);
                logger.LogMessage("Partition type : " + gpt.GPTPartitionType.ToString(), logLevel);
                logger.LogMessage("Attributes...", logLevel);
                // Each of the five GPT attribute flags is written as TRUE or FALSE through
                // IsAttributeSet with its constant. The fixed order is hidden, no drive letter,
                // read only, required, shadow copy.
                if (gpt.IsAttributeSet(PartitionGPTConstants.GPTPartitionAttributeHidden))
                {
                    logger.LogMessage("Hidden : TRUE", logLevel);
                }
                else
                {
                    logger.LogMessage("Hidden : FALSE", logLevel);
                }
                if (gpt.IsAttributeSet(PartitionGPTConstants.GPTPartitionAttributeNoDriveLetter))
                {
                    logger.LogMessage("No drive letter : TRUE", logLevel);
                }
                else
                {
                    logger.LogMessage("No drive letter : FALSE", logLevel);
                }
                if (gpt.IsAttributeSet(PartitionGPTConstants.GPTPartitionAttributeReadOnly))
                {
                    logger.LogMessage("Read only : TRUE", logLevel);
                }
                else
                {
                    logger.LogMessage("Read only : FALSE", logLevel);
                }
                if (gpt.IsAttributeSet(PartitionGPTConstants.GPTPartitionAttributeRequired))
                {
                    logger.LogMessage("Required : TRUE", logLevel);
                }
                else
                {
                    logger.LogMessage("Required : FALSE", logLevel);
                }
                if (gpt.IsAttributeSet(PartitionGPTConstants.GPTPartitionAttributeShadowCopy))
                {
                    logger.LogMessage("Shadow copy : TRUE", logLevel);
                }
                else
                {
                    logger.LogMessage("Shadow copy : FALSE", logLevel);
                }
            }
            else if (mbr != null)
            {
                logger.LogMessage("Partition style : MBR", logLevel);
                logger.LogMessage("Partition type : {0:X}", mbr.MBRPartitionType, logLevel);
                // Boot status is the only MBR flag shown; MBR partitions get no attribute list
                // like the GPT branch.
                if (mbr.IsBootPartition)
                {
                    logger.LogMessage("Is boot : TRUE", logLevel);
                }
                else
                {
                    logger.LogMessage("Is boot : FALSE", logLevel);
                }
            }

            // The volume block is written only when the partition belongs to a volume. Its
            // partitions are not listed again here, so the output does not loop back through the
            // volume's partitions.
            if (p.Volume == null)
            {
                logger.LogMessage("Volume : (null)", logLevel);
            }
            else
            {
                logger.LogMessage("Volume...", logLevel);
                logger.LogMessage("Name : " + p.Volume.Name, logLevel);
                logger.LogMessage("Win32 path : " + p.Volume.Win32Path, logLevel);
                logger.LogMessage("Serial number : " + p.Volume.SerialNumber.ToString(), logLevel);
            }
        }

        /// <summary>
        /// Writes the segment's offset and extent, then its partition in full through LogPartition.
        /// A segment that holds no partition gets a null marker instead.
        /// </summary>
        public static void LogDiskSegment(IDiskSegment ds, LogLevel logLevel)
        {
            VLLogger logger = VLLogger.CreateLoggerInstance();
            logger.LogMessage("DISK SEGMENT", logLevel);
            logger.LogMessage("Offset : " + ds.Offset.ToString(), logLevel);
            logger.LogMessage("Extent : " + ds.Extent.ToString(), logLevel);

            if (ds.Partition == null)
            {
                logger.LogMessage("Partition : (null)", logLevel);
            }
            else
            {
                logger.LogMessage("Partition...", logLevel);
                LogPartition(ds.Partition, logLevel);
            }
        }

        /// <summary>
        /// Writes the volume's identifiers, NT device, drive letter, image volume, partitions,
        /// mount points and BCD applications, in that order. The collections from GetPartitions,
        /// GetMountPoints and GetBCDApplications are enumerated without null tests.
        /// </summary>
        public static void LogVolume(IVolume v, LogLevel logLevel)
        {
            VLLogger logger = VLLogger.CreateLoggerInstance();
            logger.LogMessage("VOLUME", logLevel);
            logger.LogMessage("Win32 path : " + v.Win32Path, logLevel);
            logger.LogMessage("Serial number : " + v.SerialNumber.ToString(), logLevel);
            logger.LogMessage("Name : " + v.Name, logLevel);
            logger.LogMessage("File system : " + v.FileSystem, logLevel);
            if (v.NTDevice == null)
            {
                logger.LogMessage("NT device : (null)", logLevel);
            }
            else
            {
                logger.LogMessage("NT device : " + v.NTDevice.Name, logLevel);
            }
            logger.LogMessage("Drive letter : " + v.DriveLetter, logLevel);
            // The image volume section is optional. The image file path is written only when the
            // file object exists and its path is non-empty, so a missing path leaves no line
            // rather than an empty one.
            if (v.ImageVolume != null)
            {
                logger.LogMessage("Image volume....", logLevel);
                logger.LogMessage("Drive letter : " + v.ImageVolume.DriveLetter, logLevel);
                logger.LogMessage("Volume label :" + v.ImageVolume.Label, logLevel);
                if ((v.ImageVolume.ImageFile != null) &&
                    (!string.IsNullOrEmpty(v.ImageVolume.ImageFile.Path)))
                {
                    logger.LogMessage("Image file path : " + v.ImageVolume.ImageFile.Path, logLevel);
                }
            }
            else
            {
                logger.LogMessage("Image volume : (null)", logLevel);
            }
            logger.LogMessage("Partitions....", logLevel);
            foreach (IPartition p in v.GetPartitions())
            {
                // Each partition is identified by its disk number and partition number, read
                // through DiskSegment and Disk. Every partition listed must therefore have a
                // segment and a disk.
                logger.LogMessage("Disk number      : " + p.DiskSegment.Disk.Number.ToString(), logLevel);
                logger.LogMessage("Partition number : " + p.Number.ToString(), logLevel);
            }
            logger.LogMessage("Mount points....", logLevel);
            foreach (string mp in v.GetMountPoints())
            {
                // Mount points are written as plain strings, one per line, with no label of their
                // own.
                logger.LogMessage(mp, logLevel);
            }
            logger.LogMessage("BCD applications...", logLevel);
            foreach (IBCDApplication a in v.GetBCDApplications())
            {
                // Each application is narrowed to BCDApplication to read ApplicationType,
                // FriendlyName, Id and Alias. Any application type not listed in the switch is
                // written as None / unknown.
                BCDApplication app = a as BCDApplication;
                switch (app.ApplicationType)
                {
                    case BCDApplicationType.BootManager:
                        logger.LogMessage("Application type : Boot manager", logLevel);
                        break;
                    case BCDApplicationType.BootSector:
                        logger.LogMessage("Application Type : Boot sector", logLevel);
                        break;
                    case BCDApplicationType.FirmwareBootManager:
                        logger.LogMessage("Application Type : Firmware boot manager", logLevel);
                        break;
                    case BCDApplicationType.MemoryDiagnostics:
                        logger.LogMessage("Application Type : Memory diagnostics", logLevel);
                        break;
                    case BCDApplicationType.NtLoader:
                        logger.LogMessage("Application Type : NT loader", logLevel);
                        break;
                    case BCDApplicationType.OSLoader:
                        logger.LogMessage("Application Type : OS loader", logLevel);
                        break;
                    case BCDApplicationType.Resume:
                        logger.LogMessage("Application Type : Resume from hibernation", logLevel);
                        break;
                    case BCDApplicationType.SetupLoader:
                        logger.LogMessage("Application Type : Setup loader", logLevel);
                        break;
                    case BCDApplicationType.Startup:
                        logger.LogMessage("Application Type : Startup", logLevel);
                        break;
                    default:
                        logger.LogMessage("Application Type : None / unknown", logLevel);
                        break;
                }
                logger.LogMessage("Friendly name : " + app.FriendlyName, logLevel);
                // The application id is written in the braced "B" Guid format, the same format the
                // comparison logs use.
                logger.LogMessage("Id : " + app.Id.ToString("B"), logLevel);
                logger.LogMessage("Alias : " + app.Alias, logLevel);
            }
        }

        /// <summary>
        /// Console counterpart of LogMachine. It makes the same walk from machine to volumes and
        /// disks, writing to standard output with headings for the volume and disk groups.
        /// </summary>
        public static void DumpMachine(IMachine machine)
        {
            Console.WriteLine("MACHINE");
            Console.WriteLine("Name : " + machine.Name);
            Machine m = machine as Machine;
            switch (m.Firmware)
            {
                case Firmware.BIOS:
                    Console.WriteLine("Firmware : BIOS");
                    break;
                case Firmware.UEFI:
                    Console.WriteLine("Firmware : UEFI");
                    break;
                default:
                    Console.WriteLine("Firmware : Unknown");
                    break;
            }
            // Writing string.Empty outputs an empty line. These empty lines separate each volume
            // block and each disk block.
            Console.WriteLine(string.Empty);
            Console.WriteLine("Volumes.......");
            foreach (IVolume v in m.GetVolumes())
            {
                Console.WriteLine(string.Empty);
                DumpVolume(v);
            }
            Console.WriteLine(string.Empty);
            Console.WriteLine("Disks.......");
            foreach (IDisk d in m.GetAllDisks())
            {
                Disk disk = d as Disk;
                Console.WriteLine(string.Empty);
                DumpDisk(disk);
            }
        }

        /// <summary>
        /// Console counterpart of LogDisk, adding an empty line before each segment.
        /// </summary>
        public static void DumpDisk(IDisk d)
        {
            Console.WriteLine("DISK");
            Console.WriteLine("Number : " + d.Number.ToString());
            Console.WriteLine("Size : " + d.Size.ToString());
            Console.WriteLine("Win32 path : " + d.Win32Path);
            string partitionScheme;
            switch (d.PartitionStyle)
            {
                case PartitionStyle.GPT:
                    partitionScheme = "GPT";
                    break;
                case PartitionStyle.MBR:
                    partitionScheme = "MBR";
                    break;
                case PartitionStyle.RAW:
                    partitionScheme = "RAW";
                    break;
                default:
                    partitionScheme = "Unknown..";
                    break;
            }
            Console.WriteLine("Partition style : " + partitionScheme);
            Console.WriteLine("MBR signature : " + d.MBRDiskSignature.ToString());
            Console.WriteLine("GPT disk id : " + d.GPTDiskId.ToString());
            foreach (IDiskSegment dsn in d.GetDiskSegments())
            {
                Console.WriteLine(string.Empty);
                DumpDiskSegment(dsn);
            }
        }

        /// <summary>
        /// Console counterpart of LogPartition, with the same GPT-first choice of style and the
        /// same attribute order.
        /// </summary>
        public static void DumpPartition(IPartition p)
        {
            Console.WriteLine("PARTITION");
            Console.WriteLine("Number : " + p.Number.ToString());
            if (p.NTDevice == null)
            {
                Console.WriteLine("NT Device : (null)");
            }
            else
            {
                Console.WriteLine("NT Device : " + p.NTDevice.Name);
            }
            IPartitionGPT gpt = p as IPartitionGPT;
            IPartitionMBR mbr = p as IPartitionMBR;
            if (gpt != null)
            {
                Console.WriteLine("Partition style : GPT");
                Console.WriteLine("Partition name : " + gpt.GPTPartitionName);
                Console.WriteLine("Partition id : " + gpt.GPTPartitionId.ToString());
                Console.WriteLine("Partition type : " + gpt.GPTPartitionType.ToString());
                Console.WriteLine("Attributes...");
                if (gpt.IsAttributeSet(PartitionGPTConstants.GPTPartitionAttributeHidden) == true)
                {
                    Console.WriteLine("Hidden : TRUE");
                }
                else
                {
                    Console.WriteLine("Hidden : FALSE");
                }
                if (gpt.IsAttributeSet(PartitionGPTConstants.GPTPartitionAttributeNoDriveLetter) == true)
                {
                    Console.WriteLine("No drive letter : TRUE");
                }
                else
                {
                    Console.WriteLine("No drive letter : FALSE");
                }
                if (gpt.IsAttributeSet(PartitionGPTConstants.GPTPartitionAttributeReadOnly) == true)
                {
                    Console.WriteLine("Read only : TRUE");
                }
                else
                {
                    Console.WriteLine("Read only : FALSE");
                }
                if (gpt.IsAttributeSet(PartitionGPTConstants.GPTPartitionAttributeRequired) == true)
                {
                    Console.WriteLine("Required : TRUE");
                }
                else
                {
                    Console.WriteLine("Required : FALSE");
                }
                if (gpt.IsAttributeSet(PartitionGPTConstants.GPTPartitionAttributeShadowCopy) == true)
                {
                    Console.WriteLine("Shadow copy : TRUE");
                }
                else
                {
                    Console.WriteLine("Shadow copy : FALSE");
                }
            }
            else if (mbr != null)
            {
                Console.WriteLine("Partition style : MBR");
                // The {0:X} composite format writes the MBR partition type in uppercase
                // hexadecimal rather than decimal.
                Console.WriteLine("Partition type : {0:X}", mbr.MBRPartitionType);
                if (mbr.IsBootPartition)
                {
                    Console.WriteLine("Is boot : TRUE");
                }
                else
                {
                    Console.WriteLine("Is boot : FALSE");
                }
            }

            if (p.Volume == null)
            {
                Console.WriteLine("Volume : (null)");
            }
            else
            {
                Console.WriteLine("Volume...");
                Console.WriteLine("Name : " + p.Volume.Name);
                Console.WriteLine("Win32 path : " + p.Volume.Win32Path);
                Console.WriteLine("Serial number : " + p.Volume.SerialNumber.ToString());
            }
        }

        /// <summary>
        /// Console counterpart of LogDiskSegment, printing the partition in full through
        /// DumpPartition.
        /// </summary>
        public static void DumpDiskSegment(IDiskSegment ds)
        {
            Console.WriteLine("DISK SEGMENT");
            Console.WriteLine("Offset : " + ds.Offset.ToString());
            Console.WriteLine("Extent : " + ds.Extent.ToString());

            if (ds.Partition == null)
            {
                Console.WriteLine("Partition : (null)");
            }
            else
            {
                Console.WriteLine("Partition...");
                DumpPartition(ds.Partition);
            }
        }

        /// <summary>
        /// Console counterpart of LogVolume. It prints no image volume section, so the two outputs
        /// for the same volume can differ.
        /// </summary>
        public static void DumpVolume(IVolume v)
        {
            Console.WriteLine("VOLUME");
            Console.WriteLine("Win32 path : " + v.Win32Path);
            Console.WriteLine("Serial number : " + v.SerialNumber.ToString());
            Console.WriteLine("Name : " + v.Name);
            Console.WriteLine("File system : " + v.FileSystem);
            if (v.NTDevice == null)
            {
                Console.WriteLine("NT device : (null)");
            }
            else
            {
                Console.WriteLine("NT device : " + v.NTDevice.Name);
            }
            Console.WriteLine("Drive letter : " + v.DriveLetter);
            Console.WriteLine("Partitions....");
            foreach (IPartition p in v.GetPartitions())
            {
                Console.WriteLine("Disk number      : " + p.DiskSegment.Disk.Number.ToString());
                Console.WriteLine("Partition number : " + p.Number.ToString());
            }
            Console.WriteLine("Mount points....");
            foreach (string mp in v.GetMountPoints())
            {
                Console.WriteLine(mp);
            }
            Console.WriteLine("BCD applications...");
            foreach (IBCDApplication a in v.GetBCDApplications())
            {
                BCDApplication app = a as BCDApplication;
                // Console.Write leaves the line open, so the switch below completes it with the
                // type label on the same line.
                Console.Write("Application type : ");
                switch (app.ApplicationType)
                {
                    case BCDApplicationType.BootManager:
                        Console.WriteLine("Boot manager");
                        break;
                    case BCDApplicationType.BootSector:
                        Console.WriteLine("Boot sector");
                        break;
                    case BCDApplicationType.FirmwareBootManager:
                        Console.WriteLine("Firmware boot manager");
                        break;
                    case BCDApplicationType.MemoryDiagnostics:
                        Console.WriteLine("Memory diagnostics");
                        break;
                    case BCDApplicationType.NtLoader:
                        Console.WriteLine("NT loader");
                        break;
                    case BCDApplicationType.OSLoader:
                        Console.WriteLine("OS loader");
                        break;
                    case BCDApplicationType.Resume:
                        Console.WriteLine("Resume from hibernation");
                        break;
                    case BCDApplicationType.SetupLoader:
                        Console.WriteLine("Setup loader");
                        break;
                    case BCDApplicationType.Startup:
                        Console.WriteLine("Startup");
                        break;
                    default:
                        Console.WriteLine("None / unknown");
                        break;
                }
                Console.WriteLine("Friendly name : " + app.FriendlyName);
                Console.WriteLine("Id : " + app.Id.ToString("B"));
                Console.WriteLine("Alias : " + app.Alias);
            }
        }
        #endregion

        #region Misc. helper methods

        /// <summary>
        /// Searches a machine for a disk that corresponds to a disk in
        /// a different machine, and returns the equivalent disk in the
        /// given machine.
        /// </summary>
        /// <remarks>
        /// Equivalence is determined by comparing disk Win32 paths,
        /// disk numbers, and disk sizes.
        /// </remarks>
        /// <param name="d">The disk to find an equivalent for in the given machine.</param>
        /// <param name="machine">The machine to find an equivalent disk in.</param>
        /// <returns>
        /// The equivalent disk in the given machine.<br />
        /// Or null if there is no equivalent disk.
        /// </returns>
        public static IDisk FindEquivalentDiskIn(IDisk d, IMachine machine)
        {
            // The whole search runs inside the try, so a failure anywhere, including one from a
            // missing or wrongly typed machine or disk, is reported through the catch blocks
            // below.
            try
            {
                // The machine must be a concrete Machine and d must be non-null. Otherwise a
                // member access throws a NullReferenceException, which the general catch wraps.
                Machine m = machine as Machine;
                VLLogger logger = VLLogger.CreateLoggerInstance("TelriRoRecovery");
                logger.LogDebugMessage("Looking for an equivalent disk");
                StringBuilder logMessage = new StringBuilder();

                logMessage.Clear();
                logMessage.Append("Original disk - path : ");
                if (string.IsNullOrEmpty(d.Win32Path))
                {
                    logMessage.Append("(null or empty)");
                }
                else
                {
                    logMessage.Append(d.Win32Path);
                }
                logMessage.Append("  number : ");
                logMessage.Append(d.Number.ToString());
                logMessage.Append("  size : ");
                logMessage.Append(d.Size.ToString());
                logger.LogDebugMessage(logMessage.ToString());

                // Disks are tried in the order GetAllDisks yields them, and the first hit wins.
                // Each disk is logged before it is tested, so the log shows every disk inspected
                // up to the match.
                foreach (IDisk dasd in m.GetAllDisks())
                {
                    Disk md = dasd as Disk;
                    logMessage.Clear();
                    logMessage.Append("Compare to disk - path : ");
                    if (string.IsNullOrEmpty(md.Win32Path))
                    {
                        logMessage.Append("(null or empty)");
                    }
                    else
                    {
                        logMessage.Append(md.Win32Path);
                    }
                    logMessage.Append("  number : ");
                    logMessage.Append(md.Number.ToString());
                    logMessage.Append("  size : ");
                    logMessage.Append(md.Size.ToString());
                    logger.LogDebugMessage(logMessage.ToString());

                    // The same instance counts as a match before any value test, so a disk already
                    // in the target machine is returned as itself.
                    if (object.ReferenceEquals(d, md))
                    {
                        logger.LogDebugMessage("Match : same instance");
                        return d;
                    }
                    // Three values must agree, and path equality is ordinal, with two null paths
                    // comparing equal. For example, a source disk with number 1 and size
                    // 1000204886016 matches a target disk with the same path, number and size even
                    // if their MBR signatures or GPT ids differ.
                    if ((d.Win32Path == md.Win32Path) && (d.Number == md.Number) && (d.Size == md.Size))
                    {
                        logger.LogDebugMessage("Match : same values");
                        return md;
                    }
                }
                // Leaving the loop without a match, including when the machine has no disks, gives
                // null rather than an exception.
                logger.LogDebugMessage("No match found");
                return null;
            }
            catch (TelriRoException)
            {
                // TelriRoException and its subtypes are rethrown unchanged with a bare throw,
                // which keeps their stack trace and avoids wrapping them a second time.
                throw;
            }
            catch (Exception e)
            {
                // Any other exception is wrapped in UnexpectedExceptionCaughtException, together
                // with a context message and the caught exception.
                throw new UnexpectedExceptionCaughtException("Looking for a disk in the tasks workspace.", e);
            }
        }

        /// <summary>
        /// Searches a machine for a disk that matches a disk in a different
        /// machine, and returns the equivalent disk in the given machine.
        /// </summary>
        /// <remarks>
        /// This is a more robust implementation of matching disks between
        /// two machines.
        /// </remarks>
        /// <param name="d">The disk to find an match for in the given machine.</param>
        /// <param name="machine">The machine to find a matching disk in.</param>
        /// <returns>
        /// The matching disk in the given machine.<br />
        /// Or null if there is no matching disk.
        /// </returns>
        public static IDisk FindMatchingDiskIn(IDisk d, IMachine machine)
        {
            // The same search shape as FindEquivalentDiskIn, with a stricter value test below.
            try
            {
                Machine m = machine as Machine;
                VLLogger logger = VLLogger.CreateLoggerInstance("TelriRoRecovery");
                logger.LogDebugMessage("Looking for a matching disk");
                StringBuilder logMessage = new StringBuilder();

                logMessage.Clear();
                logMessage.Append("Original disk - path : ");
                if (string.IsNullOrEmpty(d.Win32Path))
                {
                    logMessage.Append("(null or empty)");
                }
                else
                {
                    logMessage.Append(d.Win32Path);
                }
                logMessage.Append("  number : ");
                logMessage.Append(d.Number.ToString());
                logMessage.Append("  size : ");
                logMessage.Append(d.Size.ToString());
                logMessage.Append("  partition style : ");
                // The partition style is written as a label. Anything other than GPT, MBR and RAW
                // is shown as "(unknown)".
                if (d.PartitionStyle == PartitionStyle.GPT)
                    logMessage.Append("GPT");
                else if (d.PartitionStyle == PartitionStyle.MBR)
                    logMessage.Append("MBR");
                else if (d.PartitionStyle == PartitionStyle.RAW)
                    logMessage.Append("RAW");
                else
                    logMessage.Append("(unknown)");
                logMessage.Append("  GPT disk id : ");
                if (d.GPTDiskId == Guid.Empty)
                {
                    logMessage.Append("(empty)");
                }
                else
                {
                    logMessage.Append(d.GPTDiskId.ToString("B"));
                }
                logMessage.Append("  MBD disk signature : ");
                logMessage.Append(d.MBRDiskSignature.ToString());
                logger.LogDebugMessage(logMessage.ToString());

                // Each candidate is logged with all six fields compared below, so a mismatch can
                // be traced in the log to the field that differs.
                foreach (IDisk dasd in m.GetAllDisks())
                {
                    Disk md = dasd as Disk;
                    logMessage.Clear();
                    logMessage.Append("Disk to compare - path : ");
                    if (string.IsNullOrEmpty(md.Win32Path))
                    {
                        logMessage.Append("(null or empty)");
                    }
                    else
                    {
                        logMessage.Append(md.Win32Path);
                    }
                    logMessage.Append("  number : ");
                    logMessage.Append(md.Number.ToString());
                    logMessage.Append("  size : ");
                    logMessage.Append(md.Size.ToString());
                    logMessage.Append("  partition style : ");
                    if (md.PartitionStyle == PartitionStyle.GPT)
                        logMessage.Append("GPT");
                    else if (md.PartitionStyle == PartitionStyle.MBR)
                        logMessage.Append("MBR");
                    else if (md.PartitionStyle == PartitionStyle.RAW)
                        logMessage.Append("RAW");
                    else
                        logMessage.Append("(unknown)");
                    logMessage.Append("  GPT disk id : ");
                    if (md.GPTDiskId == Guid.Empty)
                    {
                        logMessage.Append("(empty)");
                    }
                    else
                    {
                        logMessage.Append(md.GPTDiskId.ToString("B"));
                    }
                    logMessage.Append("  MBR disk signature : ");
                    logMessage.Append(md.MBRDiskSignature.ToString());
                    logger.LogDebugMessage(logMessage.ToString());

                    if (object.ReferenceEquals(d, md))
                    {
                        logger.LogDebugMessage("Match - same instance");
                        return d;
                    }
                    // All six values must agree: path, number, partition style, GPT id, MBR
                    // signature and size. Two disks with equal path, number and size but different
                    // MBR signatures match in FindEquivalentDiskIn and not here. The tests
                    // short-circuit left to right.
                    if ((d.Win32Path == md.Win32Path) &&
                        (d.Number == md.Number) &&
                        (d.PartitionStyle == md.PartitionStyle) &&
                        (d.GPTDiskId == md.GPTDiskId) &&
                        (d.MBRDiskSignature == md.MBRDiskSignature) &&
                        (d.Size == md.Size))
                    {
                        logger.LogDebugMessage("Match - same values");
                        return md;
                    }
                }
                logger.LogDebugMessage("No match found");
                return null;
            }
            catch (TelriRoException)
            {
                throw;
            }
            catch (Exception e)
            {
                throw new UnexpectedExceptionCaughtException("Looking for a disk in the tasks workspace.", e);
            }
        }

        /// <summary>
        /// Searches a machine for a volume that matches a volume in
        /// a different machine, and returns the equivalent volume
        /// in the given machine.
        /// </summary>
        /// <param name="v">The volume to find an match for in the given machine.</param>
        /// <param name="m">The machine to find a matching volume in.</param>
        /// <returns>
        /// The matching volume in the given machine.<br />
        /// Or null if there is no matching volume.
        /// </returns>
        public static IVolume FindMatchingVolumeIn(IVolume v, IMachine m)
        {
            try
            {
                // result carries a match out of the loop when a test uses break. The Win32 path
                // test returns directly instead, with the same effect. If no test matches, result
                // stays null and is returned.
                IVolume result = null;
                VLLogger logger = VLLogger.CreateLoggerInstance("TelriRoRecovery");
                logger.LogDebugMessage("Looking for a matching volume");
                StringBuilder logMessage = new StringBuilder();

                logMessage.Clear();
                logMessage.Append("Original volume - Win32 path : ");
                // The original volume is described by Win32 path, internal id and NT device name,
                // the identifiers tested below. Each missing value has its own placeholder, so an
                // absent device and an empty device name can be told apart in the log.
                if (string.IsNullOrEmpty(v.Win32Path))
                {
                    logMessage.Append("(null or empty)");
                }
                else
                {
                    logMessage.Append(v.Win32Path);
                }
                logMessage.Append("  internal id : ");
                if (v.InternalId == Guid.Empty)
                {
                    logMessage.Append("(empty)");
                }
                else
                {
                    logMessage.Append(v.InternalId.ToString("B"));
                }
                logMessage.Append("  NT device : ");
                if (v.NTDevice == null)
                {
                    logMessage.Append("(null)");
                }
                else
                {
                    if (string.IsNullOrEmpty(v.NTDevice.Name))
                    {
                        logMessage.Append("(name is empty)");
                    }
                    else
                    {
                        logMessage.Append(v.NTDevice.Name);
                    }
                }
                logger.LogDebugMessage(logMessage.ToString());

                // Candidates are tested in GetVolumes order, and the first that passes any test
                // wins. For each candidate the tests run in this order: same instance, Win32 path,
                // non-empty internal id, NT device name, then partition membership.
                foreach (IVolume mv in m.GetVolumes())
                {
                    logMessage.Clear();
                    logMessage.Append("Volume to compare - Win32 path : ");
                    if (string.IsNullOrEmpty(mv.Win32Path))
                    {
                        logMessage.Append("(null or empty)");
                    }
                    else
                    {
                        logMessage.Append(mv.Win32Path);
                    }
                    // Candidate lines use the same placeholders as the original's line, so the two
                    // descriptions can be read side by side in the log.
                    logMessage.Append("  internal id : ");
                    if (mv.InternalId == Guid.Empty)
                    {
                        logMessage.Append("(empty)");
                    }
                    else
                    {
                        logMessage.Append(mv.InternalId.ToString("B"));
                    }
                    logMessage.Append("  NT device : ");
                    if (mv.NTDevice == null)
                    {
                        logMessage.Append("(null)");
                    }
                    else
                    {
                        if (string.IsNullOrEmpty(mv.NTDevice.Name))
                        {
                            logMessage.Append("(name is empty)");
                        }
                        else
                        {
                            logMessage.Append(mv.NTDevice.Name);
                        }
                    }
                    logger.LogDebugMessage(logMessage.ToString());

                    // The same instance is a match, and the original volume itself becomes the
                    // result.
                    if (object.ReferenceEquals(v, mv))
                    {
                        logger.LogDebugMessage("Match - same volume instance");
                        result = v;
                        break;
                    }
                    // A path match alone is enough. Path equality is ordinal, and two volumes
                    // whose paths are both null also pass here, before any id is looked at.
                    if (v.Win32Path == mv.Win32Path)
                    {
                        logger.LogDebugMessage("Match - same Win32 path");
                        return mv;
                    }
                    // An empty internal id is not used for matching here, so a volume with no
                    // internal id goes on to the later tests.
                    if ((v.InternalId != Guid.Empty) && (v.InternalId == mv.InternalId))
                    {
                        logger.LogDebugMessage("Match - same internal id");
                        result = mv;
                        break;
                    }
                    // NT device names are compared only when both volumes have a device object.
                    // Two devices whose names are both null compare as equal.
                    if ((v.NTDevice != null) && (mv.NTDevice != null))
                    {
                        if (v.NTDevice.Name == mv.NTDevice.Name)
                        {
                            logger.LogDebugMessage("Match - same NT device name");
                            result = mv;
                            break;
                        }
                    }

                    logger.LogDebugMessage("No match on identifiers - checking partitions");
                    // no match on the identifiers, check if the partition(s) are the same
                    // no point checking unless both volumes have partitions and have the same number of partitions
                    if (v.GetPartitions().Count() <= 0)
                    {
                        // A volume without partitions cannot match on this path, so a candidate
                        // that failed the identifier tests is passed over.
                        logger.LogDebugMessage("No match - original volume has no partitions, cannot match partitions");
                    }
                    else if (v.GetPartitions().Count() != mv.GetPartitions().Count())
                    {
                        logger.LogDebugMessage("No match - volumes contain different number of partitions");
                    }
                    else
                    {
                        // foundMatch starts true and is cleared at the first partition that cannot
                        // be placed. For example, with original partitions disk 0 #1 and disk 1 #1
                        // and a two-partition candidate, each original partition must map to one
                        // of the candidate's two instances.
                        bool foundMatch = true;
                        foreach (IPartition p in v.GetPartitions())
                        {
                            // Each partition is located in the whole target machine through
                            // FindMatchingPartitionIn. That call needs an equal disk number and,
                            // unless it finds the same instance, a SamePartition match that
                            // includes machine names. It is repeated for every candidate volume,
                            // and its log lines appear nested here.
                            IPartition matchedPartition = FindMatchingPartitionIn(p, m);
                            if (matchedPartition == null)
                            {
                                // A partition that cannot be found anywhere in the target machine
                                // rules out this candidate. The same partition is searched for
                                // again for every later candidate.
                                logger.LogDebugMessage("No match - volume partition does not exist in target machine");
                                foundMatch = false;
                                break;
                            }
                            IPartition comparePartition = null;
                            // now loop through the volume we're comparing to and see if the matched partition is in there
                            foreach (IPartition mp in mv.GetPartitions())
                            {
                                // Membership is tested by reference, so the candidate must hold
                                // the exact instance FindMatchingPartitionIn returned. A partition
                                // with equal values but a different object does not count.
                                if (object.ReferenceEquals(matchedPartition, mp))
                                {
                                    comparePartition = mp;
                                    break;
                                }
                            }
                            if (comparePartition == null)
                            {
                                // the original volume partition exists within the target machine, but not in the
                                // volume we're comparing. Not a match.
                                logger.LogDebugMessage("No match - original volume partition not found in volume to compare");
                                foundMatch = false;
                                break;
                            }
                        }
                        // see if we've found a match
                        if (foundMatch)
                        {
                            logger.LogDebugMessage("Match - partitions match");
                            result = mv;
                            break;
                        }
                    }
                }
                // Reached when the loop breaks on a match or runs out of candidates. A machine
                // with no volumes gives null.
                return result;
            }
            catch (TelriRoException)
            {
                throw;
            }
            catch (Exception e)
            {
                throw new UnexpectedExceptionCaughtException("Looking for a volume in the tasks workspace.", e);
            }
        }

        /// <summary>
        /// Searches a machine for a partition that matches a partition in
        /// a different machine, and returns the equivalent partition
        /// in the given machine.
        /// </summary>
        /// <param name="p">The partition to find an match for in the given machine.</param>
        /// <param name="machine">The machine to find a matching partition in.</param>
        /// <returns>
        /// The matching partition in the given machine.<br />
        /// Or null if there is no matching partition.
        /// </returns>
        public static IPartition FindMatchingPartitionIn(IPartition p, IMachine machine)
        {
            try
            {
                // The machine must be a Machine, and p must have a segment and a disk, because
                // both are read for the first log line.
                Machine m = machine as Machine;
                VLLogger logger = VLLogger.CreateLoggerInstance("TelriRoRecovery");
                logger.LogDebugMessage("Looking for a matching partition");
                StringBuilder logMessage = new StringBuilder();

                logMessage.Clear();
                logMessage.Append("Original partition - disk number : ");
                logMessage.Append(p.DiskSegment.Disk.Number.ToString());
                logMessage.Append("  partition number : ");
                logMessage.Append(p.Number.ToString());
                logger.LogDebugMessage(logMessage.ToString());

                // Every disk of the target machine is logged as it is visited, including the disks
                // skipped for having the wrong number.
                foreach (IDisk dasd in m.GetAllDisks())
                {
                    Disk d = dasd as Disk;
                    logMessage.Clear();
                    logMessage.Append("Checking partitions on disk ");
                    logMessage.Append(d.Number.ToString());
                    logger.LogDebugMessage(logMessage.ToString());

                    // Only disks whose number equals the original partition's disk number are
                    // searched; the others are skipped. Disk size and the other fields are left to
                    // SamePartition below.
                    if (d.Number != p.DiskSegment.Disk.Number)
                    {
                        logger.LogDebugMessage("Not the disk for the original partition");
                        continue;
                    }

                    foreach (IPartition mp in d.GetPartitions())
                    {
                        logMessage.Clear();
                        logMessage.Append("Partition to compare - disk number : ");
                        logMessage.Append(mp.DiskSegment.Disk.Number.ToString());
                        logMessage.Append("  partition number : ");
                        logMessage.Append(mp.Number.ToString());
                        logger.LogDebugMessage(logMessage.ToString());

                        // A partition already in the target machine is returned as itself.
                        if (object.ReferenceEquals(p, mp))
                        {
                            logger.LogDebugMessage("Match - same partition instance");
                            return p;
                        }
                        // SamePartition requires an equal segment, disk and machine name as well
                        // as an equal partition number. A partition from a machine with a
                        // different name can therefore only be found through the instance test
                        // above.
                        if (SamePartition(p, mp))
                        {
                            logger.LogDebugMessage("Match - same values");
                            return mp;
                        }
                    }
                }
                // No disk with the right number, or no partition on it passing the tests, gives
                // null.
                logger.LogDebugMessage("No matching partition found");
                return null;
            }
            catch (TelriRoException)
            {
                throw;
            }
            catch (Exception e)
            {
                throw new UnexpectedExceptionCaughtException("Looking for a partition in the tasks workspace.", e);
            }
        }

        /// <summary>
        /// Finds the matching disk segment in the given machine based on a 
        /// disk segment in another machine.  The result is null if no match
        /// is found.
        /// </summary>
        /// <param name="ds">Disk segment on a source machine.</param>
        /// <param name="machine">Machine to search for matching disk segment.</param>
        /// <returns>Matching disk segment or null if not found.</returns>
        public static IDiskSegment FindMatchingDiskSegmentIn(IDiskSegment ds, IMachine machine)
        {
            try
            {
                // The same search shape as FindMatchingPartitionIn, over disk segments instead of
                // partitions. The machine must be a Machine, and ds must have a disk.
                Machine m = machine as Machine;
                VLLogger logger = VLLogger.CreateLoggerInstance("TelriRoRecovery");
                logger.LogDebugMessage("Looking for a matching disk segment");
                StringBuilder logMessage = new StringBuilder();

                logMessage.Clear();
                logMessage.Append("Original disk segment - disk number : ");
                logMessage.Append(ds.Disk.Number.ToString());
                logMessage.Append("  offset : ");
                logMessage.Append(ds.Offset.ToString());
                logMessage.Append("  extent : ");
                logMessage.Append(ds.Extent.ToString());
                logger.LogDebugMessage(logMessage.ToString());

                foreach (IDisk dasd in m.GetAllDisks())
                {
                    Disk d = dasd as Disk;
                    logMessage.Clear();
                    logMessage.Append("Checking segments on disk ");
                    logMessage.Append(d.Number.ToString());
                    logger.LogDebugMessage(logMessage.ToString());

                    // Only disks whose number equals the original segment's disk number are
                    // searched, as in the partition search.
                    if (d.Number != ds.Disk.Number)
                    {
                        logger.LogDebugMessage("Not the disk for the original partition");
                        continue;
                    }

                    // Candidates are the segments GetDiskSegments returns for a disk with the
                    // right number, tried in order, with the first hit returned.
                    foreach (IDiskSegment mds in d.GetDiskSegments())
                    {
                        logMessage.Clear();
                        logMessage.Append("Disk segment to compare - disk number : ");
                        logMessage.Append(mds.Disk.Number.ToString());
                        logMessage.Append("  offset : ");
                        logMessage.Append(mds.Offset.ToString());
                        logMessage.Append("  extent : ");
                        logMessage.Append(mds.Extent.ToString());
                        logger.LogDebugMessage(logMessage.ToString());

                        if (object.ReferenceEquals(ds, mds))
                        {
                            logger.LogDebugMessage("Match - same disk segment instance");
                            return ds;
                        }
                        // SameDiskSegment checks disk number, disk size and machine name through
                        // SameDisk, then offset and extent. A source segment at offset 1048576
                        // with extent 104857600 on disk 0 matches a target segment with those
                        // values on disk 0 only if the disks are also the same size and the
                        // machines have equal names.
                        if (SameDiskSegment(ds, mds))
                        {
                            logger.LogDebugMessage("Match - same values");
                            return mds;
                        }
                    }
                }
                // No matching disk segment found.
                logger.LogDebugMessage("No matching disk segment found");
                return null;
            }
            catch (TelriRoException)
            {
                throw;
            }
            catch (Exception e)
            {
                throw new UnexpectedExceptionCaughtException("Looking for a disk segment in the tasks workspace.", e);
            }
        }

        /// <summary>
        /// Searches a machine for a BCD store that matches a BCD store in
        /// a different machine, and returns the equivalent BCD store
        /// in the given machine.
        /// </summary>
        /// <remarks>
        /// Each machine only has one BCD store, so this method is basically
        /// a simple get for the given machine's BCD store.
        /// </remarks>
        /// <param name="store">The BCD store to find a match for in the given machine.</param>
        /// <param name="m">The machine to find a matching BCD store in.</param>
        /// <returns>
        /// The matching BCD store in the given machine.
        /// </returns>
        public static IBCDStore FindMatchingBCDStoreIn(IBCDStore store, IMachine m)
        {
            try
            {
                // The result is whatever the target machine's BCDStore property holds, including
                // null. Reading it inside the try means that a failure other than a
                // TelriRoException, such as a null machine, is wrapped as in the other searches.
                return m.BCDStore;
            }
            catch (TelriRoException)
            {
                throw;
            }
            catch (Exception e)
            {
                throw new UnexpectedExceptionCaughtException("Looking for the BCD store in the tasks workspace.", e);
            }
        }
        
        /// <summary>
        /// Searches a machine for an application that matches a BCD application in
        /// a different machine, and returns the equivalent BCD application
        /// in the given machine.
        /// </summary>
        /// <param name="application">The BCD application to find a match for in the given machine.</param>
        /// <param name="m">The machine to find a matching BCD application in.</param>
        /// <returns>
        /// The matching BCD applications in the given machine.<br />
        /// Or null if there is no matching BCD application.
        /// </returns>
        public static IBCDApplication FindMatchingBCDApplicationIn(IBCDApplication application, IMachine m)
        {
            try
            {
                // Applications are tried in the order the target store yields them. The first one
                // that is the same instance or passes BCDStoreUtility.SameBCDApplication is
                // returned. A null store or a null collection throws inside the try and is wrapped
                // below.
                foreach (IBCDApplication a in m.BCDStore.GetApplications())
                {
                    // The instance test comes first, so an application already in the target store
                    // is returned as itself without the value comparison.
                    if (object.ReferenceEquals(a, application))
                    {
                        return application;
                    }
                    else
                    {
                        if (BCDStoreUtility.SameBCDApplication(application, a))
                        {
                            return a;
                        }
                    }
                }
                // Reached when the store holds no application that matches, including an empty
                // store.
                return null;
            }
            catch (TelriRoException)
            {
                throw;
            }
            catch (Exception e)
            {
                throw new UnexpectedExceptionCaughtException("Looking for a BCD application in the tasks workspace.", e);
            }
        }
        #endregion
    }
}

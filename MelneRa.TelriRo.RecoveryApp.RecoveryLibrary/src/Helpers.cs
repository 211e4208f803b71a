/*
 * Turns the recovery task model into text for the user. Reason enums for refusal, confirmation and
 * commit failure become fixed sentences. MBR type bytes, GPT attribute values and GPT type GUIDs
 * become labels, and byte counts become sized strings. The two list builders take the not-allowed
 * or needs-confirmation tasks from a task, translate each reason through the matching mapper, and
 * keep each distinct string once in first-seen order. GetTaskString picks a branch by the task's
 * runtime type, formats one line from its properties, and for grouping tasks recurses into the
 * children so that their lines follow a header. All methods are static, no call order is needed,
 * and the only shared state is the logger field that GetTaskString writes to.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using MelneRa.Logger;
using MelneRa.TelriRo.RecoveryApp.PlatformModel;
using MelneRa.TelriRo.RecoveryApp.Tasks;

namespace MelneRa.TelriRo.RecoveryApp.RecoveryLibrary
{
    /// <summary>
    /// A catch-all class to return general UI helper text for different tasks, statuses, and reasons.
    /// Completly static
    /// </summary>
    public static class Helpers 
    {
        // This returns a list of all reason-not-allowed. Because it would be an error if taskitem was allowed, and thus
        // also had a list of reason-allowed, we don't test for this here. At some point this function might restrict
        // which values it returns based on if the task was allowd or not.
        public static List<string> GetReasonNotAllowedStringList(ITask taskitem)
        {
            // The result starts empty and stays empty when taskitem is null, so callers always get
            // a list back and never null.
            List<string> reasonlist = new List<string>();
            if (taskitem != null) {
                // Which tasks are scanned is decided entirely by GetTasksNotAllowed on the given
                // task; this method only flattens their reasons into text.
                ITask[] ataskitem =  taskitem.GetTasksNotAllowed();
                
                
                // Reasons from every returned task are pooled into one list, so the caller cannot
                // tell which task a given string came from.
                foreach (ITask mtaskitem in ataskitem) {
                                    
                        
                    ReasonNotAllowed[] rna = mtaskitem.GetReasonsNotAllowed();
                    
                    foreach (ReasonNotAllowed reason in rna) {
                        // Each enum value is turned into its message through the single-value
                        // mapper below; an enum value without a case comes back as the empty
                        // string.
                        string temp =  GetReasonNotAllowedString(reason);
                        // Duplicates are removed by comparing the text, not the enum value, and
                        // first-seen order is kept. For example, two tasks that both report
                        // TargetNotEmpty give one entry. All unmapped values share the empty
                        // string, so at most one empty entry can appear.
                        if (!reasonlist.Contains(temp))reasonlist.Add(temp);
                       
                    }
                }
            }
            
            
            return reasonlist;
        }

        // This returns a list of all reasons a task needs committed. 
        
        public static List<string> GetReasonsNeedsConfirmationStringList(ITask taskitem)
        {
            
            // Mirrors GetReasonNotAllowedStringList: a null task yields an empty list, and only
            // the tasks returned by GetTasksNeedingConfirmation contribute reasons.
            List<string> reasonlist = new List<string>();
            if (taskitem != null)
            {
                ITask[] ataskitem = taskitem.GetTasksNeedingConfirmation();

                foreach (ITask mtaskitem in ataskitem)
                {


                    // Each task's confirmation reasons are read separately and merged into the
                    // shared list, losing the link to the task they came from.
                    ReasonNeedsConfirmation[] rna = mtaskitem.GetReasonsNeedsConfirmation();

                    foreach (ReasonNeedsConfirmation reason in rna)
                    {
                        string temp = GetReasonNeedsConfirmationString(reason);
                        // Text-based de-duplication keeps one copy of each message in the order
                        // first met; DestructiveChange reported by three tasks appears once.
                        if (!reasonlist.Contains(temp)) reasonlist.Add(temp);
                    }
                }
            }


            // An empty list means either a null task or no reasons found; the two cases are not
            // distinguished.
            return reasonlist;

        }

        

        // If rna was chosen from GetReasonNoteAllowed, this will return a string of the
        // reason
        public static string GetReasonNotAllowedString(ReasonNotAllowed rna)
        {

            // Stays empty for any enum value without a case below, since the switch has no
            // default; callers then receive "" rather than an exception.
            string returnstring = "";
            //are we going to implelment a massive switch case?  It seems reasonable to assume the enum does not
            // change without cvhanging this function
            switch (rna)
            {

                // Most messages end in a newline, so joining several of them puts each on its own
                // line. This case and NullTarget are the two that also tell the user that the
                // mapped image does not fit the destination.
                case ReasonNotAllowed.BootVolumeFirmwarePartitionStyleConflict:
                    returnstring = "There is a conflict in the Boot-Volume firmware partition style. Mapped Image is not compatable with destination.\n";
                    break;

                case ReasonNotAllowed.CannotBootFromRawDisk:
                    returnstring = "Cannot boot from a Raw disk.\n";
                    break;

                case ReasonNotAllowed.CannotRemoveExistingBootManager:
                    returnstring = "Cannot remove existing BootManager\n";
                    break;

                case ReasonNotAllowed.DriveLetterConflictNoAvailableLetter:
                    returnstring = "Drive letter conflict or no Available driver letters\n";
                    break;

                case ReasonNotAllowed.FirmwareNotRecognized:
                    returnstring = "Firmware not recognized\n";
                    break;

                case ReasonNotAllowed.InsufficientFreeSpaceOnDisk:
                    returnstring = "Insufficient free space on disk\n";
                    break;

                case ReasonNotAllowed.InsufficientFreeSpaceOnDiskAtRequestedOffset:
                    returnstring = "Insufficient free space on disk at requested offset\n";
                    break;

                case ReasonNotAllowed.NonDeletableVolumeEFI:
                    returnstring = "Non-deletable EFI volume\n";
                    break;

                case ReasonNotAllowed.NonDeletableVolumeMSR:
                    returnstring = "Non-deletable MSR volume\n";
                    break;

                case ReasonNotAllowed.NonDeletableVolumeProtectiveMBR:
                    returnstring = "Non-deletable protective-MBR volume\n";
                    break;

                case ReasonNotAllowed.NonDeleteableVolumeGPTRequiredAttributeSet:
                    returnstring = "Non-deletable GPT volume with required attribute set\n";
                    break;


                case ReasonNotAllowed.NonDeleteableVolumeLDM:
                    returnstring = "Non-deletable LDM volume\n";
                    break;

                case ReasonNotAllowed.NonDeleteableVolumeOEM:
                    returnstring = "Non-deletable OEM volume\n";
                    break;

                // None has its own positive text, so a task reporting None as a reason still
                // produces a visible line in the lists built above.
                case ReasonNotAllowed.None:
                    returnstring = "No errors detected\n";
                    break;

                case ReasonNotAllowed.NoOSLoaderPresent:
                    returnstring = "No OS Loader present on any disks\n";
                    break;

                case ReasonNotAllowed.NoOSLoadersSelectedForBooting:
                    returnstring = "No OS Loader selected for botting on any disks\n";
                    break;

                case ReasonNotAllowed.NoSystemVolumeFound:
                    returnstring = "No system volume found\n";
                    break;

                case ReasonNotAllowed.NullTarget:
                    returnstring = "null target detected. Mapped Image is not compatable with destination.\n";
                    break;

                // This message covers later steps after an earlier failure; it says nothing about
                // which step failed.
                case ReasonNotAllowed.PriorTaskStepFailure:
                    returnstring = "A failure was detected in a prior step. Subsequent steps are non-deterministic.\n";
                    break;

                case ReasonNotAllowed.RestoreNotSupportedToUninitializedDisk:
                    returnstring = "Restore not supported on an uninitialized disk\n";
                    break;

                case ReasonNotAllowed.RestoreOnlySupportedForFixedMedia:
                    returnstring = "Restore not supported non-fixed media disks";
                    break;

                case ReasonNotAllowed.RestoreOnlySupportedOnExistingVolumeForDynamicDisk:
                    returnstring = "Restore only supported on an existing volume for a dynamic disk\n";
                    break;

                // The detail this message points to comes from the other tasks' reasons that
                // GetReasonNotAllowedStringList pools into the same list. Their position before or
                // after this line follows the order of GetTasksNotAllowed.
                case ReasonNotAllowed.SubtaskNotAllowed:
                    returnstring = "This sub-task violates internal mapping rules; further detail may be provided below (or above)\n";
                    break;

                case ReasonNotAllowed.SystemVolumeRestoreNotSupported:
                    returnstring = "Restoring to a system volume is not supported\n";
                    break;

                case ReasonNotAllowed.TargetNotEmpty:
                    returnstring = "Target partition/volume is not empty\n";
                    break;

                // Unlike the other cases, this message also suggests a remedy to the user.
                case ReasonNotAllowed.VolumeLargerThanTarget:
                    returnstring = "The destination is smaller than what the volume in the source image requires. Try increasing space in the destination.\n";
                    break;
            
            
            }

            // Returns a single message string; callers that need several build them through the
            // list methods above.
            return returnstring;
        }

        public static string GetCommitFailedString(ReasonCommitFailed rcf)
        {
            // Starts empty and is returned unchanged for any ReasonCommitFailed value not handled
            // below.
            string returnstring = "";
            //are we going to implelment a massive switch case?  It seems reasonable to assume the enum does not
            // change without cvhanging this function
            switch (rcf)
            {
                // Every commit-failure message asks the user to report it together with the log
                // file; the messages differ only in the category they name and how severe they
                // call it.
                case ReasonCommitFailed.COMError:
                    returnstring = "A COM error has occurred. This error should be reported along with a copy of your log file.\n";
                    break;

                case ReasonCommitFailed.GeneralSystemError:
                    returnstring = "A general system-error has occurred. This general error should be reported along with a copy of your log file.\n";
                    break;
                case ReasonCommitFailed.GeneralVLError:
                    returnstring = "A general internal-error has occurred. This internal error should be reported along with a copy of your log file.\n";
                    break;

                case ReasonCommitFailed.ImproperlyConfiguredTask:
                    returnstring = "An inproperly configured task was submitted for commit. This internal error should be reported along with a copy of your log file.\n";
                    break;
                case ReasonCommitFailed.NotImplemented:
                    returnstring = "An un-implemented property or method was accessed. This internal error should be reported along with a copy of your log file.\n";
                    break;
                case ReasonCommitFailed.Unknown:
                    returnstring = "An unknown error has occurred. This critical error should be reported along with a copy of your log file.\n";
                    break;
                case ReasonCommitFailed.Win32Error:
                    returnstring = "A Win32 error has occurred. This critical error should be reported along with a copy of your log file.\n";
                    break;

            }

            // Unlike the reason mappers, nothing in this file calls this method; it maps one value
            // per call.
            return returnstring;
        }

        public static string GetReasonNeedsConfirmationString(ReasonNeedsConfirmation rnc)
        {
            // Returns "" for values without a case; lists built by
            // GetReasonsNeedsConfirmationStringList then carry one empty entry for all of them
            // together.
            string returnstring = "";
            //are we going to implelment a massive switch case?  It seems reasonable to assume the enum does not
            // change without cvhanging this function
            switch (rnc)
            {
                case ReasonNeedsConfirmation.BootSequenceChange:
                    returnstring = "The Boot sequence (and potentially drive letters) will change \n";
                    break;

                case ReasonNeedsConfirmation.DestructiveChange:
                    returnstring = "The requested change is destructive in nature. Any existing information on the destination partition/volume may be lost.\n";
                    break;
                case ReasonNeedsConfirmation.DriveLetterChangeOrphanMountPoint:
                    returnstring = "The pending drive letter change will orphan existing mount points\n";
                    break;
                case ReasonNeedsConfirmation.DriveLetterConflict:
                    returnstring = "The requested mapping creates a drive letter confict; drive letters will change as a result of this mapping\n";
                    break;
                // None maps to a positive message rather than an empty string, so it stays
                // distinguishable from an unmapped value.
                case ReasonNeedsConfirmation.None:
                    returnstring = "No confirmation is required\n";
                    break;

                case ReasonNeedsConfirmation.NonWindowsOSPartition:
                    returnstring = "The resulting mapping will create a non-Windows OS partition\n";
                    break;
                // Like SubtaskNotAllowed, this refers the reader to other lines in the same pooled
                // list for the actual reasons.
                case ReasonNeedsConfirmation.SubtaskNeedsConfirmation:
                    returnstring = "There are sub-tasks requiring confirmation. Look above or below for further details\n";
                    break;

                case ReasonNeedsConfirmation.WindowsREPartition:
                    returnstring = "A Windows RE partition will be created on the destination segment\n";
                    break;

            }

            // Each returned message already ends in a newline, with a trailing space before it in
            // the BootSequenceChange text.
            return returnstring;
        }
        /// <summary>
        /// Returns the MBR type string as a human readable version for the purpose of displaying in a wizard.
        /// </summary>
        /// <param name="btType">Byte type field descibing the partition type</param>
        /// <returns>A string for the wizard.</returns>
        public static string GetMBRTypeString(byte btType)
        {
            // Any byte without a case below is reported with this default text.
            string szTypeString = "unknown";

            // Cases are not in numeric order; the switch matches by value, so a new code can go
            // anywhere, but the compiler rejects a repeated value.
            switch (btType)
            {
                case 0:
                    // unused partition
                    szTypeString = "MBR disk unused partition";
                    break;
                case 1:
                    szTypeString = "MBR disk DOS FAT12 partition";
                    break;
                case 4:
                    szTypeString = "MBR disk DOS FAT16 partition less than 32 MB in size";
                    break;
                case 5:
                    szTypeString = "MBR disk extended partition";
                    break;

                //         DOS 3.3+ partition of type _PTYPE_MBR_DOS_UPTO_2G_INT13_EXTENSIONS
                case 15:
                    // The comments above each case carry the constant names used for these codes;
                    // the returned text is what the wizard shows.
                    szTypeString = "MBR disk extended partition with INT 13 extensions";
                    break;
                //         12-bit FAT hidden partition (_PTYPE_MBR_12_BIT_FAT and _PTYPE_MBR_RESERVED_PARTITION)
                case 17:
                    szTypeString = "MBR disk 12-bit FAT hidden partition";
                    break;
                //         DOS 4.0+ FAT16 partition greater than 32MB (_PTYPE_MBR_FAT_GT32MB and
                // _PTYPE_MBR_RESERVED_PARTITION)
                case 22:
                    szTypeString = "MBR disk DOS FAT16 greater than 32 MB in size, hidden";
                    break;

                //         DOS 4.0+ FAT16 partition greater than 32MB with INT 13 extensions
                // (_PTYPE_MBR_FAT_GT32MB_INT13_EXTENSIONS and _PTYPE_MBR_RESERVED_PARTITION)
                case 30:
                    szTypeString = "MBR disk FAT16 partition greater than 32MB with INT 13 extensions, hidden";
                    break;

                // DOS 4.0+ FAT16 partition greater than 32MB with INT 13 extensions _PTYPE_MBR_FAT_GT32MB_INT13_EXTENSIONS
                case 14:
                    szTypeString = "MBR disk FAT16 with INT 13 extensions";
                    break;

                // DOS 4.0+ FAT16 partition less than 32MB, hidden (_PTYPE_MBR_FAT_LT32MB and _PTYPE_MBR_RESERVED_PARTITION)

                case 20:
                    szTypeString = "MBR disk DOS FAT16 less than 32 MB in size, hidden";
                    break;
                // FAT32 partition (_PTYPE_MBR_FAT32)

                case 11:
                    szTypeString = "MBR disk FAT32 partition";
                    break;
                // FAT32 partition, hidden (_PTYPE_MBR_FAT32 and _PTYPE_MBR_RESERVED_PARTITION)

                case 27:
                    szTypeString = "MBR disk FAT32 partition, hidden";
                    break;
                // FAT32 partition with INT 13 extensions (_PTYPE_MBR_FAT32_INT13_EXTENSIONS)
                case 12:
                    szTypeString = "MBR disk FAT32 with INT 13 extensions";
                    break;
                // FAT32 partition with INT 13 extensions, hidden (_PTYPE_MBR_FAT32_INT13_EXTENSIONS and _PTYPE_MBR_RESERVED_PARTITION)
                case 28:
                    szTypeString = "MBR disk FAT32 partition with INT 13 extensions, hidden";
                    break;
                // IFSfile system (_PTYPE_MBR_IFS and _PTYPE_MBR_RESERVED_PARTITION)
                case 7:
                    szTypeString = "MBR disk with IFS (Installable File System) support";
                    break;
                case 23:
                    szTypeString = "MBR disk with IFS (Installable File System) support - Hidden";
                    break;

                // LDM(_PTYPE_MBR_LDM and not _PTYPE_MBR_RESERVED_PARTITION)
                case 66:
                    szTypeString = "MBR disk LDM partition";
                    break;
                // exts2fs hidden partition (_PTYPE_MBR_LINUX)
                case 195:
                    szTypeString = "MBR Linux exts2fs hidden partition";
                    break;
                // Hidden LINUX_SWAP file system (_PTYPE_MBR_LINUX)
                case 147:
                    szTypeString = "MBR Linux hidden partition";
                    break;
                // Hidden LINUX_SWAP file system(_PTYPE_MBR_LINUX)
                case 194:
                    szTypeString = "MBR Linux hidden swap partition";
                    break;
                // Mac OS-X file system(_PTYPE_MBR_MAC)
                case 168:
                    szTypeString = "MBR Mac OS-X partition";
                    break;
                // Boot partition of the booted OS X 10.3.3 or higher(_PTYPE_MBR_MAC)
                case 171:
                    szTypeString = "MBR Mac OS-X boot partition";
                    break;
                // Mac OS-X boot partition, hidden(_PTYPE_MBR_MAC and _PTYPE_MBR_RESERVED_PARTITION)
                case 175:
                    szTypeString = "MBR Mac OS-X OSXHFS partition";
                    break;
                // Linux / Unix partition (0x83)
                case 131:
                    szTypeString = "MBR Linux / Unix partition ";
                    break;

                // _PTYPE_MBR_LINUX_SWAP
                // (UNIX file system)(_PTYPE_MBR_UNIX and _PTYPE_MBR_RESERVED_PARTITION)
                // The UNIX** operating system uses partition types 0x81 and 0x82.
                // 0x81 is typically disk-manager-aware and 0x82 is used with traditional UNIX disks.
                // Each differs in how bad blocks are handled in the case of media errors. No
                // additional file system or partition type is determined by these options.
                // In other words, an EXT2 file system is 0x83 and a Linux swap partition is 0x82
                // regardless of the operating system used to manage it.
                case 130:
                    szTypeString = "MBR Linux / Unix swap partition";
                    break;

                // no file system
                case 6:
                    szTypeString = "MBR disk - no file system";
                    break;
                // NTFT partition (_PTYPE_MBR_NTFT and_PTYPE_MBR_RESERVED_PARTITION)
                case 128:
                    szTypeString = "MBR disk NTFT partition";
                    break;
                // NTFT dynamic partition (_PTYPE_MBR_NTFT and not_PTYPE_MBR_RESERVED_PARTITION)
                case 192:
                    szTypeString = "MBR disk NTFT dynamic partition";
                    break;

                // Powertec(leftover Compaq, NCR, Intel, or IBM Thinkpad)
                case 18:
                    szTypeString = "OEM partition for Compaq, NCR, Intel, or IBM Thinkpad";
                    break;
                // OEM Dell power edge utilities or Windows NT hidden partition (_OEM_PARTITION_TYPE_DELLUTILITY and _PTYPE_MBR_RESERVED_PARTITION)
                case 222:
                    szTypeString = "MBR disk OEM Dell Power-edge utilities partition";
                    break;
                // Hidden WINDOWS_HIBERNATE file system (_PTYPE_MBR_HIBERNATION and _PTYPE_MBR_RESERVED_PARTITION)
                case 132:
                    szTypeString = "MBR disk Windows hibernate partition";
                    break;
                // OEM IBM hibernation partition used when resuming from hibernation on a Thinkpad.
                case 160:
                    szTypeString = "MBR disk OEM IBM hibernation partition on Thinkpads";
                    break;
                // WINRE recovery partition
                case 39:
                    szTypeString = "MBR disk WinRE recovery partition";
                    break;
                case 253:
                    szTypeString = "MBR Linux RAID partition";
                    break;
                // Hidden vendor IBM / Windows NT Hidden partition (_OEM_PARTITION_TYPE_WINDOWS_NT_HIDDEN_PARTITION)
                case 254:
                    szTypeString = "MBR disk OEM IBM PS2/Windows NT hidden partition";
                    break;
                // These last two codes are labelled as GPT-related, so this MBR mapper can return
                // GPT wording for them.
                case 238:
                    szTypeString = "GPT disk protective MBR partition";
                    break;

                // GPT
                // EFI film system _PTYPE_GPT_EFI_FILE_SYSTEM
                // may exist on MBR disk to support non-legacy BIOS boot.
                case 239:
                    szTypeString = "GPT EFI file system - may exist on MBR disk to support non-legacy BIOS boot";
                    break;
            }

            // Never returns null: either a listed label or the default.
            return (szTypeString);
        }

        /// <summary>
        /// Gets a string representation of the GPT Attribute codes
        /// </summary>
        /// <param name="ulAttrs">GPT Attribute codes to be converted
        /// </param>
        /// <returns>A string representing the translation of the GPT Attribute codes</returns>
        public static string GetGPTAttrsString(ulong ulAttrs)
        {
            // The result when the value matches none of the five constants tested below.
            string szAttrsString = "unknown";

            // Each test is equality on the whole 64-bit value rather than a bit test, so a value
            // is labelled only if it equals one constant exactly, checked in this order; anything
            // else gives "unknown".
            if (ulAttrs == PartitionGPTConstants.GPTPartitionAttributeReadOnly)
            {
                szAttrsString = "Read Only Partition";
            }
            else if (ulAttrs == PartitionGPTConstants.GPTPartitionAttributeHidden)
            {
                szAttrsString = "Hidden Partition";
            }
            else if (ulAttrs == PartitionGPTConstants.GPTPartitionAttributeNoDriveLetter)
            {
                szAttrsString = "No Drive Letter Assigned";
            }
            else if (ulAttrs == PartitionGPTConstants.GPTPartitionAttributeRequired)
            {
                szAttrsString = "Required Partition";
            }
            else if (ulAttrs == PartitionGPTConstants.GPTPartitionAttributeShadowCopy)
            {
                szAttrsString = "Shadow Copy Partition";
            }

            // A value that carries several attribute bits gets one label at most, never a combined
            // description.
            return (szAttrsString);
        }

        /// <summary>
        /// Determines whether the GPT Partition type is the system (boot) partition
        /// </summary>
        /// <param name="uidType">GUID of the partition type</param>
        /// <returns>True if the partition type is the system partition</returns>
        public static bool GetGPTIsBoot(Guid uidType)
        {
            // Defaults to false, so any GUID other than the system type, including an unrecognised
            // one, is reported as not boot.
            bool bIsBoot = false;

            // Guid.Equals compares the full 128-bit value; the same constant also produces "System
            // Partition" in GetGPTTypeString.
            if (uidType.Equals(PartitionGPTConstants.GPTPartitionTypeSystem))
            {
                bIsBoot = true;
            }

            return (bIsBoot);
        }

        /// <summary>
        /// Gets the GPT Partition type string representation
        /// </summary>
        /// <param name="uidType">GUID of the partition type</param>
        /// <returns>A string for the wizard based on the partition type</returns>
        public static string GetGPTTypeString(Guid uidType)
        {
            // The result for any GUID outside the seven constants checked below.
            string stringType = "unknown";

            // Checks run from top to bottom using Guid value equality, and the first match decides
            // the label.
            if (uidType.Equals(PartitionGPTConstants.GPTPartitionTypeBasicData))
            {
                stringType = "Basic-Data Partition";
            }
            else if (uidType.Equals(PartitionGPTConstants.GPTPartitionTypeLDMData))
            {
                stringType = "LDM Partition";
            }
            else if (uidType.Equals(PartitionGPTConstants.GPTPartitionTypeLDMMetadata))
            {
                stringType = "LDM-Meta Partition";
            }
            else if (uidType.Equals(PartitionGPTConstants.GPTPartitionTypeMSR))
            {
                stringType = "MSR Partition";
            }
            else if (uidType.Equals(PartitionGPTConstants.GPTPartitionTypeRecovery))
            {
                stringType = "Recovery Partition";
            }
            else if (uidType.Equals(PartitionGPTConstants.GPTPartitionTypeSystem))
            {
                stringType = "System Partition";
            }
            else if (uidType.Equals(PartitionGPTConstants.GPTPartitionTypeUnused))
            {
                stringType = "Unused Partition";
            }

            // Returns only one of the labels above or "unknown", never the GUID text itself.
            return (stringType);
        }

        public static string BytesToString(ulong byteCount)
        {
            // Suffixes are indexed by the power of 1024 computed below, so index 1 is KB, 2 is MB,
            // and so on.
            string[] suf = { "B", "KB", "MB", "GB", "TB", "PB", "EB", "ZB", "YB" };
            // Zero is handled first because the logarithm below is undefined for 0; it returns
            // "0B".
            if (byteCount == 0)
                return "0" + suf[0];
            // The unsigned count is turned into a signed magnitude for the Math calls that follow.
            long bytes = Math.Abs((long)byteCount);
            // The power of 1024 comes from the logarithm, rounded down. For example, 1536 bytes
            // gives a base-1024 log of about 1.06, so place is 1.
            int place = Convert.ToInt32(Math.Floor(Math.Log(bytes, 1024)));
            // Scales to that unit and rounds to one decimal: 1536 / 1024 = 1.5. Rounding happens
            // after the unit is chosen, so 1048575 bytes becomes 1023.999…, rounded to 1024, and
            // is shown as "1024KB" rather than moving up to MB.
            double num = Math.Round(bytes / Math.Pow(1024, place), 1);
            // The number is joined to the suffix with no space, using the current culture's
            // default number format, so 1536 yields "1.5KB".
            return (Math.Sign((long)byteCount) * num).ToString() + suf[place];
        }
        /// <summary>
        /// Gets the readable size in standard string size.
        /// </summary>
        /// <param name="byteCount"></param>
        /// <returns></returns>
       public static string GetfriendlySize(ulong byteCount)
        {
            // Uses the same suffix table as BytesToString, but divides repeatedly instead of
            // taking a logarithm.
            String[] sizes = { "B", "KB", "MB", "GB", "TB", "PB", "EB", "ZB", "YB" };
            Double len = byteCount;
            int order = 0;
            // Divides by 1024 until the value drops below 1024 or the last suffix is reached. For
            // 1,572,864 bytes the value goes to 1536, then 1.5 with order 2. The largest ulong
            // stops at EB, so ulong input never reaches the ZB or YB cap.
            while (len >= 1024 && order + 1 < sizes.Length)
            {
                order++;
                len = len / 1024;
            }
            // The "0.##" format drops trailing zeros and keeps at most two decimals, with a space
            // before the unit: 1024 gives "1 KB", 1000 gives "1000 B", and 1126 gives "1.1 KB".
            return String.Format("{0:0.##} {1}", len, sizes[order]);
        }

        // This one takes a Task and actually maps out what is happening to some text.


        /// <summary>
        /// This function is too like a recursive function that takes an ITask type, as well as a subtask, and examines all the elements included in each, recording what each tasks information as it's examined.  Then the information gathered is added to a list. It then calls itself to examine each subtask it contains, adding each subtasks informationo the same 
        /// list.  
        /// </summary>
        /// <param name="taskitem">The TaskType to be examined.  The information will be added to the list</param>
        /// <returns>List of all the information gathered regarding the ITask element selected</returns>
        public static List<string> GetTaskString( ITask taskitem)
        {
            // Holds the lines for this task and, for grouping tasks, for its whole subtree; each
            // call returns its own list, which the calling parent appends.
            List<string> returnlist = new List<string>();
         
            // An exception from any branch lands in the catch at the end, so one bad task yields a
            // single "ExErr" line instead of stopping the description of the whole tree.
            try
            {
                // Dispatch compares the full runtime type name as a string. Only these exact types
                // match (the new-partition branch also takes its GPT and MBR subclasses). A renamed
                // or moved type falls to the final "Unsupported Task" branch, so update these
                // strings when a task type is renamed or moved.
                if (taskitem.GetType().ToString() == "MelneRa.TelriRo.RecoveryApp.Tasks.TaskApplyImageVolumeToDisk")
                {
                    // Target is read as a disk-level object (offset, number, size), while
                    // VolumeToRestore supplies the image path and the drive letter shown as the
                    // result.
                    TaskApplyImageVolumeToDisk theTask = (taskitem as TaskApplyImageVolumeToDisk);

                    string offset = theTask.Target.StartingOffset.ToString();
                    string disknumber = theTask.Target.Number.ToString();
                    string targetfile = theTask.VolumeToRestore.ImageFile.Path;
                    string size = theTask.Target.Size.ToString();
                    returnlist.Add(String.Format("Applying Image at path {0} on disk number {1}   at offset {2}, resulting in drive letter {3}", targetfile, disknumber, offset, theTask.VolumeToRestore.DriveLetter));
                
                }
                else if(taskitem.GetType().ToString() == "MelneRa.TelriRo.RecoveryApp.Tasks.TaskApplyImageVolumeToDiskSegment")
                {
                    // Here the target is a disk segment, so the disk number comes through
                    // Target.Disk and the offset is the segment's own Offset.
                    TaskApplyImageVolumeToDiskSegment theTask = (taskitem as TaskApplyImageVolumeToDiskSegment);
                    string offset = theTask.Target.Offset.ToString();
                    string disknumber = theTask.Target.Disk.Number.ToString();
                    string targetfile = theTask.VolumeToRestore.ImageFile.Path;
                    returnlist.Add( String.Format("Applying Image Volume at path {0} on disk number {1}, at offset {2}", targetfile, disknumber, offset));
               
                }
                else if(taskitem.GetType().ToString() == "MelneRa.TelriRo.RecoveryApp.Tasks.TaskApplyImageVolumeToPartition")
                {
                    TaskApplyImageVolumeToPartition theTask = (taskitem as TaskApplyImageVolumeToPartition);
                    // The partition's Number is shown as its index, and the disk number is reached
                    // through the partition's DiskSegment.
                    string partionindex = theTask.Target.Number.ToString();
                    string disknumber = theTask.Target.DiskSegment.Disk.Number.ToString();
                    string targetfile = theTask.VolumeToRestore.ImageFile.Path;
                    returnlist.Add(String.Format("Applying Image at path {0} on disk number {1}, partion index {2}", targetfile, disknumber, partionindex));
               
                }
                else if(taskitem.GetType().ToString() == "MelneRa.TelriRo.RecoveryApp.Tasks.TaskApplyImageVolumeToVolume")
                {
                    TaskApplyImageVolumeToVolume theTask = (taskitem as TaskApplyImageVolumeToVolume);
                    // The destination volume is named by its NT device name. The message shows
                    // Target.DriveLetter as the current letter and VolumeToRestore.DriveLetter as
                    // the resulting one.
                    string destination = theTask.Target.NTDevice.Name;
                    string targetfile = theTask.VolumeToRestore.ImageFile.Path;
                    returnlist.Add(String.Format("Applying Image at path {0} named {1}  from drive letter {2}, resulting in drive letter {3}", targetfile, destination,  theTask.Target.DriveLetter, theTask.VolumeToRestore.DriveLetter)); 
                   
                }       
                else if (taskitem.GetType().ToString() == "MelneRa.TelriRo.RecoveryApp.Tasks.TaskAssignImageVolumeDriveLetter")
                {
                    TaskAssignImageVolumeDriveLetter theTask = (taskitem as TaskAssignImageVolumeDriveLetter);

                    // The children are described first by recursion, each one expanding its own
                    // subtree, and collected in child order.
                    ITask[] subtask = theTask.GetChildren();
                    List<string> taskstringlist = new List<string>();
                    foreach (ITask thistask in subtask)
                    {
                       taskstringlist.AddRange(GetTaskString(thistask));
                    }

                    // The header goes in before the children's lines, so the output reads
                    // depth-first: a parent line followed by every line of its subtree. A task
                    // with two leaf children gives three entries.
                    returnlist.Add("Assigning Image Volume Drive Letter; Subtasks follow:");
                    returnlist.AddRange(taskstringlist);
                
                }
                else if (taskitem.GetType().ToString() == "MelneRa.TelriRo.RecoveryApp.Tasks.TaskConvertDiskPartitionStyle")
                {
                    TaskConvertDiskPartitionStyle theTask = (taskitem as TaskConvertDiskPartitionStyle);
                    // Both styles are rendered with ToString, so the message shows their enum
                    // names.
                    string partitionstylestart = theTask.OriginalPartitionStyle.ToString();
                    string partitionstyleend = theTask.NewPartitionStyle.ToString();
                    string disknumber = theTask.Target.Number.ToString();

                    
                    returnlist.Add(String.Format("Converting Disk number {0} Partition Style from {1} to {2}",disknumber, partitionstylestart, partitionstyleend));
                }
                else if (taskitem.GetType().ToString() == "MelneRa.TelriRo.RecoveryApp.Tasks.TaskCreateMandatoryPartitionsGPT")
                {
                    TaskCreateMandatoryPartitionsGPT theTask = (taskitem as TaskCreateMandatoryPartitionsGPT);
                    // Same pattern as the drive-letter grouping task: children are described by
                    // recursion, then the header is added, then their lines.
                    ITask[] subtask = theTask.GetChildren();
                    List<string> taskstringlist = new List<string>();
                    foreach (ITask thistask in subtask)
                    {
                        taskstringlist.AddRange(GetTaskString(thistask));
                    }

                    returnlist.Add("Creating Mandatory GPT(UEFI) Partition; Subtasks follow:");
                    returnlist.AddRange(taskstringlist);
                
                }
                else if(taskitem.GetType().ToString() == "MelneRa.TelriRo.RecoveryApp.Tasks.TaskCreateMandatoryPartitionsMBR")
                {
                    TaskCreateMandatoryPartitionsMBR theTask = (taskitem as TaskCreateMandatoryPartitionsMBR);
                    ITask[] subtask = theTask.GetChildren();
                    List<string> taskstringlist = new List<string>();
                    foreach (ITask thistask in subtask)
                    {
                        taskstringlist.AddRange(GetTaskString(thistask));
                    }
                   // A child that fails still adds its own ExErr line, because the recursive call
                   // catches its own exception; the header and the other children are kept.
                   returnlist.Add("Creating Mandatory MBR(BIOS) Partition; Subtasks follow:");
                   returnlist.AddRange(taskstringlist);
                
                }
                else if(taskitem.GetType().ToString() == "MelneRa.TelriRo.RecoveryApp.Tasks.TaskCreateNewBCDBootManager")
                {
                    TaskCreateNewBCDBootManager theTask = (taskitem as TaskCreateNewBCDBootManager);
       
               
                    // Starts as None, so a target with no current boot manager application leaves
                    // all four text fields below empty.
                    BCDApplicationType appType = BCDApplicationType.None;
                    // Only Target.BootManager.Current is inspected, so the line describes the
                    // target's current application, not values held on theTask.
                    if (theTask.Target.BootManager.Current != null)
                    {
                        appType = theTask.Target.BootManager.Current.ApplicationType;
                    }

                    String alias = "";
                    String appId = "";
                    String appLabel = "";
                    String appPath = "";

                    // Each ApplicationType has its own concrete class, and the matching as-cast
                    // exposes Alias, store path, Id and FriendlyName. If Current is not of that
                    // class, the cast gives null and the member access throws, which the outer
                    // catch turns into an ExErr line.
                    if (appType != BCDApplicationType.None)
                    {
                        if (appType == BCDApplicationType.BootManager)
                        {
                            BCDBootManagerApplication app = theTask.Target.BootManager.Current as BCDBootManagerApplication;
                            alias = app.Alias;
                            appPath = app.BCDStore.FilePath;
                            appId = app.Id.ToString();
                            appLabel = app.FriendlyName;
                        }
                        else if (appType == BCDApplicationType.FirmwareBootManager)
                        {
                            BCDFirmwareBootManagerApplication app = theTask.Target.BootManager.Current as BCDFirmwareBootManagerApplication;
                            alias = app.Alias;
                            appPath = app.BCDStore.FilePath;
                            appId = app.Id.ToString();
                            appLabel = app.FriendlyName;
                        }
                        else if (appType == BCDApplicationType.MemoryDiagnostics)
                        {
                            BCDMemoryDiagnosticsApplication app = theTask.Target.BootManager.Current as BCDMemoryDiagnosticsApplication;
                            alias = app.Alias;
                            appPath = app.BCDStore.FilePath;
                            appId = app.Id.ToString();
                            appLabel = app.FriendlyName;
                        }

                        else if (appType == BCDApplicationType.NtLoader)
                        {
                            BCDLegacyOSLoaderApplication app = theTask.Target.BootManager.Current as BCDLegacyOSLoaderApplication;
                            alias = app.Alias;
                            appPath = app.BCDStore.FilePath;
                            appId = app.Id.ToString();
                            appLabel = app.FriendlyName;
                        }
                        else if (appType == BCDApplicationType.OSLoader)
                        {
                            BCDOSLoaderApplication app = theTask.Target.BootManager.Current as BCDOSLoaderApplication;
                            alias = app.Alias;
                            appPath = app.BCDStore.FilePath;
                            appId = app.Id.ToString();
                            appLabel = app.FriendlyName;
                        }
                        else if (appType == BCDApplicationType.Resume)
                        {
                            BCDResumeApplication app = theTask.Target.BootManager.Current as BCDResumeApplication;
                            alias = app.Alias;
                            appPath = app.BCDStore.FilePath;
                            appId = app.Id.ToString();
                            appLabel = app.FriendlyName;
                        }
                        else if (appType == BCDApplicationType.Startup)
                        {
                            // Startup has no application object read here, so only the label is
                            // set and the alias, id and path stay empty.
                            appLabel = "Startup";
                        }
                    }
               
                    // Fields not filled above show up as empty text in the message; a None type
                    // gives "Creating new BCD Boot Manager  at alias  with id  with the path ".
                    returnlist.Add(String.Format("Creating new BCD Boot Manager {0} at alias {1} with id {2} with the path {3}",appLabel, alias, appId, appPath));
                
                }
                else if(taskitem.GetType().ToString() == "MelneRa.TelriRo.RecoveryApp.Tasks.TaskCreateNewBCDStore")
                {
                    TaskCreateNewBCDStore theTask = (taskitem as TaskCreateNewBCDStore);
              
                    // Only the store's file path is reported; nothing about its entries.
                    returnlist.Add(String.Format("Creating new BCD Boot Store {0} ", theTask.FilePath));
                
                }
                else if(taskitem.GetType().ToString() == "MelneRa.TelriRo.RecoveryApp.Tasks.TaskCreateNewBCDStoreBootEntry")
                {
                    TaskCreateNewBCDStoreBootEntry theTask = (taskitem as TaskCreateNewBCDStoreBootEntry);
   
                    // This branch reads the same Target.BootManager.Current as the boot-manager
                    // branch, so both give the same details for the same target and differ only in
                    // the leading words.
                    BCDApplicationType appType = BCDApplicationType.None;
                    if (theTask.Target.BootManager.Current != null)
                    {
                        appType = theTask.Target.BootManager.Current.ApplicationType;
                    }
                    String alias = "";
                    String appId = "";
                    String appLabel = "";
                    String appPath = "";
                    
                    if (appType != BCDApplicationType.None)
                    {
                        if (appType == BCDApplicationType.BootManager)
                        {
                            BCDBootManagerApplication app = theTask.Target.BootManager.Current as BCDBootManagerApplication;
                            alias = app.Alias;
                            appPath = app.BCDStore.FilePath;
                            appId = app.Id.ToString();
                            appLabel = app.FriendlyName;
                        }
                        else if (appType == BCDApplicationType.FirmwareBootManager)
                        {
                            BCDFirmwareBootManagerApplication app = theTask.Target.BootManager.Current as BCDFirmwareBootManagerApplication;
                            alias = app.Alias;
                            appPath = app.BCDStore.FilePath;
                            appId = app.Id.ToString();
                            appLabel = app.FriendlyName;
                        }
                        else if (appType == BCDApplicationType.MemoryDiagnostics)
                        {
                            BCDMemoryDiagnosticsApplication app = theTask.Target.BootManager.Current as BCDMemoryDiagnosticsApplication;
                            alias = app.Alias;
                            appPath = app.BCDStore.FilePath;
                            appId = app.Id.ToString();
                            appLabel = app.FriendlyName;
                        }
                        else if (appType == BCDApplicationType.NtLoader)
                        {
                            BCDLegacyOSLoaderApplication app = theTask.Target.BootManager.Current as BCDLegacyOSLoaderApplication;
                            alias = app.Alias;
                            appPath = app.BCDStore.FilePath;
                            appId = app.Id.ToString();
                            appLabel = app.FriendlyName;
                        }
                        else if (appType == BCDApplicationType.OSLoader)
                        {
                            BCDOSLoaderApplication app = theTask.Target.BootManager.Current as BCDOSLoaderApplication;
                            alias = app.Alias;
                            appPath = app.BCDStore.FilePath;
                            appId = app.Id.ToString();
                            appLabel = app.FriendlyName;
                        }
                        else if (appType == BCDApplicationType.Resume)
                        {
                            BCDResumeApplication app = theTask.Target.BootManager.Current as BCDResumeApplication;
                            alias = app.Alias;
                            appPath = app.BCDStore.FilePath;
                            appId = app.Id.ToString();
                            appLabel = app.FriendlyName;
                        }
                        else if (appType == BCDApplicationType.Startup)
                        {
                            appLabel = "Startup";
                        }
                    }
                                        
                    returnlist.Add(  String.Format("Creating new BCD Boot Entry {0} at alias {1} with id {2} with the path {3}", appLabel, alias, appId, appPath));

                }
                else if(taskitem is TaskCreateNewPartitionOnDisk) // also its GPT and MBR subclasses, the ones the task tree creates
                {
                    // This is an is-test placed after the exact name checks, so any class deriving
                    // from TaskCreateNewPartitionOnDisk lands here unless an earlier name matched.
                    TaskCreateNewPartitionOnDisk theTask =(taskitem as TaskCreateNewPartitionOnDisk);

                    string mbrString = "";

                    // The type text depends on the target disk's style: GPT reads the GPT type
                    // through IPartitionGPT, MBR reads the MBR type through IPartitionMBR, and any
                    // other style is reported as "Raw". A partition lacking the matching interface
                    // makes the cast null, and the outer catch reports the task.
                    if (theTask.Target.PartitionStyle == PartitionStyle.GPT)
                    {
                        mbrString = (theTask.NewPartition.DiskSegment.Partition as IPartitionGPT).GPTPartitionType.ToString();
                    }
                    else if (theTask.Target.PartitionStyle == PartitionStyle.MBR)
                    {
                        mbrString = (theTask.NewPartition.DiskSegment.Partition as IPartitionMBR).MBRPartitionType.ToString();
                    }
                    else
                    {
                        mbrString = "Raw";
                    }

                    // Size, offset, drive letter and disk number all come from
                    // theTask.NewPartition, while the style comes from the target disk.
                    returnlist.Add(String.Format("Creating New Partition of size {0} of style {1} of type {2}, at offset {3} on Drive Letter {4}, (drive number {5})", theTask.NewPartition.DiskSegment.Extent, theTask.Target.PartitionStyle, mbrString, theTask.NewPartition.DiskSegment.Offset, theTask.NewPartition.Volume.DriveLetter, theTask.NewPartition.DiskSegment.Disk.Number));
                }
                else if(taskitem.GetType().ToString() == "MelneRa.TelriRo.RecoveryApp.Tasks.TaskCreateNewVolumeOnPartition")
                {
                    TaskCreateNewVolumeOnPartition theTask = (taskitem as TaskCreateNewVolumeOnPartition);
   
                    // The volume name and letter come from the target partition's Volume, the disk
                    // number via its DiskSegment, and the index from the partition Number.
                    returnlist.Add( String.Format("Creating New Volume {0} on Drive Letter {1}, (drive number {2}) at partion index {3}", theTask.Target.Volume.Name, theTask.Target.Volume.DriveLetter, theTask.Target.DiskSegment.Disk.Number.ToString(), theTask.Target.Number.ToString()));
                }
           
                else if(taskitem.GetType().ToString() == "MelneRa.TelriRo.RecoveryApp.Tasks.TaskFormatVolume")
                {
                    // This branch has its own try, so a failure is logged with the exception
                    // message and reported as "ExErr: TaskFormatVolume" instead of the generic
                    // outer line.
                    try {
                    StringBuilder logMsg = new StringBuilder();

                    TaskFormatVolume theTask = (taskitem as TaskFormatVolume);   
                    logMsg.Append("Formatting Drive " + theTask.Target.DriveLetter);
                    logMsg.Append("Formatting device ");
                    // Each missing piece is logged as a warning and replaced by "n/a", so a line
                    // is still produced; only the first missing link in the chain is logged.
                    if (theTask.Target != null && theTask.Target.NTDevice != null)
                    {
                        logMsg.Append(theTask.Target.NTDevice.Name);
                    }
                    else
                    {
                        if (theTask.Target == null)
                        {
                            logger.LogMessage("Warning: theTask.Target = null");
                        }
                        else if (theTask.Target.NTDevice == null)
                        {
                            logger.LogMessage("Warning: theTask.Target.NTDevice = null");
                        }
                        logMsg.Append("n/a");
                    }
                    logMsg.Append(" as volume ");
                    // A drive letter is used only if VolumeToRestore and the letter are non-null
                    // and the letter is non-empty; the else branch logs which of the three checks
                    // failed.
                    if (theTask.VolumeToRestore != null && theTask.VolumeToRestore.DriveLetter != null && theTask.VolumeToRestore.DriveLetter.Length > 0)
                    {
                        logMsg.Append(theTask.VolumeToRestore.DriveLetter);
                    }
                    else
                    {
                        // When VolumeToRestore is null, this warning is logged here and logged
                        // again in the file-system block below.
                        if (theTask.VolumeToRestore == null)
                        {
                            logger.LogMessage("UI: Warning: theTask.VolumeToRestore = null");
                        }
                        else if (theTask.VolumeToRestore.DriveLetter == null)
                        {
                            logger.LogMessage("UI: Warning: theTask.VolumeToRestore.DriveLetter = null");
                        }
                        else if (theTask.VolumeToRestore.DriveLetter.Length == 0)
                        {
                            logger.LogMessage("UI: Warning: theTask.VolumeToRestore.DriveLetter.Length == 0");
                        }
                        logMsg.Append("n/a");
                    }

                    logMsg.Append(" and file system ");
                    // Same three-step check as for the drive letter, applied to the file system
                    // name.
                    if (theTask.VolumeToRestore != null && theTask.VolumeToRestore.FileSystem != null && theTask.VolumeToRestore.FileSystem.Length > 0)
                    {
                        logMsg.Append(theTask.VolumeToRestore.FileSystem);
                    }
                    else
                    {
                        if (theTask.VolumeToRestore == null)
                        {
                            logger.LogMessage("UI: Warning: theTask.VolumeToRestore = null");
                        }
                        else if (theTask.VolumeToRestore.FileSystem == null)
                        {
                            logger.LogMessage("UI: Warning: theTask.VolumeToRestore.FileSystem = null");
                        }
                        else if (theTask.VolumeToRestore.FileSystem.Length == 0)
                        {
                            logger.LogMessage("UI: Warning: theTask.VolumeToRestore.FileSystem.Length = 0");
                        }
                        logMsg.Append("n/a");
                    }

                    // The line ends "... as volume <letter> and file system <name>", with "n/a" in
                    // place of any missing part.
                    returnlist.Add(logMsg.ToString());
                    }
                    catch(Exception ex)
                    {
                        logger.LogMessage("UI: Exception Error caught in TaskFormatVolume was {0}", ex.Message);
                        returnlist.Add("ExErr: TaskFormatVolume");
                    }
                }
                else if(taskitem.GetType().ToString() == "MelneRa.TelriRo.RecoveryApp.Tasks.TaskRemoveBCDApplication")
                {
                    // The line lists the type of the application being removed, its ID, and its
                    // alias when present.
                    TaskRemoveBCDApplication theTask = (taskitem as TaskRemoveBCDApplication);
                    StringBuilder sbMessage = new StringBuilder();
                    sbMessage.Append("Removing BCD store application.   Application type : ");
                    sbMessage.Append(theTask.ApplicationToRemove.ApplicationType.ToString());
                    // Id and Alias are read through IBCDObject; if ApplicationToRemove does not
                    // implement it, mbcdObj is null and the outer catch reports the task.
                    IBCDObject mbcdObj = (theTask.ApplicationToRemove as IBCDObject);
                    sbMessage.Append(" Application ID : ");
                    // The "B" format writes the GUID as 32 hex digits with hyphens, inside braces.
                    sbMessage.Append(mbcdObj.Id.ToString("B"));
                    // The alias is appended under the label "friendly name", and only when it is
                    // non-empty.
                    if (!String.IsNullOrEmpty(mbcdObj.Alias))
                    {
                        sbMessage.Append(" Application friendly name : ");
                        sbMessage.Append(mbcdObj.Alias);
                    }
                    returnlist.Add(sbMessage.ToString());
                }
                else if(taskitem.GetType().ToString() == "MelneRa.TelriRo.RecoveryApp.Tasks.TaskRemovePartition")
                {
                    TaskRemovePartition theTask = (taskitem as TaskRemovePartition);
                    StringBuilder sbMessage = new StringBuilder();

                    sbMessage.Append("Removing partition ");
                    sbMessage.Append(theTask.Target.Number.ToString());
                    sbMessage.Append(" on disk ");
                    // An explicit TargetDisk is preferred; when it is null, the disk is taken from
                    // the partition's own DiskSegment.
                    sbMessage.Append((theTask.TargetDisk ?? theTask.Target.DiskSegment.Disk).Number.ToString());

                    // GPT partitions add their ID in braced GUID form and, if set, their name;
                    // other partitions get only the number and the disk.
                    IPartitionGPT gptpart = (theTask.Target as IPartitionGPT);
                    if (gptpart != null)
                    {
                        sbMessage.Append(" Partition ID : ");
                        sbMessage.Append(gptpart.GPTPartitionId.ToString("B"));
                        if (!String.IsNullOrEmpty(gptpart.GPTPartitionName))
                        {
                            sbMessage.Append(" Partition name : ");
                            sbMessage.Append(gptpart.GPTPartitionName);
                        }
                    }
                    returnlist.Add(sbMessage.ToString());
               
                }
                else if(taskitem.GetType().ToString() == "MelneRa.TelriRo.RecoveryApp.Tasks.TaskRemoveVolume")
                { // remove a volume
                    TaskRemoveVolume theTask = (taskitem as TaskRemoveVolume);
                    StringBuilder sbMessage = new StringBuilder();
                    sbMessage.Append("Removing volume ");
                    // The device name is always included; the drive letter and volume label are
                    // appended only when non-empty.
                    sbMessage.Append(theTask.Target.NTDevice.Name);
                    if (!String.IsNullOrEmpty(theTask.Target.DriveLetter))
                    {
                        sbMessage.Append(" Drive letter : ");
                        sbMessage.Append(theTask.Target.DriveLetter);
                    }
                    if (!String.IsNullOrEmpty(theTask.Target.Name))
                    {
                        sbMessage.Append(" Volume label : ");
                        sbMessage.Append(theTask.Target.Name);
                    }
                    returnlist.Add(sbMessage.ToString());
                }
                else if (taskitem.GetType().ToString() == "MelneRa.TelriRo.RecoveryApp.Tasks.TaskSetBCDBootSequence")
                {
                    TaskSetBCDBootSequence theTask = (taskitem as TaskSetBCDBootSequence);
                    StringBuilder sbBootSequence = new StringBuilder();
                    String strSeperator = ",";
                    // Objects are listed in BootSequence order, each as its braced GUID followed
                    // by its alias in parentheses; two entries give "{id1}(a),{id2}(b)".
                    foreach (IBCDObject obj in theTask.BootSequence)
                    {
                        // A comma is written only once something has been appended, so there is no
                        // leading or trailing separator; an empty sequence leaves the list text
                        // empty.
                        if (sbBootSequence.Length > 0)
                        {
                            sbBootSequence.Append(strSeperator);
                        }
                        sbBootSequence.Append(obj.Id.ToString("B"));
                        sbBootSequence.Append("(");
                        sbBootSequence.Append(obj.Alias);
                        sbBootSequence.Append(")");
                    }
                    // With an empty sequence the line ends right after "Setting BCD Boot Sequence
                    // to ".
                    returnlist.Add(String.Format("Setting BCD Boot Sequence to {0}", sbBootSequence.ToString()));
                }
                else if(taskitem.GetType().ToString() == "MelneRa.TelriRo.RecoveryApp.Tasks.TaskSetVolumeDriveLetter")
                {
                    TaskSetVolumeDriveLetter theTask = (taskitem as TaskSetVolumeDriveLetter);
                    StringBuilder sbMessage = new StringBuilder();
                    sbMessage.Append("Updating drive letter for device ");
                    sbMessage.Append(theTask.Target.NTDevice.Name);
                    // The "from" and "to" parts are independent: when only NewDriveLetter is set,
                    // the line names the device and the new letter without a "from" part.
                    if (!String.IsNullOrEmpty(theTask.OriginalDriveLetter))
                    {
                        sbMessage.Append(" from ");
                        sbMessage.Append(theTask.OriginalDriveLetter);
                    }
                    if (!String.IsNullOrEmpty(theTask.NewDriveLetter))
                    {
                        sbMessage.Append(" to ");
                        sbMessage.Append(theTask.NewDriveLetter);
                    }
                    
                    returnlist.Add(sbMessage.ToString());
                }
                else if(taskitem.GetType().ToString() == "MelneRa.TelriRo.RecoveryApp.Tasks.TaskUpdateVolumeMountPoint")
                {
                    TaskUpdateVolumeMountPoint theTask = (taskitem as TaskUpdateVolumeMountPoint);
                    StringBuilder sbMessage = new StringBuilder();
                    sbMessage.Append("Updating mount point for device ");
                    sbMessage.Append(theTask.Target.NTDevice.Name);
                    // Either part may be missing: an empty OriginalMountPoint drops the "removing"
                    // text, and an empty UpdatedMountPoint drops the "adding" text.
                    if (!String.IsNullOrEmpty(theTask.OriginalMountPoint))
                    {
                        sbMessage.Append(" – removing ");
                        sbMessage.Append(theTask.OriginalMountPoint);
                    }
                    if (!String.IsNullOrEmpty(theTask.UpdatedMountPoint))
                    {
                        sbMessage.Append(" – adding ");
                        sbMessage.Append(theTask.UpdatedMountPoint);
                    }
                    
                    returnlist.Add(sbMessage.ToString());
                }
                else if(taskitem.GetType().ToString() == "MelneRa.TelriRo.RecoveryApp.Tasks.TaskWriteImageToVolume")
                {
                    TaskWriteImageToVolume theTask = (taskitem as TaskWriteImageToVolume);
                    // Volume name, drive letter and file system are the target volume's values,
                    // and the source is the image path taken from VolumeToRestore.
                    string driveletter = theTask.Target.DriveLetter;
                    string volname = theTask.Target.Name;
                    string filesystem = theTask.Target.FileSystem;
                    returnlist.Add(String.Format("Transferring the image from {0} to the volume {1} on drive letter {2} of type {3}", theTask.VolumeToRestore.ImageFile.Path, volname, driveletter, filesystem));
                }
                else
                {
                   // Types with no branch are logged and described by their full type name, so
                   // they still show up in the list instead of being dropped.
                   logger.LogMessage("UI: GetTaskString(): Warning: Unsupported taskitem = {0}", taskitem.GetType().ToString());
                    returnlist.Add("Unsupported Task: " + taskitem.GetType().ToString());
                }
            }

            
            catch
            {
                // Reached when a branch throws, for example on a null link in a property chain.
                // The throwing branch has not yet added its line, so the list then holds only the
                // ExErr entry naming the type.
                logger.LogMessage("UI: GetTaskString(): Warning: Caught Exception error while creating task string for {0}.", taskitem.GetType().ToString());

                returnlist.Add("ExErr: task " + taskitem.GetType().ToString());
            }
            // Every path adds at least one line, so a call that returns always returns a non-empty
            // list.
            return returnlist;
            
            
            
        }

        



        /// <summary>
        /// Shared by all the static methods and created once for the class under the given name;
        /// GetTaskString is the only method here that writes to it.
        /// </summary>
        public static VLLogger logger = VLLogger.CreateLoggerInstance("TelriRoRecovery");

    }





}

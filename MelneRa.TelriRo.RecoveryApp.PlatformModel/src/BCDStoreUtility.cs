/*
 * Static helpers that inspect and compare BCD store objects. They check and reset which partition
 * a device sits on, compare applications and devices field by field, turn a device into display
 * text, and print a store, its boot managers and OS loaders to the console. File and RAM disk
 * devices are handled by stepping to their parent, and SameBCDApplication relies on SameDevice for
 * the device part. Most methods let a TelriRoException through and wrap any other exception in an
 * UnexpectedExceptionCaughtException.
 */
using System;

namespace MelneRa.TelriRo.RecoveryApp.PlatformModel
{
    using MelneRa.TelriRo.Common.Exceptions;

    public static class BCDStoreUtility
    {
        /// <summary>
        /// Returns true only when the device is a partition whose Path equals the first two
        /// characters of root; for a file or RAM disk device, its direct parent is checked instead.
        /// For example, root "C:\Windows" becomes "C:", which matches a partition with Path "C:"
        /// but not "c:" because the comparison is case-sensitive. Only one parent level is
        /// followed, and qualified partitions never match. A root that is null or shorter than two
        /// characters ends in an UnexpectedExceptionCaughtException.
        /// </summary>
        public static bool IsDeviceRootedAt(
            IBCDDevice device,
            string root)
        {   
            try
            {
                bool isDeviceRootedAt = false;
                root = root.Substring(0, 2);

                IBCDFileDevice fileDevice = device as IBCDFileDevice;
                IBCDRAMDiskDevice ramDiskDevice = device as IBCDRAMDiskDevice;

                if (fileDevice != null)
                {
                    device = fileDevice.Parent;
                }

                // If the device implements both interfaces, this later step wins and the RAM
                // disk's parent is used.
                if (ramDiskDevice != null)
                {
                    device = ramDiskDevice.Parent;
                }

                IBCDPartitionDevice partition = device as IBCDPartitionDevice;
                // The check uses the interface, so the Path of any partition implementation is
                // compared.
                if (partition != null && partition.Path == root)
                {
                    isDeviceRootedAt = true;
                }

                return isDeviceRootedAt;
            }
            #region EXCEPTION HANDLING
            catch (TelriRoException be)
            {
                throw;
            }
            catch (Exception e)
            {
                throw new UnexpectedExceptionCaughtException(
                    "Checking BCD store application device root.",
                    e);
            }
            #endregion            
        }

        /// <summary>
        /// Overwrites the Path of the partition reached the same way as in IsDeviceRootedAt, using
        /// the whole root string rather than its first two characters. Devices that do not end at a
        /// concrete BCDPartitionDevice, such as qualified partitions, are left unchanged without
        /// any error.
        /// </summary>
        public static void ResetDeviceRootTo(
            IBCDDevice device,
            string root)
        {
            try
            {
                IBCDFileDevice fileDevice = device as IBCDFileDevice;
                IBCDRAMDiskDevice ramDiskDevice = device as IBCDRAMDiskDevice;

                if (fileDevice != null)
                {
                    device = fileDevice.Parent;
                }

                if (ramDiskDevice != null)
                {
                    device = ramDiskDevice.Parent;
                }

                // Only the concrete class is accepted here, unlike IsDeviceRootedAt, which checks
                // the IBCDPartitionDevice interface.
                BCDPartitionDevice partition = device as BCDPartitionDevice;

                if (partition != null)
                {
                    partition.Path = root;
                }
            }
            #region EXCEPTION HANDLING
            catch (TelriRoException be)
            {
                throw;
            }
            catch (Exception e)
            {
                throw new UnexpectedExceptionCaughtException(
                    "Checking BCD store application device root.",
                    e);
            }
            #endregion
        }

        /// <summary>
        /// Two applications match only when neither is null and their application and image types
        /// agree. Their Id, Alias, Datatype and FriendlyName must also agree, and the device found
        /// in each one's properties must pass SameDevice. No other properties are compared.
        /// </summary>
        public static bool SameBCDApplication(
            IBCDApplication a, 
            IBCDApplication b)
        {
            try
            {
                if (a == null || b == null)
                {
                    return false;
                }

                if (a.ApplicationType != b.ApplicationType)
                {
                    return false;
                }

                if (a.ImageType != b.ImageType)
                {
                    return false;
                }

                // Id, Alias and the other fields are read from the concrete BCDApplication, so
                // both arguments are expected to be of that class.
                BCDApplication ab = a as BCDApplication;
                BCDApplication bb = b as BCDApplication;

                if (ab.Id != bb.Id ||
                    ab.Alias != bb.Alias ||
                    ab.Datatype != bb.Datatype ||
                    ab.FriendlyName != bb.FriendlyName)
                {
                    return false;
                }

                IBCDDevice aDevice = null;
                IBCDDevice bDevice = null;

                // Takes the first property whose Datatype equals the OS loader "device" entry and
                // which is a BCDDeviceElement. If either application has no such property, its
                // device stays null and SameDevice returns false, so the applications count as
                // different.
                foreach (IBCDElement e in ab.Properties)
                {
                    if (e.Datatype == BCDOSLoaderElements.BCDName2Type["device"])
                    {
                        IBCDDeviceElement deviceElement = e as BCDDeviceElement;
                        if (deviceElement != null)
                        {
                            aDevice = deviceElement.Value;
                            break;
                        }
                    }
                }

                foreach (IBCDElement e in bb.Properties)
                {
                    if (e.Datatype == BCDOSLoaderElements.BCDName2Type["device"])
                    {
                        IBCDDeviceElement deviceElement = e as BCDDeviceElement;
                        if (deviceElement != null)
                        {
                            bDevice = deviceElement.Value;
                            break;
                        }
                    }
                }

                if (!BCDStoreUtility.SameDevice(aDevice, bDevice))
                {
                    return false;
                }

                return true;
            }
            #region EXCEPTION HANDLING
            catch (TelriRoException be)
            {
                throw;
            }
            catch (Exception e)
            {
                throw new UnexpectedExceptionCaughtException(
                    "Comparing BCD store applications.",
                    e);
            }
            #endregion
        }

        /// <summary>
        /// Null arguments or differing device types never match, and Boot and LocateEx devices
        /// match on type alone. Partitions compare Path, qualified partitions compare style and
        /// then disk signature and identifier, and file and RAM disk devices compare their own Path
        /// and then their parents. Any case not settled by these checks returns false.
        /// </summary>
        public static bool SameDevice(
            IBCDDevice a, 
            IBCDDevice b)
        {
            try
            {
                if (a == null || b == null)
                {
                    return false;
                }

                // Checked first so that every later branch can cast both arguments to the same
                // concrete class.
                if (a.DeviceType != b.DeviceType)
                {
                    return false;
                }

                if (a.DeviceType == BCDDeviceType.Boot)
                {
                    return true;
                }

                if (a.DeviceType == BCDDeviceType.LocateEx)
                {
                    return true;
                }

                if (a.DeviceType == BCDDeviceType.Partition)
                {
                    // The Path comparison is exact and case-sensitive, so "C:" and "c:" differ.
                    BCDPartitionDevice ab = a as BCDPartitionDevice;
                    BCDPartitionDevice bb = b as BCDPartitionDevice;
                    
                    if (ab.Path == bb.Path)
                    {
                        return true;
                    }
                }
                else if (a.DeviceType == BCDDeviceType.QualifiedPartition)
                {
                    IBCDQualifiedPartitionDevice qa = a as IBCDQualifiedPartitionDevice;
                    IBCDQualifiedPartitionDevice qb = b as IBCDQualifiedPartitionDevice;

                    // A GPT device never matches an MBR one, and a style other than these two
                    // returns false.
                    if (qa.PartitionStyle != qb.PartitionStyle)
                    {
                        return false;
                    }

                    if (qa.PartitionStyle == PartitionStyle.GPT)
                    {
                        IBCDQualifiedPartitionDeviceGPT gptqa = qa as IBCDQualifiedPartitionDeviceGPT;
                        IBCDQualifiedPartitionDeviceGPT gptqb = qb as IBCDQualifiedPartitionDeviceGPT;

                        if (gptqa.DiskSignature == gptqb.DiskSignature &&
                            gptqa.Identifier == gptqb.Identifier)
                        {
                            return true;
                        }
                    }
                    else if (qa.PartitionStyle == PartitionStyle.MBR)
                    {
                        IBCDQualifiedPartitionDeviceMBR mbrqa = qa as IBCDQualifiedPartitionDeviceMBR;
                        IBCDQualifiedPartitionDeviceMBR mbrqb = qb as IBCDQualifiedPartitionDeviceMBR;

                        if (mbrqa.DiskSignature == mbrqb.DiskSignature &&
                            mbrqa.Identifier == mbrqb.Identifier)
                        {
                            return true;
                        }
                    }
                    else
                    {
                        return false;
                    }
                }
                else if (a.DeviceType == BCDDeviceType.File)
                {
                    // Two file devices with Path "\boot\x.wim", both on partitions with Path "C:",
                    // give true. With the same paths on qualified-partition parents the result
                    // falls through to false, because the parent check only handles Boot, LocateEx
                    // and Partition.
                    BCDFileDevice fda = a as BCDFileDevice;
                    BCDFileDevice fdb = b as BCDFileDevice;

                    if (fda.Path != fdb.Path)
                    {
                        return false;
                    }

                    // Parents are compared by type and, for partitions, by Path only. A null
                    // parent throws, and the error is wrapped in an
                    // UnexpectedExceptionCaughtException.
                    IBCDDevice da = fda.Parent;
                    IBCDDevice db = fdb.Parent;

                    if (da.DeviceType != db.DeviceType)
                    {
                        return false;
                    }

                    if (da.DeviceType == BCDDeviceType.Boot)
                    {
                        return true;
                    }

                    if (da.DeviceType == BCDDeviceType.LocateEx)
                    {
                        return true;
                    }

                    if (da.DeviceType == BCDDeviceType.Partition)
                    {
                        BCDPartitionDevice pda = da as BCDPartitionDevice;
                        BCDPartitionDevice pdb = db as BCDPartitionDevice;

                        if (pda.Path == pdb.Path)
                        {
                            return true;
                        }
                    }
                   
                }
                else if (a.DeviceType == BCDDeviceType.RAMDisk)
                {
                    // Follows the same rules as for file devices: Path first, then the parent by
                    // type, with Boot and LocateEx matching outright and partitions compared by
                    // Path.
                    BCDRAMDiskDevice rda = a as BCDRAMDiskDevice;
                    BCDRAMDiskDevice rdb = b as BCDRAMDiskDevice;

                    if (rda.Path != rdb.Path)
                    {
                        return false;
                    }

                    IBCDDevice da = rda.Parent;
                    IBCDDevice db = rdb.Parent;
                    
                    if (da.DeviceType != db.DeviceType)
                    {
                        return false;
                    }

                    if (da.DeviceType == BCDDeviceType.Boot)
                    {
                        return true;
                    }

                    if (da.DeviceType == BCDDeviceType.LocateEx)
                    {
                        return true;
                    }

                    if (da.DeviceType == BCDDeviceType.Partition)
                    {
                        BCDPartitionDevice pda = da as BCDPartitionDevice;
                        BCDPartitionDevice pdb = db as BCDPartitionDevice;

                        if (pda.Path == pdb.Path)
                        {
                            return true;
                        }
                    }                    
                }

                // Reached when a branch above found a mismatch it did not reject explicitly, such
                // as differing partition paths or unmatched parents, and also for any other device
                // type.
                return false;
            }
            #region EXCEPTION HANDLING
            catch (TelriRoException be)
            {
                throw;
            }
            catch (Exception e)
            {
                throw new UnexpectedExceptionCaughtException(
                    "Comparing BCD store devices.",
                    e);
            }
            #endregion
        }

        /// <summary>
        /// Builds display text for a device: "BOOT" or "LOCATE" for those types and the Path for a
        /// partition. A qualified partition gives a labelled GPT identifier or MBR disk signature.
        /// File and RAM disk devices give the parent's text followed by the device path. Any other
        /// type, or a qualified partition of another style, gives an empty string.
        /// </summary>
        public static string ValueOf(IBCDDevice device)
        {
            string returnValue = string.Empty;

            try
            {
                if (device.DeviceType == BCDDeviceType.Boot)
                {
                    returnValue = "BOOT";
                }
                else if (device.DeviceType == BCDDeviceType.File)
                {
                    BCDFileDevice file = device as BCDFileDevice;
                    // Recursive, so a chain of file or RAM disk devices is rendered parent first.
                    // With parent "C:" and Path "windows\x", a backslash is inserted to give
                    // "C:\windows\x"; with Path "\x" the result is "C:\x".
                    returnValue = ValueOf(file.Parent);
                    if (!returnValue.EndsWith("\\") && !file.Path.StartsWith("\\"))
                    {
                        returnValue += "\\"; 
                    }
                    returnValue += file.Path;
                }
                else if (device.DeviceType == BCDDeviceType.LocateEx)
                {
                    returnValue = "LOCATE";
                }
                else if (device.DeviceType == BCDDeviceType.Partition)
                {
                    BCDPartitionDevice partition = device as BCDPartitionDevice;
                    returnValue = partition.Path;
                }
                else if (device.DeviceType == BCDDeviceType.QualifiedPartition)
                {
                    IBCDQualifiedPartitionDevice qpartition = device as IBCDQualifiedPartitionDevice;

                    if (qpartition.PartitionStyle == PartitionStyle.GPT)
                    {
                        IBCDQualifiedPartitionDeviceGPT gpt = device as IBCDQualifiedPartitionDeviceGPT;
                        returnValue = "GPT Partition ID : ";
                        // The "B" format writes the GUID in braces with hyphens.
                        returnValue += gpt.Identifier.ToString("B");
                    }
                    else if (qpartition.PartitionStyle == PartitionStyle.MBR)
                    {
                        IBCDQualifiedPartitionDeviceMBR mbr = device as IBCDQualifiedPartitionDeviceMBR;
                        returnValue = "MBR Partition ID : ";
                        // Only the disk signature is shown, in uppercase hex without leading
                        // zeros.
                        returnValue += mbr.DiskSignature.ToString("X");
                    }
                }
                else if (device.DeviceType == BCDDeviceType.RAMDisk)
                {
                    IBCDRAMDiskDevice ramdisk = device as IBCDRAMDiskDevice;
                    returnValue = ValueOf(ramdisk.Parent);
                    if (!returnValue.EndsWith("\\") && !ramdisk.Path.StartsWith("\\"))
                    {
                        returnValue += "\\";
                    }
                    returnValue += ramdisk.Path;
                }
            }
            #region EXCEPTION HANDLING
            catch (TelriRoException be)
            {
                throw;
            }
            catch (Exception e)
            {
                throw new UnexpectedExceptionCaughtException(
                    "Parsing the value of a BCD store device object.",
                    e);
            }
            #endregion

            return returnValue;
        }
        
        /// <summary>
        /// Matches case-insensitive text such as "PARTITION=C:", capturing a drive letter with its
        /// colon in driveletter. It also matches one or more backslash-led alphanumeric segments,
        /// such as "PARTITION=\Device\HarddiskVolume1", capturing them in drivepath. Only
        /// whitespace may follow either form.
        /// </summary>
        private static System.Text.RegularExpressions.Regex regexPartitionDevice = new System.Text.RegularExpressions.Regex(
            "^(?i)PARTITION=((?<driveletter>[a-zA-Z]\\:)|(?<drivepath>(\\\\[a-zA-Z0-9]+)+))\\s*$");

        /// <summary>
        /// Prints the machine name and file path, then the boot manager if it is a
        /// BCDBootManagerApplication or "(null)" otherwise. Each OS loader from GetOSLoaders
        /// follows, in the order returned.
        /// </summary>
        public static void DumpBCDStore(IBCDStore bcdStore)
        {
            try
            {
                Console.WriteLine("BCD STORE");
                Console.WriteLine("Machine name : " + bcdStore.Machine.Name);
                Console.WriteLine("File path : " + bcdStore.FilePath);

                BCDBootManagerApplication bootmgr = bcdStore.BootManager as BCDBootManagerApplication;
                if (bootmgr == null)
                {
                    Console.WriteLine("Boot manager : (null)");
                }
                else
                {
                    BCDStoreUtility.DumpBootManager(bootmgr);
                }

                IBCDApplication[] osloaders = bcdStore.GetOSLoaders();
                foreach (IBCDApplication osloader in osloaders)
                {
                    BCDStoreUtility.DumpOSLoader(osloader as BCDOSLoaderApplication);
                }
            }
            #region EXCEPTION HANDLING
            catch (TelriRoException be)
            {
                throw;
            }
            catch (Exception e)
            {
                throw new UnexpectedExceptionCaughtException(
                    "Dumping BCD store.",
                    e);
            }
            #endregion
        }

        /// <summary>
        /// Prints the identity fields, with Id in the braced "B" format and Datatype in lowercase
        /// hex. Current and Default are shown by Id, or as "(null)" when missing or not a
        /// BCDOSLoaderApplication.
        /// </summary>
        public static void DumpBootManager(BCDBootManagerApplication bootmgr)
        {
            try
            {
                Console.WriteLine("Boot manager...");
                Console.WriteLine("Friendly name : " + bootmgr.FriendlyName);
                Console.WriteLine("Alias : " + bootmgr.Alias);
                Console.WriteLine("Id : " + bootmgr.Id.ToString("B"));
                Console.WriteLine("Datatype : " + bootmgr.Datatype.ToString("x"));

                BCDOSLoaderApplication current = bootmgr.Current as BCDOSLoaderApplication;
                BCDOSLoaderApplication def = bootmgr.Default as BCDOSLoaderApplication;

                if (current == null)
                {
                    Console.WriteLine("Current OS Loader : (null)");
                }
                else
                {
                    Console.WriteLine("Current OS loader ID : " + current.Id.ToString("B"));
                }

                if (def == null)
                {
                    Console.WriteLine("Default OS Loader : (null)");
                }
                else
                {
                    Console.WriteLine("Default OS loader ID : " + def.Id.ToString("B"));
                }
            }
            #region EXCEPTION HANDLING
            catch (TelriRoException be)
            {
                throw;
            }
            catch (Exception e)
            {
                throw new UnexpectedExceptionCaughtException(
                    "Dumping BCD boot manager.",
                    e);
            }
            #endregion
        }

        /// <summary>
        /// Prints the same identity lines as DumpBootManager, but Default and Current are formatted
        /// directly with "B" rather than looked up as loaders.
        /// </summary>
        public static void DumpFirmwareBootManager(BCDFirmwareBootManagerApplication bootmgr)
        {
            try
            {
                Console.WriteLine("Firmware boot manager...");
                Console.WriteLine("Friendly name : " + bootmgr.FriendlyName);
                Console.WriteLine("Alias : " + bootmgr.Alias);
                Console.WriteLine("Id : " + bootmgr.Id.ToString("B"));
                Console.WriteLine("Datatype : " + bootmgr.Datatype.ToString("x"));
                Console.WriteLine("Default OS loader ID : " + bootmgr.Default.ToString("B"));
                Console.WriteLine("Current OS loader ID : " + bootmgr.Current.ToString("B"));
            }
            #region EXCEPTION HANDLING
            catch (TelriRoException be)
            {
                throw;
            }
            catch (Exception e)
            {
                throw new UnexpectedExceptionCaughtException(
                    "Dumping BCD firmware boot manager.",
                    e);
            }
            #endregion
        }

        /// <summary>
        /// Prints the loader's friendly name, alias, braced Id and lowercase-hex Datatype.
        /// </summary>
        public static void DumpOSLoader(BCDOSLoaderApplication osloader)
        {
            try
            {
                Console.WriteLine("OS loader....");
                Console.WriteLine("Friendly name : " + osloader.FriendlyName);
                Console.WriteLine("Alias : " + osloader.Alias);
                Console.WriteLine("Id " + osloader.Id.ToString("B"));
                Console.WriteLine("Datatype : " + osloader.Datatype.ToString("x"));
            }
            #region EXCEPTION HANDLING
            catch (TelriRoException be)
            {
                
            }
            catch (Exception e)
            {
                throw new UnexpectedExceptionCaughtException(
                    "Dumping BCD OS loader.",
                    e);
            }
            #endregion
        }
    }
}

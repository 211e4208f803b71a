using System;
using System.Collections.Generic;
using System.Management;
using System.Security;
using System.Text;
using System.IO;
using MelneRa.TelriRo.Common.DeviceAndDriverControl;

[assembly: System.Runtime.CompilerServices.InternalsVisibleTo("DeviceControl.Tests")]

namespace Win32SetupAPI
{
    /// <summary>
    /// A helper class to interrograte the computer about it's devices.
    /// </summary>
    public class DeviceInformationProvider
    {
        /// <summary>
        /// HRESULT of the inner exception (Win32Exception) of a failed service lookup: that service
        /// is not present on the computer and is ignored, the device is still listed; any other
        /// failure there (a rejected service) drops the device.
        /// </summary>
        public const Int32 E_FAIL = unchecked((Int32)0x80004005);
        private string computerName;

        public DeviceInformationProvider()
        {
            // Used as the host in the WMI path, so queries always target the local machine by its
            // NetBIOS name.
            computerName = System.Windows.Forms.SystemInformation.ComputerName;
        }

        /// <summary>
        /// Calls RetrieveDeviceDescriptions with parameters that will parameterize
        /// the search so it populates a List<> with the device classes that should be
        /// loaded during the BCD phase. 
        /// It's done by returning devices of classes:
        /// System, Computer, Processor, and the storage, bus, input and port classes.
        /// No device classes are excluded.
        /// </summary>
        /// <returns>List of DeviceDescriptions that are known to need these devices during the BCD phase.</returns>
        public List<DeviceDescription> RetrieveDeviceDescriptionsForBootCriticalDevices()
        {
            var tagsOfInterest = new[] { "System", "Computer", "Processor", "PCMCIA", "HDC", "SCSIAdapter", "DiskDrive", "CDROM", "FDC",
                    "FloppyDisk", "Volume", "USB", "SBP2", "1394", "Enum1394", "Keyboard", "Mouse", "HIDClass", "Ports"};

            // An empty exclusion array, not null, so the default exclusions of
            // RetrieveDeviceDescriptions are not applied and nothing is excluded.
            var thisIsNotAnotherSubtag_DoUseIt = new string[] { };
                
            return RetrieveDeviceDescriptions(tagsOfInterest, thisIsNotAnotherSubtag_DoUseIt);
        }

        /// <summary>
        /// Calls RetrieveDeviceDescriptions with parameters that will parameterize
        /// the search so it populates a List<> only with devices on this computer
        /// that have missing drivers. It calls with 
        /// onlyShowDevicesWithMissingDrivers set to true.
        /// </summary>
        /// <returns>List of DeviceDescriptions which have missing drivers.</returns>
        public List<DeviceDescription> RetrieveDeviceDescriptionsForDevicesWithMissingDrivers()
        {
            // Passing null for both arrays selects the default include and exclude lists.
            var thisIsNotAnotherSubtag_DoUseIt = true;
            return RetrieveDeviceDescriptions(null, null, thisIsNotAnotherSubtag_DoUseIt);
        }

        /// <summary>
        /// User arranges SetupAPI in ways that is already known to be either needed or devices that
        /// they don't want to include.
        /// </summary>
        /// <param name="deviceIdClassesToInclude">Array of string, the class of the device in "quotes", eg. "System".
        /// Hardware device IDs in SetupAPI are typically 3 characters separated by a backslash - e.g.:
        /// ACPI\HPQ0006
        /// The first part of the hardware ID is the enumerator. The second part is the type of hardware, 
        /// the third part an ID number. 
        /// Defaults to
        ///    "DISPLAY"
        ///    HID\
        ///    HDAUDIO\
        ///    IDE\
        ///    PCI\
        ///    ROOT\
        ///    SCSI\
        ///    STORAGE\
        ///    SW\
        ///    USB\
        ///    USBSTOR\
        ///    UMB          
        /// </param>
        /// <param name="deviceIdClassesToExclude">Array of string, the class of the device in "quotes", eg. "System".
        /// Hardware device IDs in SetupAPI are typically 3 characters separated by a backslash - e.g.:
        /// ACPI\HPQ0006
        /// The first part of the hardware ID is the enumerator. The second part is the type of hardware, 
        /// the third part an ID number. 
        /// Defaults to
        ///    ACPI_HAL\
        ///    ACPI\
        ///    NAL
        /// to exclude.
        /// </param>
        /// <param name="onlyShowDevicesWithMissingDrivers">Indication to the function to skip over devices which have drivers properly installed.</param>
        public List<DeviceDescription> RetrieveDeviceDescriptions(string[] deviceIdClassesToInclude = null, string[] deviceIdClassesToExclude = null, bool onlyShowDevicesWithMissingDrivers = false)
        {

            // Null means "use the defaults"; an empty array is kept as given and then matches
            // nothing.
            if (deviceIdClassesToInclude == null)
            {
                deviceIdClassesToInclude = new[] { "DISPLAY", "HID", "HDAUDIO", "IDE", "PCI", "ROOT", "SCSI", "STORAGE", "SW", "USB", "USBSTOR", "UMB" };
            }
            if (deviceIdClassesToExclude == null)
            {
                deviceIdClassesToExclude = new[]{"ACPI_HAL", "ACPI", "NAL" };
            }


            ManagementScope scope = CreateNewManagementScope(computerName);

            var q = new SelectQuery("Select * from Win32_PNPEntity");

            List<DeviceDescription> listOfFoundDevicesWeWant = new List<DeviceDescription>();

            try
            {
                using (ManagementObjectSearcher mos = new ManagementObjectSearcher(scope, q))
                {
                    var moc = mos.Get();

                    foreach (ManagementObject mo in moc)
                    {
                        DeviceDescription DD = new DeviceDescription();

                        // WMI returns null for an absent array property, so the copies below stay
                        // empty and the property is later set to null rather than to an empty
                        // list.
                        var ss = (string[])mo["HardwareID"];
                        List<string> justAList1 = new List<string>();
                        if (ss != null)
                        foreach (var s in ss)
                        {
                            justAList1.Add(s);
                        }

                        var s2 = (string[])mo["CompatibleID"];
                        List<string> justAList2 = new List<string>();
                        if (s2 != null)
                        foreach (var s in s2)
                        {
                            justAList2.Add(s);
                        }

                        var s3 = (UInt16[])mo["PowerManagementCapabilities"];
                        List<UInt16> justAList3 = new List<UInt16>();
                        if (s3 != null)
                        foreach (var s in s3)
                        {
                            justAList3.Add(s);
                        }

                        // Convert.ToUInt16 and the other Convert calls turn a null WMI value into
                        // 0 or false, so missing numeric properties read as zero.
                        DD.Availability = Convert.ToUInt16( mo["Availability"]);
                        DD.Caption = (string)(mo["Caption"]!=null ? mo["Caption"].ToString() : null);
                        DD.ClassGuid = (string)(mo["ClassGuid"] != null ? mo["ClassGuid"].ToString() : null);
                        DD.CompatibleID = mo["CompatibleID"] != null ? justAList2 : null;
                        DD.ConfigManagerErrorCode = Convert.ToUInt32(mo["ConfigManagerErrorCode"]);
                        DD.ConfigManagerUserConfig = Convert.ToBoolean(mo["ConfigManagerUserConfig"]);
                        DD.CreationClassName = (string)(mo["CreationClassName"] != null ? mo["CreationClassName"].ToString() : null);
                        DD.Description = (string)(mo["Description"] != null ? mo["Description"].ToString() : null);
                        DD.DeviceID = (string)(mo["DeviceID"] != null ? mo["DeviceID"].ToString() : null);
                        // Convert.ToBoolean on a null string yields false; a non-null string other
                        // than "True" or "False" throws and aborts the whole listing.
                        DD.ErrorCleared = Convert.ToBoolean((String)(mo["ErrorCleared"] != null ? mo["ErrorCleared"].ToString() : null));
                        DD.ErrorDescription = (string)(mo["ErrorDescription"] != null ? mo["ErrorDescription"].ToString() : null);
                        DD.HardwareID = mo["HardwareID"] != null ? justAList1 : null;
                        DD.InstallDate = Convert.ToDateTime(mo["InstallDate"]);
                        DD.LastErrorCode = Convert.ToUInt32(mo["LastErrorCode"]);
                        DD.Manufacturer = (string)(mo["Manufacturer"] != null ? mo["Manufacturer"].ToString() : null);
                        DD.Name = (string)(mo["Name"] != null ? mo["Name"].ToString() : null);
                        DD.PNPDeviceID = (string)(mo["PNPDeviceID"] != null ? mo["PNPDeviceID"].ToString() : null);
                        DD.PowerManagementCapabilities = mo["PowerManagementCapabilities"] != null ? justAList3 : null;
                        DD.PowerManagementSupported = Convert.ToBoolean(mo["PowerManagementSupported"]);
                        DD.Service = (string)(mo["Service"] != null ? mo["Service"].ToString() : null);
                        DD.Status = (string)(mo["Status"] != null ? mo["Status"].ToString() : null);
                        DD.StatusInfo = Convert.ToUInt16(mo["StatusInfo"]);
                        DD.SystemCreationClassName = (string)(mo["SystemCreationClassName"] != null ? mo["SystemCreationClassName"].ToString() : null);
                        DD.SystemName = (string)(mo["SystemName"] != null ? mo["SystemName"].ToString() : null);                     
                        
                        // The string is broken up by back slashes; the device's setup class name
                        // (e.g. DiskDrive, read from its class key) is added as one more part.
                        var parts = (DD.DeviceID + "\\" + Microsoft.Win32.Registry.GetValue(@"HKEY_LOCAL_MACHINE\SYSTEM\CurrentControlSet\Control\Class\" + DD.ClassGuid, "Class", null)).Split(new[] { '\\'});
                        var IsAMatch = false;
                        var isExcluded = false;

                        // is the device class in the list of the ones we're shooting for?
                        foreach (var part in parts)
                        {
                            // Exclusion wins over inclusion: an excluded part anywhere stops the
                            // scan even if an earlier part was included. Matching is exact and
                            // case-sensitive.
                            if (ThereIsAMatch( part, deviceIdClassesToExclude ) ) // reject, due to exclusion found
                            {
                                isExcluded = true;
                                break;                                
                            }
                            if (ThereIsAMatch(part, deviceIdClassesToInclude)) // accept, due to inclusion found
                            {
                                IsAMatch = true;
                            }
                        }

                        if (IsAMatch && !isExcluded)
                        {
                            // A stopped or recognizer service rejects the device: it is not
                            // listed. A service that is not present on the computer is ignored
                            // and the device is still listed.
                            if (DD.Service!=null) // check if it's the service we'd expect to see
                            {
                                // if the service is not running, any service type will cause an exception
                                try
                                {
                                    var serviceController = new System.ServiceProcess.ServiceController(DD.Service);
                                    if (!serviceController.Status.Equals(System.ServiceProcess.ServiceControllerStatus.Running))
                                    {
                                        throw new SetupException("rejecting: " + DD.Name + 
                                                                " service: " + DD.Service +
                                                                "    status = " + serviceController.Status, null, 0);
                                    }
                                    else if ((serviceController.ServiceType & System.ServiceProcess.ServiceType.RecognizerDriver)!=0)
                                    {
                                        throw new SetupException("rejecting: " + DD.Name +
                                                                " service: " + DD.Service +
                                                                "    status = " + serviceController.Status, null, 0);
                                    }   
                                                                     
                                }
                                catch (Exception e3)
                                {
                                    if (!((e3.InnerException!=null) && (e3.InnerException.HResult == E_FAIL)))
                                    {
                                        continue;
                                    }
                                }                                                                                                     
                            }
                            // ConfigManagerErrorCode 0 means the device is working, so only
                            // devices reporting a problem are kept.
                            if (onlyShowDevicesWithMissingDrivers)
                            {
                                if (DD.ConfigManagerErrorCode!=0)
                                {
                                    listOfFoundDevicesWeWant.Add(DD);
                                }
                            }
                            else
                            {
                                listOfFoundDevicesWeWant.Add(DD);
                            }
                        }                                        
                    }                    
                }
            }
            catch (Exception e)
            {
                // Every other failure reaches the caller wrapped once more in a SetupException.
                var newE = new SetupException("Unexpected exception in RetrieveDeviceDescriptions", e, 0);
                throw newE;
            }

            return listOfFoundDevicesWeWant;
        }

        /// <summary>
        /// A helper custom function to iterate a list and compare to determine if a string is in the list.
        /// </summary>
        /// <param name="searchString">a string for which to search</param>
        /// <param name="stringsToLookInside">a list of strings in which to search for the searchString</param>
        internal bool ThereIsAMatch(string searchString, string[] stringsToLookInside)
        {
            // Exact, case-sensitive comparison; a null array throws.
            foreach (var hayStringToLookInside in stringsToLookInside)
            {
                if (hayStringToLookInside == searchString)
                {
                    return true;
                }
            }
            return false;
        }

        private ManagementScope CreateNewManagementScope(string server)
        {
            // Example: server "PC01" gives \\PC01\root\cimv2.
            string uri = @"\\" + server + @"\root\cimv2";

            ManagementScope lcScheduleScope = new ManagementScope(uri);
            // Null credentials make WMI use the caller's identity; PacketPrivacy encrypts the
            // traffic.
            ConnectionOptions connection = new ConnectionOptions()
            {
                Username = null,
                Password = null,
                Impersonation = ImpersonationLevel.Impersonate,
                Authentication = AuthenticationLevel.PacketPrivacy
            };

            lcScheduleScope.Options = connection;

            return lcScheduleScope;
        }

        /// <summary>
        /// A handy helper function to put a pretty string on a device description (probably to log it, or console output)
        /// </summary>
        /// <param name="deviceDescription">an object of type DeviceDescription</param>
        /// <returns>a string describing the device</returns>
        public string ToPrettyString(DeviceDescription deviceDescription)
        {
            var data2 = new System.Runtime.Serialization.Json.DataContractJsonSerializer(typeof(DeviceDescription));
            string prettiestOfPrettiestPrints = SerializeJSon<DeviceDescription>(deviceDescription);
            // Commas inside string values are split too, so the result is for reading only and is
            // not valid to parse back as the same JSON.
            return prettiestOfPrettiestPrints.Replace(@",", ",\r\n");
        }
        
        public static string SerializeJSon<T>(T t)
        {
            MemoryStream ms = new MemoryStream();
            System.Runtime.Serialization.Json.DataContractJsonSerializer ser = new System.Runtime.Serialization.Json.DataContractJsonSerializer(typeof(T));
            System.Runtime.Serialization.Json.DataContractJsonSerializerSettings ss = new System.Runtime.Serialization.Json.DataContractJsonSerializerSettings();
            ser.WriteObject(ms, t);
            string jsonString = Encoding.UTF8.GetString(ms.ToArray());
            ms.Close();
            return jsonString;
        }
    }
}

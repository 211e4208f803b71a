using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace Win32SetupAPI
{
    /// <summary>
    /// The Win32_PnPEntity fields DeviceInformationProvider copies for one device. Absent array
    /// properties are null; absent numbers read as zero.
    /// </summary>
    [DataContract]
    public class DeviceDescription
    {
        [DataMember] public UInt16 Availability { get; set; }
        [DataMember] public string Caption { get; set; }
        [DataMember] public string ClassGuid { get; set; }
        [DataMember] public List<string> CompatibleID { get; set; }
        [DataMember] public UInt32 ConfigManagerErrorCode { get; set; }
        [DataMember] public bool ConfigManagerUserConfig { get; set; }
        [DataMember] public string CreationClassName { get; set; }
        [DataMember] public string Description { get; set; }
        [DataMember] public string DeviceID { get; set; }
        [DataMember] public bool ErrorCleared { get; set; }
        [DataMember] public string ErrorDescription { get; set; }
        [DataMember] public List<string> HardwareID { get; set; }
        /// <summary>
        /// An absent date (DateTime.MinValue) is given as UTC, so that the JSON serializer does not
        /// move it below DateTime.MinValue in time zones east of UTC.
        /// </summary>
        [DataMember] public DateTime InstallDate
        {
            get { return installDate == DateTime.MinValue ? DateTime.SpecifyKind(DateTime.MinValue, DateTimeKind.Utc) : installDate; }
            set { installDate = value; }
        }
        private DateTime installDate;
        [DataMember] public UInt32 LastErrorCode { get; set; }
        [DataMember] public string Manufacturer { get; set; }
        [DataMember] public string Name { get; set; }
        [DataMember] public string PNPDeviceID { get; set; }
        [DataMember] public List<UInt16> PowerManagementCapabilities { get; set; }
        [DataMember] public bool PowerManagementSupported { get; set; }
        [DataMember] public string Service { get; set; }
        [DataMember] public string Status { get; set; }
        [DataMember] public UInt16 StatusInfo { get; set; }
        [DataMember] public string SystemCreationClassName { get; set; }
        [DataMember] public string SystemName { get; set; }
    }
}

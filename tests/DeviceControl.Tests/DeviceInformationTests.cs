using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.Serialization.Json;
using System.Text;
using Win32SetupAPI;
using Xunit;

namespace DeviceControl.Tests
{
    public class DeviceInformationTests
    {
        [Fact]
        public void DeviceIdPartsAndClassNamesMatchTheTagsWholeAndCaseSensitive()
        {
            // ThereIsAMatch compares whole strings, case-sensitively. A part that only contains a
            // tag, or differs from it only in case, does not match.
            var provider = new DeviceInformationProvider();
            var bootCriticalTags = new[] { "System", "DiskDrive", "Volume", "Keyboard", "USB" };

            // A disk "SCSI\DISK&VEN_WDC&PROD_X\4&1" of class DiskDrive: only the class part matches.
            Assert.False(provider.ThereIsAMatch("SCSI", bootCriticalTags));
            Assert.False(provider.ThereIsAMatch("DISK&VEN_WDC&PROD_X", bootCriticalTags));
            Assert.True(provider.ThereIsAMatch("DiskDrive", bootCriticalTags));
            Assert.True(provider.ThereIsAMatch("USB", bootCriticalTags));
            // Another case is another name (the default tag "DISPLAY" is an enumerator, "Display"
            // a class), and a device whose class is unknown adds an empty part.
            Assert.False(provider.ThereIsAMatch("DISKDRIVE", bootCriticalTags));
            Assert.False(provider.ThereIsAMatch("", bootCriticalTags));
        }

        [Fact]
        public void PrettyStringIsTheDeviceDescriptionAsJsonOneFieldALine()
        {
            var device = new DeviceDescription
            {
                DeviceID = @"PCI\VEN_8086&DEV_0116\3&11583659&0&10",
                Name = "Intel(R) HD Graphics 3000",
                HardwareID = new List<string> { @"PCI\VEN_8086&DEV_0116&CC_0300", @"PCI\VEN_8086&DEV_0116" },
                ConfigManagerErrorCode = 28,
                Service = null,
            };

            string pretty = new DeviceInformationProvider().ToPrettyString(device);

            // JSON escapes each backslash, so the literal holds four for each one in the device
            // ID. Every field ends with CRLF.
            Assert.Contains("\"DeviceID\":\"PCI\\\\VEN_8086&DEV_0116\\\\3&11583659&0&10\",\r\n", pretty);
            Assert.Contains("\"ConfigManagerErrorCode\":28,\r\n", pretty);
            // CompatibleID is never set, and it is still written, as null.
            Assert.Contains("\"CompatibleID\":null,\r\n", pretty);
            // SerializeJSon's output must read back through DataContractJsonSerializer with the
            // list and strings intact.
            var back = (DeviceDescription)new DataContractJsonSerializer(typeof(DeviceDescription)).ReadObject(
                new MemoryStream(Encoding.UTF8.GetBytes(DeviceInformationProvider.SerializeJSon(device))));
            Assert.Equal(device.HardwareID, back.HardwareID);
            Assert.Equal(device.Name, back.Name);
        }
    }
}

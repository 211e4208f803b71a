using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.Serialization;
using MelneRa.TelriRo.Common.DeviceAndDriverControl;
using Xunit;

namespace DeviceControl.Tests
{
    public class DriverCacheTests
    {
        private static StringListEquatable Paths(params string[] paths)
        {
            var list = new StringListEquatable();
            foreach (var path in paths)
            {
                list.Add(path);
            }
            return list;
        }

        /// <summary>
        /// Writes the dictionary as DataContractSerializer XML under the given file name in dir.
        /// </summary>
        private static void WriteDictionary(string dir, string fileName, Dictionary<string, StringListEquatable> dictionary)
        {
            using (var stream = File.Create(Path.Combine(dir, fileName)))
            {
                new DataContractSerializer(typeof(Dictionary<string, StringListEquatable>)).WriteObject(stream, dictionary);
            }
        }

        [Fact]
        public void PersistedDictionariesAreVerifiedAgainstTheOnesInMemory()
        {
            string dir = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
            Directory.CreateDirectory(dir);
            try
            {
                // Three empty files equal the dictionaries of a new manager, so this first call
                // must not throw.
                var empty = new Dictionary<string, StringListEquatable>();
                WriteDictionary(dir, DriverCacheManager.filenameOfx86DriverDictionary, empty);
                WriteDictionary(dir, DriverCacheManager.filenameOfamd64DriverDictionary, empty);
                WriteDictionary(dir, DriverCacheManager.filenameOfia64DriverDictionary, empty);
                new DriverCacheManager().FillDictionariesUsingPersistedDriverDataAndVerifyEquality(dir);

                // One amd64 entry makes that file alone differ. The SetupException wraps an
                // exception that names the architecture.
                WriteDictionary(dir, DriverCacheManager.filenameOfamd64DriverDictionary,
                    new Dictionary<string, StringListEquatable> { { @"PCI\VEN_8086&DEV_0116", Paths(@"C:\Windows\INF\oem3.inf") } });
                var unequal = Assert.Throws<SetupException>(() => new DriverCacheManager().FillDictionariesUsingPersistedDriverDataAndVerifyEquality(dir));
                Assert.Equal("amd64 not equal!", unequal.InnerException.Message);

                // amd64 still differs here, yet the missing x86 file is the failure reported.
                File.Delete(Path.Combine(dir, DriverCacheManager.filenameOfx86DriverDictionary));
                var missing = Assert.Throws<SetupException>(() => new DriverCacheManager().FillDictionariesUsingPersistedDriverDataAndVerifyEquality(dir));
                Assert.IsType<FileNotFoundException>(missing.InnerException);
            }
            finally
            {
                // The finally removes the folder even when an assert fails.
                Directory.Delete(dir, true);
            }
        }

        [Fact]
        public void DictionariesAreEqualWhenEachIdHasTheSamePathsInTheSameOrder()
        {
            var first = new Dictionary<string, StringListEquatable> { { "PCI\\VEN_1", Paths("a.inf", "b.inf") } };

            Assert.True(first.DictionaryEqual(new Dictionary<string, StringListEquatable> { { "PCI\\VEN_1", Paths("a.inf", "b.inf") } }));
            // Order counts: the same paths reversed are unequal.
            Assert.False(first.DictionaryEqual(new Dictionary<string, StringListEquatable> { { "PCI\\VEN_1", Paths("b.inf", "a.inf") } }));
            Assert.False(first.DictionaryEqual(new Dictionary<string, StringListEquatable> { { "PCI\\VEN_2", Paths("a.inf", "b.inf") } }));
        }

        [Fact]
        public void PropertyOfAKeyWithoutAKnownTypeIsReportedUnknown()
        {
            // A new Guid as fmtid matches no known property key.
            var unknownKey = new SafeNativeMethods.DEVPROPKEY { fmtid = Guid.NewGuid(), pid = 2 };

            Assert.Equal("Unknown property - datatype cannot be determined",
                Win32SetupAPIClass.GetStringVersionOfPropertyValue(unknownKey, new HardwareDeviceInfo()));
        }
    }
}

using System.IO;
using MelneRa.Common.Args;
using MelneRa.Common.EncryptDecrypt;
using Xunit;

namespace Common.Tests
{
    /// <summary>
    /// In the same xUnit collection as LoggerTests, so xUnit never runs this test at the same time
    /// as those.
    /// </summary>
    [Collection("VLLogger")]
    public class ArgumentsTests
    {
        [Fact]
        public void ArgumentsWrittenToTheParameterFileReadBackTheSame()
        {
            var args = new Arguments("CommonTests");
            // A new Arguments starts with an empty logger name, not null.
            Assert.Equal("", args.loggerName);
            args.assemblyName = "RecoveryApp";
            args.url = "http://127.0.0.1/update/";
            args.exePath = @"Program Files\Recovery";
            args.loggerName = "UpdLog";
            args.checkVersionInXML = true;
            args.manifestoFileName = "manifest.txt";
            // A random file name in the temp folder, so concurrent runs never share the file.
            string file = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName() + ".xml");

            Assert.Equal(0, EncryptDecryptXML.ConvertArgumentsObjectToEncryptedXMLFile(args, file));
            Arguments back = EncryptDecryptXML.DecryptToArgumentsObject(file, false);
            File.Delete(file);

            Assert.Equal("RecoveryApp", back.assemblyName);
            Assert.Equal("http://127.0.0.1/update/", back.url);
            Assert.Equal(@"Program Files\Recovery", back.exePath);
            Assert.Equal("UpdLog", back.loggerName);
            Assert.True(back.checkVersionInXML);
            // downloadEXE is never set, so its default false must survive the round trip.
            Assert.False(back.downloadEXE);
            Assert.Equal("manifest.txt", back.manifestoFileName);
        }
    }
}

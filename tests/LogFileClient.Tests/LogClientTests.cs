using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Xml.Linq;
using LogFileClient;
using LogServer;
using Xunit;

namespace LogFileClient.Tests
{
    // Runs the client in an application domain of its own, whose config file is the tests' App.config
    // (LogFileClient.Tests.dll.config) with the log server's port and the account changed; the
    // configuration system reads a config file once per domain (Mono's RefreshSection does nothing).
    public class ClientDomain : MarshalByRefObject
    {
        /// <summary>
        /// Called through a proxy from the test domain; the error text comes back through the out
        /// parameter.
        /// </summary>
        public LogClient.LogFileError UploadLogFile(string path, string name, out string error)
        {
            return new LogClient().UploadLogFile(path, name, out error);
        }

        public LogClient.LogFileError UploadCrashDumpFile(string path)
        {
            return new LogClient().UploadCrashDumpFile(path);
        }
    }

    public class LogClientTests : IDisposable
    {
        /// <summary>
        /// xUnit makes a new instance per test, so each test has its own folder, port and domain.
        /// </summary>
        readonly string dir = Path.Combine(Path.GetTempPath(), "LogFileClientTests-" + Guid.NewGuid().ToString("N"));
        readonly int port;
        AppDomain domain;
        LogFileServerStub server;

        public LogClientTests()
        {
            Directory.CreateDirectory(dir);
            // Port 0 lets the OS choose a free port. The listener stops at once so the stub server
            // can bind that port later.
            TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
        }

        public void Dispose()
        {
            // Null when the test never started a server.
            server?.Stop();
            // The domain's config file lies in dir, so the domain is unloaded before the folder is
            // deleted.
            if (domain != null) AppDomain.Unload(domain);
            Directory.Delete(dir, true);
        }

        ClientDomain Client(string user = null, string password = null)
        {
            XDocument config = XDocument.Parse(File.ReadAllText(AppDomain.CurrentDomain.SetupInformation.ConfigurationFile)
                .Replace("127.0.0.1:8731", "127.0.0.1:" + port));
            foreach (XElement add in config.Root.Element("appSettings").Elements("add"))
            {
                if ((string)add.Attribute("key") == "username" && user != null) add.SetAttributeValue("value", user);
                if ((string)add.Attribute("key") == "password" && password != null) add.SetAttributeValue("value", password);
            }
            string configFile = Path.Combine(dir, "client.config");
            config.Save(configFile);
            // Same application base, so the new domain loads the same assemblies, but reads the
            // rewritten config.
            domain = AppDomain.CreateDomain("LogFileClient", null,
                new AppDomainSetup { ApplicationBase = AppDomain.CurrentDomain.BaseDirectory, ConfigurationFile = configFile });
            return (ClientDomain)domain.CreateInstanceAndUnwrap(typeof(ClientDomain).Assembly.FullName, typeof(ClientDomain).FullName);
        }

        string StartServer()
        {
            string store = Path.Combine(dir, "store");
            server = new LogFileServerStub(port, store);
            server.Start();
            return store;
        }

        string WriteFile(string name, int size)
        {
            byte[] data = new byte[size];
            // Seeded with the size, so files of equal size hold equal bytes.
            new Random(size).NextBytes(data);
            string path = Path.Combine(dir, name);
            File.WriteAllBytes(path, data);
            return path;
        }

        [Fact]
        public void UploadLogFile_StoresTheFileUnderTheGivenName()
        {
            string store = StartServer();
            string log = WriteFile("TelriRoRecovery.log", 70000);

            string error;
            LogClient.LogFileError result = Client().UploadLogFile(log, "IPR-run.log", out error);

            Assert.Equal(LogClient.LogFileError.SUCCESS, result);
            Assert.Equal("", error);
            Assert.Equal(File.ReadAllBytes(log), File.ReadAllBytes(Path.Combine(store, "IPR-run.log")));
        }

        [Fact]
        public void UploadLogFile_ServerResultOtherThanSuccess_IsConvertedByName()
        {
            StartServer();
            string error;
            // The name holds a path separator. The server's non-success result must come back as
            // the LogFileError of the same name.
            LogClient.LogFileError result = Client().UploadLogFile(WriteFile("a.log", 10), "sub/a.log", out error);

            Assert.Equal(LogClient.LogFileError.INVALID_FILENAME, result);
        }

        [Fact]
        public void UploadLogFile_NoServer_ReportsErrorWithTheMessages()
        {
            string error;
            // No StartServer: nothing listens on the port, so the connection is refused.
            LogClient.LogFileError result = Client().UploadLogFile(WriteFile("a.log", 10), "a.log", out error);

            Assert.Equal(LogClient.LogFileError.ERROR, result);
            Assert.Contains("Connection refused", error); // the inner exception's message (Mono's wording)
        }

        [Fact]
        public void UploadCrashDumpFile_SendsTheDumpWithTheDecryptedAccount()
        {
            // The config holds the account encrypted, and the client must decrypt it before
            // sending. The domain can be made before the server starts because nothing connects
            // until the upload.
            ClientDomain client = Client(LogFileSecurity.EncryptString(LogFileSecurity.ToSecureString("logclient")),
                                         LogFileSecurity.EncryptString(LogFileSecurity.ToSecureString("secret")));
            string store = StartServer();
            string dump = WriteFile("crash.dmp", 5000);
            string cwd = Environment.CurrentDirectory;
            Environment.CurrentDirectory = dir; // the client names the dump after the last '\' part of the path
            LogClient.LogFileError result;
            // CurrentDirectory is process-wide, so it is restored in finally even when the upload
            // throws.
            try { result = client.UploadCrashDumpFile("crash.dmp"); }
            finally { Environment.CurrentDirectory = cwd; }

            Assert.Equal(LogClient.LogFileError.SUCCESS, result);
            Assert.Equal(File.ReadAllBytes(dump), File.ReadAllBytes(Path.Combine(store, "crash.dmp")));
        }
    }
}

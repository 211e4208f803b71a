// Stand-in for the log server (the LogFileServer program, another host that is not rebuilt here)
// that LogFileClient uploads the recovery run's log files and crash dumps to.
// It serves the ILogFileServer contract (LogFileClient/src/LogServerRef/ILogFileServer.cs) over
// HTTP on 127.0.0.1 with System.Net.HttpListener: SOAP 1.1 (basicHttpBinding) and SOAP 1.2 with
// WS-Addressing 1.0 (wsHttpBinding with security mode None). Each uploaded file is saved under its
// name in the storage folder; the answer is the contract's LogFileError by name: SUCCESS,
// INVALID_FILENAME for a name that is not a plain file name, FILE_WRITE_ERROR when the file cannot
// be written. No credentials are checked (none travel on these bindings).
// Usage: mono LogServer.exe <port> <storage folder>
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading;
using System.Xml.Linq;

namespace LogServer
{
    public class LogFileServerStub
    {
        const string Soap11 = "http://schemas.xmlsoap.org/soap/envelope/";
        const string Soap12 = "http://www.w3.org/2003/05/soap-envelope";
        const string Wsa10 = "http://www.w3.org/2005/08/addressing";
        const string Contract = "http://tempuri.org/";
        const string ActionBase = "http://tempuri.org/ILogFileServer/";

        readonly HttpListener listener = new HttpListener();
        readonly string storageDir;
        Thread thread;

        public LogFileServerStub(int port, string storageDir)
        {
            this.storageDir = storageDir;
            listener.Prefixes.Add("http://127.0.0.1:" + port + "/");
        }

        public static int Main(string[] args)
        {
            if (args.Length != 2)
            {
                Console.Error.WriteLine("usage: LogServer.exe <port> <storage folder>");
                return 1;
            }
            LogFileServerStub server = new LogFileServerStub(int.Parse(args[0]), args[1]);
            server.Start();
            Console.WriteLine("LogServer listening on http://127.0.0.1:" + args[0] + "/, storing in " + Path.GetFullPath(args[1]));
            Thread.Sleep(Timeout.Infinite);
            return 0;
        }

        public void Start()
        {
            Directory.CreateDirectory(storageDir);
            listener.Start();
            thread = new Thread(Serve) { IsBackground = true };
            thread.Start();
        }

        public void Stop()
        {
            listener.Close();
            thread.Join();
        }

        void Serve()
        {
            while (true)
            {
                HttpListenerContext ctx;
                try { ctx = listener.GetContext(); }
                catch (Exception) { return; } // listener closed
                try { Handle(ctx); }
                catch (Exception e) { Console.Error.WriteLine("LogServer: " + e.Message); }
                finally { ctx.Response.Close(); }
            }
        }

        void Handle(HttpListenerContext ctx)
        {
            XDocument request = XDocument.Load(ctx.Request.InputStream);
            XNamespace soap = request.Root.Name.Namespace;
            XElement op = request.Root.Element(soap + "Body").Elements().First();
            XNamespace c = Contract;
            string dataElement = op.Name == c + "UploadLogFile" ? "logFile" : op.Name == c + "UploadCrashDumpFile" ? "crashDmpFile" : null;
            if (dataElement == null)
            {
                ctx.Response.StatusCode = 500;
                Reply(ctx, soap, request, "Fault", new XElement(soap + "Fault", soap == Soap11
                    ? new object[] { new XElement("faultcode", "s:Client"), new XElement("faultstring", "unknown operation " + op.Name) }
                    : new object[] { new XElement(soap + "Code", new XElement(soap + "Value", "s:Sender")),
                                     new XElement(soap + "Reason", new XElement(soap + "Text", new XAttribute(XNamespace.Xml + "lang", "en"), "unknown operation " + op.Name)) }));
                return;
            }
            string name = (string)op.Element(c + "filename");
            byte[] data = Convert.FromBase64String((string)op.Element(c + dataElement) ?? "");
            string result = Save(name, data);
            Console.WriteLine("LogServer: " + op.Name.LocalName + " " + name + " (" + data.Length + " bytes): " + result);
            Reply(ctx, soap, request, op.Name.LocalName + "Response",
                new XElement(c + (op.Name.LocalName + "Response"), new XElement(c + (op.Name.LocalName + "Result"), result)));
        }

        string Save(string name, byte[] data)
        {
            if (string.IsNullOrEmpty(name) || name == "." || name == ".." || name.IndexOfAny(Path.GetInvalidFileNameChars().Concat(new[] { '\\', '/', ':' }).ToArray()) >= 0)
                return "INVALID_FILENAME";
            try
            {
                File.WriteAllBytes(Path.Combine(storageDir, name), data);
                return "SUCCESS";
            }
            catch (Exception)
            {
                return "FILE_WRITE_ERROR";
            }
        }

        void Reply(HttpListenerContext ctx, XNamespace soap, XDocument request, string action, XElement body)
        {
            XElement header = null;
            if (soap == Soap12)
            {
                // WS-Addressing 1.0: the reply names its action and the request it answers.
                XNamespace wsa = Wsa10;
                XElement messageId = request.Root.Element(soap + "Header")?.Element(wsa + "MessageID");
                header = new XElement(soap + "Header",
                    new XElement(wsa + "Action", new XAttribute(soap + "mustUnderstand", "1"),
                        action == "Fault" ? "http://www.w3.org/2005/08/addressing/soap/fault" : ActionBase + action),
                    messageId == null ? null : new XElement(wsa + "RelatesTo", messageId.Value));
            }
            XDocument reply = new XDocument(new XElement(soap + "Envelope", new XAttribute(XNamespace.Xmlns + "s", soap.NamespaceName),
                header, new XElement(soap + "Body", body)));
            byte[] bytes = new UTF8Encoding(false).GetBytes(reply.ToString(SaveOptions.DisableFormatting));
            ctx.Response.ContentType = (soap == Soap12 ? "application/soap+xml" : "text/xml") + "; charset=utf-8";
            ctx.Response.ContentLength64 = bytes.Length;
            ctx.Response.OutputStream.Write(bytes, 0, bytes.Length);
        }
    }
}

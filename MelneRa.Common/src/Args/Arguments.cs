namespace MelneRa.Common.Args
{
    using MelneRa.Logger;

    /// <summary>
    /// Holds the settings one run works with. Every string field starts as "" and both bools as
    /// false, so callers can test Length without a null check.
    /// </summary>
    public class Arguments
    {
        public string assemblyName;
        public string url;
        public string exePath;
        public string currentExeVersion;
        public string exeFileName;
        public string zipPackageUrl;
        public string zipPackageFileName;
        public string xmlFileName;
        public string xmlURL;
        public string xmlNodeName;
        /// <summary>
        /// This null initializer never survives construction, because every constructor sets the
        /// field to "".
        /// </summary>
        public string loggerName = null;
        public string exeServerIP;
        public string exeServerDNS;
        public string xmlServerIP;
        public string xmlServerDNS;
        public bool showWindow;
        public bool checkVersionInXML;
        public bool downloadEXE;
        public string manifestoFileName;
        public string username;
        public string password;
        private VLLogger logger = null;

        /// <summary>
        /// Whatever loggerName is passed, the field of the same name ends as "".
        /// </summary>
        public Arguments(string loggerName = null)
        {
            if (logger != null)
            {
                logger = VLLogger.CreateLoggerInstance(loggerName);
            }
            assemblyName = "";
            url = "";
            exePath = "";
            currentExeVersion = "";
            exeFileName = "";
            zipPackageFileName = "";
            zipPackageUrl = "";
            checkVersionInXML = false;
            downloadEXE = false;
            exeFileName = "";
            exeServerIP = "";
            exeServerDNS = "";
            xmlFileName = "";
            xmlURL = "";
            xmlServerIP = "";
            xmlServerDNS = "";
            xmlNodeName = "";
            this.loggerName = "";
            manifestoFileName = "";
            username = "";
            password = "";
        }

        /// <summary>
        /// The given instance is stored as it is, including null.
        /// </summary>
        public Arguments(VLLogger loggerInstance)
        {
            logger = loggerInstance;
            assemblyName = "";
            url = "";
            exePath = "";
            currentExeVersion = "";
            exeFileName = "";
            zipPackageFileName = "";
            zipPackageUrl = "";
            checkVersionInXML = false;
            downloadEXE = false;
            exeFileName = "";
            exeServerIP = "";
            exeServerDNS = "";
            xmlFileName = "";
            xmlURL = "";
            xmlServerIP = "";
            xmlServerDNS = "";
            xmlNodeName = "";
            loggerName = "";
            manifestoFileName = "";
            username = "";
            password = "";
        }

        /// <summary>
        /// Private, so outside code must choose one of the two public constructors.
        /// </summary>
        private Arguments()
        {
            assemblyName = "";
            url = "";
            exePath = "";
            currentExeVersion = "";
            exeFileName = "";
            zipPackageFileName = "";
            zipPackageUrl = "";
            checkVersionInXML = false;
            downloadEXE = false;
            exeFileName = "";
            exeServerIP = "";
            exeServerDNS = "";
            xmlFileName = "";
            xmlURL = "";
            xmlServerIP = "";
            xmlServerDNS = "";
            xmlNodeName = "";
            loggerName = "";
            manifestoFileName = "";
            username = "";
            password = "";
        }
    }
}

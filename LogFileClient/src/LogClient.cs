using System;
using System.Linq;
using System.ServiceModel;
using LogFileClient.LogServerRef;
using System.Configuration;
using System.Security;
using System.IO;
using System.Diagnostics;
using System.Net;

namespace LogFileClient
{
    public class LogClient : ILogClient
    {
        /// <summary>
        /// Uploads one log file and returns its status. error stays "" unless an exception was
        /// caught.
        /// </summary>
        public LogFileError UploadLogFile(string logfilePath, string saveLogFileName, out string error)
        {
            error = "";
            LogFileError retVal = LogFileError.ERROR;

            LogFileClient.LogServerRef.LogFileServerClient proxy = null;
            try
            {
                proxy = null;

                proxy = new LogFileClient.LogServerRef.LogFileServerClient("BasicHttpBinding_ILogFileServer");
                

                if (proxy != null)
                {
                    if (ConfigurationManager.AppSettings["username"] != null)
                    {
                        // Get Token
                        string userName = ConfigurationManager.AppSettings["username"].ToString();
                        // If the "password" key is absent, ToString throws and the general handler
                        // returns ERROR.
                        string userPassword = ConfigurationManager.AppSettings["password"].ToString();

                        // Here the settings are only checked for being non-empty. They are not
                        // decrypted.
                        if (userName.Length > 0 && userPassword.Length > 0)
                        {
                            if(logfilePath != null && logfilePath.Length > 0){
                                byte[] logFile = null;
                                // FileShare.ReadWrite lets the file be read while the logging
                                // application still holds it open for writing.
                                using (FileStream reader = new FileStream(logfilePath, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
                                {
                                    logFile = new byte[reader.Length];
                                    reader.Read(logFile, 0, (int)reader.Length);
                                }

                                if(logFile != null && logFile.Length > 0)
				{
                                    string logFileNameToUse = "";
                                    // This setting is process-wide and affects every later HTTP
                                    // connection in the application. It must be set before the
                                    // call so the connection can negotiate TLS 1.2, 1.1 or 1.0.
                                    System.Net.ServicePointManager.SecurityProtocol = System.Net.SecurityProtocolType.Tls12 | System.Net.SecurityProtocolType.Tls11 | System.Net.SecurityProtocolType.Tls;
                                    if (saveLogFileName != null && saveLogFileName.Length > 0) {
                                        logFileNameToUse = saveLogFileName;
                                    }else {
                                      // Only '\\' is treated as a separator. A path ending in '\\'
                                      // leaves an empty last part, which gives a timestamp-only
                                      // name.
                                      string[] logFileSplitter = logfilePath.Split('\\');
                                      string short1 = logFileSplitter[logFileSplitter.Length - 1];
                                      if (short1 != null && short1.Length > 0) {
                                        // The name is "IPR-", a 12-hour timestamp with AM/PM, a
                                        // dash and the source name, plus ".log". For example,
                                        // C:\logs\app.txt gives
                                        // "IPR-yyyy-MM-dd_03-05-09-PM-app.txt.log", and ".log" is
                                        // added even when an extension exists.
                                        logFileNameToUse = string.Format("IPR-{0:yyyy-MM-dd_hh-mm-ss-tt}-" + short1, DateTime.Now);
                                      }else {
                                        logFileNameToUse = string.Format("IPR-{0:yyyy-MM-dd_hh-mm-ss-tt}", DateTime.Now);
                                      }
                                      logFileNameToUse = logFileNameToUse + ".log";
                                    }
                                    
                                    LogFileClient.LogServerRef.LogFileError error2 = proxy.UploadLogFile(logFileNameToUse, logFile);
                                    // The service returns the generated LogServerRef.LogFileError,
                                    // not the nested enum. The result is converted by member name,
                                    // so both enums must keep the same names. A name missing here
                                    // makes Enum.Parse throw, and the general handler then returns
                                    // ERROR.
                                    if (""+error2 == ""+LogFileError.SUCCESS) {
                                      retVal = LogFileError.SUCCESS;
                                    }else {
                                        retVal = (LogFileError)System.Enum.Parse(typeof(LogFileError), "" + error2);
                                    }
				} else {
                                    // An empty file is reported as FILE_NOT_FOUND. A missing file
                                    // throws in the FileStream constructor instead, and the result
                                    // is ERROR with the message in error.
                                    retVal = LogFileError.FILE_NOT_FOUND;
				}
                            }else {
                                retVal = LogFileError.INVALID_FILENAME;
                            }
                        }else {
                            retVal = LogFileError.INVALID_TOKEN;
                        }
                    }else{
                      retVal = LogFileError.INVALID_TOKEN;
                    }
                    proxy.Close();
                }else {
                    retVal = LogFileError.INVALID_ENDPOINT;
                }
            }
            catch (CommunicationException commException)
            {
              Console.WriteLine("There was a communication problem. " + commException.Message + commException.StackTrace);
              // The match is case-sensitive. Without "unauthorized" in the message or the inner
              // message, the result stays ERROR, and error receives the outer and inner messages.
              if (commException.Message.Contains("unauthorized"))
              {
                retVal = LogFileError.INVALID_TOKEN;
              }
              if (commException.InnerException != null && commException.InnerException.Message.Contains("unauthorized"))
              {
                retVal = LogFileError.INVALID_TOKEN;
              }
              string err = commException.Message;
              if (commException.InnerException != null)
              {
                err = err + commException.InnerException.Message;
              }
              error = err;
            }
            catch (Exception unkownException)
            {
              // error receives the message, then "__WW_", then the full exception text including
              // the stack trace, then the inner message.
              string err = "Exception Encountered:" + unkownException.Message + "__WW_" + unkownException.ToString();
              if(unkownException.InnerException != null) {
                err = err + unkownException.InnerException.Message;
              }
              error = err;
            }
            return retVal;
        }

        /// <summary>
        /// Uploads a crash dump under its own file name, using decrypted credentials. Any exception
        /// yields ERROR or INVALID_TOKEN, and no message is returned.
        /// </summary>
        public LogFileError UploadCrashDumpFile(string crashdumpPath)
        {
            LogFileError retVal = LogFileError.ERROR;
            try
            {
                LogFileClient.LogServerRef.LogFileServerClient proxy = null;
                
                string useHTTPS = "true";//set to false to turn HTTPS off.
                if (ConfigurationManager.AppSettings["UseHTTPS"] != null) {
                    useHTTPS = ConfigurationManager.AppSettings["UseHTTPS"].ToString();
                }
                
                // Only these three spellings select the secure binding. Any other configured
                // value, such as "yes", selects the plain binding.
                if (useHTTPS == "true" || useHTTPS == "True" || useHTTPS == "TRUE") {
                  proxy = new LogFileClient.LogServerRef.LogFileServerClient("wsSecureHttpBinding_ILogFileServer");
                }else{
                  proxy = new LogFileClient.LogServerRef.LogFileServerClient("wsHttpBinding_ILogFileServer");
                }
                
                if (proxy != null)
                {
                  if (ConfigurationManager.AppSettings["username"] != null)
                  {
                        // Get Token
                        string userName = "";
                        string userPassword = "";
                        // If a key is missing or a value cannot be decrypted for the current
                        // Windows user, both outputs are "" and the result is INVALID_TOKEN.
                        GetEncryptedConfigUserPassword(out userName, out userPassword);
                    
                        if (userName.Length > 0 && userPassword.Length > 0)
                        {
                            // Both credential kinds are filled so that whichever client credential
                            // type the configured binding uses gets the account.
                            proxy.ClientCredentials.Windows.ClientCredential.UserName = userName;
                            proxy.ClientCredentials.Windows.ClientCredential.Password = userPassword;
                            proxy.ClientCredentials.UserName.UserName = userName;
                            proxy.ClientCredentials.UserName.Password = userPassword;
                            
                            if(crashdumpPath != null && crashdumpPath.Length > 0){
                                // A missing file throws here, which gives ERROR.
                                byte[] crashDumpFile = File.ReadAllBytes(crashdumpPath);
                                if(crashDumpFile != null && crashDumpFile.Length > 0){
                                
                                    string[] dmpFileSplitter = crashdumpPath.Split('\\');
                                
                                    string dmpFileNameToUse = "";
                                    if(dmpFileSplitter.Length > 0){
                                        dmpFileNameToUse = dmpFileSplitter[dmpFileSplitter.Length-1];
                                        if(dmpFileNameToUse != null && dmpFileNameToUse.Length > 0){
                                            System.Net.ServicePointManager.SecurityProtocol = System.Net.SecurityProtocolType.Tls12 | System.Net.SecurityProtocolType.Tls11 | System.Net.SecurityProtocolType.Tls;
                                            LogFileClient.LogServerRef.LogFileError result = proxy.UploadCrashDumpFile(dmpFileNameToUse, crashDumpFile);
                                            if (""+result == ""+LogFileError.SUCCESS) {
                                              retVal = LogFileError.SUCCESS;
                                            }else {
                                              retVal = (LogFileError)System.Enum.Parse(typeof(LogFileError), "" + result);
                                            }
                                        }else{
                                            retVal = LogFileError.INVALID_FILENAME;
                                        }
                                    }else{
                                        retVal = LogFileError.INVALID_FILENAME;
                                    }
                                }else{
                                    retVal = LogFileError.FILE_NOT_FOUND;
                                }
                            }else{
                                retVal = LogFileError.INVALID_FILENAME;
                            }
                        }else{
                            retVal = LogFileError.INVALID_TOKEN;
                        }
                    }else{
                      retVal = LogFileError.INVALID_TOKEN;
                    }
                    proxy.Close();
                }else{
                  retVal = LogFileError.INVALID_ENDPOINT;
                }
            }
            catch (CommunicationException commException)
            {
              Console.WriteLine("There was a communication problem. " + commException.Message + commException.StackTrace);
              if (commException.Message.Contains("unauthorized"))
              {
                retVal = LogFileError.INVALID_TOKEN;
              }
            }
            catch (Exception unkownException)
            {
              string err = unkownException.Message;
            }
            return retVal;
        }

        #region Encrypted user and password in the config
        /// <summary>
        /// Encrypts the username and password now stored in appSettings and returns them as Base64
        /// text to write back. Only the same Windows user can decrypt them. Returns false, with
        /// empty outputs, when either key is missing.
        /// </summary>
        public bool SetNewUserPassword(string username, string password, out string encryptedUser, out string encryptedPass)
        {
            bool retVal = false;
            encryptedUser = "";
            encryptedPass = "";
            if (ConfigurationManager.AppSettings["username"] != null && ConfigurationManager.AppSettings["password"] != null)
            {
                // Get Token
                string userName = ConfigurationManager.AppSettings["username"].ToString();
                string userPassword = ConfigurationManager.AppSettings["password"].ToString();
                System.Security.SecureString originalUserName = new System.Security.SecureString();
                System.Security.SecureString originalUserPassword = new System.Security.SecureString();
                foreach(char c in userName){
                    originalUserName.AppendChar(c);
                }
                foreach(char c1 in userPassword){
                    originalUserPassword.AppendChar(c1);
                }
                
                encryptedUser = LogFileSecurity.EncryptString(originalUserName);
                encryptedPass = LogFileSecurity.EncryptString(originalUserPassword);
                
                string newUser = "";
                string newPassword = "";
                GetEncryptedConfigUserPassword(out newUser, out newPassword);
                
                retVal = true;
            }
            return retVal;
        }
    
        /// <summary>
        /// Both outputs stay "" when either key is missing. A value that fails to decrypt yields
        /// "".
        /// </summary>
        private void GetEncryptedConfigUserPassword(out string username, out string password)
        {
            username = "";
            password = "";
            if (ConfigurationManager.AppSettings["username"] != null && ConfigurationManager.AppSettings["password"] != null)
            {
                // Get Token
                string userName = ConfigurationManager.AppSettings["username"].ToString();
                string userPassword = ConfigurationManager.AppSettings["password"].ToString();
                
                System.Security.SecureString originalUserName = LogFileSecurity.DecryptString(userName);
                System.Security.SecureString originalUserPassword = LogFileSecurity.DecryptString(userPassword);
                
                username = LogFileSecurity.ToInsecureString(originalUserName);
                password = LogFileSecurity.ToInsecureString(originalUserPassword);
            }
        }
    
        /// <summary>
        /// Member names must match LogServerRef.LogFileError, because upload results are converted
        /// between the two enums by name.
        /// </summary>
        public enum LogFileError
        {
            ERROR,
            SUCCESS,
            INVALID_TOKEN,
            NO_NETWORK,
            FILE_NOT_FOUND,
            FILE_ACCESS_DENIED,
            FILE_WRITE_ERROR,
            INVALID_FILENAME,
            INVALID_ENDPOINT
        }
        #endregion
    }
}

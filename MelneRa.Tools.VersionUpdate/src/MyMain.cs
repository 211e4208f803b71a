using MelneRa.Common.Args;
using MelneRa.Logger;

using MelneRa.Common.EncryptDecrypt;

using System;
using System.IO;
using System.Windows;


using System.Management;
using System.Diagnostics;



using System.Net.NetworkInformation;



using MelneRa.Tools.VersionUpdate;

namespace MelneRa.Tools.VersionUpdate
{
    /// <summary>
    /// MyMain
    ///
    /// This is the main program for the MelneRa Tools - Update 
    /// application.
    /// </summary>
    static class MyMain
    {

        private static VLLogger logger = null;


        /// <summary>
        /// enum ArgIndex
        /// 
        /// describes order of arguments received from main program.
        /// </summary>
        public enum ArgIndex
        {
            ServerLocationOfXMLFile,
            NameOfXMLFile,
            ServerLocationOfEXEFile,
            NameOfEXEFile,
            NameOfLogger,
            CurrentVersionOfExe,
            NameOfXMLNode,
            HideWindow

        }; // End Enum ArgIndex


        /// <summary>
        /// Both statuses start as "ERROR". The parameter-file path returns 0 only when
        /// downloadExeStatus equals "SUCCESSFUL_UPDATE" exactly, and any other value yields exit
        /// code 1.
        /// </summary>
        public static string compareVersionStatus = "ERROR";
        public static string downloadExeStatus = "ERROR";


        /// <summary>
        /// This is set only on the parameter-file path, so CloseApp does nothing when Main was
        /// started with four arguments.
        /// </summary>
        private static System.Windows.Application mainWindowApp = null;
        
        


        // Main
        [STAThread]
        public static int Main(string[] args)
        {
            Boolean cantContinue = false;



            string currentExeVersion = "";
            Boolean checkVersionInXML = true;

            Boolean downloadEXE = true;
            string exeFileName = "";
            string exeServerURL = "";
            string exeServerIP = "";
            string exeServerDNS = "";

            string xmlFileName = "";
            string xmlURL = "";
            string xmlServerIP = "";
            string xmlServerDNS = "";

            string xmlNodeName = "";

            string loggerName = "";

             
            if (args != null && args.Length > 0)
            {

                string arg0 = "";


                // make sure to delete the outcome txt file before we start our program.  We need to know whether our program completes
                // correctly.
                if (File.Exists("UpdateProgramStatus.txt"))
                {
                    try
                    {
                        File.Delete("UpdateProgramStatus.txt");
                    }
                    catch (System.Exception ex)
                    {
                        // Failing to delete the old status file does not stop the update, and the
                        // exception is logged only if a logger exists.
                        if (logger != null)
                        {
                            logger.LogMessage("Exception trying to delete UpdateProgramStatus.txt was: {0}", ex.Message, LogLevel.ERROR);
                        }
                    }
                }


                string argsMsg = "MyMain received " + args.Length + " args.";

                for (short i = 0; i < args.Length; i++)
                {
                    argsMsg = argsMsg + " arg[" + i + "] = " + args[i];
                }

                
                // A single argument names an encrypted parameter file, and an empty one falls back
                // to TelriRoRecoveryUpdateParams.xml in the working directory. Argument counts
                // other than 1 and 4 skip both branches and end with exit code 2 at the bottom of
                // Main.
                if (args.Length == 0 || args.Length == 1)
                {
                    Arguments callerArgs = new Arguments();

                    if (args.Length == 1)
                    {
                        arg0 = args[0];
                    }
                    else
                    {
                        arg0 = "TelriRoRecoveryUpdateParams.xml";
                    }


                    string doso = "";

                    if (arg0 != null && arg0 != "")
                    {
                        doso = arg0;
                    }
                    else
                    {
                        doso = "TelriRoRecoveryUpdateParams.xml";
                    }

 

                    if (File.Exists(doso))
                    {
                        callerArgs = MelneRa.Common.EncryptDecrypt.EncryptDecryptXML.DecryptToArgumentsObject(doso, false);
                    }
                    else
                    {
                        // Environment.Exit ends the process here, so a missing parameter file
                        // reaches the caller as exit code 2.
                        Environment.Exit(2);
                        return 2;
                    }



                    // A file that exists but decrypts to null ends the process with exit code 3.
                    if (callerArgs == null)
                    {
                        Environment.Exit(3);
                        return 3;
                    }
                     
                    MainWindow mainCheckForUpdatesWindow = new MainWindow( callerArgs );
                    logger = VLLogger.CreateLoggerInstance(callerArgs.loggerName);
                    Application app = new Application();
                    mainWindowApp = app;

                    // An exception escaping the message loop is logged and returns 4.
                    try
                    {
                        app.Run( mainCheckForUpdatesWindow );
                    }
                    catch( System.Exception ex )
                    {
                        if (logger != null)
                        {
                            logger.LogMessage("Unhandled exception caught in MyMain. Exception was {0}", ex.Message);
                            HandleException(ex);
                        }

                        return 4;
                    }

                    app.Shutdown( mainCheckForUpdatesWindow.returnValue );

                    // The window's returnValue is not the exit code on this path. Only
                    // downloadExeStatus decides between 0 and 1.
                    if( MyMain.downloadExeStatus == "SUCCESSFUL_UPDATE")
                    {
                        return 0;
                    }
                    else
                    {
                        return 1;
                    }
                }
                else if (args.Length == 4)
                {
                    
                    // arg[0] = XML URL
                    try
                    {
                        // The four values come in ArgIndex order: XML server location, XML file
                        // name, EXE server location, EXE file name. Each is checked in turn, and
                        // the first rejected value shows a message and returns 99.
                        if (args[(int)ArgIndex.ServerLocationOfXMLFile] != null && args[(int)ArgIndex.ServerLocationOfXMLFile].Length > 0)
                        {
                            xmlURL = args[(int)ArgIndex.ServerLocationOfXMLFile];


                            // .com means it is likely a DNS Name.
                            if( xmlURL.EndsWith(".com") )
                            {
                                // Only a value ending in ".com" is stored as the DNS name; any
                                // other value leaves xmlServerDNS empty.
                                xmlServerDNS = xmlURL;
                            }


                            // an IP address contains 3 .s
                            char[] charsToTrim = {'0', '1', '2', '3', '4', '5', '6', '7', '8', '9' };
                            string res = string.Join("", xmlURL.Split(charsToTrim));

                            // if only 3 .s are left after trimming the digits, our URL probably contains the IP address. (xxx.xxx.xxx.xxx)
                            if (res.Length == 3)
                            {
                                if (res[0] == '.' && res[1] == '.' && res[2] == '.')
                                {
                                    xmlServerIP = xmlURL;
                                }
                            }

                            checkVersionInXML = true;

                        }
                        else
                        {
                            checkVersionInXML = false;
                            MessageBox.Show("Invalid xml url received by VLUpdater app. Check parameters passed to program and restart.", "VL Updater", MessageBoxButton.OK, MessageBoxImage.Hand);
                            cantContinue = true;
                        }
                    }
                    catch (System.IndexOutOfRangeException iore)
                    {
                        MessageBox.Show("Invalid argument received by VL Updater app for xml url. Check parameters passed to program and restart.", "VL Updater", MessageBoxButton.OK, MessageBoxImage.Hand);
                        cantContinue = true;
                    }
                    catch (System.Exception ex)
                    {
                        MessageBox.Show("Invalid argument received for xml url: Caught exception " + ex.ToString() + "\nMessage: " + ex.Message, "VL Updater", MessageBoxButton.OK, MessageBoxImage.Hand);
                        cantContinue = true;
                    }

                    // Returning 99 here exits before any window or Application is created.
                    if (cantContinue == true)
                    {

                        return 99;
                    }


                    // arg[1] = XML File Name

                    try
                    {
                        // The XML file name is required only while checkVersionInXML is true,
                        // which it always is once the server check above has passed.
                        if (args[(int)ArgIndex.NameOfXMLFile] != null && args[(int)ArgIndex.NameOfXMLFile].Length >= 1)
                        {
                            xmlFileName = args[(int)ArgIndex.NameOfXMLFile];
                        }
                        else
                        {
                            if (checkVersionInXML == true)
                            {
                                MessageBox.Show("Invalid xml file name parameter received by VLUpdater App. Check parameters passed to program and restart.", "VL Updater", MessageBoxButton.OK, MessageBoxImage.Hand);
                                cantContinue = true;
                            }

                        }
                    }
                    catch (System.IndexOutOfRangeException)
                    {
                        MessageBox.Show("Invalid xml file name argument received by VL Updater app (out of range exception). Check parameters passed to program and restart.", "VL Updater", MessageBoxButton.OK, MessageBoxImage.Hand);
                        cantContinue = true;
                    }
                    catch (System.Exception ex)
                    {
                        MessageBox.Show("VL Updater app caught exception while checking xml file name. Exception was:\n" + ex.ToString() + "\nException Message: " + ex.Message, "VL Updater", MessageBoxButton.OK, System.Windows.MessageBoxImage.Hand);
                        cantContinue = true;
                    }

                    if (cantContinue == true)
                    {
                        return 99;
                    }

                    // arg[2] = EXE File Server
                    try
                    {
                        if (args[(int)ArgIndex.ServerLocationOfEXEFile] != null && args[(int)ArgIndex.ServerLocationOfEXEFile].Length > 0)
                        {
                            exeServerURL = args[(int)ArgIndex.ServerLocationOfEXEFile];
                            if (exeServerURL.EndsWith(".com"))
                            {
                                // As with the XML server, only a ".com" value fills exeServerDNS.
                                exeServerDNS = exeServerURL;
                            }

                           
                            // an IP address contains 3 .s
                            char[] charsToTrim = { '0', '1', '2', '3', '4', '5', '6', '7', '8', '9' };
                            string res = string.Join("", exeServerURL.Split(charsToTrim));

                            // if only 3 .s are left after trimming the digits, our URL probably contains the IP address. (xxx.xxx.xxx.xxx)
                            if (res.Length == 3)
                            {
                                if (res[0] == '.' && res[1] == '.' && res[2] == '.')
                                {
                                    exeServerIP = exeServerURL;
                                }
                            }

                            downloadEXE = true;
                        }
                        else
                        {
                            downloadEXE = false;
                            MessageBox.Show("Invalid exe server address received by the VL Updater App. Check parameters passed to program and restart.", "VL Updater", MessageBoxButton.OK, MessageBoxImage.Hand);
                            cantContinue = true;
                        }
                    }
                    catch (System.IndexOutOfRangeException)
                    {
                        MessageBox.Show("Invalid exe server url argument received by VL Updater app (out of range exception). Check parameters passed to program and restart.", "VL Updater", MessageBoxButton.OK, MessageBoxImage.Hand);
                        cantContinue = true;
                    }
                    catch (System.Exception ex)
                    {
                        MessageBox.Show("VL Updater app caught exception while checking exe server url. Exception was:\n" + ex.ToString() + "\nException Message: " + ex.Message, "VL Updater", MessageBoxButton.OK, MessageBoxImage.Hand);
                        cantContinue = true;
                    }

                    if( cantContinue == true )
                    {
                        return 99;
                    }

                    // arg[3] = EXE File Name
                    try
                    {
                        if (args[(int)ArgIndex.NameOfEXEFile] != null && args[(int)ArgIndex.NameOfEXEFile].Length > 0)
                        {
                            exeFileName = args[(int)ArgIndex.NameOfEXEFile];
                        }
                        else
                        {
                            // An empty EXE name is accepted only when exeServerURL is empty. The
                            // previous step already returns 99 for that, so an empty name here
                            // always returns 99.
                            if (exeServerURL != "")
                            {
                                MessageBox.Show("Invalid exe file name parameter passed to VL Updater App. Check parameters passed to program and restart.", "VL Updater", MessageBoxButton.OK, MessageBoxImage.Hand);
                                cantContinue = true;
                            }
                        }
                    }
                    catch (System.IndexOutOfRangeException)
                    {
                        MessageBox.Show("Invalid exe file name argument received by VL Updater app (out of range exception). Check parameters passed to program and restart.", "VL Updater", MessageBoxButton.OK, MessageBoxImage.Hand);
                        cantContinue = true;
                    }
                    catch (System.Exception ex)
                    {
                        MessageBox.Show("VL Updater app caught exception while checking exe file name. Exception was:\n" + ex.ToString() + "\nException Message: " + ex.Message, "VL Updater", MessageBoxButton.OK, MessageBoxImage.Hand);
                        cantContinue = true;
                    }

                    if (cantContinue == true)
                    {
                        return 99;
                    }


                    // currentExeVersion, xmlNodeName and loggerName are never filled on this path
                    // and reach Arguments as empty strings.
                    Arguments callerArgs = new Arguments();

                    callerArgs.currentExeVersion = currentExeVersion;
                    callerArgs.checkVersionInXML = checkVersionInXML;
                    callerArgs.downloadEXE = downloadEXE;
                    callerArgs.exeFileName = exeFileName;
                    callerArgs.exeServerIP = exeServerIP;
                    callerArgs.exeServerDNS = exeServerDNS;
                    callerArgs.xmlFileName = xmlFileName;
                    callerArgs.xmlURL = xmlURL;
                    callerArgs.xmlServerIP = xmlServerIP;
                    callerArgs.xmlServerDNS = xmlServerDNS;
                    callerArgs.xmlNodeName = xmlNodeName;
                    callerArgs.loggerName = loggerName;
                    // The EXE server serves the update zip, the EXE name gives the file names and
                    // the program folder is the current directory (its path below the drive root).
                    callerArgs.zipPackageUrl = exeServerURL;
                    callerArgs.assemblyName = Path.GetFileNameWithoutExtension(exeFileName);
                    callerArgs.exePath = Directory.GetCurrentDirectory().Substring(Path.GetPathRoot(Directory.GetCurrentDirectory()).Length);


                    MainWindow mainCheckForUpdatesWindow = new MainWindow( callerArgs );

                    Application app = new Application();
                    // An exception here is shown to the user, not logged, and Main still returns
                    // the window's returnValue.
                    try
                    {
                        app.Run( mainCheckForUpdatesWindow );
                    }
                    catch (System.Exception ue)
                    {
                        MessageBox.Show("Catch all exception handler caught an exception in Main(). Exception was:\n" + ue.Message +
                            "\n\nPlease contact support.", "VLUpdater", MessageBoxButton.OK, MessageBoxImage.Hand);
                    }
                    app.Shutdown(mainCheckForUpdatesWindow.returnValue);
                    // The window's returnValue becomes the exit code, and the argument constructor
                    // sets it to 44.
                    return mainCheckForUpdatesWindow.returnValue;

                } // End else if (args.Length == 4)

            }
 
            
            else
            {
                if (args != null && args.Length == 0)
                {
                    Environment.Exit(2);
                    return 2;
                }
                else
                {
                    Environment.Exit(2);
                    return 2;
                }
            }


            // Safety hatch
            Environment.Exit(2);
            return 2;

        }


        public static void HandleException(Exception ex, string msgBoxMessage = "")
        {
            string message = "";
            string innerMessages = "";
            string stackTrace = "";

            // new StackTrace() captures the stack of this call, not the frames stored in
            // ex.StackTrace.
            StackTrace st = new StackTrace();

            if (st != null)
            {
                stackTrace = "Stack trace : " + st.ToString();
            }

            if (ex != null)
            {
                message = ex.Message;
                Exception inner = ex.InnerException;
                // This walks the whole InnerException chain, appending each message after its
                // prefix with no separator between entries.
                while (inner != null)
                {
                    innerMessages = innerMessages + "Inner exception : ";
                    innerMessages = innerMessages + inner.Message;
                    inner = inner.InnerException;
                }
            }

            string logMessage = "Exception encountered was: " + message + "\n" + innerMessages + "\n" + stackTrace;

            if (logger != null)
            {
                logger.LogMessage(logMessage, LogLevel.ERROR);
            }

            // With the default empty msgBoxMessage nothing is shown, and the details go only to
            // the log if a logger is set.
            if (msgBoxMessage != null)
            {
                if (msgBoxMessage.Length > 0)
                {
                    if (ex.Message.Length > 0)
                    {
                        msgBoxMessage = msgBoxMessage + "\nSpecific error was: " + ex.Message;
                    }

                    MessageBox.Show(msgBoxMessage, "Update Application", MessageBoxButton.OK, MessageBoxImage.Hand);
                }
            }
        }


        // CloseApp
        //
        // shuts down the running application with the given return code.
        public static void  CloseApp( int returnCode )
        {

            // Shutdown makes app.Run in Main return with this code.
            if (mainWindowApp != null)
            {
                mainWindowApp.Shutdown(returnCode);
            }


        }


    } // End Class MyMain

} // End namespace MelneRa.Tools.VersionUpdate

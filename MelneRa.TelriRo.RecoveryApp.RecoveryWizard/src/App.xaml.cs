using System;
using System.Diagnostics;
using System.Reflection;
using System.Windows;
using System.Windows.Input;
using System.Windows.Interop;
using System.Threading;
using MelneRa.Logger;
using MelneRa.TelriRo.RecoveryApp.RecoveryWizard.Resources;
using System.Configuration;
using MelneRa.TelriRo.RecoveryApp.RecoveryLibrary;
using LogFileClient;
using System.IO;
using Microsoft.Win32;
using MelneRa.TelriRo.RecoveryApp.PlatformAPI.Win32FileDialog;

namespace MelneRa.TelriRo.RecoveryApp.RecoveryWizard
{
    /// <summary>
    /// Main program class file
    /// </summary>
    class App : Application
    {
        /// <summary>
        /// Static so that Main, the constructor and the static save routine share one logger and
        /// one recovery instance. The logger stays null until Main creates it, so a crash before
        /// that point can only be written to the console.
        /// </summary>
        public static VLLogger TelriRoLogger = null;
        /// <summary>
        /// Set in the constructor from the wizard's result. While it is non-null,
        /// SaveLogFileSomewhere hands the whole save over to this instance.
        /// </summary>
        public static Recovery recoveryAppInstance = null;
        /// <summary>
        /// "--" stays in all four version fields unless the file version splits into exactly four
        /// dot-separated parts. Whatever is here is also copied onto the recovery instance.
        /// </summary>
        public static string releaseMajor = "--";
        public static string releaseMinor = "--";
        public static string releaseRevision = "--";
        public static string buildNumber = "--";

        /// <summary>
        /// Main entry point for the recovery UI
        /// </summary>
        [STAThread]
        static int Main()
        {
            // Used when the config has no "logfilename" setting. The logger, the upload step and
            // the save dialog each repeat this same default, so change all of them together.
            string logFileName = "TelriRoRecovery";
			try
            {
	            if (ConfigurationManager.AppSettings["logfilename"] != null)
	            {
	                logFileName = ConfigurationManager.AppSettings["logfilename"].ToString();
	            }

	            // Created before anything else so that the version banner and any later failure
	            // can be logged.
	            TelriRoLogger = VLLogger.CreateLoggerInstance(logFileName);
	            TelriRoLogger.LogMessage("TelriRo Recovery Application is starting up", LogLevel.Info);

                // this gets the full assembly name, which is the same as the executable name. 
                // leaving this in here in case we ever named these differently...
                string fullAssemblyName = Assembly.GetExecutingAssembly().GetName().FullName;

                // The file version is read from the executable's version resource, not from the
                // assembly name.
                Assembly executableassembly = Assembly.GetExecutingAssembly(); 
                FileVersionInfo fvi = FileVersionInfo.GetVersionInfo(executableassembly.Location);
                const  char separator = '.';
                string fileVersion = "";
                string[] tokenArray = null;
                if (null != fvi)
                {
                    fileVersion = fvi.FileVersion;
                    if (null != fileVersion && fileVersion.Length > 0)
                    {
                        tokenArray = fileVersion.Split(separator);
                        if (null !=tokenArray && 4 == tokenArray.Length)
                        {
                            releaseMajor = tokenArray[0];
                            releaseMinor = tokenArray[1];
                            releaseRevision = tokenArray[2];
                            buildNumber = tokenArray[3];
                            App.TelriRoLogger.LogInfoMessage(""); // Inserts a blank line at the top of the log file
                            App.TelriRoLogger.LogInfoMessage("-----------------------------------------------------------------------------------------");
                            string versionString = "TelriRo Recovery Application version: " + releaseMajor + "." + releaseMinor + "." + releaseRevision + "   Build Number: " + buildNumber;;
                            App.TelriRoLogger.LogInfoMessage(versionString);
                            App.TelriRoLogger.LogInfoMessage("-----------------------------------------------------------------------------------------");
                            App.TelriRoLogger.LogInfoMessage(""); // Inserts a blank line at the bottom of the log file
                        }
                        else if (null == tokenArray)
                        {
                            App.TelriRoLogger.LogMessage("UI: Invalid Recovery App version - Version string was null", LogLevel.Warn);
                        }
                        else if (0 == tokenArray.Length)
                        {
                            App.TelriRoLogger.LogMessage("UI: Invalid Recovery App version - Version string length was 0", LogLevel.Warn);
                        }
                        else
                        {
                            App.TelriRoLogger.LogMessage("UI: Invalid Recovery App version - expected 4 tokens; received {0}. Version string: {1}", tokenArray.Length, fileVersion, LogLevel.Warn);
                        }
                    }
                    else if (null == fileVersion)
                    {
                        App.TelriRoLogger.LogMessage("UI: Invalid Recovery App version - Version string was null", LogLevel.Warn);
                    }
                    else if (0 == fileVersion.Length)
                    {
                        App.TelriRoLogger.LogMessage("UI: Invalid Recovery App version - Version string length was 0", LogLevel.Warn);
                    }
                    else
                    {
                        App.TelriRoLogger.LogMessage("UI: Main(): Condition not accounted for.", LogLevel.Warn);
                    }
                }
                else
                {
                    App.TelriRoLogger.LogMessage("UI: Main(): Error: unable to get executing assembly information. Can't get Recovery App version without it.", LogLevel.Warn);
                }

				//Start up splash screen
				SplashScreenManager.Splash = new SplashScreen();
				// The splash is shown and hidden around the wizard, and shown again after it
				// returns for the shutdown messages.
				SplashScreenManager.ShowSplash();

				//A simulated module load to test quick launch and indication
				for (int i = 0; i < 6; i++)
				{
					//Acknowledgement that we are loading modules
					MessageListener.Instance.ReceiveMessage(string.Format("Load modules {0}", i));
				}

				//Tell splash that we are done
				MessageListener.Instance.ReceiveMessage("Completed!");

				//Remove splash
				SplashScreenManager.HideSplash();

				//Main application class - included in method, because after returned from this method the application exits
				new App();

				//Show splash from after main application if exception is not occurred
				SplashScreenManager.ShowSplash();
                TelriRoLogger.LogInfoMessage("-----------------------------------------------");
				TelriRoLogger.LogInfoMessage("TelriRo Recovery Application is shutting down");
                TelriRoLogger.LogInfoMessage("-----------------------------------------------");
				//A simulated module unload to test quick launch and indication
				for (int i = 6; i > 0; i--)
				{
					//Acknowledgement that we are UNloading modules
					MessageListener.Instance.ReceiveMessage(string.Format("UNLoading modules {0}", i));
					System.Threading.Thread.Sleep(400);
				}

				//Time for pretty pictures to get acknowledged
				Thread.Sleep(400);
                // Exit code 0 tells StartNet.cmd to reboot. Any exception skips this return and is
                // mapped by the handlers below.
                return 0; // 0 means close the App and do a reboot, as instructed in the StartNet.cmd file that calls this.
			}
			catch (UICancelButtonException e)
			{
                // The cancel exception carries the chosen exit route as its message, and the
                // message must equal the enum member's name exactly. The enum's numeric value
                // becomes the process exit code for StartNet.cmd.
                int rebootRecovery = 0;
				TelriRoLogger.LogMessage("Caught 'Cancel' exception. Check which type the user selected. Exception Message: {0}", e.Message, LogLevel.Info);
                string exceptionType = e.Message;
                if (exceptionType == RecoveryAppExitOptions.RETURN_TO_COMMAND_PROMPT.ToString())
                {
                    // Log return 2 for exit to command prompt processing by StartNet.cmd
                    TelriRoLogger.LogMessage("'Cancel' exception type was exit to command prompt. Return {0} to StartNet.cmd.", (int)RecoveryAppExitOptions.RETURN_TO_COMMAND_PROMPT, LogLevel.Info);
                    rebootRecovery = (int)RecoveryAppExitOptions.RETURN_TO_COMMAND_PROMPT;
                }
                else if (exceptionType == RecoveryAppExitOptions.REBOOT_MACHINE.ToString())
                {
                    // Log return 0 for reboot machine processing by StartNet.cmd
                    TelriRoLogger.LogMessage("'Cancel' exception type was reboot machine. Return {0} to StartNet.cmd.", (int)RecoveryAppExitOptions.REBOOT_MACHINE, LogLevel.Info);
                    rebootRecovery = (int)RecoveryAppExitOptions.REBOOT_MACHINE;
                }
                else if (exceptionType == RecoveryAppExitOptions.EXIT_AND_RESTART_RECOVERY_APP.ToString())
                {
                    // Log return 1 for exit and restart recovery application processing by StartNet.cmd
                    TelriRoLogger.LogMessage("'Cancel' exception type was restart recovery app. Return {0} to StartNet.cmd.", (int)RecoveryAppExitOptions.EXIT_AND_RESTART_RECOVERY_APP, LogLevel.Info);
                    rebootRecovery = (int)RecoveryAppExitOptions.EXIT_AND_RESTART_RECOVERY_APP;
                }
                else
                {
                    // Cancel button exception type not accounted for. Exit with 2 for exit to command prompt processing by StartNet.cmd, log the error
                    TelriRoLogger.LogMessage("Error: Unsupported 'Cancel' exception type was {0}. Return to command prompt. Return {1} to StartNet.cmd.", e.Message, (int)RecoveryAppExitOptions.RETURN_TO_COMMAND_PROMPT, LogLevel.Info);
                    // Any message that matches no known route falls back to the command prompt.
                    rebootRecovery = (int)RecoveryAppExitOptions.RETURN_TO_COMMAND_PROMPT;
                }

                // The route is decided before the log is saved, so the save prompt cannot change
                // the exit code.
                TelriRoLogger.LogMessage("Save log file and exit recovery app. Exc Msg: {0}. Returning {1} to StartNet.cmd.", e.Message, rebootRecovery, LogLevel.Info);

                // Must save log file on way out in case user wants to keep log messages to study later
                if (null != App.recoveryAppInstance)
                {
                    // If the wizard produced a recovery instance, it saves its own log. Otherwise
                    // the static routine below does the save.
                    App.recoveryAppInstance.SaveLogFileSomewhere(AppExitRoute.CANCEL_BUTTON_EXCEPTION);
                }
                else
                {
                    App.SaveLogFileSomewhere("App.cs Cancel Exc Handler");
                }

                return rebootRecovery;
			}
			catch (Exception e)
			{
				//Log and do something with the exception
				string message = "";
                string eMessage = "";
                string stackInfo = "";
				// This collects the stack at the point of the handler.
				StackTrace stackTrace = new StackTrace();

				if (null != stackTrace)
				{
                    stackInfo = "Stack trace : " + stackTrace.ToString();
				}

				if (e != null)
				{
                    message = e.Message;
					Exception innerException = e.InnerException;

					// Walks the whole inner-exception chain, so nested causes appear as " Inner
					// exception : msg1 Inner exception : msg2".
					while (innerException != null)
					{
						eMessage = eMessage + " Inner exception : ";
						eMessage = eMessage + innerException.Message;
						innerException = innerException.InnerException;
					}

				}
                string outpString = "An Exception error occurred in the ImageRecovery UI which is being caught in the Main() method: " + message + " " + eMessage + " " + stackInfo;
                // The logger may not exist if the failure came from creating it, so the console
                // line is the fallback record.
                if (App.TelriRoLogger != null)
                {
                    App.TelriRoLogger.LogFatalMessage(outpString);
                }
                Console.WriteLine(outpString);
                Thread.Sleep(500);
                // The log is saved before the reboot question, so a "Yes" that reboots at once
                // still leaves a chance to keep the log.
                if (App.TelriRoLogger != null)
                {
                    SaveLogFileSomewhere("Main()");
                }
                // Ask the User if they want to reboot the machine or return to the command prompt.
                MessageBoxResult miscErrResult =
                          MessageBox.Show(
                            "A crash has occurred in the TelriRo Recovery Application. Would you like to reboot the machine?\n(If not you will be returned to the command prompt.)",
                            "TelriRo Recovery App - Reboot option",
                            MessageBoxButton.YesNo,
                            MessageBoxImage.Question);
                // Only "Yes" maps to 0, which means reboot. Closing the box counts as "No" and
                // returns 2, the command prompt.
                if (miscErrResult == MessageBoxResult.Yes)
                {
                    return 0; // Reboot the machine.
                }
                else
                {
                    return 2; // Return to the command prompt.
                }
			}
		}

        /// <summary>
        /// The entry point to the Wizard application
        /// </summary>
        public App()
        {
            // The whole wizard runs inside this constructor. Main only continues after ShowDialog
            // returns and this method finishes.
            string wizCompletionMessage = "";
            RecoveryWizardDialog newWizard = null;
			try
			{
                newWizard = new RecoveryWizardDialog(TelriRoLogger);
                // The result is taken before the dialog is shown, so the version fields reach the
                // recovery instance before the user starts.
                recoveryAppInstance = newWizard.Result;
                // Pass the version information on to the recovery instance
                if (null != recoveryAppInstance)
                {
                    recoveryAppInstance.ReleaseMajor = releaseMajor;
                    recoveryAppInstance.ReleaseMinor = releaseMinor;
                    recoveryAppInstance.ReleaseRevision = releaseRevision;
                    recoveryAppInstance.BuildNumber = buildNumber;
                }
                
                bool? dialogStatus = newWizard.ShowDialog(); // Shows the wizard for the user to choose a recovery.
                // A null result and a false result are both reported as a cancelled wizard.
                if (dialogStatus != null && (bool)dialogStatus)
                {
                    wizCompletionMessage = string.Format(Strings.ApplicationMainWindow_WizardComplete_Formatted, newWizard.Result.Feedback.ToString());
                }
                else
                {
                    wizCompletionMessage = Strings.ApplicationMainWindow_WizardCancelled;
                }

                Thread.Sleep(400);

                MessageListener.Instance.ReceiveMessage(wizCompletionMessage);

                Thread.Sleep(400);
			}
			catch (UICancelButtonException e)
			{
				// Rethrown so that Main's cancel handler can turn the user's exit choice into the
				// exit code. Without this, the general handler below would swallow it.
				throw e;
			}
			catch (Exception e)
			{
				//Log and do something with the exception
				string message = "";
				string eMessage = "";
				string stackInfo = "";
				StackTrace stackTrace = new StackTrace();

				if (null != stackTrace)
				{
					stackInfo = "Stack trace : " + stackTrace.ToString();
				}

				if (null != e)
				{
					message = e.Message;
					Exception innerException = e.InnerException;

					while (innerException != null)
					{
						eMessage = eMessage + " Inner exception : ";
						eMessage = eMessage + innerException.Message;
						innerException = innerException.InnerException;
					}
				}

                string outpString = "An Exception error occurred in the ImageRecovery UI which is being caught in the App() method: " + message + " " + eMessage + " " + stackInfo;
                if (TelriRoLogger != null)
                {
                    TelriRoLogger.LogMessage(outpString, LogLevel.Fatal);
                }
                Console.WriteLine(outpString);
                // Other failures are logged and the log is saved here, then the constructor
                // returns normally. Main then continues on its normal path and returns 0, which
                // means reboot.
                SaveLogFileSomewhere("App()");
            }
            return;
        }

        /// <summary>
        /// Method called when Wizard completed method found exception cases, or normally
        /// by Cancel and OK buttons. User is asked to save log file; a reason for the save operation
        /// is passed in, which is logged to file.
        /// </summary>
        /// <param name="whoCaught">The UI class and method that saveLogFile() was called from.</param>
        public static void SaveLogFileSomewhere(string whoCaught)
        {
            // Every failure in this method is caught and logged, so a failed save never blocks the
            // exit path that called it.
            try
            {
                #region LogFileName
                // Log an entry saying who called this method

                App.TelriRoLogger.LogMessage("UI: Attempting to save the log file. An Exception error occurred and is being handled in the {0} method in App.cs", whoCaught, LogLevel.Warn);

                string logFileName = "TelriRoRecovery";
                if (ConfigurationManager.AppSettings["logfilename"] != null)
                {
                    logFileName = ConfigurationManager.AppSettings["logfilename"].ToString();
                }

                string destFileName = ""; // the log file name that will be sent to the log file server and to the user as the name to save the file as.
                string sourceFile = "";
                string destFile = "";
                string whatWasIDoing = "";
                bool secondAttempt = true;
                string curDirString = AppDomain.CurrentDomain.BaseDirectory;  // gets the directory the app is running from.
                // The log file is expected next to the executable, not in the current directory.
                string entryAssemblyLocation = Path.GetDirectoryName(System.Reflection.Assembly.GetEntryAssembly().Location);
               
                string sourceLogFileName = entryAssemblyLocation + @"\TelriRoRecovery.log";
                string destEntryAssemblyLocation = "";
                // When a recovery instance exists, the whole save is handed to it. Everything
                // below runs only when no instance was created.
                if (null != recoveryAppInstance)
                {
                    recoveryAppInstance.SaveLogFileSomewhere(AppExitRoute.TO_FINISH_LAYOUT);
                    return;
                }

                bool badCase = false; // set when the time stamped file name can't be formed
                if (null != recoveryAppInstance && null != recoveryAppInstance.Machines)
                {
                    destEntryAssemblyLocation = recoveryAppInstance.Machines.Name;
                }

                try
                {
                    if (destEntryAssemblyLocation != null && destEntryAssemblyLocation.Length > 0)
                    {
                        // The uploaded or saved name is "<machine or
                        // IPR>-MM-dd-yy_H-mm-ss-<logname>". The hour has no leading zero, so
                        // 9:07:02 gives "9-07-02". The timestamp keeps repeated saves from
                        // colliding with each other.
                        destFileName = string.Format(destEntryAssemblyLocation + "-{0:MM-dd-yy_H-mm-ss}-" + logFileName, DateTime.Now);
                    }
                    else
                    {
                        destFileName = string.Format("IPR-{0:MM-dd-yy_H-mm-ss}-" + logFileName, DateTime.Now);
                    }
                }
                catch (Exception)
                {
                    badCase = true;
                }

                if (badCase)
                {
                    App.TelriRoLogger.LogMessage("An error occurred while forming the log file name. The default fallback string will be used.", LogLevel.Info);
                    DateTime now = DateTime.Now;
                    // The fallback name uses unpadded parts, so 9:07:02 gives "9-7-2". It does not
                    // include the configured log name.
                    destFileName = "IPR__" + now.Year + "-" + now.Month + "-" + now.Day + "_" + now.Hour + "-" + now.Minute + "-" + now.Second;
                }

                // ".log" is added here, after both naming paths, so neither format string includes
                // it.
                destFileName = destFileName + ".log";
                App.TelriRoLogger.LogMessage("UI: The log file was found at {0}. It will be renamed to {1} before being saved.", sourceLogFileName, destFileName, LogLevel.Info);
                #endregion LogFileName

                #region LogFileTransfer
                // Send Log file to Log File Server if configured
                App.TelriRoLogger.LogMessage("UI: Attempting to send the log file to the log file server. If successful this is the last message you will see in the file on the server.", LogLevel.Info);
                // The final log line is written before the upload starts, so it is the last entry
                // in the copy that reaches the server.
                Thread.Sleep(250);
                try
                {
                    LogClient logClient = new LogClient();
                    LogClient.LogFileError LogfileStatus = default(LogClient.LogFileError);

                    string uploadLogFileName = "TelriRoRecovery";
                    if (ConfigurationManager.AppSettings["logfilename"] != null)
                    {
                        uploadLogFileName = ConfigurationManager.AppSettings["logfilename"].ToString();
                    }

                    string uploadStatusResults = "";

                    // The wait cursor covers the upload, which blocks the UI thread. It is cleared
                    // on the next line after the upload returns.
                    Mouse.OverrideCursor = Cursors.Wait;

                    // The uploaded source path is built from the configured log name. The name it
                    // is stored under on the server is the timestamped destFileName.
                    LogfileStatus = logClient.UploadLogFile((System.IO.Path.GetDirectoryName(Assembly.GetEntryAssembly().Location)) + @"\" + uploadLogFileName + ".log", destFileName, out uploadStatusResults);

                    Mouse.OverrideCursor = null;
                    if (LogfileStatus == LogClient.LogFileError.SUCCESS)
                    {
                        // Only an explicit SUCCESS skips the save dialog. A failed status or an
                        // exception during the upload leaves secondAttempt true, so the user is
                        // still asked to save.
                        secondAttempt = false; // The logfile was copied to the server okay. Don't ask the user to save it.
                        App.TelriRoLogger.LogMessage("UI: Successfully sent the log file to the log file server.", LogLevel.Info);
                    }
                    else
                    {
                        App.TelriRoLogger.LogMessage("UI: Failed the attempt to send the log file to the log file server.", LogLevel.Info);
                    }
                }
                catch (Exception e)
                {
                    string outpString = e.Message;
                    Console.WriteLine(outpString);
                }
                #endregion LogFileTransfer

                #region SaveFileDialog
                // Give the user a last chance to save it on a network drive or local disk 
                // device before exiting. Offer the user the chance to try copying to a different device if the copy operation
                // failed, or to exit without saving.
                if (secondAttempt)
                {
                    App.TelriRoLogger.LogMessage("UI: Next, ask the user to save the log file...", LogLevel.Info);

                    bool copyLayout = false;
                    // This loop repeats until a copy has been attempted or the user cancels. Each
                    // "No" on a warning question opens the folder dialog again.
                    while (copyLayout == false)
                    {
                        #region FolderDialog
                        System.Windows.Window mainAppWindow = (null != Application.Current) ? Application.Current.MainWindow : null;
                        // The main window's handle becomes the dialog's owner, which keeps the
                        // folder picker in front of the wizard.
                        var wih1 = (null != mainAppWindow) ? (HwndSource)PresentationSource.FromVisual(mainAppWindow) : null;
                        IntPtr hwndParent1 = (null != wih1) ? wih1.Handle : IntPtr.Zero;

                        string userSelectedFolderName = FileDialogAPI.GetFolderNameFromUser(
                            "Select Path To Save Log File To",
                            "Log File",
                            sourceLogFileName,
                            hwndParent1
                        );

                        // The dialog returns this sentinel string when the user presses Cancel.
                        // That is the only way to leave the loop without trying a copy.
                        if ((null != userSelectedFolderName) && (userSelectedFolderName == "<<UNKNOWN FOLDER>>"))
                        {
                            App.TelriRoLogger.LogMessage("UI: The user has clicked the Cancel button in the folder dialog window and has chosen to exit without saving the log file.", LogLevel.Info);
                            break; // The user cancelled the folder dialog; exit the loop without saving the log file.
                        }
                        else
                        {
                            // decide here if user's selected folder is valid or not.
                            if (null == userSelectedFolderName || userSelectedFolderName.Length < 3)   // We shouldn't have a folder name shorter than C:\
                            {
                                MessageBox.Show(
                                    "An invalid folder was selected. Please select another folder.",
                                    "Save Log File",
                                    MessageBoxButton.OK,
                                    MessageBoxImage.Information);
                            }
                            else
                            {
                                // The first two characters are treated as a drive letter and
                                // colon, such as "D:". Only "C:" and "X:" are matched directly,
                                // and the match is case-sensitive.
                                string whateverisso = userSelectedFolderName.Substring(0, 2); // This is the maybe-drive letter.

                                // Make sure the selected folder ends with a backslash
                                if (userSelectedFolderName.Substring(userSelectedFolderName.Length - 1, 1) != @"\")
                                {
                                    // A trailing backslash is added so that the file name can be
                                    // appended directly when the destination path is built.
                                    userSelectedFolderName = userSelectedFolderName + @"\";
                                }

                                // C: is treated as the machine being recovered, so the user must
                                // confirm saving there.
                                if (whateverisso == @"C:")
                                {
                                    MessageBoxResult tempResult =
                                        MessageBox.Show(
                                            "It appears the selected drive is on the recovery machine. Are you sure you want to save the log file here?",
                                            "Save Log File",
                                            MessageBoxButton.YesNo,
                                            MessageBoxImage.Information
                                        );

                                    if (MessageBoxResult.No == tempResult)
                                    {
                                        continue; // continue the loop as NO was selected. Ask user again if they want to save it somewhere.
                                    }

                                    copyLayout = true;
                                }
                                else if (whateverisso == @"X:")
                                {
                                    MessageBoxResult tempResult =
                                            MessageBox.Show(
                                                "It appears the selected drive is the RAM disk. Are you sure you want to save the log file here? The file will be lost when the machine reboots.",
                                                "Save Log File",
                                                MessageBoxButton.YesNo,
                                                MessageBoxImage.Information
                                            );

                                    if (MessageBoxResult.No == tempResult)
                                    {
                                        continue; // continue the loop as NO was selected. Ask user again if they want to save it somewhere.
                                    }

                                    copyLayout = true;
                                }
                                else
                                {
                                    // This turns "D:" into "D:\", the form DriveInfo.Name uses, so
                                    // the lookup below can match.
                                    whateverisso = whateverisso + @"\";
                                    DriveInfo userSelDriveInfo = GetSelectedDriveInfo(whateverisso);

                                    if (null != userSelDriveInfo)
                                    {
                                        if (userSelDriveInfo.DriveType == DriveType.Ram)
                                        {
                                            MessageBoxResult tempResult =
                                                    MessageBox.Show(
                                                        "It appears the selected drive is a RAM disk. Are you sure you want to save the log file here? The file will be lost when the machine reboots.",
                                                        "Save Log File",
                                                        MessageBoxButton.YesNo,
                                                        MessageBoxImage.Information
                                                    );
                                            if (MessageBoxResult.No == tempResult)
                                            {
                                                continue; // continue the loop as NO was selected. Ask user again if they want to save it somewhere.
                                            }
                                            copyLayout = true;
                                        }
                                        else if (userSelDriveInfo.DriveType == DriveType.CDRom)
                                        {
                                            MessageBoxResult tempResult =
                                                    MessageBox.Show(
                                                        "It appears the selected drive is a CD ROM. Are you sure you want to save the log file here? If the media isn't writable the copy operation will fail.",
                                                        "Save Log File",
                                                        MessageBoxButton.YesNo,
                                                        MessageBoxImage.Information
                                                    );
                                            if (MessageBoxResult.No == tempResult)
                                            {
                                                continue; // continue the loop as NO was selected. Ask user again if they want to save it somewhere.
                                            }
                                            copyLayout = true;
                                        }
                                        else if (userSelDriveInfo.DriveType == DriveType.Network)
                                        {
                                            // Network drives are accepted without a question.
                                            copyLayout = true;
                                        }
                                        else // Removeable or Fixed drive type selected. File copy operation should succeed if user has permission rights to save it there.
                                        {    // If it doesn't, the Copy operation will fail and they'll just have to hit OK on the notice.
                                            copyLayout = true;
                                        }
                                    }
                                    else
                                    {
                                        // An unknown drive is still tried. Any problem surfaces as
                                        // a copy error that the user can retry.
                                        copyLayout = true; // Drive not found; attempt the copy anyway.
                                    }
                                }

                                if (copyLayout)
                                {
                                    // The copy source here uses the configured log name. The path
                                    // offered to the dialog used the fixed TelriRoRecovery.log
                                    // name.
                                    sourceFile = entryAssemblyLocation + @"\" + logFileName + ".log";
                                    destFile = userSelectedFolderName + destFileName;
                                    whatWasIDoing = "Saving log file to user selected device and folder";
                                    // This is logged before the copy so that the copied file ends
                                    // with this line.
                                    App.TelriRoLogger.LogMessage("UI: The CopyFile() method is now being called. If it was successful you won't see any more entries in this log file. Source file = {0}, destination file = {1}. whatWasIDoing = {2}", sourceFile, destFile, whatWasIDoing, LogLevel.Info);
                                    string opStatus = CopyFile(sourceFile, destFile, whatWasIDoing);

                                    string strSaveLogFile = "";
                                    // Assume it's failed unless CopyFile() explicitly returns success.
                                    if (opStatus == "success")
                                    {
                                        strSaveLogFile = "The log file was successfully copied to " + destFile + "\nThe Recovery program will now close.";
                                        MessageBox.Show(
                                                strSaveLogFile,
                                                "TelriRo - Save Log File",
                                                MessageBoxButton.OK,
                                                MessageBoxImage.Information
                                            );
                                        App.TelriRoLogger.LogMessage("UI: The log file was successfully copied to the user selected folder: {0}", destFile, LogLevel.Info);
                                    }
                                    else
                                    {
                                        strSaveLogFile = "The Recvoery App was unable to save the log file to " + destFile + "\nDo you want to try to save the log file again?";
                                        MessageBoxResult errResult =
                                            MessageBox.Show(
                                                    strSaveLogFile,
                                                    "TelriRo - Save Log File",
                                                    MessageBoxButton.YesNoCancel,
                                                    MessageBoxImage.Information
                                                );
                                        // Only "Yes" retries. It resets copyLayout and reopens the
                                        // folder dialog. "No" and "Cancel" both give up.
                                        if (errResult == MessageBoxResult.Yes)
                                        {
                                            App.TelriRoLogger.LogMessage("UI: The CopyFile() method returned an error. File destination was: {0}. The user has requested to try to save the log file again.", destFile, LogLevel.Info);
                                            copyLayout = false;
                                            continue;
                                        }
                                        else
                                        {
                                            strSaveLogFile = "The log file was not saved. The Recovery program will now close.";
                                            MessageBox.Show(
                                                    strSaveLogFile,
                                                    "TelriRo - Save Log File",
                                                    MessageBoxButton.OK,
                                                    MessageBoxImage.Information
                                                );
                                            App.TelriRoLogger.LogMessage("UI: The CopyFile() method returned an error. File destination was: {0}. The user has declined to try to save the log file again. Exiting Recovery app.", destFile, LogLevel.Info);
                                        }

                                    }
                                    // The copy has been attempted; leave the loop.
                                    break;
                                }
                                else
                                {
                                    App.TelriRoLogger.LogMessage("UI: Unexpected condition in SaveLogFileSomewhere() method. validDir is set to false unexpectantly.", LogLevel.Warn);
                                }
                            }
                        }
                        #endregion FolderDialog
                    }
                }
                #endregion SaveFileDialog
            }
            catch (Exception e)
            {
                string outpString = e.Message;
                Console.WriteLine(outpString);

                outpString = string.Format("UI: SaveLogFileSomewhere(): And Exception error occurred while attempting to save the log file. Exception: {0}", e.Message);
                App.TelriRoLogger.LogMessage(outpString, LogLevel.Info);
            }
        }

        /// <summary>
        /// Method to returns the DriveInfo data for the drive by the letter given to the method.
        /// </summary>
        /// <param name="volumeLetter">Letter of the drive to collect data on</param>
        /// <returns>The matching drive's DriveInfo, or null if none matches.</returns>
        private static DriveInfo GetSelectedDriveInfo(string volumeLetter)
        {
            // Every drive is listed, and the first one whose Name equals the argument exactly is
            // returned. That means the "D:\" form in the same case.
            DriveInfo[] drives = DriveInfo.GetDrives();
            foreach (DriveInfo d in drives)
            {
                if (volumeLetter == d.Name)
                {
                    return d;
                }
            }
            // Returning null means no drive matched. The caller still attempts the copy in that
            // case.
            return null;
        }

        /// <summary>
        /// Copies a file, reporting any failure to the user and to the log.
        /// </summary>
        /// <param name="sourceFile">The file to copy.</param>
        /// <param name="destFile">The destination file.</param>
        /// <param name="whatWasGoingOn">Description of the operation, used in messages.</param>
        /// <returns>"success" if the file was copied, otherwise "failed".</returns>
        private static string CopyFile(string sourceFile, string destFile, string whatWasGoingOn)
        {
            string status = "failed";
            try
            {
                // The log line written just before this call gets a moment to reach the file
                // before the file is copied.
                Thread.Sleep(250);
                // The destination is never overwritten. If a file already exists there, an
                // IOException is thrown and reported as a failure.
                File.Copy(sourceFile, destFile);
                status = "success";

            }
            catch (UnauthorizedAccessException)
            {
                // Test for read only file and handle it. All other cases will say the user does not have rights to the file.
                FileAttributes attribs = new FileInfo(sourceFile).Attributes;
                String sWho = "UnAuthorizedAccessException: Unable to access file " + sourceFile;
                if ((attribs & FileAttributes.ReadOnly) > 0)
                {
                    sWho = sWho + "\nThe file is read-only.";
                }

                MessageBox.Show(
                    sWho,
                    "TelriRo - " + whatWasGoingOn,
                    MessageBoxButton.OK,
                    MessageBoxImage.Information
                );
                App.TelriRoLogger.LogMessage(sWho + "Error occurred while: " + whatWasGoingOn, LogLevel.Warn);
            }
            catch (ArgumentException)
            {
                string sWho = "There was an invalid argument used in the copy operation. The source argument was:\n'" + sourceFile + "'\nThe destination argument was:\n'" + destFile + "'";

                MessageBox.Show(
                    sWho,
                    "TelriRo - " + whatWasGoingOn,
                    MessageBoxButton.OK,
                    MessageBoxImage.Information
                );
                App.TelriRoLogger.LogMessage(sWho + "Error occurred while: " + whatWasGoingOn, LogLevel.Warn);
            }
            catch (PathTooLongException)
            {
                string sWho = "One of the paths used in the file copy was too long. The copy operation failed. The source argument was:\n'" + sourceFile + "'\nThe destination argument was:\n'" + destFile + "'";

                MessageBox.Show(
                    sWho,
                    "TelriRo - " + whatWasGoingOn,
                    MessageBoxButton.OK,
                    MessageBoxImage.Information
                );
                App.TelriRoLogger.LogMessage(sWho + "Error occurred while: " + whatWasGoingOn, LogLevel.Warn);
            }
            catch (DirectoryNotFoundException)
            {
                string sWho = "One of the directories specified in the copy file command was not found. The copy operation failed. The source argument was:\n'" + sourceFile + "'\nThe destination argument was:\n'" + destFile + "'";

                MessageBox.Show(
                    sWho,
                    "TelriRo - " + whatWasGoingOn,
                    MessageBoxButton.OK,
                    MessageBoxImage.Information
                );
                App.TelriRoLogger.LogMessage(sWho + "Error occurred while: " + whatWasGoingOn, LogLevel.Warn);
            }
            catch (FileNotFoundException)
            {
                string sWho = "One of the files specified in the copy file command was not found. The copy operation failed. The source argument was:\n" + sourceFile + "'" + "\nThe destination argument was:\n'" + destFile + "'";

                MessageBox.Show(
                    sWho,
                    "TelriRo - " + whatWasGoingOn,
                    MessageBoxButton.OK,
                    MessageBoxImage.Information
                );
                App.TelriRoLogger.LogMessage(sWho + "Error occurred while: " + whatWasGoingOn, LogLevel.Warn);
            }
            catch (IOException e)
            {
                string typeName = e.GetType().Name;
                string sWho = "An IO error occurred or the destination file already exists. The copy operation failed. The source argument was:\n" + sourceFile + "'" + "\nThe destination argument was:\n'" + destFile + "'" + "\nThe type name is " + typeName;

                MessageBox.Show(
                    sWho,
                    "TelriRo - " + whatWasGoingOn,
                    MessageBoxButton.OK,
                    MessageBoxImage.Information
                );
                App.TelriRoLogger.LogMessage(sWho + "Error occurred while: " + whatWasGoingOn, LogLevel.Warn);
            }
            catch (NotSupportedException)
            {
                string sWho = "One of the arguments ued in the copy file command is invalid. The copy operation failed. The source argument was:\n'" + sourceFile + "'" + "\nThe destination argument was:\n'" + destFile + "'";

                MessageBox.Show(
                    sWho,
                    "TelriRo - " + whatWasGoingOn,
                    MessageBoxButton.OK,
                    MessageBoxImage.Information
                );
                App.TelriRoLogger.LogMessage(sWho + "Error occurred while: " + whatWasGoingOn, LogLevel.Warn);
            }
            catch (Exception e)
            {
                string sWho = "An Exception Error occurred at: " + whatWasGoingOn + "; The copy operation failed. The exception was: " + e.Message + "  The source argument was:\n'" + sourceFile + "'" + "\nThe destination argument was:\n'" + destFile + "'";

                App.TelriRoLogger.LogMessage(sWho + "Error occurred while: " + whatWasGoingOn, LogLevel.Warn);

                MessageBox.Show(sWho,
                    "TelriRo - " + whatWasGoingOn,
                    MessageBoxButton.OK,
                    MessageBoxImage.Hand
                );                
            }
            // Only the exact string "success" counts as a copy that worked. The caller treats
            // every other value as a failure.
            return status;
        }
    }
}

using System;
using System.Windows;
using System.Windows.Input;
using System.Windows.Interop;
using MelneRa.TelriRo.RecoveryApp.RecoveryLibrary;
using MelneRa.Logger;
using LogFileClient;
using System.Configuration;
using System.IO;
using System.Windows.Controls;

namespace MelneRa.TelriRo.RecoveryApp.RecoveryWizard.View
{
    /// <summary>
    /// Interaction logic for LoggerView.xaml
    /// </summary>
    public partial class LoggerView
    {
        private VLLogger _logger;

        /// <summary>
        /// The logger must not be null; every handler, including each catch block, writes to it.
        /// </summary>
        public LoggerView(VLLogger logger)
        {
            _logger = logger;
            InitializeComponent();
        }


        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                // The wait cursor is application-wide and stays until Window_ContentRendered
                // clears it, which also happens when opening fails.
                Mouse.OverrideCursor = Cursors.Wait;

                OpenLogFile();

            }
            catch (Exception ex)
            {
                string errorMsg = ex.Message;
                // Failures here are only logged; the window still opens.
                _logger.LogMessage("Log File Window: Error opening the log file was {0}", errorMsg);

            }

        }
        private void OpenLogFile()
        {

            try
            {

                string logFile = "TelriRoRecovery.log";
                //Passing in non standard log file name for testing purpose only
                if (ConfigurationManager.AppSettings["logfilename"] != null)
                {
                    // The setting is a base name, so "test" becomes test.log beside the
                    // executable.
                    logFile = ConfigurationManager.AppSettings["logfilename"].ToString() + ".log";
                }
                // BaseDirectory ends with a separator, so plain concatenation forms the full path.
                string logPath = AppDomain.CurrentDomain.BaseDirectory;
                // Using the FileStream and FileShare as according to MSDN these are what should be used
                // http://msdn.microsoft.com/en-us/library/system.io.file.readalltext.aspx 
                using (FileStream fs = new FileStream(logPath + logFile, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
                using (TextReader sr = new StreamReader(fs))
                {

                    LogText.Text = sr.ReadToEnd();
                }

            }
            catch (Exception ex)
            {
                string errormsg = "Exception returned new FileStream;  ReadToEnd is: " + ex.Message;
                string inExmsg = "";
                if (ex.InnerException != null) { inExmsg = "Inner Exception returned is :" + ex.InnerException.Message; };
                errormsg += inExmsg;
                string logmsg = "RecoveryApp Open Log File FAILED with Exception :" + errormsg;
                _logger.LogMessage(logmsg, LogLevel.Error, "DefaultLogger", 153, "OpenLogFile", "RecoveryWizard/LoggerView.xaml.cs");

                // Show the failure in place of the log so the user sees why nothing loaded.
                LogText.Text = logmsg;

            }

        }

        private void btnSendLog_Click(object sender, RoutedEventArgs e)
        {
            string resultmsg;
            try
            {
                _logger.LogMessage("The Upload Log File button was clicked. Recovery App is uploading the log file to log file server.");

                LogClient clnt = new LogClient();
                LogClient.LogFileError result = new LogClient.LogFileError();
                //Passing in non standard log file name for testing purpose only
                string logFile = "TelriRoRecovery.log";
                // Must match the name rule in OpenLogFile so the uploaded file is the one
                // displayed.
                if (ConfigurationManager.AppSettings["logfilename"] != null)
                {
                    logFile = ConfigurationManager.AppSettings["logfilename"].ToString() + ".log";
                }

                string logPath = AppDomain.CurrentDomain.BaseDirectory;

                DateTime currTm = DateTime.Now;
                int _year = currTm.Year;
                int _month = currTm.Month;
                int _day = currTm.Day;
                int _hour = currTm.Hour;
                int _min = currTm.Minute;
                int _sec = currTm.Second;
                string newLogFileName = "IPR_UPLD_";
                // Local time, unpadded: month 4, day 3 at 09:05:07 gives "-4-3_9-5-7" after the
                // year.
                newLogFileName = newLogFileName + _year + "-" + _month + "-" + _day + "_" + _hour + "-" + _min + "-" + _sec;
                newLogFileName += ".log";
                string results = "";
                result = clnt.UploadLogFile(logPath + logFile, newLogFileName, out results);
                // An empty results string adds nothing to the message.
                string msg1 = results.Length > 0 ? string.Format("UploadLogFile returned {0}", results) : "";
                resultmsg = string.Format("RecoveryApp is Done sending the log file {0} to the logfileserver with result: {1}; {2} ", logPath + logFile, result.ToString(), msg1);
                _logger.LogMessage(resultmsg);

                // The outcome replaces the log text; Refresh reloads the log.
                LogText.Text = resultmsg;
            }

            catch (System.UnauthorizedAccessException ex)
            {
                // This catch must precede the general one; C# rejects a specific catch after a
                // catch of Exception.
                string errormsg = "UnauthorizedAccessException returned UploadLogFile is: " + ex.Message;
                string inExmsg = "";
                if (ex.InnerException != null) { inExmsg = "Inner Exception returned is :" + ex.InnerException.Message; }
                string logmsg = "RecoveryApp UploadLogFile to LogFileServer FAILED with Exception : " + errormsg + inExmsg;
                _logger.LogMessage(logmsg);

                LogText.Text = logmsg;
            }
            catch (Exception ex)
            {
                string errormsg = "Exception returned UploadLogFile is: " + ex.Message;
                string inExmsg = "";
                if (ex.InnerException != null) { inExmsg = "Inner Exception returned is :" + ex.InnerException.Message; }
                string logmsg = "RecoveryApp UploadLogFile to LogFileServer FAILED with Exception : " + errormsg + inExmsg;
                _logger.LogMessage(logmsg);

                LogText.Text = logmsg;
            }
        }
        private void Refresh_Click(object sender, RoutedEventArgs e)
        {
            LogText.Text = "";
            OpenLogFile();
        }

        private void Close_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        /// <summary>
        /// Lets the user drag the window around.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Window_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Mouse-down on any area not handled by a child starts the drag; with no HwndSource
            // for the handle, nothing happens.
            var hwndSource = HwndSource.FromHwnd(new WindowInteropHelper(this).Handle);
            if (hwndSource != null)
            {
                IntPtr hwnd = hwndSource.Handle;
                WindowDragHandler.DragMove(hwnd);
            }
        }

        private void Window_ContentRendered(object sender, EventArgs e)
        {
            // ContentRendered fires after the first render, ending the wait cursor set in
            // Window_Loaded.
            Mouse.OverrideCursor = null; //Back to normal           
        }




    }
}

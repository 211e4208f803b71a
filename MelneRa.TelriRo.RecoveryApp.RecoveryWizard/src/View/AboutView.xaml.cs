using MelneRa.TelriRo.RecoveryApp.RecoveryLibrary;
using MelneRa.TelriRo.RecoveryApp.RecoveryWizard.ViewModel;
using MelneRa.Logger;
using System.Windows;

namespace MelneRa.TelriRo.RecoveryApp.RecoveryWizard.View
{
    using System;
    using System.ComponentModel;
    using System.Diagnostics;
    using System.Windows.Input;
    using System.Windows.Interop;

    /// <summary>
    /// This is the about view code behind
    /// </summary>
    public partial class AboutView : Window, INotifyPropertyChanged
    {
        VLLogger _logger;
        private AboutViewModel AboutBindableData;
        private Recovery _recovery;
        private string _releaseVersionString;
        private string _buildNumber;

        /// <summary>
        /// When recovery is null the labels stay empty and the failure is only logged, so the
        /// version properties are never read without a Recovery to read from.
        /// </summary>
        public AboutView(VLLogger logger, Recovery recovery)
        {
            _logger = logger;
            InitializeComponent();
            _recovery = recovery;
            if (_recovery != null)
            {
                // These property reads rebuild and log the value. A binding or any other reader
                // would log again on every read.
                this.Release.Content = ReleaseVersionString;
                this.Build.Content = BuildNumberString;
            }
            else
            {
                if (_logger != null)
                {
                    _logger.LogMessage("UI: ERROR: About page - _recovery = null!", LogLevel.FATAL);
                }
            }
        }


        /// <summary>
        /// Recomputed on every get, never cached. Each read writes one log line.
        /// </summary>
        public string ReleaseVersionString
        {
            get
            {
                BuildReleaseVersionString();
                return _releaseVersionString;
            }
        }

        /// <summary>
        /// Each part must be 1 or 2 characters. For example "4", "10" and "2" give "4.10.2". If any
        /// part is null, empty or 3 or more characters, all three are replaced by "--.--.--".
        /// </summary>
        public void BuildReleaseVersionString()
        {
            if (_recovery.ReleaseMajor != null && _recovery.ReleaseMajor.Length > 0 &&
                _recovery.ReleaseMajor.Length < 3 &&
                _recovery.ReleaseMinor != null && _recovery.ReleaseMinor.Length > 0 &&
                _recovery.ReleaseMinor.Length < 3 &&
                _recovery.ReleaseRevision != null && _recovery.ReleaseRevision.Length > 0 &&
                _recovery.ReleaseRevision.Length < 3)
            {
                _releaseVersionString = _recovery.ReleaseMajor + "." + _recovery.ReleaseMinor + "." + _recovery.ReleaseRevision;
                _logger.LogMessage("UI: About page - release version is {0}", _releaseVersionString);
            }
            else  // Not valid - display default	- shouldn't happen, but instead of displaying nothing.	
            {
                // This branch only builds a log message. It lists each part so the log shows which
                // of the three failed the length check.
                string msgStr = "UI: About page: Error: Invalid Release version: ";
                if (_recovery.ReleaseMajor == null)
                {
                    msgStr = msgStr + "Invalid Release Major - was set to null!; ";
                }
                else
                {
                    if (_recovery.ReleaseMajor.Length > 2)
                    {
                        msgStr = msgStr + "Invalid Release Major: " + _recovery.ReleaseMajor + "; ";
                    }
                    else
                    {
                        msgStr = msgStr + "Valid Release Major: " + _recovery.ReleaseMajor + "; ";
                    }
                }
                if (_recovery.ReleaseMinor == null)
                {
                    msgStr = msgStr + "Invalid Release Minor - was set to null!; ";
                }
                else
                {
                    if (_recovery.ReleaseMinor.Length > 2)
                    {
                        msgStr = msgStr + "Invalid Release Minor: " + _recovery.ReleaseMinor + "; ";
                    }
                    else
                    {
                        msgStr = msgStr + "Valid Release Minor: " + _recovery.ReleaseMinor + "; ";
                    }
                }
                if (_recovery.ReleaseRevision == null)
                {
                    msgStr = msgStr + "Invalid Release Revision - was set to null!; ";
                }
                else
                {
                    if (_recovery.ReleaseRevision.Length > 2)
                    {
                        msgStr = msgStr + "Invalid Release Revision:" + _recovery.ReleaseRevision + "; ";
                    }
                    else
                    {
                        msgStr = msgStr + "Valid Release Revision:" + _recovery.ReleaseRevision + "; ";
                    }
                }
                _logger.LogMessage(msgStr + "Setting release version string to --.--.--", LogLevel.ERROR);
                _releaseVersionString = "--.--.--";
            }

        }

        /// <summary>
        /// Recomputed and logged on every get, like ReleaseVersionString.
        /// </summary>
        public string BuildNumberString
        {
            get
            {
                BuildBuildNumberString();
                return _buildNumber;
            }
        }

        public void BuildBuildNumberString()
        {
            // The build number must be 1 to 4 characters. "1234" is shown as given, and "12345"
            // becomes "----".
            if (_recovery.BuildNumber != null && _recovery.BuildNumber.Length > 0 && _recovery.BuildNumber.Length < 5)
            {
                _buildNumber = _recovery.BuildNumber;
                _logger.LogMessage("UI: About page - build number is {0}", _buildNumber);

            }
            else // Not valid - display default	- shouldn't happen, but instead of displaying nothing.	
            {
                if (_recovery.BuildNumber == null)
                {
                    _logger.LogMessage("UI: ERROR: About page - Invalid build number received - buildNumber was null!", LogLevel.ERROR);
                }
                else if (_recovery.BuildNumber.Length == 0)
                {
                    _logger.LogMessage("UI: Error: About page - Invalid build number received - the string length was 0", LogLevel.ERROR);
                }
                else
                {
                    _logger.LogMessage("UI: Error: About page - invalid build number received was {0}; Setting build number to '----'", _recovery.BuildNumber);
                }
                _buildNumber = "----";
            }
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // Any exception from the logger is caught here, so logging cannot stop the window from
            // loading.
            try
            {
                if (_logger != null)
                {
                    _logger.LogMessage("UI: About window is loaded.");
                }
            }
            catch (Exception theException)
            {
                string messageString = theException.Message;
            }
        }


        /// <summary>
        /// Close the about window.
        /// </summary>
        private void Close_Click(object sender, RoutedEventArgs e)
        {
            _logger.LogMessage("UI: About window is now closed.");
            Close();
        }

        /// <summary>
        /// Launches a user's browser.
        /// </summary>
        private void Hyperlink_RequestNavigate(object sender, System.Windows.Navigation.RequestNavigateEventArgs e)
        {
            // Hands the link's URI to the shell, which opens it with the user's default handler.
            Process.Start(e.Uri.ToString());
        }

        private void Window_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // The window has WindowStyle None and so no title bar. Dragging anywhere on it moves
            // it through the native handle.
            HwndSource hwndSource = HwndSource.FromHwnd(new WindowInteropHelper(this).Handle);
            if (hwndSource != null)
            {
                IntPtr intptr = hwndSource.Handle;
                WindowDragHandler.DragMove(intptr);
            }
        }

        private void LicensingButton_Click(object sender, RoutedEventArgs e)
        {
        }

        /// <summary>
        /// Event for detecting changes in properties.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        #region logLevel popup code

        /// <summary>
        /// The order of these members differs from the popup's button order. Only names are
        /// compared, never numeric values.
        /// </summary>
        private enum RadioButtonSelection
        {
            Debug,
            Fatal,
            Error,
            Info,
            Warn
        }

        /// <summary>
        /// Holds the level that OK will apply. It is preloaded from the logger when the popup
        /// opens, so pressing OK without choosing a button reapplies the current level.
        /// </summary>
        RadioButtonSelection radioButtonSelected;

        private void LogLevel_Button_Click(object sender, RoutedEventArgs e)
        {
            // The current level is read for the "VLLogger" name. Setting it later uses the same
            // name.
            LogLevel lvl = _logger.GetLoggingLevel("VLLogger");

            switch (lvl)
            {
                case LogLevel.INFO:
                        {
                        radioButtonSelected = RadioButtonSelection.Info;
                        break;
                        }
                case LogLevel.WARN:
                        {
                        radioButtonSelected = RadioButtonSelection.Warn;
                        break;
                        }
                case LogLevel.ERROR:
                        {
                        radioButtonSelected = RadioButtonSelection.Error;
                        break;
                        }
                case LogLevel.FATAL:
                        {
                        radioButtonSelected = RadioButtonSelection.Fatal;
                        break;
                        }
                case LogLevel.DEBUG:
                        {
                        radioButtonSelected = RadioButtonSelection.Debug;
                        break;
                        }
                default:
                        {
                        radioButtonSelected = RadioButtonSelection.Info; //we should never get here, but just in case...
                        break;
                        }
            }

            MyPopup.IsOpen = true;
        }

        private void CancelButtonClick(object sender, RoutedEventArgs e)
        {
            MyPopup.IsOpen = false;
        }

        private void GetRadioButtonClick(object sender, RoutedEventArgs e)
        {
            // 0 means success. It starts non-zero so that only a return from SetLoggingLevel can
            // report success.
            int logChangeRtn = 1;

            switch (radioButtonSelected)
            {
                case RadioButtonSelection.Info:
                    {
                    logChangeRtn = _logger.SetLoggingLevel(LogLevel.INFO, "VLLogger");
                        break;
                    }
                case RadioButtonSelection.Warn:
                    {
                    logChangeRtn = _logger.SetLoggingLevel(LogLevel.WARN, "VLLogger");
                        break;
                    }
                case RadioButtonSelection.Error:
                    {
                    logChangeRtn = _logger.SetLoggingLevel(LogLevel.ERROR, "VLLogger");
                        break;
                    }
                case RadioButtonSelection.Fatal:
                    {
                    logChangeRtn = _logger.SetLoggingLevel(LogLevel.FATAL, "VLLogger");
                        break;
                    }
                case RadioButtonSelection.Debug:
                    {
                    logChangeRtn = _logger.SetLoggingLevel(LogLevel.DEBUG, "VLLogger");
                        break;
                    }
                default:
                    {
                    logChangeRtn = _logger.SetLoggingLevel(LogLevel.INFO, "VLLogger");
                        break;
                    }
            }

            if (logChangeRtn == 0)
            {
                // The enum name (for example "Debug") is what appears in both messages.
                MessageBox.Show("Log Level successfully changed to " + radioButtonSelected,
                                "Change Log Level", MessageBoxButton.OK, MessageBoxImage.Information);
            }
            else
            {
                MessageBox.Show("Error trying to change the Log Level to " + radioButtonSelected,
                                    "Change Log Level", MessageBoxButton.OK, MessageBoxImage.Error);
            }

            //Close the Log Level Popup
            MyPopup.IsOpen = false;

        }

        private void RadioButton_Click_Debug(object sender, RoutedEventArgs e)
        {
            radioButtonSelected = RadioButtonSelection.Debug;
        }

        private void RadioButton_Click_Fatal(object sender, RoutedEventArgs e)
        {
            radioButtonSelected = RadioButtonSelection.Fatal;
        }

        private void RadioButton_Click_Error(object sender, RoutedEventArgs e)
        {
            radioButtonSelected = RadioButtonSelection.Error;
        }

        private void RadioButton_Click_Info(object sender, RoutedEventArgs e)
        {
            radioButtonSelected = RadioButtonSelection.Info;
        }

        private void RadioButton_Click_Warn(object sender, RoutedEventArgs e)
        {
            radioButtonSelected = RadioButtonSelection.Warn;
        }



        #endregion //logLevel popup code

        private void Window_MouseDown(object sender, MouseButtonEventArgs e)
        {
            if (e.LeftButton == MouseButtonState.Pressed)
                DragMove();
        }

        private void MyPopup_MouseMove(object sender, MouseEventArgs e)
        {
        }

        private void MyPopup_MouseDown(object sender, MouseButtonEventArgs e)
        {

        }

        /// <summary>
        /// DragMove moves the whole About window, not only the popup.
        /// </summary>
        private void insidePopoupWindowBorder_MouseDown(object sender, MouseButtonEventArgs e)
        {
            if (e.LeftButton == MouseButtonState.Pressed)
                DragMove();
        }
    }
}

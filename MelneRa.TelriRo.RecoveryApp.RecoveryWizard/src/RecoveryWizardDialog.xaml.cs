/*
 * Code-behind for the recovery wizard dialog window, which builds the wizard view model, makes it
 * the data context and closes with a result when the view model asks to close. Once the native
 * window exists, it hooks the Win32 message loop and registers for device-interface notifications
 * on one device class. Device arrival and removal messages are logged and, unless a commit is in
 * progress, trigger a refresh of the recovery elements and the mapping page data while the wizard
 * is still on page index 2 or earlier. Closing the window unregisters the notification, and
 * left-button presses drag the window through its native handle.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Input;
using System.Windows.Interop;
using MelneRa.TelriRo.RecoveryApp.RecoveryLibrary;
using MelneRa.Logger;
using MelneRa.TelriRo.RecoveryApp.RecoveryWizard.ViewModel;
using MelneRa.TelriRo.RecoveryApp.RecoveryWizard.Common;

namespace MelneRa.TelriRo.RecoveryApp.RecoveryWizard
{
    /// <summary>
    /// Interaction logic for RecoveryWizardDialog.xaml
    /// </summary>
    public partial class RecoveryWizardDialog 
    {
        /// <summary>
        /// Assigned only inside the constructor's try block, so it stays null if construction
        /// throws; WndProc checks for that before touching it.
        /// </summary>
        private readonly RecoveryWizardViewModel _recoveryWizardViewModel;
        public VLLogger TelriRoLogger;
        /// <summary>
        /// Stays IntPtr.Zero until OnSourceInitialized registers; this is the handle that
        /// UnregisterNotification releases on close.
        /// </summary>
        private IntPtr m_hNotifyDevNode = IntPtr.Zero;
        /// <summary>
        /// Any exception during setup is logged as fatal and swallowed, so the window object still
        /// exists but may have no view model or DataContext.
        /// </summary>
        public RecoveryWizardDialog(VLLogger telriRoLogger)
        {
            try
            {
                // The logger is stored first so the catch block can still log if
                // InitializeComponent or the view model constructor throws.
                TelriRoLogger = telriRoLogger;
                InitializeComponent();

                _recoveryWizardViewModel = new RecoveryWizardViewModel(telriRoLogger);
                // The handler is subscribed before DataContext is set, so a close request raised
                // from the bound UI always reaches OnViewModelRequestClose.
                _recoveryWizardViewModel.RequestClose += OnViewModelRequestClose;
                DataContext = _recoveryWizardViewModel;
            }
            catch(Exception ex)
            {
                string exMessage = "";
                string exInner = "";
                string exStackTrace = "";
                
                // new StackTrace() captures the stack at this catch block, not the stack recorded
                // on the exception.
                StackTrace st = new StackTrace();
                if (st != null)
                    exStackTrace = "Stack trace : " + st.ToString();
                
                if(ex != null)
                {
                    exMessage = ex.Message;
                    if (ex.InnerException != null)
                    {
                        exInner = "InnerException : ";
                        exInner += ex.InnerException.Message;
                    }
                }

                // With message "X" and no inner exception, this produces "Exception encountered in
                // ImageRecovery UI: X  Stack trace : ...", with a double space where the inner
                // text is empty.
                string logMessage = "Exception encountered in ImageRecovery UI: " + exMessage + " " + exInner + " " + exStackTrace;

                if (TelriRoLogger != null)
                    TelriRoLogger.LogFatalMessage(logMessage);
                Console.WriteLine(logMessage);
            }
        }

        #region Overrides

        /// <summary>
        /// The hook and the registration are done here rather than in the constructor because both
        /// need the window's HWND, which exists only once the source is initialized.
        /// </summary>
        protected override void OnSourceInitialized(EventArgs e)
        {
            base.OnSourceInitialized(e);
            HwndSource source = PresentationSource.FromVisual(this) as HwndSource;
            // Every window message now passes through WndProc before normal WPF processing.
            source.AddHook(WndProc);

            Guid WceusbshGuid = new Guid("4d1e55b2-f16f-11cf-88cb-001111000030");
            RegisterNotification(WceusbshGuid);
        }

        private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            UnregisterNotification();
        }
        #endregion

        #region Private Methods

        private void RegisterNotification(Guid guid)
        {
            DeviceBroadcast.DEV_BROADCAST_DEVICEINTERFACE DevBroadcastDeviceInterface = new DeviceBroadcast.DEV_BROADCAST_DEVICEINTERFACE();
            // The native call requires dbcc_size to hold the marshalled size of the structure.
            DevBroadcastDeviceInterface.dbcc_size = Marshal.SizeOf(DevBroadcastDeviceInterface);
            DevBroadcastDeviceInterface.dbcc_devicetype = 0x00000005;     // Class Device
            DevBroadcastDeviceInterface.dbcc_reserved = 0;
            DevBroadcastDeviceInterface.dbcc_classguid = guid;

            // Allocate enough space in our window's memory to hold our new DevBroadcastDeviceInterface structure
            IntPtr DeviceInterfacePtrX = Marshal.AllocHGlobal(DevBroadcastDeviceInterface.dbcc_size);

            // Convert our managed structure to pointer to an unmanaged structure so that we can pass it into native code
            Marshal.StructureToPtr(DevBroadcastDeviceInterface, DeviceInterfacePtrX, true);

            //we now have an unmanaged pointer to our desired marshalled object to the IntPtr supporting WindowLong
            m_hNotifyDevNode = DeviceBroadcast.RegisterDeviceNotification(new WindowInteropHelper(this).Handle, DeviceInterfacePtrX, 0);

            // Mashal the data from our allocated memory into DevBroadcastDeviceInterface struct
            Marshal.PtrToStructure(DeviceInterfacePtrX, DevBroadcastDeviceInterface);

            Marshal.FreeHGlobal(DeviceInterfacePtrX);
        }

        /// <summary>
        /// Passes whatever handle RegisterNotification stored, including IntPtr.Zero if
        /// registration never ran.
        /// </summary>
        private void UnregisterNotification()
        {
            DeviceBroadcast.UnregisterDeviceNotification(m_hNotifyDevNode);
        }
        #endregion

        #region Protected Methods

        /// <summary>
        /// Always returns IntPtr.Zero and never sets handled, so every message still reaches
        /// default processing. Device messages are ignored while the view model, its Recovery, or a
        /// commit in progress would make a refresh unwanted.
        /// </summary>
        protected IntPtr WndProc(IntPtr hwnd, int msg, IntPtr wParam, IntPtr lParam, ref bool handled)
        {
            if ((_recoveryWizardViewModel != null) &&             
                _recoveryWizardViewModel.Recovery != null && 
                !_recoveryWizardViewModel.Recovery.CommitInProgress && 
                (msg == 0x0219))     // WM_DEVICECHANGE
            {
                // For this message, wParam holds the event type.
                int wParamValue = wParam.ToInt32();

                // DBT_DEVICEARRIVAL or DBT_DEVICEREMOVECOMPLETE
                if ((wParamValue == 0x8000 || wParamValue == 0x8004))
                {
                    //Marshall data from the callback to DEV_BROADCAST_HDR structure (the first three
                    //fields of all DEV_BROADCST_* structures make up the DEV_BROADCAST_HDR structure 
                    DeviceBroadcast.DEV_BROADCAST_HDR DevBroadcastHeader = new DeviceBroadcast.DEV_BROADCAST_HDR();
                    // Only the common header is read first, because the full structure behind
                    // lParam depends on dbch_devicetype.
                    Marshal.PtrToStructure(lParam, DevBroadcastHeader);

                    //Is the structure to do with a device?
                    if ((DevBroadcastHeader.dbch_devicetype == 5) ||
                        (DevBroadcastHeader.dbch_devicetype == 7) ||
                        (DevBroadcastHeader.dbch_devicetype == 2))
                    {
                        // Only type 5 carries a name here; for types 7 and 2 the path stays empty
                        // and the log says it is unavailable.
                        string DevicePathName = "";
                        if (DevBroadcastHeader.dbch_devicetype == 5)
                        {
                            DeviceBroadcast.DEV_BROADCAST_DEVICEINTERFACE_1 DevBroadcastDeviceInterface = new DeviceBroadcast.DEV_BROADCAST_DEVICEINTERFACE_1();
                            Marshal.PtrToStructure(lParam, DevBroadcastDeviceInterface);

                            // dbcc_name is a fixed-size char array, so the string is cut at the
                            // first NUL below; for example "abc\0\0" becomes "abc".
                            DevicePathName = new string(DevBroadcastDeviceInterface.dbcc_name);
                        }

                        int PathTerminator = DevicePathName.IndexOf('\0');
                        if (PathTerminator != -1)
                            DevicePathName = DevicePathName.Substring(0, PathTerminator);

                        string pathMessage = "The Device Path is unavailable.";
                        if (DevicePathName != null && DevicePathName.Length > 0)
                            pathMessage = "Device path: '" + DevicePathName + "'";

                        if (wParamValue == 0x8004)     // DBT_DEVICEREMOVECOMPLETE
                        {
                            if (TelriRoLogger != null)
                                TelriRoLogger.LogMessage("Windows message: A device was removed from the system. " + pathMessage + " Call USB_DeviceChange()");

                            // Arrival and removal both lead to the same full refresh through
                            // Usb_DeviceChange.
                            Usb_DeviceChange();
                        }
                        else if (wParamValue == 0x8000)     // DBT_DEVICEARRIVAL
                        {
                            if (TelriRoLogger != null)
                                TelriRoLogger.LogMessage("Windows message: A new device has been detected on the system. " + pathMessage + " Call USB_DeviceChange()");

                            Usb_DeviceChange();
                        }
                        else if (DevBroadcastHeader.dbch_devicetype == 2)
                        {
                            if (TelriRoLogger != null)
                                TelriRoLogger.LogMessage("Windows message: A volume has changed on the system. " + pathMessage);
                        }
                        else if (DevBroadcastHeader.dbch_devicetype == 7)
                        {
                            if (TelriRoLogger != null)
                                TelriRoLogger.LogMessage("Windows message: A node has changed on the system. " + pathMessage);
                        }
                        else if (DevBroadcastHeader.dbch_devicetype == 5)
                        {
                            if (TelriRoLogger != null)
                                TelriRoLogger.LogMessage("Windows message: A device interface has changed on the system. " + pathMessage);
                        }
                    }
                }
            }

            return IntPtr.Zero;
        }
        #endregion

        /// <summary>
        /// Null when the view model holds no Recovery, which makes DialogResult false.
        /// </summary>
        public Recovery Result
        {
            get { return _recoveryWizardViewModel.Recovery; }
        }

        private void OnViewModelRequestClose(object sender, EventArgs e)
        {
            // Setting DialogResult closes a window shown with ShowDialog, and it reports true only
            // when a Recovery exists.
            DialogResult = Result != null;
        }

        private void RecoveryWizardView_Loaded(object sender, RoutedEventArgs e)
        {
        }

        /// <summary>
        /// Refreshes only while CurrentPageIndex is 0, 1 or 2, so index 2 reloads but index 3 just
        /// logs and leaves the model unchanged. Any failure is logged as an ordinary message and
        /// swallowed, so a device event never stops the dialog.
        /// </summary>
        private void Usb_DeviceChange()
        {
            try
            {
                if (_recoveryWizardViewModel.CurrentPageIndex <= 2)
                {
                    if (TelriRoLogger != null)
                        TelriRoLogger.LogMessage("UI: Usb_DeviceChange(): call GetMachine() and GetImageStore() - page index = {0}", _recoveryWizardViewModel.CurrentPageIndex);

                    // Recovery elements are re-read first, so the page reload below works from
                    // current platform data.
                    _recoveryWizardViewModel.Recovery.GetAllRecoveryElements();

                    if (TelriRoLogger != null)
                        TelriRoLogger.LogMessage("UI: Usb_DeviceChange(): Returned from calls to GetMachine() and GetImageStore(). Now calling LoadVMData()...");

                    // The page at index 2 is cast to the mapping page view model, and LoadVMData
                    // then brings the UI model back in step with the refreshed Recovery.
                    RecoveryWimMapPageViewModel rwimPageVM = _recoveryWizardViewModel.Pages[2] as RecoveryWimMapPageViewModel;
                    rwimPageVM.LoadVMData();

                    if (TelriRoLogger != null)
                        TelriRoLogger.LogMessage("UI: Usb_DeviceChange(): Returned from call to LoadVMData(). The in-memory machine model (UI and platform) should be in synch and up to date.");
                }
                else
                {
                    if (TelriRoLogger != null)
                        TelriRoLogger.LogMessage("UI: Usb_DeviceChange(): Not updating the in-memory machine model (UI or platform) because app is past the mapping page (page index = {0}).", _recoveryWizardViewModel.CurrentPageIndex);
                }
            }
            catch(Exception ex)
            {
                string exMessage = "";

                if (ex != null)
                {
                    exMessage = ex.Message;
                }

                string logMessage = "UI: Usb_DeviceChange() method did not process device change bacause: " + exMessage;

                if (TelriRoLogger != null)
                    TelriRoLogger.LogMessage(logMessage);
                Console.WriteLine(logMessage);
            }
        }

        /// <summary>
        /// Dragging goes through the native handle, and nothing happens if no HwndSource exists for
        /// the window.
        /// </summary>
        private void Window_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            HwndSource source = HwndSource.FromHwnd(new WindowInteropHelper(this).Handle);
            if (source != null)
            {
                IntPtr handle = source.Handle;
                WindowDragHandler.DragMove(handle);
            }
        }
    }
}

using System;
using System.Runtime.InteropServices;

namespace MelneRa.TelriRo.RecoveryApp.RecoveryLibrary
{
    /// <summary>
    /// user32 device notifications (WM_DEVICECHANGE for device interface arrival and removal).
    /// </summary>
    public static class DeviceBroadcast
    {
        /// <summary>
        /// Returns IntPtr.Zero on failure. SetLastError lets callers read the cause with
        /// Marshal.GetLastWin32Error. Any non-zero handle must later be passed to
        /// UnregisterDeviceNotification.
        /// </summary>
        [DllImport("user32.dll", CharSet = CharSet.Unicode, SetLastError = true)]
        public static extern IntPtr RegisterDeviceNotification(IntPtr hRecipient, IntPtr NotificationFilter, int Flags);

        [DllImport("user32.dll", SetLastError = true)]
        public static extern bool UnregisterDeviceNotification(IntPtr Handle);

        /// <summary>
        /// These are classes with sequential layout, so field order must match the native header
        /// exactly.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        public class DEV_BROADCAST_HDR
        {
            public int dbch_size;
            public int dbch_devicetype;
            public int dbch_reserved;
        }

        [StructLayout(LayoutKind.Sequential)]
        public class DEV_BROADCAST_DEVICEINTERFACE
        {
            public int dbcc_size;
            public int dbcc_devicetype;
            public int dbcc_reserved;
            public Guid dbcc_classguid;
        }

        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        public class DEV_BROADCAST_DEVICEINTERFACE_1
        {
            public int dbcc_size;
            public int dbcc_devicetype;
            public int dbcc_reserved;
            public Guid dbcc_classguid;
            /// <summary>
            /// Fixed buffer of 255 two-byte characters (CharSet.Unicode), and dbcc_size has to
            /// account for it.
            /// </summary>
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 255)]
            public char[] dbcc_name;
        }
    }
}

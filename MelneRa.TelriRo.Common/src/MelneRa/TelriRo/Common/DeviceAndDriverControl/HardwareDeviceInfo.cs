/*
 * Plain settable record for one device: its name, hardware id, driver, disabled and hidden flags,
 * problem text, a native handle and an SP_DEVINFO_DATA record.
 */
using System;

namespace MelneRa.TelriRo.Common.DeviceAndDriverControl
{
    public class HardwareDeviceInfo
    {
        public String Name { get; set;} 
        public bool IsDisabled{ get; set; }
        public String HardwareId { get; set; }
        public String driver { get; set; }
        public bool IsHidden{ get; set; }
        public String ProblemDescription { get; set; }
        public IntPtr hDevInfo { get; set; }
        public SafeNativeMethods.SP_DEVINFO_DATA devdata { get; set; }
    }
}

using System;
using MelneRa.TelriRo.Common.Exceptions;

namespace MelneRa.TelriRo.Common.DeviceAndDriverControl
{
    /// <summary>
    /// Failure of a Setup API, Configuration Manager, registry or WMI step of the device and driver
    /// control. The code (a Win32 error, an HRESULT or 0) is kept as the exception's HResult.
    /// </summary>
    [Serializable]
    public class SetupException : TelriRoException
    {
        public SetupException(string msg, Exception inner, int code) : base(msg, inner)
        {
            HResult = code;
        }
    }
}

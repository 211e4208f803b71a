/*
 * Wraps SetupAPI, Configuration Manager and registry calls to list hardware devices and to render
 * their properties as text. GetListOfDevices opens a device information set for one class or for
 * all classes and walks it by index. For each device it reads registry properties through
 * GetStringPropertyForDevice and property-key values through the native helpers, then files the
 * device in a visible or a hidden list using its devnode status and the class key's NoDisplayClass
 * value. Each HardwareDeviceInfo it builds keeps the set handle and the device's SP_DEVINFO_DATA,
 * and GetListOfValidPropertyKeys and GetStringVersionOfPropertyValue read those fields back, so
 * the handle must still be valid when they run. Native failures surface as SetupException, except
 * where a method turns them into placeholder text instead.
 */
using Microsoft.VisualStudio;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Runtime.InteropServices;
using System.Text;

namespace MelneRa.TelriRo.Common.DeviceAndDriverControl
{
    /// <summary>
    /// Holds constants and static methods only; instances carry no fields, and the disposal members
    /// at the end have nothing of their own to release.
    /// </summary>
    public class Win32SetupAPIClass : IDisposable
    {
        /// <summary>
        /// Selection flags for SetupDiGetClassDevsW, each a separate bit so they can be OR-ed;
        /// GetListOfDevices builds its value from DIGCF_ALLCLASSES and DIGCF_PRESENT, e.g. an empty
        /// class GUID with isPresent true gives 0x4 | 0x2 = 0x6.
        /// </summary>
        [Flags]
        public enum DiGetClassFlags : uint
        {
            DIGCF_DEFAULT = 0x00000001,
            DIGCF_PRESENT = 0x00000002,
            DIGCF_ALLCLASSES = 0x00000004,
            DIGCF_PROFILE = 0x00000008,
            DIGCF_DEVICEINTERFACE = 0x00000010,
        }

        /// <summary>
        /// Separate bits that choose whether a class property call addresses the installer class or
        /// the interface class; they can be combined because they do not overlap.
        /// </summary>
        [Flags]
        public enum DiGetClassPropertyFlags : uint
        {
            DICLASSPROP_INSTALLER = 0x00000001,
            DICLASSPROP_INTERFACE = 0x00000002,
        }

        /// <summary>
        /// Install flags for UpdateDriverForPlugAndPlayDevicesW; INSTALLFLAG_BITS is the union of
        /// the three single bits, 0x1 | 0x2 | 0x4 = 0x7, and GetListOfDevices passes
        /// INSTALLFLAG_READONLY alone.
        /// </summary>
        [Flags]
        public enum UpdateDriverForPlugAndPlayFlags : uint
        {
            INSTALLFLAG_FORCE = 0x00000001,
            INSTALLFLAG_READONLY = 0x00000002,
            INSTALLFLAG_NONINTERACTIVE = 0x00000004,
            INSTALLFLAG_BITS = INSTALLFLAG_FORCE | INSTALLFLAG_READONLY | INSTALLFLAG_NONINTERACTIVE,
        }

        // SetupAPI Helper constants and statics

        // HANDLE return from Setup family calls when nothing is found
        public const int INVALID_HANDLE_VALUE = -1;
        public const int MAX_DEV_LEN = 1000;

        // Device notification messages
        public const int DEVICE_NOTIFY_WINDOW_HANDLE = 0x00000000;
        public const int DEVICE_NOTIFY_SERVICE_HANDLE = 0x00000001;
        public const int DEVICE_NOTIFY_ALL_INTERFACE_CLASSES = 0x00000004;
        public const int DBT_DEVTYP_DEVICEINTERFACE = 5;
        public const int DBT_DEVNODES_CHANGED = 0x0007;

        // "Windows message" for drive changes
        public const int WM_DEVICECHANGE = 0x0219;

        // For SetupDiHelpers

        public const int DIF_PROPERTYCHANGE = 0x00000012;
        /// <summary>
        /// Scope and state values for a DIF_PROPERTYCHANGE request: GLOBAL and CONFIGSPECIFIC are
        /// distinct scope bits, while ENABLE and DISABLE are state codes rather than bits to be
        /// combined.
        /// </summary>
        public const int DICS_FLAG_GLOBAL = 0x00000001;
        public const int DICS_FLAG_CONFIGSPECIFIC = 0x00000002;
        public const uint DICS_ENABLE = 0x00000001;
        public const uint DICS_DISABLE = 0x00000002;

        /// <summary>
        /// Bits of the devnode status filled by CM_Get_DevNode_Status; GetListOfDevices tests
        /// DN_HAS_PROBLEM (0x400) before trusting the problem number, and DN_NO_SHOW_IN_DM
        /// (0x40000000) as one of the two ways a device counts as hidden.
        /// </summary>
        public const uint DN_HAS_PROBLEM = 0x00000400;
        /* driver is having problems */
        public const uint DN_NO_SHOW_IN_DM = 0x40000000;
        /* don't show in Device Manager */

        // http://msdn.microsoft.com/en-us/library/ms679360
        public const int ERROR_INVALID_DATA = 13;
        /// <summary>
        /// SetupDiEnumDeviceInfo leaves ERROR_NO_MORE_ITEMS when the index passes the last device;
        /// GetListOfDevices stops on the false return value rather than reading this code.
        /// </summary>
        public const int ERROR_NO_MORE_ITEMS = 259;
        /// <summary>
        /// HWND_MESSAGE is the pseudo-handle -3 that Windows accepts as the parent of a
        /// message-only window.
        /// </summary>
        public static readonly IntPtr HWND_MESSAGE = new IntPtr(value: -3);

        /// <summary>
        /// Nothing is set up here; every working member is static and needs no instance.
        /// </summary>
        public Win32SetupAPIClass()
        {
        }

        /// <summary>
        /// Severity and customer bits from which the setup error block below is built:
        /// ERROR_SEVERITY_ERROR 0xC0000000 OR APPLICATION_ERROR_MASK 0x20000000 gives 0xE0000000,
        /// and the setup codes start at 0xE0000200.
        /// </summary>
        public const int APPLICATION_ERROR_MASK = 0x20000000;
        public const int ERROR_SEVERITY_SUCCESS = 0x00000000;
        public const int ERROR_SEVERITY_INFORMATIONAL = 0x40000000;
        /// <summary>
        /// unchecked is needed because 0x80000000 and above do not fit a positive int; the cast
        /// keeps the bit pattern, so these constants are negative numbers.
        /// </summary>
        public const int ERROR_SEVERITY_WARNING = unchecked((int)0x80000000);
        public const int ERROR_SEVERITY_ERROR = unchecked((int)0xC0000000);

        /// <summary>
        /// Setup-specific Win32 error codes numbered upward from 0xE0000200. As negative ints they
        /// compare equal to the raw value Marshal.GetLastWin32Error returns for such errors, and
        /// ErrorHandler.Failed counts them as failures. GetListOfDevices compares
        /// ERROR_NO_SUCH_DEVINST (0xE000020B) after its driver update call.
        /// </summary>
        public const int ERROR_NO_ASSOCIATED_CLASS   = unchecked((int)0xE0000200);
        public const int ERROR_CLASS_MISMATCH        = unchecked((int)0xE0000201);
        public const int ERROR_DUPLICATE_FOUND       = unchecked((int)0xE0000202);
        public const int ERROR_NO_DRIVER_SELECTED    = unchecked((int)0xE0000203);
        public const int ERROR_KEY_DOES_NOT_EXIST    = unchecked((int)0xE0000204);
        public const int ERROR_INVALID_DEVINST_NAME  = unchecked((int)0xE0000205);
        public const int ERROR_INVALID_CLASS         = unchecked((int)0xE0000206);
        public const int ERROR_DEVINST_ALREADY_EXISTS = unchecked((int)0xE0000207);
        public const int ERROR_DEVINFO_NOT_REGISTERED = unchecked((int)0xE0000208);
        public const int ERROR_INVALID_REG_PROPERTY  = unchecked((int)0xE0000209);
        public const int ERROR_NO_INF                = unchecked((int)0xE000020A);
        public const int ERROR_NO_SUCH_DEVINST       = unchecked((int)0xE000020B);
        public const int ERROR_CANT_LOAD_CLASS_ICON  = unchecked((int)0xE000020C);
        public const int ERROR_INVALID_CLASS_INSTALLER = unchecked((int)0xE000020D);
        public const int ERROR_DI_DO_DEFAULT         = unchecked((int)0xE000020E);
        public const int ERROR_DI_NOFILECOPY         = unchecked((int)0xE000020F);
        public const int ERROR_INVALID_HWPROFILE     = unchecked((int)0xE0000210);
        public const int ERROR_NO_DEVICE_SELECTED    = unchecked((int)0xE0000211);
        public const int ERROR_DEVINFO_LIST_LOCKED   = unchecked((int)0xE0000212);
        public const int ERROR_DEVINFO_DATA_LOCKED   = unchecked((int)0xE0000213);
        public const int ERROR_DI_BAD_PATH           = unchecked((int)0xE0000214);
        public const int ERROR_NO_CLASSINSTALL_PARAMS = unchecked((int)0xE0000215);
        public const int ERROR_FILEQUEUE_LOCKED      = unchecked((int)0xE0000216);
        public const int ERROR_BAD_SERVICE_INSTALLSECT = unchecked((int)0xE0000217);
        public const int ERROR_NO_CLASS_DRIVER_LIST  = unchecked((int)0xE0000218);
        public const int ERROR_NO_ASSOCIATED_SERVICE = unchecked((int)0xE0000219);
        public const int ERROR_NO_DEFAULT_DEVICE_INTERFACE = unchecked((int)0xE000021A);
        public const int ERROR_DEVICE_INTERFACE_ACTIVE = unchecked((int)0xE000021B);
        public const int ERROR_DEVICE_INTERFACE_REMOVED = unchecked((int)0xE000021C);
        public const int ERROR_BAD_INTERFACE_INSTALLSECT = unchecked((int)0xE000021D);
        public const int ERROR_NO_SUCH_INTERFACE_CLASS = unchecked((int)0xE000021E);
        public const int ERROR_INVALID_REFERENCE_STRING = unchecked((int)0xE000021F);
        public const int ERROR_INVALID_MACHINENAME   = unchecked((int)0xE0000220);
        public const int ERROR_REMOTE_COMM_FAILURE   = unchecked((int)0xE0000221);
        public const int ERROR_MACHINE_UNAVAILABLE   = unchecked((int)0xE0000222);
        public const int ERROR_NO_CONFIGMGR_SERVICES = unchecked((int)0xE0000223);
        public const int ERROR_INVALID_PROPPAGE_PROVIDER = unchecked((int)0xE0000224);
        public const int ERROR_NO_SUCH_DEVICE_INTERFACE = unchecked((int)0xE0000225);
        public const int ERROR_DI_POSTPROCESSING_REQUIRED = unchecked((int)0xE0000226);
        public const int ERROR_INVALID_COINSTALLER   = unchecked((int)0xE0000227);
        public const int ERROR_NO_COMPAT_DRIVERS     = unchecked((int)0xE0000228);
        public const int ERROR_NO_DEVICE_ICON        = unchecked((int)0xE0000229);
        public const int ERROR_INVALID_INF_LOGCONFIG = unchecked((int)0xE000022A);
        public const int ERROR_DI_DONT_INSTALL       = unchecked((int)0xE000022B);
        public const int ERROR_INVALID_FILTER_DRIVER = unchecked((int)0xE000022C);
        public const int ERROR_NON_WINDOWS_NT_DRIVER = unchecked((int)0xE000022D);
        public const int ERROR_NON_WINDOWS_DRIVER    = unchecked((int)0xE000022E);
        public const int ERROR_NO_CATALOG_FOR_OEM_INF = unchecked((int)0xE000022F);
        public const int ERROR_DEVINSTALL_QUEUE_NONNATIVE = unchecked((int)0xE0000230);
        public const int ERROR_NOT_DISABLEABLE       = unchecked((int)0xE0000231);
        public const int ERROR_CANT_REMOVE_DEVINST   = unchecked((int)0xE0000232);
        public const int ERROR_INVALID_TARGET        = unchecked((int)0xE0000233);
        public const int ERROR_DRIVER_NONNATIVE      = unchecked((int)0xE0000234);
        public const int ERROR_IN_WOW64              = unchecked((int)0xE0000235);
        public const int ERROR_SET_SYSTEM_RESTORE_POINT = unchecked((int)0xE0000236);
        public const int ERROR_SCE_DISABLED          = unchecked((int)0xE0000238);
        public const int ERROR_UNKNOWN_EXCEPTION     = unchecked((int)0xE0000239);
        public const int ERROR_PNP_REGISTRY_ERROR    = unchecked((int)0xE000023A);
        public const int ERROR_REMOTE_REQUEST_UNSUPPORTED = unchecked((int)0xE000023B);
        public const int ERROR_NOT_AN_INSTALLED_OEM_INF = unchecked((int)0xE000023C);
        public const int ERROR_INF_IN_USE_BY_DEVICES = unchecked((int)0xE000023D);
        public const int ERROR_DI_FUNCTION_OBSOLETE  = unchecked((int)0xE000023E);
        public const int ERROR_NO_AUTHENTICODE_CATALOG = unchecked((int)0xE000023F);
        public const int ERROR_AUTHENTICODE_DISALLOWED = unchecked((int)0xE0000240);
        public const int ERROR_AUTHENTICODE_TRUSTED_PUBLISHER = unchecked((int)0xE0000241);
        public const int ERROR_AUTHENTICODE_TRUST_NOT_ESTABLISHED = unchecked((int)0xE0000242);
        public const int ERROR_AUTHENTICODE_PUBLISHER_NOT_TRUSTED = unchecked((int)0xE0000243);
        public const int ERROR_SIGNATURE_OSATTRIBUTE_MISMATCH = unchecked((int)0xE0000244);
        public const int ERROR_ONLY_VALIDATE_VIA_AUTHENTICODE = unchecked((int)0xE0000245);
        public const int ERROR_DEVICE_INSTALLER_NOT_READY = unchecked((int)0xE0000246);
        public const int ERROR_DRIVER_STORE_ADD_FAILED = unchecked((int)0xE0000247);
        public const int ERROR_DEVICE_INSTALL_BLOCKED = unchecked((int)0xE0000248);
        public const int ERROR_DRIVER_INSTALL_BLOCKED = unchecked((int)0xE0000249);
        public const int ERROR_WRONG_INF_TYPE        = unchecked((int)0xE000024A);
        public const int ERROR_FILE_HASH_NOT_IN_CATALOG = unchecked((int)0xE000024B);
        public const int ERROR_DRIVER_STORE_DELETE_FAILED = unchecked((int)0xE000024C);

        /// <summary>
        /// Plain positive Win32 codes. ERROR_NOT_FOUND (1168) is the code the property-key helpers
        /// are checked against for an absent key, ERROR_FILE_NOT_FOUND (2) is how
        /// IsHiddenAccordingToRegistry detects a missing value, and ERROR_INSUFFICIENT_BUFFER (122)
        /// triggers the resize in GetStringPropertyForDevice. Being positive, none of them counts
        /// as failed for ErrorHandler.Failed.
        /// </summary>
        public const int ERROR_NOT_FOUND             = 1168;
        public const int ERROR_FILE_NOT_FOUND         = 2;
        public const int ERROR_INSUFFICIENT_BUFFER = 122;

        /* CM_Get_DevNode_Status */
        public const int CR_SUCCESS = 0x00000000;
        /// <summary>
        /// Configuration Manager return codes from CR_SUCCESS (0) upward, as returned by
        /// CM_Get_DevNode_Status and related calls.
        /// </summary>
        public const int CR_DEFAULT = 0x00000001;
        public const int CR_OUT_OF_MEMORY = 0x00000002;
        public const int CR_INVALID_POINTER = 0x00000003;
        public const int CR_INVALID_FLAG = 0x00000004;
        public const int CR_INVALID_DEVNODE = 0x00000005;
        /// <summary>
        /// The DEVINST names are aliases of the DEVNODE names, so CR_INVALID_DEVINST and
        /// CR_INVALID_DEVNODE are both 5 and a switch over these constants cannot list both.
        /// </summary>
        public const int CR_INVALID_DEVINST = CR_INVALID_DEVNODE;
        public const int CR_INVALID_RES_DES = 0x00000006;
        public const int CR_INVALID_LOG_CONF = 0x00000007;
        public const int CR_INVALID_ARBITRATOR = 0x00000008;
        public const int CR_INVALID_NODELIST = 0x00000009;
        public const int CR_DEVNODE_HAS_REQS = 0x0000000A;
        public const int CR_DEVINST_HAS_REQS = CR_DEVNODE_HAS_REQS;
        public const int CR_INVALID_RESOURCEID = 0x0000000B;
        public const int CR_DLVXD_NOT_FOUND  = 0x0000000C; /* WIN 95 ONLY */
        public const int CR_NO_SUCH_DEVNODE  = 0x0000000D;
        public const int CR_NO_SUCH_DEVINST  = CR_NO_SUCH_DEVNODE;
        public const int CR_NO_MORE_LOG_CONF = 0x0000000E;
        public const int CR_NO_MORE_RES_DES = 0x0000000F;
        public const int CR_ALREADY_SUCH_DEVNODE = 0x00000010;
        public const int CR_ALREADY_SUCH_DEVINST = CR_ALREADY_SUCH_DEVNODE;
        public const int CR_INVALID_RANGE_LIST = 0x00000011;
        public const int CR_INVALID_RANGE  = 0x00000012;
        public const int CR_FAILURE = 0x00000013;
        public const int CR_NO_SUCH_LOGICAL_DEV = 0x00000014;
        public const int CR_CREATE_BLOCKED = 0x00000015;
        public const int CR_NOT_SYSTEM_VM = 0x00000016; /* WIN 95 ONLY */
        public const int CR_REMOVE_VETOED = 0x00000017;
        public const int CR_APM_VETOED = 0x00000018;
        public const int CR_INVALID_LOAD_TYPE = 0x00000019;
        public const int CR_BUFFER_SMALL = 0x0000001A;
        public const int CR_NO_ARBITRATOR = 0x0000001B;
        public const int CR_NO_REGISTRY_HANDLE = 0x0000001C;
        public const int CR_REGISTRY_ERROR = 0x0000001D;
        public const int CR_INVALID_DEVICE_ID = 0x0000001E;
        public const int CR_INVALID_DATA = 0x0000001F;
        public const int CR_INVALID_API = 0x00000020;
        public const int CR_DEVLOADER_NOT_READY = 0x00000021;
        public const int CR_NEED_RESTART = 0x00000022;
        public const int CR_NO_MORE_HW_PROFILES = 0x00000023;
        public const int CR_DEVICE_NOT_THERE = 0x00000024;
        public const int CR_NO_SUCH_VALUE = 0x00000025;
        public const int CR_WRONG_TYPE = 0x00000026;
        public const int CR_INVALID_PRIORITY = 0x00000027;
        public const int CR_NOT_DISABLEABLE = 0x00000028;
        public const int CR_FREE_RESOURCES = 0x00000029;
        public const int CR_QUERY_VETOED = 0x0000002A;
        public const int CR_CANT_SHARE_IRQ = 0x0000002B;
        public const int CR_NO_DEPENDENT = 0x0000002C;
        public const int CR_SAME_RESOURCES = 0x0000002D;
        public const int CR_NO_SUCH_REGISTRY_KEY = 0x0000002E;
        public const int CR_INVALID_MACHINENAME = 0x0000002F;
        public const int CR_REMOTE_COMM_FAILURE = 0x00000030;
        public const int CR_MACHINE_UNAVAILABLE = 0x00000031;
        public const int CR_NO_CM_SERVICES = 0x00000032;
        public const int CR_ACCESS_DENIED = 0x00000033;
        public const int CR_CALL_NOT_IMPLEMENTED = 0x00000034;
        public const int CR_INVALID_PROPERTY = 0x00000035;
        public const int CR_DEVICE_INTERFACE_ACTIVE = 0x00000036;
        public const int CR_NO_SUCH_DEVICE_INTERFACE = 0x00000037;
        public const int CR_INVALID_REFERENCE_STRING = 0x00000038;
        public const int CR_INVALID_CONFLICT_LIST = 0x00000039;
        public const int CR_INVALID_INDEX = 0x0000003A;
        public const int CR_INVALID_STRUCTURE_SIZE = 0x0000003B;
        /// <summary>
        /// NUM_CR_RESULTS is 0x3C (60), one more than the highest code CR_INVALID_STRUCTURE_SIZE
        /// (0x3B), so the defined codes run from 0 to 59.
        /// </summary>
        public const int NUM_CR_RESULTS = 0x0000003C;

        /// <summary>
        /// Retrieves a specified Plug and Play device property.
        /// </summary>
        /// <param name="info">
        /// Handle to the device information set that contains the interface
        /// and its underlying device. Returned by a previous call to SetupDiGetClassDevs.
        /// </param>
        /// <param name="devdata">
        /// Pointer to an SP_DEVINFO_DATA structure that defines the device instance.
        /// </param>
        /// <param name="propId">
        /// Specifies the SPDRP_XXX property to retrieve. See SetupAPI for legal values.
        /// </param>
        /// <returns>
        /// The string associated with the property.  A "&lt;&lt;PROPERTY NOT FOUND&gt;&gt;" description is returned on failure.
        /// </returns>
        private static string GetStringPropertyForDevice(IntPtr info, SafeNativeMethods.SP_DEVINFO_DATA devdata, SafeNativeMethods.SPDRP propId)
        {
            // Buffer is declared outside the try so the finally block frees whichever allocation
            // is current, including one made by a resize inside the loop.
            IntPtr Buffer = IntPtr.Zero;
            try
            {
                // Start playing the odds
                Buffer = Marshal.AllocHGlobal(512);
                // BufferSize tells the native call how many bytes it may write, so it must always
                // match the live allocation; after a resize it takes the value of RequiredSize.
                uint BufferSize = 512;

                uint PropType;
                // The native call fills RequiredSize both on success, with the bytes written, and
                // on ERROR_INSUFFICIENT_BUFFER, with the bytes needed; after the loop it also
                // decides how many bytes are copied out.
                uint RequiredSize = 0;
                // A successful call ends the loop with the value in Buffer; each failed call
                // enters the body, which either throws or enlarges the buffer and tries again.
                while (!SafeNativeMethods.SetupDiGetDeviceRegistryPropertyW(info, ref devdata, (uint)propId,
                    out PropType, Buffer, BufferSize, ref RequiredSize))
                {
                    // The error is read first thing after the native call, before any other call
                    // can replace the thread's last-error value.
                    int LastError = Marshal.GetLastWin32Error();

                    // ERROR_INVALID_DATA (13) is taken to mean the property is absent or invalid
                    // and is raised at once; the catch below turns it into placeholder text.
                    if (LastError == ERROR_INVALID_DATA)
                    {
                        SetupException ex = new SetupException("SetupDiGetDeviceRegistryProperty either can't find this " +
                            "property or the property is invalid.  Property ID = " + propId, null, LastError);
                        throw ex;
                    }
                    else if ((LastError != ERROR_INSUFFICIENT_BUFFER) || (PropType != 7)) // REG_MULTI_SZ
                    {
                        // Any other error, or an insufficient buffer for a property whose type is
                        // not 7, ends the read here; only a REG_MULTI_SZ value gets the resize and
                        // retry.
                        SetupException ex = new SetupException("SetupDiGetDeviceRegistryProperty failed for an " +
                            "unexpected reason.  Property ID = " + propId, null, LastError);
                        throw ex;
                    }
                    else
                    {
                        // Buffer was too small, so need to resize and try again, can never trust results!
                        if (Buffer != IntPtr.Zero)
                        {
                            // The old block is released before the new one is taken, so only one
                            // allocation is live at a time.
                            Marshal.FreeHGlobal(Buffer);
                        }

                        // Example: a REG_MULTI_SZ holding two 4-character strings needs
                        // (4+1+4+1+1)*2 = 22 bytes, so the retry allocates exactly 22 bytes and
                        // passes 22 as the size.
                        Buffer = Marshal.AllocHGlobal((int)RequiredSize);
                        BufferSize = RequiredSize;
                        if (Buffer == IntPtr.Zero)
                        {
                            SetupException ex = new SetupException("SetupDiGetDeviceRegistryProperty failed trying " +
                                "to allocate enough space to receive the data value.  Property ID = " + propId, null, LastError);
                            throw ex;
                        }
                    }
                }

                // marshal back as string
                byte[] NativeAnswer = new byte[RequiredSize];
                // Exactly RequiredSize bytes are copied, so the unused tail of the 512-byte first
                // buffer is not decoded, while every NUL the native call wrote is kept.
                Marshal.Copy(Buffer, NativeAnswer, 0, (int)RequiredSize);
                // UTF-16 decoding turns 22 bytes into 11 characters, including the separator and
                // terminating NULs; callers such as the class GUID parse in GetListOfDevices must
                // strip them.
                string CubaLibrePlaceHolder = Encoding.Unicode.GetString(NativeAnswer);
                return CubaLibrePlaceHolder;
            }
            catch (SetupException e)
            {
                // Every SetupException from the loop, the not-found case included, becomes a
                // returned string that starts with the placeholder and adds the HResult and
                // message. Callers therefore get text, not an exception, for these failures.
                return "<<PROPERTY NOT FOUND>> value - exception hResult:" + e.HResult.ToString() +
                    "   Message: " + e.Message;
            }
            finally
            {
                // Runs on success, after the caught exception and on any other exception,
                // releasing the buffer that is current at that moment.
                if (Buffer != IntPtr.Zero)
                {
                    Marshal.FreeHGlobal(Buffer);
                }
            }
        }


        /// <summary>
        /// Turns the value of one property key on one device into display text. The key's DEVPROP
        /// type, taken from DevicePropertyKeyDescriptor.PropertyTypeLookup, picks the native helper
        /// that reads the value, and each branch formats the helper's output. A key the table does
        /// not describe yields an "Unknown property" message, and other exceptions reach the
        /// caller.
        /// </summary>
        public static string GetStringVersionOfPropertyValue(SafeNativeMethods.DEVPROPKEY devPropKey, HardwareDeviceInfo hdwrDevInfo)
        {
            // This method hides the complexity of the actual returned
            // property data type.

            string retVal = string.Empty;
            // RetCode is reused by every branch, and each branch checks it right after its own
            // helper call.
            int RetCode = 0;

            try
            {
                // First find the type
                uint curPropType = DevicePropertyKeyDescriptor.PropertyTypeLookup[devPropKey];

                // Base types may carry the extension bits ARRAY (0x1000) and LIST (0x2000)
                if (curPropType == SafeNativeMethods.DEVPROP_TYPE_STRING)
                {
                    // A single string is fetched through the string-array helper, and only element
                    // 0 is returned.
                    string[] setOfStrings = null;

                    RetCode = SafeNativeMethods.GetStringArrayPropertyForDeviceUsingKey(hdwrDevInfo.hDevInfo,
                        hdwrDevInfo.devdata, devPropKey, out setOfStrings);
                    // ThrowOnFailure throws only for negative codes that are not in its expected
                    // list, so the positive ERROR_NOT_FOUND (1168) passes and is turned into the
                    // placeholder just below; the same pattern repeats in each branch.
                    Microsoft.VisualStudio.ErrorHandler.ThrowOnFailure(RetCode, VSConstants.S_OK, ERROR_NOT_FOUND);
                    if (RetCode == ERROR_NOT_FOUND)
                    {
                        retVal = "<<PROPERTY NOT FOUND>>";
                    }
                    else
                    {
                        retVal = setOfStrings[0];
                    }
                }
                else if (curPropType == SafeNativeMethods.DEVPROP_TYPE_BOOLEAN)
                {
                    bool boolValue = false;

                    RetCode = SafeNativeMethods.GetBoolPropertyForDeviceUsingKey(hdwrDevInfo.hDevInfo,
                        hdwrDevInfo.devdata, devPropKey, out boolValue);
                    Microsoft.VisualStudio.ErrorHandler.ThrowOnFailure(RetCode, VSConstants.S_OK, ERROR_NOT_FOUND);
                    if (RetCode == ERROR_NOT_FOUND)
                    {
                        retVal = "<<PROPERTY NOT FOUND>>";
                    }
                    else
                    {
                        // Booleans are rendered as the literal words "True" or "False".
                        if (boolValue == true)
                        {
                            retVal = "True";
                        }
                        else
                        {
                            retVal = "False";
                        }
                    }
                }
                else if (curPropType == SafeNativeMethods.DEVPROP_TYPE_SBYTE)
                {
                    // Signed integer widths go through the int helper and unsigned widths through
                    // the uint helper; each value is printed in decimal by Convert.ToString.
                    int sbyteValue = default;

                    RetCode = SafeNativeMethods.GetIntegerPropertyForDeviceUsingKey(hdwrDevInfo.hDevInfo,
                        hdwrDevInfo.devdata, devPropKey, out sbyteValue);
                    Microsoft.VisualStudio.ErrorHandler.ThrowOnFailure(RetCode, VSConstants.S_OK, ERROR_NOT_FOUND);
                    if (RetCode == ERROR_NOT_FOUND)
                    {
                        retVal = "<<PROPERTY NOT FOUND>>";
                    }
                    else
                    {
                        retVal = Convert.ToString(sbyteValue);
                    }
                }
                else if (curPropType == SafeNativeMethods.DEVPROP_TYPE_BYTE)
                {
                    // BYTE, UINT16, UINT32 and UINT64 come back through the unsigned helper, so
                    // their text never carries a minus sign.
                    uint byteValue = 0;

                    RetCode = SafeNativeMethods.GetUnsignedIntegerPropertyForDeviceUsingKey(hdwrDevInfo.hDevInfo,
                        hdwrDevInfo.devdata, devPropKey, out byteValue);
                    Microsoft.VisualStudio.ErrorHandler.ThrowOnFailure(RetCode, VSConstants.S_OK, ERROR_NOT_FOUND);
                    if (RetCode == ERROR_NOT_FOUND)
                    {
                        retVal = "<<PROPERTY NOT FOUND>>";
                    }
                    else
                    {
                        retVal = Convert.ToString(byteValue);
                    }
                }
                else if (curPropType == SafeNativeMethods.DEVPROP_TYPE_INT16)
                {
                    int int16Value = default;

                    RetCode = SafeNativeMethods.GetIntegerPropertyForDeviceUsingKey(hdwrDevInfo.hDevInfo,
                        hdwrDevInfo.devdata, devPropKey, out int16Value);
                    Microsoft.VisualStudio.ErrorHandler.ThrowOnFailure(RetCode, VSConstants.S_OK, ERROR_NOT_FOUND);
                    if (RetCode == ERROR_NOT_FOUND)
                    {
                        retVal = "<<PROPERTY NOT FOUND>>";
                    }
                    else
                    {
                        retVal = Convert.ToString(int16Value);
                    }
                }
                else if (curPropType == SafeNativeMethods.DEVPROP_TYPE_UINT16)
                {
                    uint int16Value = default;

                    RetCode = SafeNativeMethods.GetUnsignedIntegerPropertyForDeviceUsingKey(hdwrDevInfo.hDevInfo,
                        hdwrDevInfo.devdata, devPropKey, out int16Value);
                    Microsoft.VisualStudio.ErrorHandler.ThrowOnFailure(RetCode, VSConstants.S_OK, ERROR_NOT_FOUND);
                    if (RetCode == ERROR_NOT_FOUND)
                    {
                        retVal = "<<PROPERTY NOT FOUND>>";
                    }
                    else
                    {
                        retVal = Convert.ToString(int16Value);
                    }
                }
                else if (curPropType == SafeNativeMethods.DEVPROP_TYPE_INT32)
                {
                    int int32Value = default;

                    RetCode = SafeNativeMethods.GetIntegerPropertyForDeviceUsingKey(hdwrDevInfo.hDevInfo,
                        hdwrDevInfo.devdata, devPropKey, out int32Value);
                    Microsoft.VisualStudio.ErrorHandler.ThrowOnFailure(RetCode, VSConstants.S_OK, ERROR_NOT_FOUND);
                    if (RetCode == ERROR_NOT_FOUND)
                    {
                        retVal = "<<PROPERTY NOT FOUND>>";
                    }
                    else
                    {
                        retVal = Convert.ToString(int32Value);
                    }
                }
                else if (curPropType == SafeNativeMethods.DEVPROP_TYPE_UINT32)
                {
                    uint uint32Value = default;

                    RetCode = SafeNativeMethods.GetUnsignedIntegerPropertyForDeviceUsingKey(hdwrDevInfo.hDevInfo,
                        hdwrDevInfo.devdata, devPropKey, out uint32Value);
                    Microsoft.VisualStudio.ErrorHandler.ThrowOnFailure(RetCode, VSConstants.S_OK, ERROR_NOT_FOUND);
                    if (RetCode == ERROR_NOT_FOUND)
                    {
                        retVal = "<<PROPERTY NOT FOUND>>";
                    }
                    else
                    {
                        retVal = Convert.ToString(uint32Value);
                    }
                }
                else if (curPropType == SafeNativeMethods.DEVPROP_TYPE_INT64)
                {
                    int int64Value = default;

                    RetCode = SafeNativeMethods.GetIntegerPropertyForDeviceUsingKey(hdwrDevInfo.hDevInfo,
                        hdwrDevInfo.devdata, devPropKey, out int64Value);
                    Microsoft.VisualStudio.ErrorHandler.ThrowOnFailure(RetCode, VSConstants.S_OK, ERROR_NOT_FOUND);
                    if (RetCode == ERROR_NOT_FOUND)
                    {
                        retVal = "<<PROPERTY NOT FOUND>>";
                    }
                    else
                    {
                        retVal = Convert.ToString(int64Value);
                    }
                }
                else if (curPropType == SafeNativeMethods.DEVPROP_TYPE_UINT64)
                {
                    uint uint64Value = default;

                    RetCode = SafeNativeMethods.GetUnsignedIntegerPropertyForDeviceUsingKey(hdwrDevInfo.hDevInfo,
                        hdwrDevInfo.devdata, devPropKey, out uint64Value);
                    Microsoft.VisualStudio.ErrorHandler.ThrowOnFailure(RetCode, VSConstants.S_OK, ERROR_NOT_FOUND);
                    if (RetCode == ERROR_NOT_FOUND)
                    {
                        retVal = "<<PROPERTY NOT FOUND>>";
                    }
                    else
                    {
                        retVal = Convert.ToString(uint64Value);
                    }
                }
                else if (curPropType == SafeNativeMethods.DEVPROP_TYPE_FLOAT || curPropType == SafeNativeMethods.DEVPROP_TYPE_DOUBLE)
                {
                    double floatValue = default;

                    // This method handles both FLOAT and DOUBLE types
                    RetCode = SafeNativeMethods.GetDoublePropertyForDeviceUsingKey(hdwrDevInfo.hDevInfo,
                        hdwrDevInfo.devdata, devPropKey, out floatValue);
                    Microsoft.VisualStudio.ErrorHandler.ThrowOnFailure(RetCode, VSConstants.S_OK, ERROR_NOT_FOUND);
                    if (RetCode == ERROR_NOT_FOUND)
                    {
                        retVal = "<<PROPERTY NOT FOUND>>";
                    }
                    else
                    {
                        // Convert.ToString formats with the current culture, so the decimal
                        // separator in the text depends on the machine's settings; the same holds
                        // for the decimal branch below.
                        retVal = Convert.ToString(floatValue);
                    }
                }
                else if (curPropType == SafeNativeMethods.DEVPROP_TYPE_DECIMAL)
                {
                    decimal decValue = 0;

                    RetCode = SafeNativeMethods.GetDecimalPropertyForDeviceUsingKey(hdwrDevInfo.hDevInfo,
                        hdwrDevInfo.devdata, devPropKey, out decValue);
                    Microsoft.VisualStudio.ErrorHandler.ThrowOnFailure(RetCode, VSConstants.S_OK, ERROR_NOT_FOUND);
                    if (RetCode == ERROR_NOT_FOUND)
                    {
                        retVal = "<<PROPERTY NOT FOUND>>";
                    }
                    else
                    {
                        retVal = Convert.ToString(decValue);
                    }
                }
                else if ((curPropType & ~SafeNativeMethods.DEVPROP_TYPEMOD_ARRAY) == SafeNativeMethods.DEVPROP_TYPE_GUID)
                {
                    // The GUID test masks off DEVPROP_TYPEMOD_ARRAY, so a single GUID and a GUID
                    // array both arrive here, and the unmasked type then chooses the output form.
                    string[] guidValues = null;

                    RetCode = SafeNativeMethods.GetGUIDPropertyForDeviceUsingKey(hdwrDevInfo.hDevInfo,
                        hdwrDevInfo.devdata, devPropKey, out guidValues);
                    Microsoft.VisualStudio.ErrorHandler.ThrowOnFailure(RetCode, VSConstants.S_OK, ERROR_NOT_FOUND);
                    if (RetCode == ERROR_NOT_FOUND)
                    {
                        retVal = "<<PROPERTY NOT FOUND>>";
                    }
                    else
                    {
                        // Array form: each value is appended as " [value]", so two GUIDs give "
                        // [g1] [g2]" with a leading space; the single form returns element 0 on
                        // its own.
                        if ((DevicePropertyKeyDescriptor.PropertyTypeLookup[devPropKey] & SafeNativeMethods.DEVPROP_TYPEMOD_ARRAY) != 0)
                        {
                            foreach (string str in guidValues)
                            {
                                retVal += " [" + str + "]";
                            }
                        }
                        else
                        {
                            retVal = guidValues[0];
                        }
                    }
                }
                else if (curPropType == 0x00000010) // DEVPROP_TYPE_FILETIME
                {
                    // Type 0x10 is compared as a literal; the date helper returns the value
                    // already as text, and only the first entry is used.
                    string[] dateValues = null;

                    RetCode = SafeNativeMethods.GetDateTimePropertyForDeviceUsingKey(hdwrDevInfo.hDevInfo,
                        hdwrDevInfo.devdata, devPropKey, out dateValues);
                    Microsoft.VisualStudio.ErrorHandler.ThrowOnFailure(RetCode, VSConstants.S_OK, ERROR_NOT_FOUND);
                    if (RetCode == ERROR_NOT_FOUND)
                    {
                        retVal = "<<PROPERTY NOT FOUND>>";
                    }
                    else
                    {
                        retVal = dateValues[0];
                    }
                }
                else if (curPropType == SafeNativeMethods.DEVPROP_TYPE_STRING_LIST)
                {
                    // A string list is rendered like a GUID array, so {"A","B"} gives " [A] [B]";
                    // an empty array leaves retVal as string.Empty.
                    string[] setOfStrings = null;

                    RetCode = SafeNativeMethods.GetStringArrayPropertyForDeviceUsingKey(hdwrDevInfo.hDevInfo,
                        hdwrDevInfo.devdata, devPropKey, out setOfStrings);
                    Microsoft.VisualStudio.ErrorHandler.ThrowOnFailure(RetCode, VSConstants.S_OK, ERROR_NOT_FOUND);
                    if (RetCode == ERROR_NOT_FOUND)
                    {
                        retVal = "<<PROPERTY NOT FOUND>>";
                    }
                    else
                    {
                        foreach (string s in setOfStrings)
                        {
                            retVal += " [" + s + "]";
                        }
                    }
                }
                else if (curPropType == SafeNativeMethods.DEVPROP_TYPE_SECURITY_DESCRIPTOR)
                {
                    // A security descriptor is fetched through the binary helper, and its first
                    // text entry is returned.
                    string[] strBinaryDataValues = null;
                    RetCode = SafeNativeMethods.GetBinaryArrayPropertyForDeviceUsingKey(hdwrDevInfo.hDevInfo,
                        hdwrDevInfo.devdata, devPropKey, out strBinaryDataValues);
                    Microsoft.VisualStudio.ErrorHandler.ThrowOnFailure(RetCode, VSConstants.S_OK, ERROR_NOT_FOUND);
                    if (RetCode == ERROR_NOT_FOUND)
                    {
                        retVal = "<<PROPERTY NOT FOUND>>";
                    }
                    else
                    {
                        retVal = strBinaryDataValues[0];
                    }
                }
                else if (curPropType == SafeNativeMethods.DEVPROP_TYPE_SECURITY_DESCRIPTOR_STRING)
                {
                    // The string form of a security descriptor comes from the string-array helper,
                    // and only its first element is returned.
                    string[] setOfndDescripts = null;

                    RetCode = SafeNativeMethods.GetStringArrayPropertyForDeviceUsingKey(hdwrDevInfo.hDevInfo,
                        hdwrDevInfo.devdata, devPropKey, out setOfndDescripts);
                    Microsoft.VisualStudio.ErrorHandler.ThrowOnFailure(RetCode, VSConstants.S_OK, ERROR_NOT_FOUND);
                    if (RetCode == ERROR_NOT_FOUND)
                    {
                        retVal = "<<PROPERTY NOT FOUND>>";
                    }
                    else
                    {
                        retVal = setOfndDescripts[0];
                    }
                }
                else if (curPropType == SafeNativeMethods.DEVPROP_TYPE_BINARY)
                {
                    // Raw binary data goes through the same helper as the security descriptor, and
                    // the first text entry it gives is returned.
                    string[] strBinaryDataValues = null;
                    RetCode = SafeNativeMethods.GetBinaryArrayPropertyForDeviceUsingKey(hdwrDevInfo.hDevInfo,
                        hdwrDevInfo.devdata, devPropKey, out strBinaryDataValues);
                    Microsoft.VisualStudio.ErrorHandler.ThrowOnFailure(RetCode, VSConstants.S_OK, ERROR_NOT_FOUND);
                    if (RetCode == ERROR_NOT_FOUND)
                    {
                        retVal = "<<PROPERTY NOT FOUND>>";
                    }
                    else
                    {
                        retVal = strBinaryDataValues[0];
                    }
                }
                else if (curPropType == SafeNativeMethods.DEVPROP_TYPE_EMPTY)
                {
                    // EMPTY and NULL types carry no data, so their type name is returned without
                    // any native call.
                    retVal = "DEVPROP_TYPE_EMPTY";
                }
                else if (curPropType == SafeNativeMethods.DEVPROP_TYPE_NULL)
                {
                    retVal = "DEVPROP_TYPE_NULL";
                }
                else
                {
                    // Any other type, including array or list variants of types not matched above,
                    // ends up with this text instead of an exception.
                    retVal = "<<Unhandled data type>>";
                }
            }
            catch(Exception ex) 
            {
                // The match is by type name, so a KeyNotFoundException raised by the lookup or by
                // a helper gets this message; every other exception is rethrown with its original
                // stack.
                if (ex.GetType().Name == "KeyNotFoundException")
                {
                    retVal = "Unknown property - datatype cannot be determined";
                }
                else
                {
                    throw;
                }
            }
            return retVal;
        }

        /// <summary>
        /// Asks the native helper for the keys this device carries, as strings, and parses each one
        /// into a DEVPROPKEY. A nonzero return code raises SetupException, and an empty array gives
        /// an empty list.
        /// </summary>
        public static List<SafeNativeMethods.DEVPROPKEY> GetListOfValidPropertyKeys(HardwareDeviceInfo hdwrDevInfo)
        {
            // This method returns the list of valid properties for a given device, by
            // looking at all of the possible PROPERTY KEYS and then seeing if the device
            // has a valid value for that key.

            int RetCode = 0;
            string[] allValidKeysForThisDevice = null;
            List<SafeNativeMethods.DEVPROPKEY> allKeysForThisDevice = new List<SafeNativeMethods.DEVPROPKEY>();

            RetCode = SafeNativeMethods.GetValidPropertyKeysForADevice(hdwrDevInfo.hDevInfo, hdwrDevInfo.devdata, out allValidKeysForThisDevice);
            if (RetCode != 0)
            {
                SetupException ex = new SetupException("Failure trying to find valid property keys for a device", null, RetCode);
                throw ex;
            }

            char[] cSplit = new char[] { ':' };
            foreach (string s in allValidKeysForThisDevice)
            {
                // Each entry has the form "<fmtid>:<pid>", so "<guid>:14" yields fmtid from piece
                // 0 and pid 14. An entry without ':' has a single piece and index 1 throws
                // IndexOutOfRangeException; a non-numeric pid makes Convert.ToUInt32 throw
                // FormatException.
                string[] keyComponentPieces = s.Split(cSplit);

                string guidString = keyComponentPieces[0];
                string uintString = keyComponentPieces[1];

                SafeNativeMethods.DEVPROPKEY devPropKey = new SafeNativeMethods.DEVPROPKEY();
                // new Guid accepts the GUID text with or without braces, so either form from the
                // helper parses.
                devPropKey.fmtid = new Guid(guidString);
                devPropKey.pid = Convert.ToUInt32(uintString);
                allKeysForThisDevice.Add(devPropKey);
            }
            return allKeysForThisDevice;
        }

        /// <summary>
        /// Enumerates the devices of one setup class, or of every class when the GUID is empty, and
        /// returns either the visible or the hidden ones. isPresent first narrows the enumeration
        /// to present devices and is then reused inside the loop to hold each device's own
        /// IsPresent value.
        /// </summary>
        public static List<HardwareDeviceInfo> GetListOfDevices(Guid deviceClassGuid = default(Guid), bool isPresent = true, bool wantHiddenDevices = false)
        {
            // An omitted argument is default(Guid), which equals Guid.Empty; both select every
            // class through DIGCF_ALLCLASSES below.
            if (deviceClassGuid == default(Guid))
            {
                deviceClassGuid = Guid.Empty;   //  Guid.Empty = {00000000-0000-0000-0000-000000000000}
            }

            List<HardwareDeviceInfo> results = new List<HardwareDeviceInfo>();
            List<HardwareDeviceInfo> hiddenResults = new List<HardwareDeviceInfo>();

            //get classGUIDs of devices of interest
            DiGetClassFlags diGetClassFlags = deviceClassGuid == Guid.Empty ? DiGetClassFlags.DIGCF_ALLCLASSES : 0;
            // Example: Guid.Empty with isPresent true gives DIGCF_ALLCLASSES | DIGCF_PRESENT =
            // 0x6; a specific class with isPresent false gives 0, which lists that class's devices
            // whether or not they are present.
            if (isPresent)
            {
                diGetClassFlags |= DiGetClassFlags.DIGCF_PRESENT;
            }

            // The class GUID goes by ref because the native side takes a pointer; with
            // DIGCF_ALLCLASSES set, the GUID itself does not limit the set.
            IntPtr info = SafeNativeMethods.SetupDiGetClassDevsW(ref deviceClassGuid, IntPtr.Zero, IntPtr.Zero, (uint)diGetClassFlags);

            int LastError = Marshal.GetLastWin32Error();
            // A negative last-error value or the INVALID_HANDLE_VALUE (-1) handle raises
            // SetupException before any enumeration begins.
            if (ErrorHandler.Failed(LastError) || info == (IntPtr)INVALID_HANDLE_VALUE)
            {
                SetupException ex = new SetupException("SetupDiGetClassDevsW failed with an invalid handle value.  " +
                    "deviceClassGuid ID = " + deviceClassGuid.ToString(), null, LastError);
                throw ex;
            }

            SafeNativeMethods.SP_DEVINFO_DATA devdata = new SafeNativeMethods.SP_DEVINFO_DATA();
            // SetupAPI checks cbSize against the structure size it expects, so it is set before
            // the structure is handed over.
            devdata.cbSize = (uint)Marshal.SizeOf(devdata);
            // The index counts up from 0, and SetupDiEnumDeviceInfo returns false once it passes
            // the last device; an empty set therefore gives two empty lists.
            for (uint i = 0; SafeNativeMethods.SetupDiEnumDeviceInfo(info, i, out devdata); ++i)
            {
                // Each device starts from empty strings and Guid.Empty, so a failed read below
                // leaves a defined value rather than the previous device's.
                string FriendlyName = String.Empty;
                string HardwareId = string.Empty;
                string ClassGuidString = string.Empty;
                String problemDescription = String.Empty;
                string driver = string.Empty;
                System.Guid ClassGuid = System.Guid.Empty;

                // GetStringPropertyForDevice catches its own SetupException and returns
                // "<<PROPERTY NOT FOUND>> value - ..." text, so these catch blocks only see other
                // exception types. Name receives the physical device object name.
                try
                {
                    FriendlyName = GetStringPropertyForDevice(info, devdata, SafeNativeMethods.SPDRP.PHYSICAL_DEVICE_OBJECT_NAME);
                }
                catch
                {
                    FriendlyName = "<<PROPERTY NOT FOUND>>";
                }
                try
                {
                    HardwareId = GetStringPropertyForDevice(info, devdata, SafeNativeMethods.SPDRP.HARDWAREID);
                }
                catch
                {
                    HardwareId = "<<PROPERTY NOT FOUND>>";
                }
                try
                {
                    driver = GetStringPropertyForDevice(info, devdata, SafeNativeMethods.SPDRP.DRIVER);
                }
                catch
                {
                    driver = "<<PROPERTY NOT FOUND>>";
                }
                try
                {
                    // The CLASSGUID text arrives as "{...}" followed by NULs from the UTF-16
                    // decode, and braces and NULs are removed before parsing. If the read returned
                    // placeholder text, new Guid throws, the catch stores the placeholder, and
                    // ClassGuid stays Guid.Empty.
                    ClassGuidString = GetStringPropertyForDevice(info, devdata, SafeNativeMethods.SPDRP.CLASSGUID);
                    ClassGuidString = ClassGuidString.Replace("{", "");
                    ClassGuidString = ClassGuidString.Replace("}", "");
                    ClassGuidString = ClassGuidString.Replace("\0", "");
                    ClassGuid = new Guid(ClassGuidString);
                }
                catch
                {
                    ClassGuidString = "<<PROPERTY NOT FOUND>>";
                }

                problemDescription = string.Empty;
                uint dnHasProblem = DN_HAS_PROBLEM;
                int CM_Get_DevNode_Status_Result;
                uint DevNodeStatus;
                uint ProblemNumber;

                // Fills DevNodeStatus with DN_* bits and ProblemNumber with a problem code for
                // this device's devnode.
                CM_Get_DevNode_Status_Result = SafeNativeMethods.CM_Get_DevNode_Status(out DevNodeStatus, out ProblemNumber, devdata.devInst, 0);

                // Example: status 0x400 with problem 0x16 gives true; status 0x400 with problem
                // 0x0A gives false; a status without bit 0x400 gives false whatever the number.
                bool bDisabled = (DN_HAS_PROBLEM & DevNodeStatus) != 0 && ProblemNumber == 0x16; // CM_PROB_DISABLED
                if ((DN_HAS_PROBLEM & DevNodeStatus) != 0)
                {
                    // The problem number is only looked up when DN_HAS_PROBLEM is set; this lookup
                    // sits outside the try below, so an exception here is not wrapped in the
                    // GetListOfDevices SetupException.
                    problemDescription = DevicePropertyKeyDescriptor.CM_PROB_toStringDescription[ProblemNumber];
                }
                string infPath;
                string[] values = null;
                int RetCode;
                try
                {
                    // The INF path is read by property key: ERROR_NOT_FOUND gives the placeholder,
                    // success takes element 0, and any other code throws into the outer catch.
                    SafeNativeMethods.DEVPROPKEY devpropKey = DevicePropertyKeyDescriptor.DEVPKEY_Device_DriverInfPath.getNativeDevicePropertyKey();
                    RetCode = SafeNativeMethods.GetStringArrayPropertyForDeviceUsingKey(info, devdata, devpropKey, out values);
                    if (RetCode == ERROR_NOT_FOUND)
                    {
                        infPath = "<<PROPERTY NOT FOUND>>";
                    }
                    else if (ErrorHandler.Succeeded(RetCode))
                    {
                        infPath = values[0];
                    }
                    else
                    {
                        SetupException ex = new SetupException("GetStringArrayPropertyForDeviceUsingKey with DEVPKEY_Device_DriverInfPath failed.  " +
                            "deviceClassGuid ID = " + deviceClassGuid.ToString(), null, RetCode);
                        throw ex;
                    }
                    values = null;
                    // The same DEVPROPKEY variable is reused with the class key's fmtid and pid.
                    // Only a code that is neither ERROR_NOT_FOUND nor a success throws; on success
                    // element 0 is read into a discard, so an empty array raises
                    // IndexOutOfRangeException into the outer catch.
                    devpropKey.fmtid = DevicePropertyKeyDescriptor.DEVPKEY_Device_Class.fmtid;
                    devpropKey.pid = DevicePropertyKeyDescriptor.DEVPKEY_Device_Class.pid;
                    RetCode = SafeNativeMethods.GetStringArrayPropertyForDeviceUsingKey(info, devdata, devpropKey, out values);
                    if (RetCode != ERROR_NOT_FOUND)
                    {
                        if (ErrorHandler.Succeeded(RetCode))
                        {
                            _ = values[0];
                        }
                        else
                        {
                            SetupException ex = new SetupException("GetStringArrayPropertyForDeviceUsingKey with DEVPKEY_Device_Class failed.  " +
                                "deviceClassGuid ID = " + deviceClassGuid.ToString(), null, RetCode);
                            throw ex;
                        }
                    }

                    // If the device is hidden we won't see it in a device manager
                    // list, and we won't set the new driver
                    var isHidden = (DN_NO_SHOW_IN_DM & DevNodeStatus) != 0 || IsHiddenAccordingToRegistry(ClassGuid);

                    // Now try to find whether or not it's present
                    var devpropKeyEx = DevicePropertyKeyDescriptor.DEVPKEY_Device_IsPresent.getNativeDevicePropertyKey();
                    // The method's isPresent parameter now takes this device's IsPresent value,
                    // and a failed read sets it to false.
                    RetCode = SafeNativeMethods.GetBoolPropertyForDeviceUsingKey(info, devdata, devpropKeyEx, out isPresent);
                    if (ErrorHandler.Failed(RetCode))
                    {
                        isPresent = false;
                    }

                    bool wasSuccessful = false;
                    IntPtr hWndOfApp;
                    hWndOfApp = default(IntPtr);
                    // The current process's main window handle becomes the parent for any UI the
                    // update call shows; a process without a main window supplies zero.
                    hWndOfApp = Process.GetCurrentProcess().MainWindowHandle;

                    if (HardwareId != null)
                    {
                        // The hardware ID text still holds the NULs of its multi-string form; the
                        // native call reads it up to the first NUL, which is the first ID in the
                        // list.
                        string hwId = HardwareId.ToString();

                        // INSTALLFLAG_READONLY is the only flag passed; a failed call is checked
                        // only for ERROR_NO_SUCH_DEVINST, which marks the device as not present.
                        wasSuccessful = SafeNativeMethods.UpdateDriverForPlugAndPlayDevicesW(hWndOfApp, hwId, infPath, (uint)(UpdateDriverForPlugAndPlayFlags.INSTALLFLAG_READONLY), out bool IsReboot);
                        if (!wasSuccessful)
                        {
                            // The setup error comes back as the raw last-error value and is
                            // compared with the negative constant 0xE000020B.
                            RetCode = Marshal.GetLastWin32Error();
                            if (RetCode == ERROR_NO_SUCH_DEVINST)
                            {
                                isPresent = false;
                            }
                        }
                    }
                    // isHidden is true when the status has DN_NO_SHOW_IN_DM or the class key has a
                    // nonzero NoDisplayClass; it only decides which list receives the entry.
                    if (!isHidden)
                    {
                        // Every entry stores the same set handle, info, together with this
                        // device's SP_DEVINFO_DATA, which the property methods above read later
                        // through these fields.
                        results.Add(new HardwareDeviceInfo { Name = FriendlyName, HardwareId = HardwareId, IsDisabled = bDisabled, driver = driver, hDevInfo = info, devdata = devdata, IsHidden = isHidden, ProblemDescription = problemDescription });
                    }
                    else
                    {
                        hiddenResults.Add(new HardwareDeviceInfo { Name = FriendlyName, HardwareId = HardwareId, IsDisabled = bDisabled, driver = driver, hDevInfo = info, devdata = devdata, IsHidden = isHidden, ProblemDescription = problemDescription });
                    }
                }
                catch (Exception ex)
                {
                    // Any exception inside the per-device block ends the whole enumeration. It is
                    // wrapped in a SetupException carrying the class GUID, the original HResult
                    // and the original text, and no partial list is returned.
                    SetupException extram = new SetupException("GetListOfDevices failed.  "
                        + "deviceClassGuid = " + deviceClassGuid.ToString()
                        + "  HResult = " + ex.HResult.ToString()
                        + "internal Ex = " + ex.Message
                        + " " + ex.ToString(), null, ex.HResult);
                    throw extram;
                }
            }

            // Both lists are always filled, and the flag only picks which of the two is returned.
            if (wantHiddenDevices)
            {
                return hiddenResults;
            }
            else
            {
                return results;
            }
        }
        /// <summary>
        /// Reports whether the setup class key for a GUID has a NoDisplayClass value whose first
        /// byte is nonzero. A missing value returns false and a negative query status raises
        /// SetupException; each return path closes the key first.
        /// </summary>
        private static bool IsHiddenAccordingToRegistry(Guid DeviceGUID)
        {
            IntPtr HKEY_MyConnectId;
            // The default Guid.ToString() gives the lowercase hyphenated form without braces, so
            // the braces are added here to match the class key's name under Control\Class.
            string IpSubKey = "SYSTEM\\CurrentControlSet\\Control\\Class\\{" + DeviceGUID.ToString() + "}";

            // The key is opened with KEY_READ combined with 0x0200; the open's return value is
            // discarded, and the outcome is seen only through the query below.
            _ = SafeNativeMethods.RegOpenKeyEx(SafeNativeMethods.HKEY_LOCAL_MACHINE, IpSubKey, 0, SafeNativeMethods.KEY_READ | 0x0200 /* KEY_WOW64_32KEY */, out HKEY_MyConnectId);

            // Up to 32 bytes are read; dataLength1 goes in as the buffer size and comes back as
            // the number of bytes stored.
            byte[] bNoDisplayClass = new byte[32];
            int dataLength1 = 32;

            int status = SafeNativeMethods.RegQueryValueEx(HKEY_MyConnectId, "NoDisplayClass", IntPtr.Zero, out _, bNoDisplayClass, ref dataLength1);
            // ERROR_FILE_NOT_FOUND (2) means the value is missing, and the class then counts as
            // shown.
            if (status == ERROR_FILE_NOT_FOUND)
            {
                _ = SafeNativeMethods.RegCloseKey(HKEY_MyConnectId);
                return false;
            }
            else if (ErrorHandler.Failed(status))
            {
                // ErrorHandler.Failed tests for a value below zero, so only a negative status
                // reaches this branch; the key is closed before the exception is thrown.
                SetupException ex = new SetupException("Failed in RegQueryValueEx for 'NoDisplayClass' when looking at: \\\\HKEY_LOCAL_MACHINE\\" + IpSubKey, null, 0);
                _ = SafeNativeMethods.RegCloseKey(HKEY_MyConnectId);
                throw ex;
            }
            // Convert.ToBoolean(byte) is true for any nonzero byte and only the first byte is
            // tested: a first byte of 0x31 gives true, 0x00 gives false.
            var retVal = System.Convert.ToBoolean(bNoDisplayClass[0]);
            _ = SafeNativeMethods.RegCloseKey(HKEY_MyConnectId);
            return retVal;
        }
    #region IDisposable Support

    /// <summary>
    /// Calls the overridable Dispose with false; the method it calls here is empty, so disposing
    /// has no effect unless a derived class overrides it.
    /// </summary>
    public void Dispose()
    {
        Dispose(bothManagedAndNative: false);
        // There is no resource here that needs to be Disposed.
    }

    /// <summary>
    /// Empty here; a derived class can override it to release resources of its own.
    /// </summary>
    protected virtual void Dispose(bool bothManagedAndNative)
    {
    }
    #endregion
    }
}

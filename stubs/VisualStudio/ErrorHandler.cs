// Stand-in for Microsoft.VisualStudio.ErrorHandler and Microsoft.VisualStudio.VSConstants of the
// Visual Studio SDK (package Microsoft.VisualStudio.Shell.Framework). That package is made for IDE
// add-ons and brings the IDE SDK (about fifty packages and its analyzers) into every project that
// uses MelneRa.TelriRo.Common, so only the members 001's device and driver control calls are
// written here, with the SDK's behaviour. Compiled into MelneRa.TelriRo.Common (internal to that assembly).
using System.Runtime.InteropServices;

namespace Microsoft.VisualStudio
{
    internal static class ErrorHandler
    {
        /// <summary>True for an HRESULT that reports success (zero or positive).</summary>
        public static bool Succeeded(int hr)
        {
            return hr >= 0;
        }

        /// <summary>True for an HRESULT that reports failure (negative).</summary>
        public static bool Failed(int hr)
        {
            return hr < 0;
        }

        /// <summary>
        /// Throws the exception that matches a failing HRESULT, unless it is one of the expected
        /// codes; otherwise returns hr.
        /// </summary>
        public static int ThrowOnFailure(int hr, params int[] expectedHRFailure)
        {
            if (Failed(hr))
            {
                if (expectedHRFailure == null || System.Array.IndexOf(expectedHRFailure, hr) < 0)
                {
                    Marshal.ThrowExceptionForHR(hr);
                }
            }
            return hr;
        }
    }

    internal static class VSConstants
    {
        public const int S_OK = 0;
    }
}

using System;
using System.Runtime.InteropServices;

namespace MelneRa.Tools.VersionUpdate.Security.WinTrust {
	/// <summary>
	/// Sequential Unicode layout keeps the fields in native order: size, path, file handle,
	/// subject.
	/// </summary>
	[StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
	internal class WinTrustFileInfo {

		private UInt32 StructSize = (uint)Marshal.SizeOf(typeof(WinTrustFileInfo));
		private IntPtr pszFilePath; // This member can be NULL, or it must point to a valid,  
		// null terminated Unicode string that holds the path  
		// to the file name.      
		private IntPtr hFile = IntPtr.Zero; // This member is an optional handle to an open file.  

		private IntPtr pgKnownSubject = IntPtr.Zero; // This member can be NULL, or it must point to a GUID .   


		// Constructor initializes the structure.  
		public WinTrustFileInfo(String _filePath) {
			// The path is copied into COM task memory, which only the finalizer frees.
			pszFilePath = Marshal.StringToCoTaskMemAuto(_filePath);
		}


		~WinTrustFileInfo() {
			// Free the allocated memory for the file path
			Marshal.FreeCoTaskMem(pszFilePath);
		}
	}
}

using System;
using System.Linq;
using System.Security.Cryptography.X509Certificates;
using System.IO;
using System.Runtime.InteropServices;
using System.Diagnostics;
using System.Windows;

namespace MelneRa.Tools.VersionUpdate
{
    /// <summary>
    /// Three separate signature checks: signtool output, the module's signer certificate, and
    /// WinVerifyTrust.
    /// </summary>
    static class AuthenticodeTools
    {
		[DllImport("Wintrust.dll", PreserveSig = true, SetLastError = false)]
		private static extern uint WinVerifyTrust(IntPtr hWnd, IntPtr pgActionID, IntPtr pWinTrustData);



		/// <summary>
		/// True only when signtool's verbose output contains the certificate chain heading. Only
		/// standard output is inspected.
		/// </summary>
		public static bool CheckAlreadySigned(string file) {
			string standardOut = "";
			var processStartInfo = new ProcessStartInfo();
			processStartInfo.RedirectStandardOutput = true;
			processStartInfo.RedirectStandardError = true;
            processStartInfo.FileName = @"C:\SourceCode\VL\Trunk\depends\BuildTools\signTool.exe";
			// Quotes keep a path containing spaces as a single argument.
			processStartInfo.Arguments = "verify /v \"" + file + "\"";
			processStartInfo.UseShellExecute = false;

			var process = new Process();
			process.StartInfo = processStartInfo;
			process.EnableRaisingEvents = true;

			process.Start();
			process.BeginErrorReadLine();
			standardOut = process.StandardOutput.ReadToEnd();
			process.WaitForExit();

			MessageBox.Show("signTool output  for file '" + file + "' = \n" + standardOut);

			// Ordinal, case-sensitive match on the literal heading.
			return standardOut.Contains("Signing Certificate Chain:");
		}


		/// <summary>
		/// A null or empty path falls back to a fixed file.
		/// </summary>
		public static void checkDigitialSignature(string filePath = "") {
			if ( (filePath == null) || (filePath.Length == 0) || (filePath == "") )  {  //debug code
                filePath = @"C:\Program Files (x86)\SamLogic\VI2014\VI.exe";
			}

			try {
				// LoadFrom accepts only managed assemblies. Native files throw
				// BadImageFormatException, which is caught below.
				System.Reflection.Assembly assemblyToVerify = System.Reflection.Assembly.LoadFrom(filePath);

				System.Reflection.Module[] mods = assemblyToVerify.GetModules();

				System.Reflection.Module module = mods.First();
                // A null certificate means no signature was found on the first module.
                System.Security.Cryptography.X509Certificates.X509Certificate certificate = module.GetSignerCertificate();
				if (certificate == null) {
					MessageBox.Show("File " + filePath + " does not have a digital signature");
				} else {
					string issuerName = certificate.GetIssuerName();
					string issuer = certificate.Issuer;
					string principal = certificate.GetName();
					string subjectName = certificate.Subject;
	
					MessageBox.Show("File " + filePath + 
						" has a digital signature.\nIssuer: " + issuer + 
						"\nIssuer Name: " + issuerName + 
						"\nSubject: " + subjectName +	
						"\nPrincipal: " + principal );
				}
			} catch (BadImageFormatException ex) {
				// Keeps the message up to and including its first period. With no period, IndexOf
				// gives -1, and Substring(0, 0) yields empty text.
				MessageBox.Show("BadImageFormatException - File was " + ex.FileName + "\nSubstring: " +   ex.Message.Substring(0, ex.Message.IndexOf(".") + 1));
			} catch (Exception ex) {
				MessageBox.Show("caught exception " + ex.Message);
			}
		}  //checkDigitialSignature





		/// <summary>
		/// Returns the raw WinVerifyTrust result: 0 means trusted, and any other value is an error
		/// code.
		/// </summary>
		private static uint WinVerifyTrust(string fileName) {
			var verificationResult = (uint)0;
			var actionId = new Guid("{00AAC56B-CD44-11d0-8CC2-00C04FC295EE}");
			// Guid.Empty leaves pgKnownSubject null, so the struct allocates nothing of its own.
			using (var fileInfo = new WINTRUST_FILE_INFO(fileName, Guid.Empty)) {
				// This buffer holds the action GUID passed as pgActionID. The window argument is
				// IntPtr.Zero.
				using (var windowHandlePointer = new UnmanagedPointer(Marshal.AllocHGlobal(Marshal.SizeOf(typeof(Guid))), AllocMethod.HGlobal))
				using (var wintrustDataPointer = new UnmanagedPointer(Marshal.AllocHGlobal(Marshal.SizeOf(typeof(WINTRUST_DATA))), AllocMethod.HGlobal)) {
					var wintrustData = new WINTRUST_DATA(fileInfo);
					var wvtPtr = (IntPtr)windowHandlePointer;
					var wtdPtr = (IntPtr)wintrustDataPointer;
					Marshal.StructureToPtr(actionId, wvtPtr, true);
					Marshal.StructureToPtr(wintrustData, wtdPtr, true);
					verificationResult = WinVerifyTrust(IntPtr.Zero, wvtPtr, wtdPtr);
				}
			}

			// Both buffers and fileInfo are freed by this point, so only the result value leaves.
			return verificationResult;
		}

		public static bool IsTrusted(string fileName) {
			// Only an exact zero counts as trusted.
			return WinVerifyTrust(fileName) == 0u;
		}

	}

    /// <summary>
    /// Defines a structure representing the input for a trust verification.
    /// </summary>
    internal struct WINTRUST_FILE_INFO : IDisposable
	{
		/// <summary>
		/// The size, in bytes, of this structure.
		/// </summary>
		public UInt32 cbStruct;

		/// <summary>
		/// A pointer to a file name to validate.
		/// </summary>
		[MarshalAs(UnmanagedType.LPTStr)]
		public string pcwszFilePath;

		/// <summary>
		/// An optional handle to the already open file.
		/// </summary>
		public IntPtr hFile;

		/// <summary>
		/// An optional pointer to a GUID representing the kind of subject to validate.
		/// </summary>
		public IntPtr pgKnownSubject;

		/// <summary>
		/// Initializes a new instance of the <see cref="WINTRUST_FILE_INFO"/> struct.
		/// </summary>
		/// <param name="fileName">Name of the file.</param>
		/// <param name="subject">The subject.</param>
		public WINTRUST_FILE_INFO(string fileName, Guid subject)
			: this() {
			// cbStruct must hold the marshalled size of this struct.
			this.cbStruct = (uint)Marshal.SizeOf(typeof(WINTRUST_FILE_INFO));
			this.pcwszFilePath = fileName;

			if (subject != Guid.Empty) {
				this.pgKnownSubject = Marshal.AllocHGlobal(Marshal.SizeOf(typeof(Guid)));
				Marshal.StructureToPtr(subject, this.pgKnownSubject, true);
			} else {
				this.pgKnownSubject = IntPtr.Zero;
			}

			this.hFile = IntPtr.Zero;
		}

		/// <summary>
		/// Performs application-defined tasks associated with freeing, releasing, or resetting unmanaged resources.
		/// </summary>
		public void Dispose() {
			// Copies of this struct share pgKnownSubject, so only one copy should be disposed.
			Dispose(true);
		}

		/// <summary>
		/// Releases unmanaged and - optionally - managed resources
		/// </summary>
		/// <param name="disposing"><c>true</c> to release both managed and unmanaged resources; <c>false</c> to release only unmanaged resources.</param>
		private void Dispose(bool disposing) {
			if (this.pgKnownSubject != IntPtr.Zero) {
				Marshal.DestroyStructure(this.pgKnownSubject, typeof(Guid));
				Marshal.FreeHGlobal(this.pgKnownSubject);
			}
		}

	}

	/// <summary>
	/// Defines the WinVerifyTrust input for one file (WINTRUST_DATA), in its native field order.
	/// </summary>
	[StructLayout(LayoutKind.Sequential)]
	internal struct WINTRUST_DATA
	{
		public UInt32 cbStruct;
		public IntPtr pPolicyCallbackData;
		public IntPtr pSIPClientData;
		public UiChoice dwUIChoice;
		public RevocationCheckFlags fdwRevocationChecks;
		public UnionChoice dwUnionChoice;

		/// <summary>
		/// Points to a native copy of the WINTRUST_FILE_INFO (dwUnionChoice File).
		/// </summary>
		public IntPtr pInfoStruct;
		public StateAction dwStateAction;
		public IntPtr hWVTStateData;
		public IntPtr pwszURLReference;
		public TrustProviderFlags dwProvFlags;
		public UIContext dwUIContext;

		/// <summary>
		/// Checks one file with no UI and no revocation check. The copy of fileInfo lives in
		/// HGlobal memory, which this struct does not free.
		/// </summary>
		/// <param name="fileInfo">The file to check.</param>
		public WINTRUST_DATA(WINTRUST_FILE_INFO fileInfo)
			: this() {
			this.cbStruct = (uint)Marshal.SizeOf(typeof(WINTRUST_DATA));
			this.dwUIChoice = UiChoice.NoUI;
			this.fdwRevocationChecks = RevocationCheckFlags.None;
			this.dwUnionChoice = UnionChoice.File;
			this.pInfoStruct = Marshal.AllocHGlobal(Marshal.SizeOf(typeof(WINTRUST_FILE_INFO)));
			Marshal.StructureToPtr(fileInfo, this.pInfoStruct, false);
			this.dwStateAction = StateAction.Ignore;
			this.dwUIContext = UIContext.Execute;
		}
	}

	/// <summary>
	/// Owns a raw buffer and frees it with the method that allocated it. The finalizer frees it if
	/// Dispose is never called.
	/// </summary>
	internal sealed class UnmanagedPointer : IDisposable
	{
		private IntPtr m_ptr;
		private AllocMethod m_meth;

		internal UnmanagedPointer(IntPtr ptr, AllocMethod method) {
			m_meth = method;
			m_ptr = ptr;
		}

		~UnmanagedPointer() {
			this.Dispose(false);
		}

		void Dispose(bool disposing) {
			if (m_ptr != IntPtr.Zero) {
				// Any other AllocMethod frees nothing here.
				if (m_meth == AllocMethod.HGlobal) {
					Marshal.FreeHGlobal(m_ptr);
				} else if (m_meth == AllocMethod.CoTaskMem) {
					Marshal.FreeCoTaskMem(m_ptr);
				}
				// Zeroing makes a repeated Dispose, or the later finalizer, a no-op.
				m_ptr = IntPtr.Zero;
			}
			if (disposing) {
				// Runs only on an explicit Dispose; when the finalizer calls this, it is already
				// running.
				GC.SuppressFinalize(this);
			}
		}


		/// <summary>
		/// Performs application-defined tasks associated with freeing, releasing, or resetting unmanaged resources.
		/// </summary>
		public void Dispose() {
			Dispose(true);
		}

		/// <summary>
		/// Performs an implicit conversion from <see cref="MelneRa.Tools.VersionUpdate.UnmanagedPointer"/> to <see cref="System.IntPtr"/>.
		/// </summary>
		/// <param name="ptr">The PTR.</param>
		/// <returns>The result of the conversion.</returns>
		public static implicit operator IntPtr(UnmanagedPointer ptr) {
			// After Dispose this yields IntPtr.Zero. A null reference throws.
			return ptr.m_ptr;
		}
	}

}

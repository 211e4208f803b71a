using System;
using System.Text;
using System.Runtime.InteropServices;
using System.Security;
using System.Security.Cryptography;

namespace LogFileClient
{
    /// <summary>
    /// Data is protected with DPAPI in CurrentUser scope, so stored values decrypt only under the
    /// same Windows user and the same entropy.
    /// </summary>
    public static class LogFileSecurity
    {
        public static string EncryptString(System.Security.SecureString input)
        {
            // Text is encoded as UTF-16, and DecryptString must use the same encoding.
            byte[] encryptedData = System.Security.Cryptography.ProtectedData.Protect(System.Text.Encoding.Unicode.GetBytes(ToInsecureString(input)), entropy, System.Security.Cryptography.DataProtectionScope.CurrentUser);
            return Convert.ToBase64String(encryptedData);
        }

        public static System.Security.SecureString DecryptString(string encryptedData)
        {
            try
            {
                byte[] decryptedData = System.Security.Cryptography.ProtectedData.Unprotect(Convert.FromBase64String(encryptedData), entropy, System.Security.Cryptography.DataProtectionScope.CurrentUser);
                return ToSecureString(System.Text.Encoding.Unicode.GetString(decryptedData));
            }
            catch
            {
                // Any failure, such as bad Base64, another user or different entropy, returns an
                // empty string instead of throwing.
                return new System.Security.SecureString();
            }
        }
        public static System.Security.SecureString ToSecureString(string input)
        {
            SecureString secure = new SecureString();
            foreach (char c in input)
            {
                secure.AppendChar(c);
            }
            secure.MakeReadOnly();
            return secure;
        }

        public static string ToInsecureString(SecureString input)
        {
            string returnValue = string.Empty;
            IntPtr ptr = System.Runtime.InteropServices.Marshal.SecureStringToBSTR(input);
            try
            {
                returnValue = System.Runtime.InteropServices.Marshal.PtrToStringBSTR(ptr);
            }
            finally
            {
                // This clears the unmanaged copy, but the returned managed string remains in
                // memory.
                System.Runtime.InteropServices.Marshal.ZeroFreeBSTR(ptr);
            }
            return returnValue;
        }
        /// <summary>
        /// Changing these bytes makes every previously stored value undecryptable.
        /// </summary>
        private static byte[] entropy = System.Text.Encoding.Unicode.GetBytes("ENTROPY_PLACEHOLDER");
    }
}

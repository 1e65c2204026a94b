using System;
using System.Runtime.InteropServices;

namespace Jalvador.SharedCode
{
    /// <summary>
    /// advapi32 CryptoAPI entry points used by FileVerify.VerifySignNative (the .sign check of the
    /// branding files). Plain P/Invoke declarations: FileVerify.VerifySignManaged does the same check
    /// where advapi32 is not there.
    /// </summary>
    internal static class NativeCrypto
    {
        internal static class PROV
        {
            public const uint RSA_FULL = 1;
        }

        internal static class CRYPT
        {
            /// <summary>
            /// Opens the provider without a key container, which is enough for verifying with an
            /// imported public key.
            /// </summary>
            public const uint VERIFYCONTEXT = 0xF0000000;
            /// <summary>
            /// Stops the provider from showing any UI.
            /// </summary>
            public const uint SILENT = 0x00000040;
        }

        internal static class ALG
        {
            /// <summary>
            /// Hash algorithm identifier passed to CryptCreateHash.
            /// </summary>
            public const uint MD5 = 0x00008003;
        }

        /// <summary>
        /// CharSet.Unicode binds the wide-character export, so strings are passed as UTF-16.
        /// </summary>
        [DllImport("advapi32.dll", CharSet = CharSet.Unicode, SetLastError = true)]
        public static extern bool CryptAcquireContext(ref IntPtr hProv, string pszContainer, string pszProvider, uint dwProvType, uint dwFlags);

        /// <summary>
        /// Every handle from CryptAcquireContext, CryptImportKey and CryptCreateHash needs its
        /// matching release or destroy call. SetLastError lets callers read the failure code
        /// through Marshal.GetLastWin32Error.
        /// </summary>
        [DllImport("advapi32.dll", SetLastError = true)]
        public static extern bool CryptReleaseContext(IntPtr hProv, uint dwFlags);

        [DllImport("advapi32.dll", SetLastError = true)]
        public static extern bool CryptImportKey(IntPtr hProv, byte[] pbData, uint dwDataLen, IntPtr hPubKey, uint dwFlags, ref IntPtr phKey);

        [DllImport("advapi32.dll", SetLastError = true)]
        public static extern bool CryptDestroyKey(IntPtr hKey);

        [DllImport("advapi32.dll", SetLastError = true)]
        public static extern bool CryptCreateHash(IntPtr hProv, uint algId, IntPtr hKey, uint dwFlags, ref IntPtr phHash);

        [DllImport("advapi32.dll", SetLastError = true)]
        public static extern bool CryptHashData(IntPtr hHash, byte[] pbData, uint dataLen, uint flags);

        [DllImport("advapi32.dll", SetLastError = true)]
        public static extern bool CryptDestroyHash(IntPtr hHash);

        [DllImport("advapi32.dll", CharSet = CharSet.Unicode, SetLastError = true)]
        public static extern bool CryptVerifySignature(IntPtr hHash, byte[] pbSignature, uint dwSigLen, IntPtr hPubKey, IntPtr sDescription, uint dwFlags);
    }
}

/*
 * Wraps a native encryption library through P/Invoke. Private extern declarations bind to named
 * exports of ProjectEncryptor\\FileEncryptor.dll. Each public method forwards its arguments
 * unchanged and turns any managed exception, including a failure to load the library or find an
 * export, into a false return. Key getters fill a caller-supplied StringBuilder whose length is
 * passed alongside it. TryLoadEncryptionRuntime and IsEncryptionRuntimeLoaded check availability
 * by making one real native call and looking only at whether it threw.
 */
namespace Jalvador.SharedLibrary
{
    using System;
    using System.Runtime.InteropServices;
    using System.Text;

    public static class FileEncryptor
    {
        /// <summary>
        /// CharSet.Ansi marshals every string argument as a null-terminated narrow string, and
        /// Cdecl has the caller clean the stack; both must match how the native export is declared.
        /// </summary>
        [DllImport("ProjectEncryptor\\FileEncryptor.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl, EntryPoint = "FileEncryptor")]
        private static extern bool FileEncryptorInternal(string SourceFile, string DestinationFile, string EncryptionKey, ref uint CRC, uint ForceOverwrite);

        /// <summary>
        /// The library is loaded at the first call to any of these externs, so a missing DLL shows
        /// up as an exception at call time, not when the class is first used.
        /// </summary>
        [DllImport("ProjectEncryptor\\FileEncryptor.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl, EntryPoint = "GetControllerKey")]
        private static extern bool GetControllerKeyInternal(StringBuilder controllerKey, uint controllerKeyLength, string controllerSecurityCode, string encryptionKey);

        [DllImport("ProjectEncryptor\\FileEncryptor.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl, EntryPoint = "GetOemKey")]
        private static extern bool GetOemKeyInternal(StringBuilder oemKey, uint oemKeyLength, string oemSecurityCode, string password);

        [DllImport("ProjectEncryptor\\FileEncryptor.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl, EntryPoint = "GetOemValidationKey")]
        private static extern bool GetOemValidationKeyInternal(StringBuilder oemValidationKey, uint oemValidationKeyLength, string oemSecurityCode, string password);

        /// <summary>
        /// The EntryPoint decides the native function, so this managed User method calls the export
        /// named GetProjectKey.
        /// </summary>
        [DllImport("ProjectEncryptor\\FileEncryptor.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl, EntryPoint = "GetProjectKey")]
        private static extern bool GetUserKeyInternal(StringBuilder userKey, uint userKeyLength, string userSecurityCode, string password);

        /// <summary>
        /// Like the method above, the user-named managed method is bound to the
        /// GetProjectValidationKey export.
        /// </summary>
        [DllImport("ProjectEncryptor\\FileEncryptor.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl, EntryPoint = "GetProjectValidationKey")]
        private static extern bool GetUserValidationKeyInternal(StringBuilder userValidationKey, uint userValidationKeyLength, string userSecurityCode, string password);

        /// <summary>
        /// Has the same parameter list as the GetUserKey, GetOemKey and GetControllerKey wrappers,
        /// so any of them can be assigned to it.
        /// </summary>
        public delegate bool GetProjectKeyDelegate(StringBuilder userKey, uint userKeyLength, string userSecurityCode, string password);

        /// <summary>
        /// Matches both GetOemValidationKey and GetUserValidationKey, so either validation-key
        /// source fits one delegate type.
        /// </summary>
        public delegate bool GetValidationKeyDelegate(StringBuilder validationKey, uint validationKeyLength, string securityCode, string password);

        public static bool EncryptFile(string SourceFile, string DestinationFile, string EncryptionKey, ref uint CRC, uint ForceOverwrite)
        {
            try
            {
                // A false result can mean the native call reported failure or that an exception
                // was caught below; the caller cannot tell which.
                return FileEncryptorInternal(SourceFile, DestinationFile, EncryptionKey, ref CRC, ForceOverwrite);
            }
            catch (Exception)
            {
                return false;
            }
        }

        public static bool GetControllerKey(StringBuilder controllerKey, uint controllerKeyLength, string controllerSecurityCode, string encryptionKey)
        {
            try
            {
                return GetControllerKeyInternal(controllerKey, controllerKeyLength, controllerSecurityCode, encryptionKey);
            }
            catch (Exception)
            {
                return false;
            }
        }

        public static bool GetOemKey(StringBuilder oemKey, uint oemKeyLength, string oemSecurityCode, string password)
        {
            try
            {
                return GetOemKeyInternal(oemKey, oemKeyLength, oemSecurityCode, password);
            }
            catch (Exception)
            {
                return false;
            }
        }

        public static bool GetOemValidationKey(StringBuilder oemValidationKey, uint oemValidationKeyLength, string oemSecurityCode, string password)
        {
            try
            {
                return GetOemValidationKeyInternal(oemValidationKey, oemValidationKeyLength, oemSecurityCode, password);
            }
            catch (Exception)
            {
                return false;
            }
        }

        public static bool GetUserKey(StringBuilder userKey, uint userKeyLength, string userSecurityCode, string password)
        {
            try
            {
                return GetUserKeyInternal(userKey, userKeyLength, userSecurityCode, password);
            }
            catch (Exception)
            {
                return false;
            }
        }

        public static bool GetUserValidationKey(StringBuilder userValidationKey, uint userValidationKeyLength, string userSecurityCode, string password)
        {
            try
            {
                return GetUserValidationKeyInternal(userValidationKey, userValidationKeyLength, userSecurityCode, password);
            }
            catch (Exception)
            {
                return false;
            }
        }

        public static bool IsEncryptionRuntimeLoaded
        {
            get
            {
                // Each read makes a fresh native probe call, with nothing cached. The property is
                // true only when the probe returned the empty string.
                return string.IsNullOrEmpty(TryLoadEncryptionRuntime());
            }
        }

        /// <summary>
        /// Returns string.Empty when the native library could be called, or a localized
        /// not-available message when the call threw.
        /// </summary>
        public static string TryLoadEncryptionRuntime()
        {
            try
            {
                StringBuilder sb = new StringBuilder(256);
                // The fixed probe strings make a real key request. Its return value and buffer
                // contents are ignored, because only whether the call throws matters. The capacity
                // 256 and the length 256U match.
                GetControllerKeyInternal(sb, 256U, "loadingruntime", "loadingruntime");

                return string.Empty;
            }
            catch (Exception)
            {
                return Jalvador.SharedLibrary.Properties.Localizable.StrProjectEncryptionNotAvailable;
            }
        }
    }
}

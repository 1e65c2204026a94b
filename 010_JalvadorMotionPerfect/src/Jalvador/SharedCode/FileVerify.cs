/*
 * Checks a detached RSA signature over data read from files or from streams, using a key blob
 * stored as an embedded resource. Both Verify overloads validate their inputs, load the key
 * through PublicPrivateKey.GetKeyFromResource, read the input and the signature fully into memory,
 * and pass them to a caller-chosen VerifySignDelegate. VerifySignManaged checks the signature with
 * RSACryptoServiceProvider and MD5. VerifySignNative does the same check through CryptoAPI calls
 * on NativeCrypto and releases each handle in nested finally blocks.
 */
using System;
using System.IO;
using System.Security.Cryptography;

namespace Jalvador.SharedCode
{
    internal static class FileVerify
    {
        /// <summary>
        /// Implementations return true only when sign is a valid signature of input under the key
        /// in keyBlob.
        /// </summary>
        public delegate bool VerifySignDelegate(byte[] input, byte[] sign, byte[] keyBlob);

        /// <summary>
        /// An empty name throws ArgumentException, and a file that does not exist throws
        /// ApplicationException; otherwise the verifier's result is returned.
        /// </summary>
        public static bool Verify(string fnInput, string fnSign, string rnKey, VerifySignDelegate verifySign)
        {
            if (string.IsNullOrEmpty(fnInput))
                throw new ArgumentException("Input file name");
            if (!File.Exists(fnInput))
                throw new ApplicationException("Input file not exist");
            if (string.IsNullOrEmpty(fnSign))
                throw new ArgumentException("Signature file name");
            if (!File.Exists(fnSign))
                throw new ApplicationException("Signature file not exist");
            if (string.IsNullOrEmpty(rnKey))
                throw new ArgumentException("Key resource name");
            if (verifySign == null)
                throw new ArgumentNullException("verifySign");

            byte[] keyBlob = PublicPrivateKey.GetKeyFromResource(rnKey);
            byte[] input = File.ReadAllBytes(fnInput);
            byte[] sign = File.ReadAllBytes(fnSign);
            return verifySign(input, sign, keyBlob);
        }

        /// <summary>
        /// Unlike the file overload, this one does not check rnKey or verifySign itself.
        /// </summary>
        public static bool Verify(Stream sInput, Stream sSignature, string rnKey, VerifySignDelegate verifySign)
        {
            if (sInput == null)
                throw new ArgumentNullException("Input stream");
            if (sSignature == null)
                throw new ArgumentNullException("Signature stream");

            byte[] keyBlob = PublicPrivateKey.GetKeyFromResource(rnKey);

            // Length requires a seekable stream; the cast to int limits the size to int.MaxValue
            // bytes.
            int signLength = (int)sSignature.Length;
            byte[] sign = new byte[signLength];
            // Reading starts at the stream's current position; one Read returning fewer bytes than
            // Length makes the method return false instead of reading again.
            if (sSignature.Read(sign, 0, signLength) < signLength)
                return false;

            int inputLength = (int)sInput.Length;
            byte[] input = new byte[inputLength];
            if (sInput.Read(input, 0, inputLength) < inputLength)
                return false;

            return verifySign(input, sign, keyBlob);
        }

        public static bool VerifySignManaged(byte[] input, byte[] sign, byte[] keyBlob)
        {
            RSACryptoServiceProvider rsa = new RSACryptoServiceProvider();
            // A public-only blob is enough here, because verification needs only the public key.
            rsa.ImportCspBlob(keyBlob);
            MD5 md5 = MD5.Create();
            // VerifyData hashes input with MD5 itself and compares the result against sign.
            return rsa.VerifyData(input, md5, sign);
        }

        public static bool VerifySignNative(byte[] input, byte[] sign, byte[] keyBlob)
        {
            IntPtr hProvider = IntPtr.Zero;
            try
            {
                // VERIFYCONTEXT gets a provider without a key container, which suffices for
                // checking with an imported public key; SILENT suppresses any prompt. Any failing
                // call below returns false.
                if (!NativeCrypto.CryptAcquireContext(ref hProvider, null, null, NativeCrypto.PROV.RSA_FULL,
                    NativeCrypto.CRYPT.SILENT | NativeCrypto.CRYPT.VERIFYCONTEXT))
                    return false;

                IntPtr hKey = IntPtr.Zero;
                try
                {
                    if (!NativeCrypto.CryptImportKey(hProvider, keyBlob, (uint)keyBlob.Length, IntPtr.Zero, 0, ref hKey))
                        return false;

                    IntPtr hHash = IntPtr.Zero;
                    try
                    {
                        if (!NativeCrypto.CryptCreateHash(hProvider, NativeCrypto.ALG.MD5, IntPtr.Zero, 0, ref hHash))
                            return false;
                        if (!NativeCrypto.CryptHashData(hHash, input, (uint)input.Length, 0))
                            return false;
                        return NativeCrypto.CryptVerifySignature(hHash, sign, (uint)sign.Length, hKey, IntPtr.Zero, 0);
                    }
                    finally
                    {
                        NativeCrypto.CryptDestroyHash(hHash);
                    }
                }
                finally
                {
                    // Each handle is released only if it was acquired, and the finally blocks
                    // release them in reverse order of creation.
                    if (hKey != IntPtr.Zero)
                        NativeCrypto.CryptDestroyKey(hKey);
                }
            }
            finally
            {
                if (hProvider != IntPtr.Zero)
                    NativeCrypto.CryptReleaseContext(hProvider, 0);
            }
        }
    }
}

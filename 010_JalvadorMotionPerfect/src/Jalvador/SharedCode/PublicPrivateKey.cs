/*
 * Creates RSA key pairs as CSP blob files and reads key blobs back from this assembly's embedded
 * resources; FileVerify uses GetKeyFromResource to get its verification key.
 */
using System;
using System.IO;
using System.Reflection;
using System.Security.Cryptography;

namespace Jalvador.SharedCode
{
    internal static class PublicPrivateKey
    {
        /// <summary>
        /// Writes the public blob first, then the private one. Any exception returns false, so a
        /// failure on the second write can leave only the public file behind.
        /// </summary>
        public static bool GenerateKeyPair(string fnPublicKeyBlob, string fnPrivateKeyBlob)
        {
            try
            {
                CspParameters cspParams = new CspParameters();
                cspParams.KeyNumber = 2; // signature key
                // Generates a new 2048-bit key.
                RSACryptoServiceProvider rsa = new RSACryptoServiceProvider(2048, cspParams);
                File.WriteAllBytes(fnPublicKeyBlob, rsa.ExportCspBlob(false));
                File.WriteAllBytes(fnPrivateKeyBlob, rsa.ExportCspBlob(true));
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// resourceKey is the full manifest resource name; a missing resource throws
        /// ApplicationException. A single Read call is expected to fill the whole buffer.
        /// </summary>
        public static byte[] GetKeyFromResource(string resourceKey)
        {
            Assembly assembly = typeof(PublicPrivateKey).Assembly;
            byte[] key = null;
            using (Stream stream = assembly.GetManifestResourceStream(resourceKey))
            {
                if (stream == null)
                    throw new ApplicationException("Unable to open key resource stream");
                key = new byte[stream.Length];
                stream.Read(key, 0, key.Length);
            }
            return key;
        }
    }
}

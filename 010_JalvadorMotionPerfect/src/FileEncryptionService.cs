using System;
using Jalvador.SharedLibrary;

namespace Jalvador.MotionPerfect
{
    /// <summary>
    /// The encryption service the project encryptor hands to the item encryptors: encrypts one
    /// program file with the project password through the native FileEncryptor.
    /// </summary>
    public class FileEncryptionService : IEncryptionService
    {
        public FileEncryptionService()
        {
            Password = string.Empty;
            EncryptionGroup = string.Empty;
        }

        /// <summary>Whether an existing destination file is replaced.</summary>
        public bool Overwrite { get; set; }

        /// <summary>The password the encrypted files are opened with.</summary>
        public string Password { get; set; }

        public string EncryptionGroup { get; set; }

        /// <summary>
        /// Encrypts <paramref name="sourceFile"/> into <paramref name="destinationFile"/>; the CRC
        /// of the encrypted content comes back in <paramref name="crc"/>. A failure throws, so no
        /// item is replaced by a file that was not written.
        /// </summary>
        public bool Encrypt(string sourceFile, string destinationFile, ref uint crc)
        {
            if (!FileEncryptor.EncryptFile(sourceFile, destinationFile, Password, ref crc, Overwrite ? 1u : 0u))
                throw new ApplicationException(string.Format(LocalResources.StringTable.StrFailedToEncryptFile_X, sourceFile));
            return true;
        }
    }
}

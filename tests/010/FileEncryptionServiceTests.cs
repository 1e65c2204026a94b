using System;
using System.IO;
using Jalvador.MotionPerfect;
using Xunit;

namespace Jalvador.Tests.P010
{
    public class FileEncryptionServiceTests
    {
        // Project encryptor: a program the native encryptor could not write must stop the
        // encryption instead of putting an unwritten file into the encrypted project.
        [Fact]
        public void AFileThatCannotBeEncryptedStopsTheEncryption()
        {
            string src = Path.GetTempFileName();
            string dst = src + ".enc";
            try
            {
                File.WriteAllText(src, "PRINT 1\r\n");
                var service = new FileEncryptionService { Password = "secret", Overwrite = true };
                uint crc = 0;

                Assert.Throws<ApplicationException>(() => service.Encrypt(src, dst, ref crc));
                Assert.False(File.Exists(dst));
            }
            finally
            {
                File.Delete(src);
                File.Delete(dst);
            }
        }
    }
}

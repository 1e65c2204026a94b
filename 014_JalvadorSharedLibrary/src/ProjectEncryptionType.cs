/*
 * Encryption kinds; Unspecified is zero and so the default value.
 */
namespace Jalvador.SharedLibrary
{
    public enum ProjectEncryptionType
    {
        Unspecified,
        Controller,
        Oem,
        User,
    }
}

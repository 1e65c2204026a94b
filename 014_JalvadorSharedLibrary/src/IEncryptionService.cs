namespace Jalvador.SharedLibrary
{
    /// <summary>Encrypts one program file into another with the group's password (implemented by the IDE).</summary>
    public interface IEncryptionService
    {
        string EncryptionGroup { get; }
        bool Encrypt(string sourceFile, string destinationFile, ref uint crc);
    }
}

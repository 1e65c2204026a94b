namespace Jalvador.SharedLibrary
{
    public interface IEncryptionService
    {
    }
}

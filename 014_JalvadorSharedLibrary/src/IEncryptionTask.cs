namespace Jalvador.SharedLibrary
{
    public interface IEncryptionTask
    {
    }
}

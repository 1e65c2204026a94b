/*
 * Turns an item of the input descriptor type into one of the output type using a passed encryption
 * service.
 */
namespace Jalvador.SharedLibrary
{
    public interface IProjectItemEncryptor
    {
        IProjectItem Encrypt(IProjectItem item, IEncryptionService srvc);
        IProjectItemDescriptor InputType { get; }
        IProjectItemDescriptor OutputType { get; }
    }
}

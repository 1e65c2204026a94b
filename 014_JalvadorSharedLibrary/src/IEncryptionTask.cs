/*
 * An encryption action, known by Id, that checks and then runs against the wizard's shared
 * IEncryptionContext.
 */
namespace Jalvador.SharedLibrary
{
    public interface IEncryptionTask
    {
        string Id { get; }
        bool IsVisible { get; }
        bool CanStartActions { get; }
        bool CanRun(IEncryptionContext context);
        bool Run(IEncryptionContext context);
    }
}

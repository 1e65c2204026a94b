/*
 * A factory for tools chosen by name. For each name it reports support, the required connection
 * state and a copy of the default position, and it creates controls.
 */
using System.Security.Cryptography.X509Certificates;
using Jalvador.CommunicationsLibrary;

namespace Jalvador.SharedLibrary
{
    public interface IToolFactory : IFactoryBase
    {
        bool IsSupported(string toolName);
        bool IsDriveTool { get; }
        bool CanOpenOnLayoutRestore { get; }

        IToolControl CreateInstance(string toolName);

        ConnectionState GetRequiredState(string toolName);

        ToolPositionSettings GetDefaultPositionCopy(string toolName);
    }
}

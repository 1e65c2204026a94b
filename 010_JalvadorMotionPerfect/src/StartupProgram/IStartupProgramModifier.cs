using System.Windows;

namespace Jalvador.MotionPerfect.StartupProgram
{
    /// <summary>
    /// A panel of the STARTUP program generation dialog that writes (or removes) its part of the
    /// generated BASIC code.
    /// </summary>
    public interface IStartupProgramModifier
    {
        bool HasExistingCode { get; }
        bool CanGenerateCode { get; }
        void GenerateCode(Window uiParent, Controller c);
        void RemoveCode();
    }
}

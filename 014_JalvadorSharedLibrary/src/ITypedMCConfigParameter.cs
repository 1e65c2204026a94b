/*
 * Typed wrapper around a named configuration parameter that is bound to an editor context. It
 * reads startup and current values from that context and applies them back, can be cleared or
 * copied into another instance, and matches parameter names.
 */
using System.ComponentModel;

namespace Jalvador.SharedLibrary
{
    public interface ITypedMCConfigParameter : INotifyPropertyChanged
    {
        void BindToContext(IMCConfigParameterEditor context);
        void ReadStartupValue(IMCConfigParameterEditor context);
        void ReadCurrentValue(IMCConfigParameterEditor context);
        void ApplyStartupValue(IMCConfigParameterEditor context);
        void ApplyCurrentValue(IMCConfigParameterEditor context);
        void Clear();
        bool IsSet { get;  }
        bool Match(string parameterName);
        void CopyValueTo(ITypedMCConfigParameter other);
        string ParameterName { get; }
    }
}

/*
 * Editing context for a set of configuration parameters. It loads and saves the set, exposes the
 * controller and a default validator, and raises events when the set is updated or a parameter is
 * added or removed. Parameters are looked up by name and an optional modifier, which defaults to
 * null in FindParameter. AddParameters turns one full parameter string into the parameters it
 * yields.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;

namespace Jalvador.SharedLibrary
{
    public interface IMCConfigParameterEditor : IDisposable, INotifyPropertyChanged
    {
        bool IsModified { get; }

        // Commands which call these
        void Save();
        void Load();
        IDocumentControl OpenEditor();

        IController Controller { get; }
        IMCConfigParameterValidator DefaultValidator { get; }
        IEnumerable<IMCConfigParameter> Parameters { get; }

        event EventHandler ParametersUpdated;
        event EventHandler<MCConfigEditorContextEventArgs> ParameterAdded;
        event EventHandler<MCConfigEditorContextEventArgs> ParameterRemoved; 

        IEnumerable<string> ParameterNames { get;}
        IEnumerable<string> ModifiersForParameter(string parameterName);
        string FormatParameterString(string parameter);
        bool ParseParameterArrayIndexers(IMCConfigParameter p, out string name, out IEnumerable<string> values);
        /// <summary>
        /// Both overloads return a bool and fill a name and a sequence of values through out
        /// parameters. One takes a parameter object, the other a plain name.
        /// </summary>
        bool ParseParameterArrayIndexers(string parameterName, out string name, out IEnumerable<string> values);
        IMCConfigParameter RequestParameter(string name, string modifier);
        IMCConfigParameter FindParameter(string name, string modifier = null);
        void ReleaseParameter(IMCConfigParameter parameter);

        IEnumerable<IMCConfigParameter> AddParameters(string fullParameterString);
    }
}

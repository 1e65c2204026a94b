/*
 * A node in a tree of module controls, linked to a parent and children. It carries initialization
 * and error state, initialization over a communications context, selection, tooltip and context
 * menu for the UI, and it creates diagram view models.
 */
using System.Collections.Generic;
using System.ComponentModel;
using Jalvador.CommunicationsLibrary;

namespace Jalvador.SharedLibrary
{

    public interface IModuleControl : INotifyPropertyChanged, System.IDisposable
    {
        /// <summary>
        /// Nullable, so this flag has a third state beside true and false.
        /// </summary>
        bool? IsInitialized { get; }
        bool IsInError { get; }
        string ErrorMessage { get; }
        void Initialize(bool remote, bool force, ICommunicationsContext context);
        void OpenToolWindow();
        IModuleControl Parent { get; }
        IEnumerable<IModuleControl> Children { get; }

        IDiagramModuleViewModel CreateDiagramViewModel(IDiagramViewModel diagramViewModel);

        bool IsSelected { get; set; }

        object ToolTip { get; }

        object ContextMenu { get; }
    }   
}

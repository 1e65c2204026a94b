/*
 * The main window as other components see it. It hands out the controller, current project,
 * project manager, progress indicator and registries. It opens and finds document and tool windows
 * and shows dialogs for naming and creating items. Through events it reports opened documents,
 * changes of active content and active document, and removed controllers.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;
using Jalvador.CommunicationsLibrary;

namespace Jalvador.SharedLibrary
{
    public interface IMainWindow : INotifyPropertyChanged, IComponentHost
    {
        IController Controller { get; }
        IProject Project { get; }
        IProjectManager ProjectManager { get; }
        IProgressIndicator Progress { get; }
        ToolsRegistry ToolsRegistry { get; }
        XmlRegistry XmlRegistry { get; }

        void DisplaySettingsPage<T>() where T : ISettingsPage;
        /// <summary>
        /// The nullable result mirrors the bool? that WPF's Window.ShowDialog returns.
        /// </summary>
        bool? ShowChildDialog(Window dlg);

        IDocumentControl OpenDocumentContent(IHibernatedContent hibernated, bool activate);
        IDocumentControl OpenDocumentContent(IItemBase item, bool activate);
        IDocumentContainer FindDocumentContent(IHibernatedContent hibernated);
        event DocumentContentOpenedHandler DocumentContentOpened;

        IToolControl OpenToolWindow(ToolFactory factory);
        IToolControl OpenToolWindow(string toolName);
        IToolControl FindToolWindow(string toolName);
        void AdjustFloatingWindowSizeToToolContent(IToolControl toolControl);

        /// <summary>
        /// The ref arguments carry initial values in and the chosen values back out. Storage is
        /// nullable, and canSelectStorage is passed separately.
        /// </summary>
        bool SelectItemNameUI(string title, ref string itemName, ref IItemDescriptorBase itemType,
                              ref ProgramStorage_t? itemStorage, bool canSelectStorage);
        
        /// <summary>
        /// Unlike SelectItemNameUI, the candidate types come in as a sequence. The chosen type
        /// returns through the final ref argument.
        /// </summary>
        bool SelectNewItemUI(string title, ref string itemName, IEnumerable<IItemDescriptorBase> possibleDescriptors,
                             ref ProgramStorage_t? itemStorage, bool canSelectStorage, ref IItemDescriptorBase itemType);

        IDocumentContainer HasOpenedDocumentFor(object dataContext);
        event EventHandler ActiveContentChanged;
        object ActiveContent { get; set; }
        event EventHandler<ActiveDocumentChangedEventArgs> ActiveDocumentChanged;
        IDocumentContainer ActiveDocument { get; }

        /// <summary>
        /// WPF objects may only be touched on the thread that created them, so callers can compare
        /// this thread with the current one.
        /// </summary>
        System.Threading.Thread OwningThread { get; }

        event ControllerRemovedHandle ControllerRemoved;
        /// <summary>
        /// Displays the runnable config window of wanted type for the passed argument.
        /// </summary>
        void ShowRunnableCfgWindow(IRunnableItem selectedProgram, RunnableCFGWindow windowType, object parameter);

        Window Window { get; }

        IStartupProgramEditHelper CreateStartupProgramEditHelper();
        
        /// <summary>
        /// Runs the action and returns a bool. reportError and titleOnError are passed alongside
        /// for reporting a failure.
        /// </summary>
        bool RunTryCatchBlock(Action op, bool reportError, string titleOnError);

        IItemContentsManager ItemContentsManager { get; }

        IToolBarPositionService ToolBarManager { get; }

        OperationResult SetConnectionState(ConnectionState newState);
    }
}

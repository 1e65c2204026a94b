using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using Jalvador.PlugIns.IECProjectProvider.IEC61331;
using Jalvador.SharedLibrary;

namespace Jalvador.PlugIns.IECProjectProvider.Controls
{
    /// <summary>
    /// Defines a control which is used to modify or view a specific part of a Jalvador project.
    /// </summary>
    public interface IK5Control : IDisposable, INotifyPropertyChanged
    {
        #region Common properties for all controls
        /// <summary>
        /// Gets the context object that will be displayed by this control
        /// </summary>
        IECItem Context { get; }

        /// <summary>
        /// Creates an instance of the control
        /// </summary>
        /// <param name="owner">The parent of the display element</param>
        /// <returns>An instance of the control</returns>
        UIElement CreateControl(FrameworkElement owner);

        /// <summary>
        /// Gets whether the control can be asked to close without discarding changes
        /// </summary>
        bool CanClose { get; }

        /// <summary>
        /// Asks the control to close
        /// </summary>
        /// <param name="force">If true, the control will not ask the user to save changes and will always close
        /// Otherwise the control will ask the user to save changes and close on No or Yes.</param>
        void Close(bool force);

        /// <summary>
        /// Resizes the display Appropriately
        /// </summary>
        void ResizeControl(int x, int y, int cx, int cy);

        /// <summary>
        /// Gets or sets whether the control is in debug mode.
        /// </summary>
        bool IsDebugMode { get; set; }
        #endregion

        #region Editor capabilities
        /// <summary>
        /// Gets or sets whether the control is disabled for editing.
        /// </summary>
        bool IsReadOnly { get; set; }

        /// <summary>
        /// Gets or sets whether the control has unsaved changed.
        /// </summary>
        bool IsModified { get; set; }

        /// <summary>
        /// Gets whether the contents of the editor can be printed.
        /// </summary>
        bool CanPrint { get; }

        /// <summary>
        /// Walks the user through printing the contents of the editor.
        /// </summary>
        void Print();

        /// <summary>
        /// Cuts the selected text or selected logic elements
        /// </summary>
        void Cut();
        /// <summary>
        /// Gets whether the selection or some logic elements are selected
        /// </summary>
        bool CanCut { get; }

        /// <summary>
        /// Copies the selected text or logic elements
        /// </summary>
        void Copy();
        /// <summary>
        /// Gets whether the selection or some logic elements are selected
        /// </summary>
        bool CanCopy { get; }

        /// <summary>
        /// Pastes text or logic elements that are available on the clipboard
        /// </summary>
        void Paste();
        /// <summary>
        /// Gets whether the editor has content available to paste
        /// </summary>
        bool CanPaste { get; }

        /// <summary>
        /// Undoes the last undoable operation
        /// </summary>
        void Undo();
        /// <summary>
        /// Gets whether the editor has an available undo
        /// </summary>
        bool CanUndo { get; }

        /// <summary>
        /// Performs the last redo operation
        /// </summary>
        void Redo();
        /// <summary>
        /// Gets whether the editor has an available redo
        /// </summary>
        bool CanRedo { get; }

        /// <summary>
        /// Selects all of the current viewable contents of the editor.
        /// </summary>
        void SelectAll();
        /// <summary>
        /// Gets whether all viewable contents of the editor can be selected.
        /// </summary>
        bool CanSelectAll { get; }

        /// <summary>
        /// Gets whether the editor content can be zoomed in or out
        /// </summary>
        bool CanZoom { get; }
        /// <summary>
        /// Zooms in.
        /// </summary>
        void ZoomIn();
        /// <summary>
        /// Zooms out.
        /// </summary>
        void ZoomOut();

        /// <summary>
        /// Toggles a bookmark on current line.
        /// </summary>
        void ToggleBookmark();
        /// <summary>
        /// Navigates to the next bookmark
        /// </summary>
        void NavigateToNextBookmark();
        /// <summary>
        /// Navigates to the previous bookmark
        /// </summary>
        void NavigateToPrevBookmark();
        /// <summary>
        /// Deletes all of the bookmarks in the currently open editor.
        /// </summary>
        void DeleteAllBookmarks();

        /// <summary>
        /// Gets the text from the editor
        /// </summary>
        string Text { get; }
        #endregion

        /// <summary>
        /// This is the parent element of the display. CreateControl is also given an owner element.
        /// </summary>
        FrameworkElement Owner { get; set; }

        #region Life cycle of control
        /// <summary>
        /// Loads the control contents from the underlying database
        /// </summary>
        void LoadContents();

        /// <summary>
        /// Clears the control contents 
        /// </summary>
        void ClearContents();

        /// <summary>
        /// Saves the control contents to the underlying database
        /// </summary>
        void SaveContents(System.ComponentModel.CancelEventArgs args = null);

        /// <summary>
        /// Resets the current position of execution to the first executable content
        /// </summary>
        void ResetStepPos();

        /// <summary>
        /// Sets the current position of execution
        /// </summary>
        /// <param name="pos">The line or element number of the current execution position</param>
        /// <param name="caller">The caller of the currently executing environment</param>
        /// <param name="instance">The instance name of the environment which is about to execute</param>
        void SetStepPos(string pos, string caller, string instance);

        /// <summary>
        /// Places the cursor at the error position passed in here
        /// </summary>
        void LocateError(string pos);

        /// <summary>
        /// Declared on the interface so callers holding an IK5Control can move focus into the
        /// editor.
        /// </summary>
        void Focus();
        #endregion

        /// <summary>
        /// Gets a list of available edit commands
        /// </summary>
        IEnumerable<object> EditCommands { get; }

        /// <summary>
        /// Gets a list of available tool commands
        /// </summary>
        IEnumerable<object> ToolCommands { get; }

        /// <summary>
        /// Gets a list of available debug commands
        /// </summary>
        IEnumerable<object> DebugCommands { get; }

        /// <summary>
        /// Gets a list of available control specific commands
        /// </summary>
        IEnumerable<object> ControlCommands { get; }

        /// <summary>
        /// Builds the context menu associated with this editor control.
        /// </summary>
        ControlCommandContainer BuildContextMenuItems();

        /// <summary>
        /// Gets a list of command bindings for the control
        /// </summary>
        IEnumerable<CommandBinding> CommandBindings { get; }

        /// <summary>
        /// Fired when the control's status is updated
        /// </summary>
        event EventHandler<StringEventArgs> ControlStatusChanged;

        /// <summary>
        /// Gets whether this control is the the default editor for the passed Program object
        /// </summary>
        /// <param name="prog">The ProjectItemProgram which may be displayed by this editor</param>
        /// <returns>True if this editor should be used as the default for the program</returns>
        bool IsDefaultEditorFor(ProjectItemProgram prog);

        /// <summary>
        /// Shows help for the current cursor position
        /// </summary>
        /// <param name="helpFile"></param>
        void ShowHelp(IECHelp helpFile);

        #region Status bar information

        /// <summary>
        /// Gets whether the control has a caret
        /// </summary>
        bool HasCaretInfo { get; }

        /// <summary>
        /// Gets the line number of the caret
        /// </summary>
        uint CaretLine { get; }

        /// <summary>
        /// Gets a string representation of the caret line number appropriate for the UI
        /// </summary>
        string CaretLineText { get; }


        /// <summary>
        /// Gets the column number of the caret
        /// </summary>
        uint CaretColumn { get; }

        /// <summary>
        /// Gets a string representation of the caret column number appropriate for the UI
        /// </summary>
        string CaretColumnText { get; }
        #endregion

        /// <summary>
        /// Fires an event just before the control saves its contents
        /// </summary>
        /// <remarks>
        /// This should be used the perform any work just before the
        /// control's contents are saved in the database
        /// </remarks>
        event System.ComponentModel.CancelEventHandler SavingContents;
    }
}

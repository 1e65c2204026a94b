using System;
using System.ComponentModel;
using System.Windows.Input;

namespace Jalvador.PlugIns.IECProjectProvider.Controls
{
    /// <summary>
    /// Enables a UI command to provide basic information for other controls 
    /// such as context menus and the "View Menu" and "Organize Macro Menus" dialogs.
    /// </summary>
    public interface IControlCommand : ICommand, INotifyPropertyChanged, IDisposable
    {
        /// <summary>
        /// Gets whether this item should be enabled in the UI
        /// </summary>
        bool IsEnabled { get; }

        /// <summary>
        /// Gets whether this item can be checked
        /// </summary>
        bool IsCheckable { get; }

        /// <summary>
        /// Gets or sets whether the command is checked.
        /// </summary>
        bool IsChecked { get; set; }

        /// <summary>
        /// Gets the display text associated with this item
        /// </summary>
        string Text { get; }

        /// <summary>
        /// Gets the URI for the image to display for this item
        /// </summary>
        Uri ImageUri { get; }

        /// <summary>
        /// Gets the shortcut to display for this item
        /// </summary>
        System.Windows.Input.KeyGesture Shortcut { get; }

        /// <summary>
        /// Gets whether this command should appear in the context menu
        /// </summary>
        bool AppearsInContextMenu { get; }

        /// <summary>
        /// Gets the path of the context menu that this item should appear in
        /// </summary>
        string ContextMenuPath { get; }
    }
}

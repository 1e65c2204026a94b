/*
 * Describes one member for display and editing. It has a display name and description as objects,
 * a template for the name and one for the editor, a category and the member's Type.
 */
using System;
using System.ComponentModel;
using System.Windows;

namespace Jalvador.SharedLibrary
{
    public interface IMemberItemDescriptor : INotifyPropertyChanged, IDisposable
    {
        object DisplayName { get; }
        DataTemplate DisplayNameTemplate { get; }
        object Description { get; }
        string Category { get; }
        Type Type { get; }
        DataTemplate EditorTemplate { get; }
    }
}

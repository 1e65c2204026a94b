using System.Windows;
using System.Windows.Controls;

namespace Jalvador.SharedLibrary
{
    /// <summary>The detail part of an error message box: the error's own text, wrapped and selectable.</summary>
    public class ErrorDescriptionContent : TextBox
    {
        public ErrorDescriptionContent(string description)
        {
            Text = description;
            IsReadOnly = true;
            TextWrapping = TextWrapping.Wrap;
            BorderThickness = new Thickness(0);
            Background = null;
        }
    }
}

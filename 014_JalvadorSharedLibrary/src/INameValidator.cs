/*
 * Checks whether a proposed item name is acceptable within the given project. It returns a bool
 * and passes back a failure text through the out string.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using Jalvador.CommunicationsLibrary;
using Jalvador.SharedLibrary;
using CommandBinding = System.Windows.Input.CommandBinding;
using Control = System.Windows.Controls.Control;
using DataFormat = System.Windows.DataFormat;

namespace Jalvador.SharedLibrary
{
    #region Project

    public interface INameValidator
    {
        bool ValidateItemName(IProject project, string name, out string failure);
    }

    #endregion
}

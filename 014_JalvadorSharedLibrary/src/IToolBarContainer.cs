/*
 * A keyed set of toolbars, listed by name and retrieved through a string indexer.
 */
using System.Collections.Generic;
using System.Windows.Controls;

namespace Jalvador.SharedLibrary
{
    public interface IToolBarContainer
    {
        string Key { get;  }
        IEnumerable<string> ToolBarNames { get; }
        ToolBar this[string toolBarName] { get; }
    }
}

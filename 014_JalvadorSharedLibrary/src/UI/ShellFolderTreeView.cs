/*
 * A TreeView that generates ShellFolderTreeViewItem containers, so top-level folder nodes get the
 * item's commands and rename handling.
 */
using System.Windows.Controls;
using System.Windows;
using System.Security.AccessControl;
using Jalvador.SharedLibrary.Properties;

namespace Jalvador.SharedLibrary.UI
{
	public class ShellFolderTreeView : TreeView
	{
		#region Constructor

        public ShellFolderTreeView()
        {        
		}

		#endregion

		#region Overrides

		protected override DependencyObject GetContainerForItemOverride()
		{
			return new ShellFolderTreeViewItem();
		}

		#endregion
	}
}

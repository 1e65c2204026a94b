/*
 * A tree node bound to a ShellFolderInfo that offers new-folder, delete and rename commands. When
 * DataContext changes it clears the old folder's View and points the new folder's View at this
 * item, so a folder object can reach the node showing it. Each CanExecute handler enables its
 * command only after checking the path, shell attribute flags and a file-system right through
 * CheckForRight, and each Executed handler forwards to the folder. Rename scrolls the node into
 * view and switches the folder into IsRenaming. The edit TextBox, captured when it loads, commits
 * its text on Enter, Escape or focus loss, and IsRenamingCancelled records which of these
 * happened.
 */
using System;
using System.Windows;
using System.Security.AccessControl;
using System.Windows.Controls;
using System.Windows.Input;
using Jalvador.SharedLibrary.Properties;

namespace Jalvador.SharedLibrary.UI
{
	/// <summary>
	/// Interaction logic for ShellFolderTreeViewItem.xaml
	/// </summary>
	public partial class ShellFolderTreeViewItem : TreeViewItem
	{
        /// <summary>
        /// Static field initializers run in textual order, so this has to stay above the commands
        /// that use it as their owner type.
        /// </summary>
        private static Type _myType = typeof(ShellFolderTreeViewItem);

		/// <summary>
		/// New Command
		/// </summary>
        static public RoutedUICommand Cmd_NewFolder = new RoutedUICommand(Localizable.CmdNewFolder, "New Folder", _myType);

		/// <summary>
		/// Delete Command
		/// </summary>
        static public RoutedUICommand Cmd_Delete = new RoutedUICommand(Localizable.CmdDelete, "Delete", _myType);

		/// <summary>
		/// Rename Command
		/// </summary>
        static public RoutedUICommand Cmd_Rename = new RoutedUICommand(Localizable.CmdRename, "Rename", _myType);

		/// <summary>
		/// Null until EditName_Loaded runs; the rename callback relies on it being set by then.
		/// </summary>
		private TextBox _editName;

		#region Constructors

		public ShellFolderTreeViewItem()
		{
			InitializeComponent();

			this.PreviewKeyUp +=
				delegate(object o, KeyEventArgs e)
				{
					// F5 refreshes the whole subtree of folders under this node.
					if (e.Key == Key.F5)
					{
						ShellFolderInfo info = this.DataContext as ShellFolderInfo;

						if (info != null)
						{
							info.RefreshSubfoldersRecursive();
						}
					}
				};

            this.MouseRightButtonDown += UIExtensions.FocusOnRightButtonDown<TreeViewItem>;
            
		}

		#endregion

		#region Overrides

		/// <summary>
		/// Nested levels get the same container type, so every depth behaves like the top level.
		/// </summary>
		protected override DependencyObject GetContainerForItemOverride()
		{
			return new ShellFolderTreeViewItem();
		}

		protected override void OnPropertyChanged(DependencyPropertyChangedEventArgs e)
		{
			// Base handling runs first so the normal DataContext change processing is complete
			// before the View links are rewired.
			base.OnPropertyChanged(e);

			if (e.Property == FrameworkElement.DataContextProperty)
			{
				ShellFolderInfo oldFolder = e.OldValue as ShellFolderInfo;

				// Unlinks the previous folder so it no longer points at an item that now shows
				// another folder.
				if (oldFolder != null)
				{
					oldFolder.View = null;
				}

				ShellFolderInfo newFolder = e.NewValue as ShellFolderInfo;

				if (newFolder != null)
				{
					newFolder.View = this;
				}
			}
		}

		#endregion

		#region NewFolder

		/// <summary>
		/// Enabled only for a folder with a path that is not marked READONLY and for which
		/// AppendData is granted.
		/// </summary>
		private void CmdNewFolder_CanExecute(object sender, CanExecuteRoutedEventArgs e)
		{
			if (this.DataContext is ShellFolderInfo)
			{
				ShellFolderInfo info = this.DataContext as ShellFolderInfo;

                if (!string.IsNullOrEmpty(info.Path) &&
					   !info.Attributes.HasFlag(ShellAPI.SFGAO.READONLY) &&
					   info.CheckForRight(FileSystemRights.AppendData))
				{
					e.CanExecute = true;
				}
				else
				{
					e.CanExecute = false;
				}
			}
			else
			{
				e.CanExecute = false;
			}

			// Marking the query handled stops it from bubbling on to ancestor items, which would
			// answer for their own folders.
			e.Handled = true;
		}

		private void CmdNewFolder_Executed(object sender, ExecutedRoutedEventArgs e)
		{
			if (this.DataContext is ShellFolderInfo)
			{
				ShellFolderInfo info = this.DataContext as ShellFolderInfo;
				info.CreateNewFolder();
			}

			e.Handled = true;
		}

		#endregion

		#region Delete

		private void CmdDelete_CanExecute(object sender, CanExecuteRoutedEventArgs e)
		{
			if (this.DataContext is ShellFolderInfo)
			{
				ShellFolderInfo info = this.DataContext as ShellFolderInfo;

				// The mask comparison is the same test as HasFlag on CANDELETE, and the Delete
				// right is also required.
				if (!string.IsNullOrEmpty(info.Path) &&
					 (info.Attributes & ShellAPI.SFGAO.CANDELETE) == ShellAPI.SFGAO.CANDELETE &&
					   info.CheckForRight(FileSystemRights.Delete))
				{
					e.CanExecute = true;
				}
                else
                {
                    e.CanExecute = false;
                }
			}
			else
			{
				e.CanExecute = false;
			}

			e.Handled = true;
		}

		private void CmdDelete_Executed(object sender, ExecutedRoutedEventArgs e)
		{
			if (this.DataContext is ShellFolderInfo)
			{
				ShellFolderInfo info = this.DataContext as ShellFolderInfo;
				info.Delete();
			}

			e.Handled = true;
		}

		#endregion

		#region EnsureVisible

		/// <summary>
		/// Does nothing unless DataContext is a folder. The scroll is queued at Background priority
		/// so layout has run and ActualWidth and ActualHeight are current.
		/// </summary>
		public void EnsureVisible(bool focus)
		{
			ShellFolderInfo info = this.DataContext as ShellFolderInfo;

			if (info != null)
			{
				this.Dispatcher.BeginInvoke(
					(Action)// lambda expression
					delegate
					{
						// The rectangle starts at the item's origin and spans its full actual
						// size, which includes expanded children.
						this.BringIntoView(new System.Windows.Rect(new System.Windows.Size(ActualWidth, ActualHeight)));

						if (focus)
						{
							Focus();
						}
					}
					, System.Windows.Threading.DispatcherPriority.Background);
			}
		}

		#endregion

		#region Rename

		private void CmdRename_CanExecute(object sender, CanExecuteRoutedEventArgs e)
		{
			ShellFolderInfo info = this.DataContext as ShellFolderInfo;

			// Unlike the other commands, this does not require a non-empty Path.
			if (info != null &&
				 info.Attributes.HasFlag(ShellAPI.SFGAO.CANRENAME) &&
				   info.CheckForRight(FileSystemRights.WriteAttributes))
			{
				e.CanExecute = true;
			}
			else
			{
				e.CanExecute = false;
			}

			e.Handled = true;
		}

		private void CmdRename_Executed(object sender, ExecutedRoutedEventArgs e)
		{
			Rename();
			e.Handled = true;
		}

		public void Rename()
		{
			ShellFolderInfo sfi = this.DataContext as ShellFolderInfo;

			if (sfi != null)
			{
				EnsureVisible(false);

				// Queued at Input priority, which is higher than EnsureVisible's Background, so
				// the edit box is focused and its text selected before the scroll callback runs.
				this.Dispatcher.BeginInvoke(
					(Action)// lambda expression
					delegate
					{
						sfi.IsRenaming = true;
						_editName.Focus();
						_editName.SelectAll();
					}
					, System.Windows.Threading.DispatcherPriority.Input);
			}
		}

		#endregion

		#region EditName Events

		#region EditName_Loaded

		private void EditName_Loaded(object sender, RoutedEventArgs e)
		{
			_editName = sender as TextBox;
		}

		#endregion

		#region EditName_PreviewKeyDown

		private void EditName_PreviewKeyDown(object sender, KeyEventArgs e)
		{
			if (_editName == sender)
			{
				ShellFolderInfo info = DataContext as ShellFolderInfo;

				if (info != null && info.IsRenaming)
				{
					// Escape marks the rename as cancelled and Return as accepted. The flag is set
					// before the text is pushed, so the source sees it when the new text arrives.
					if (e.Key == Key.Escape || e.Key == Key.Return)
					{
						info.IsRenamingCancelled = (e.Key == Key.Escape);

						// Commits the box text to its bound source explicitly at this point.
						System.Windows.Data.BindingExpression expression = System.Windows.Data.BindingOperations.GetBindingExpression(_editName, TextBox.TextProperty);

						if (expression != null)
						{
							expression.UpdateSource();
						}

						Focus();

						// Handled stops Return and Escape from reaching the TextBox or the tree.
						e.Handled = true;
					}
				}
			}
		}

		#endregion

		#region EditName_LostFocus

		/// <summary>
		/// Commits the text whenever the box loses focus, whether or not a rename was flagged.
		/// </summary>
		private void EditName_LostFocus(object sender, RoutedEventArgs e)
		{
			if (_editName == sender)
			{
				e.Handled = true;

				ShellFolderInfo info = this.DataContext as ShellFolderInfo;

				if (info != null)
				{
					System.Windows.Data.BindingExpression expression = System.Windows.Data.BindingOperations.GetBindingExpression(_editName, TextBox.TextProperty);

					if (expression != null)
					{
						expression.UpdateSource();
					}
				}
			}
		}

		#endregion

		#endregion

		#region IsPointingOnHeader

		/// <summary>
		/// The point is relative to this item. It is converted through screen coordinates into the
		/// header's own space. For example, with a header offset by (19,0) and sized 100x18, the
		/// point (25,5) becomes (6,5) and is inside. A header part that is missing or hidden gives
		/// false.
		/// </summary>
		public bool IsPointingOnHeader(Point point)
		{
			FrameworkElement headerBorder = Template.FindName("PART_Header", this) as FrameworkElement;

			if (headerBorder == null || !headerBorder.IsVisible)
			{
				return false;
			}

			Point pointOnScreen = this.PointToScreen(point);

			Point pointOnHeader = headerBorder.PointFromScreen(pointOnScreen);

			Rect headerBorderRect = new Rect(0, 0,
											 headerBorder.ActualWidth,
											 headerBorder.ActualHeight);

			return headerBorderRect.Contains(pointOnHeader);
		}

		#endregion
	}
}

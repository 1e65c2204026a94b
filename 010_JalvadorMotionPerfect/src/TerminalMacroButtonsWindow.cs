/*
 * Builds a modal editor for a list of macro buttons entirely in code. The constructor copies each
 * incoming button into an observable collection and binds a DataGrid to it, so the user can add,
 * edit and delete rows. ButtonList later reads the copies back. Because edits touch only the
 * copies, the caller's buttons stay unchanged when the dialog is cancelled.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using Jalvador.MotionPerfect.LocalResources;

namespace Jalvador.MotionPerfect
{
	/// <summary>
	/// Edits the terminal's macro buttons (title, command, shown) on copies; ButtonList holds
	/// the result when the dialog returns true.
	/// </summary>
	public class TerminalMacroButtonsWindow : Window
	{
		private ObservableCollection<ButtonData> _buttons;

		public TerminalMacroButtonsWindow(IEnumerable<ButtonData> buttons)
		{
			// A null argument gives an empty list. Each button is copied field by field, so the
			// grid's edits stay inside this window.
			_buttons = new ObservableCollection<ButtonData>(
				(buttons ?? Enumerable.Empty<ButtonData>()).Select(b => new ButtonData(b.Title, b.Command, b.IsVisible)));

			Title = StringTable.TitleMacroButtons;
			Width = 480;
			Height = 320;
			ShowInTaskbar = false;
			WindowStartupLocation = WindowStartupLocation.CenterOwner;

			var grid = new DataGrid()
			{
				ItemsSource = _buttons,
				AutoGenerateColumns = false,
				CanUserAddRows = true,
				CanUserDeleteRows = true,
				Margin = new Thickness(6),
			};
			grid.Columns.Add(new DataGridTextColumn() { Header = StringTable.StrTitle, Binding = new Binding("Title"), Width = new DataGridLength(1, DataGridLengthUnitType.Star) });
			grid.Columns.Add(new DataGridTextColumn() { Header = StringTable.StrCommand, Binding = new Binding("Command"), Width = new DataGridLength(2, DataGridLengthUnitType.Star) });
			grid.Columns.Add(new DataGridCheckBoxColumn() { Binding = new Binding("IsVisible") });

			var ok = new Button() { Content = StringTable.StrOK, IsDefault = true, MinWidth = 75, Margin = new Thickness(6) };
			// Setting DialogResult closes the dialog. Cancel needs no handler, because IsCancel
			// makes it close the window with a false result.
			ok.Click += (s, e) => { DialogResult = true; };
			var cancel = new Button() { Content = StringTable.StrCancel, IsCancel = true, MinWidth = 75, Margin = new Thickness(6) };

			var buttonsPanel = new StackPanel() { Orientation = Orientation.Horizontal, HorizontalAlignment = HorizontalAlignment.Right };
			buttonsPanel.Children.Add(ok);
			buttonsPanel.Children.Add(cancel);
			// The panel is added before the grid so that the grid, as the DockPanel's last child,
			// fills the space left above the buttons.
			DockPanel.SetDock(buttonsPanel, Dock.Bottom);

			var root = new DockPanel();
			root.Children.Add(buttonsPanel);
			root.Children.Add(grid);
			Content = root;
		}

		/// <summary>The edited buttons; rows left without a command are dropped.</summary>
		public IEnumerable<ButtonData> ButtonList
		{
			// Rows the grid adds start with an empty command, so a new row given only a title is
			// dropped here.
			get { return _buttons.Where(b => !string.IsNullOrEmpty(b.Command)).ToList(); }
		}
	}
}

using System.Windows;
using System.Windows.Input;
using System.Windows.Controls;
using Jalvador.SharedLibrary;

namespace Jalvador.SharedLibrary
{
	/// <summary>
	/// Interaction logic for ItemTemplatesAndStyles.xaml
	/// </summary>
	public partial class ItemTemplatesAndStyles : ResourceDictionary
	{
        /// <summary>Backing member of the static hardcoded <see cref="Cmd_TreeItemStep"/> UI command.</summary>
        public static RoutedUICommand Cmd_TreeItemStep =
            new RoutedUICommand(
                Properties.Localizable.CmdStep, "Cmd_TreeItemStep", typeof(Commands),
                new InputGestureCollection() { new KeyGesture(Key.Pause, ModifierKeys.Shift) });

        /// <summary>Backing member of the static hardcoded <see cref="Cmd_TreeItemRun"/> UI command.</summary>
        public static RoutedUICommand Cmd_TreeItemRun =
            new RoutedUICommand(Properties.Localizable.CmdRun, "Cmd_TreeItemRun", typeof(Commands),
                new InputGestureCollection() { new KeyGesture(Key.F5) });

        /// <summary>Backing member of the static hardcoded <see cref="Cmd_TreeItemStop"/> UI command.</summary>
        public static RoutedUICommand Cmd_TreeItemStop =
            new RoutedUICommand(Properties.Localizable.CmdStop, "Cmd_TreeItemStop", typeof(Commands), 
                new InputGestureCollection() { new KeyGesture(Key.F5, ModifierKeys.Shift) });

        /// <summary>Backing member of the static hardcoded <see cref="Cmd_TreeItemCompile"/> UI command.</summary>
        public static RoutedUICommand Cmd_TreeItemCompile = new RoutedUICommand(Properties.Localizable.CmdCompile, "Cmd_TreeItemCompile", typeof(Commands));



        /// <summary>
        /// Loads the XAML resource dictionary. The static commands above are owned by the Commands
        /// type and carry their key gestures: Shift+Pause steps, F5 runs, Shift+F5 stops, and
        /// compile has no shortcut. Their labels come from localized resources.
        /// </summary>
        public ItemTemplatesAndStyles()
		{
			InitializeComponent();
		}
	}
}

/*
 * User control hosted inside a task dialog that offers four ways to start a project. Each button
 * stores its choice in Method, sets the parent dialog's result to true and closes the dialog. The
 * caller reads Method after the dialog returns true. If the dialog is closed any other way, Method
 * keeps its default value.
 */
using System.Windows;
using System.Windows.Controls;
using Sid.Windows.Controls;

namespace Jalvador.MotionPerfect
{
    /// <summary>
    /// Interaction logic for CreateProjectAction.xaml
    /// </summary>
    public partial class CreateProjectAction : UserControl
    {
        readonly TaskDialogWindow _parentWindow;

        /// <summary>
        /// The private setter means only the button handlers below assign this.
        /// </summary>
        public ProjectCreateMethod Method { get; private set; }

        public CreateProjectAction(TaskDialogWindow parentWindow)
        {
            _parentWindow = parentWindow;

            // This must run before the handlers are attached, since it creates the button fields
            // used below.
            InitializeComponent();

            // Handle the clicks ourselves
            __buttonNew.Click += (object param0, RoutedEventArgs param1) =>
            {
                Method = ProjectCreateMethod.NewProject;
                // The result is set before Close, so the code that opened the dialog sees true.
                _parentWindow.DialogResult = true;
                _parentWindow.Close();
            };
            __buttonLoad.Click += (object param0, RoutedEventArgs param1) =>
            {
                Method = ProjectCreateMethod.LoadOntoController;
                _parentWindow.DialogResult = true;
                _parentWindow.Close();
            };
            __buttonSync.Click += (object param0, RoutedEventArgs param1) =>
            {
                Method = ProjectCreateMethod.SyncExisting;
                _parentWindow.DialogResult = true;
                _parentWindow.Close();
            };
            __buttonFromController.Click += (object param0, RoutedEventArgs param1) =>
            {
                Method = ProjectCreateMethod.CreateFromController;
                _parentWindow.DialogResult = true;
                _parentWindow.Close();
            };
        }
    }
}

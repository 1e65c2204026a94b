/*
 * Task dialog content that asks how a project should be created. The manual resolve button records
 * SyncExisting and the load button records LoadOntoController. Each button sets the parent's
 * DialogResult to true and closes it, so after a true result the caller reads the choice from
 * Method.
 */
using System.Windows;
using System.Windows.Controls;
using Sid.Windows.Controls;
using Jalvador.SharedLibrary;

namespace Jalvador.MotionPerfect.ProjectCheck
{
    public partial class CheckEncryptedProjectAction : UserControl
    {
        private readonly TaskDialogWindow _parentWindow;

        public CheckEncryptedProjectAction(TaskDialogWindow parentWindow)
        {
            _parentWindow = parentWindow;
            InitializeComponent();
            __buttonManualReolve.Click += (param0, param1) =>
                                              {
                                                  Method = ProjectCreateMethod.SyncExisting;
                                                  _parentWindow.DialogResult = true;
                                                  _parentWindow.Close();
                                              };
            __buttonLoad.Click += (param0, param1) =>
                                      {
                                          Method = ProjectCreateMethod.LoadOntoController;
                                          _parentWindow.DialogResult = true;
                                          _parentWindow.Close();
                                      };
        }

        /// <summary>
        /// Keeps the enum's default value if the dialog is closed without either button.
        /// </summary>
        public ProjectCreateMethod Method
        {
            get;
            private set;
        }
    }
}

/*
 * Shows the entries of a project check that still need a choice and lets the user pick one of five
 * actions for each, binding the markup to the window itself. Items holds the same ProgramCheckItem
 * objects the check owns, so an action chosen here is the one HasAction tests and Resolve later
 * carries out.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using Jalvador.SharedLibrary;

namespace Jalvador.MotionPerfect.ProjectCheck
{
    /// <summary>
    /// Lets the user choose what happens to each program that differs between the project and
    /// the controller; OK only once every program has an action.
    /// </summary>
    public partial class ProjectCheckWindow : Window
    {
        private readonly ProjectCheckItem _check;

        public ProjectCheckWindow(ProjectCheckItem check)
        {
            _check = check;
            // Hides only pairs that Build found matching, which exist on both sides and are
            // already Ignore; an entry on one side only stays listed whatever its action.
            Items = check.ProgChecks.Where(p => p.Action != ProjectItemSyncAction.Ignore || !p.IsBothSides).ToList();
            Actions = new[]
            {
                ProjectItemSyncAction.Undefined, ProjectItemSyncAction.Ignore, ProjectItemSyncAction.CopyToController,
                ProjectItemSyncAction.CopyToProject, ProjectItemSyncAction.Remove
            };
            DataContext = this;
            InitializeComponent();
        }

        public List<ProgramCheckItem> Items { get; private set; }

        public IEnumerable<ProjectItemSyncAction> Actions { get; private set; }

        private void ButtonOK_Click(object sender, RoutedEventArgs e)
        {
            // HasAction looks at every entry of the check, hidden ones included; those are Ignore,
            // so they never hold the dialog open.
            if (!_check.HasAction)
            {
                MPMessageBox.Show(MPMessageBox.Outlook.Warning, this, LocalResources.StringTable.TitleProjectCheck, LocalResources.StringTable.StrSynchronize);
                return;
            }
            DialogResult = true;
        }
    }
}

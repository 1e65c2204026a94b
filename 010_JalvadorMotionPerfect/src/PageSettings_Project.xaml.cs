/*
 * Project settings page for choosing a merge tool and for backup settings. The constructor records
 * the current merge provider name so ReloadValues can restore it. SaveValues stores the selected
 * tool's name, saves custom tools and saves backup settings. The custom button edits the selected
 * tool's executable and arguments in a dialog and registers a custom tool when they changed.
 */
using System.Windows;
using Jalvador.MotionPerfect.ProjectCheck;
using Jalvador.SharedLibrary;
using Microsoft.Win32;

namespace Jalvador.MotionPerfect
{
	/// <summary>
	/// Interaction logic for PageSettings_Project.xaml
	/// </summary>
	public partial class PageSettings_Project
	{
        public PageSettings_Project()
		{
            TreePath = LocalResources.StringTable.TitleProject;
            // Set before InitializeComponent so the list is in place when the XAML bindings are
            // loaded.
            MergeTools = AppSolution.MergeTools;
            _mergeToolSaved = Jalvador.MotionPerfect.Properties.Settings.Default.ProgramMergeProvider;
			InitializeComponent();
		}

        public MergeToolList MergeTools { get; private set; }

        public override void SaveValues()
        {
            // With no selection, the stored provider name becomes null.
            Jalvador.MotionPerfect.Properties.Settings.Default.ProgramMergeProvider = __cbProviders.SelectedItem != null ? ((MergeTool)__cbProviders.SelectedItem).Name : null;
            MergeTools.SaveCustom();
            Properties.ProjectBackupSettings.Default.Save();
        }

        public override void ReloadValues()
        {
            // Restores the name captured at construction rather than reloading it from storage;
            // backup settings are reloaded.
            Jalvador.MotionPerfect.Properties.Settings.Default.ProgramMergeProvider = _mergeToolSaved;
            Properties.ProjectBackupSettings.Default.Reload();
        }

        public override void ResetValues()
        {
            // Only backup settings are reset; the merge provider is left as it is.
            Properties.ProjectBackupSettings.Default.Reset();
        }
        private string _mergeToolSaved;
        private void OnClick_btnCustom(object sender, RoutedEventArgs e)
        {
            ProgramCompareTool pct = new ProgramCompareTool();
            pct.Owner = Window.GetWindow(this);
            MergeTool mt = (MergeTool)__cbProviders.SelectedItem;
            if (mt != null)
            {
                pct.Exe = mt.Exe;
                pct.Arguments = mt.Args;
            }
            // The dialog takes the owner window's icon when it has none of its own.
            if (pct.Icon == null && pct.Owner != null)
            {
                pct.Icon = pct.Owner.Icon;
            }
            bool? res = pct.ShowDialog();
            if (res == true)
            {
                // Confirming with the same executable and arguments adds no custom tool.
                if (mt != null && mt.Args == pct.Arguments && mt.Exe == pct.Exe)
                {
                    // no changes
                    return;
                }
                // The custom tool returned is selected, so a later SaveValues stores its name.
                mt = MergeTools.SetCutomTool(pct.Exe, pct.Arguments);
                __cbProviders.SelectedItem = mt;
            }
        }
	}
}

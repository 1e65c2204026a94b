/*
 * Dialog for choosing, for each auto-runnable program on the controller, which process it starts
 * in at power-up. The constructor wraps each such program state in a ProgramItem with its own
 * process list and sorts them by name. The combo handlers then refresh the process entries to show
 * which program already claims each one. On load the window counts programs per startup process
 * and, if any process is claimed twice, offers to reset every choice to 0.
 */
namespace Jalvador.MotionPerfect {
  #region ***  References  ***
  using System;
  using System.Collections.Generic;
  using System.Linq;
  using System.Windows;
  using System.Windows.Controls;
  using Jalvador.MotionPerfect.LocalResources;
  using Jalvador.SharedLibrary;
  using Sid.Windows.Controls;
  #endregion

  public partial class ProgramPowerUpWindow : Window {
    #region ***   Properties   ***
    public List<ProgramItem> ProgramItems { get; private set; }
    public ProgramItem SelectedItem { get; set; }
    #endregion

    #region ***  Constructors  ***

    public ProgramPowerUpWindow(Controller ctrl, ProgramRemoteState selectedProgram) {
      // Set before InitializeComponent so the XAML bindings resolve against this window.
      DataContext = this;

      Controller = ctrl;
      ProgramItems = new List<ProgramItem>();
      ProgramItem progItem;
      foreach(ProgramRemoteState prs in ctrl.RemoteStates.OfType<ProgramRemoteState>()) {
        if(prs.IsAutoRunnableType) {
          progItem = new ProgramItem(prs);
          ProgramItems.Add(progItem);
          if(prs == selectedProgram) {
            // Marks the program passed in as the initial selection; this is a reference match, so
            // it stays valid after the sort below.
            SelectedItem = progItem;
          }

          // Each program gets its own list, so marking an entry as used in one list leaves the
          // other programs' lists unchanged.
          progItem.ProcessItems = ProcessAffinityItem.GenerateProcessList(this.Controller.StaticData.Programs, String.Empty).ToList();
        }
      }
      ProgramItems.Sort((a, b) => { return String.Compare(a.RemoteState.ItemName, b.RemoteState.ItemName); });

      this.InitializeComponent();
    }
    #endregion

    #region ***  Properties  ***
    public Controller Controller { get; private set; }
    #endregion

    private void ResetAllButton_Click(object sender, RoutedEventArgs e) {
      foreach(ProgramItem item in ProgramItems) {
        // 0 means no startup process; UpdateComboListItem never marks process 0 as used.
        item.StartupProcess = 0;
        foreach(ProcessAffinityItem pai in item.ProcessItems) {
          UpdateComboListItem(pai);
        }
      }
    }


    private void ButtonOk_Click(object sender, RoutedEventArgs e) {
      DialogResult = true;
      Close();
    }

    private void UpdateComboListItem(ProcessAffinityItem pai) {
      String name = null;
      foreach(ProgramItem pi in ProgramItems) {
        // The first program whose startup process equals this entry's number claims it. For
        // example, if program A starts in process 3, the entry for process 3 gets IsUsed true and
        // ProgramName A. Entries with no claimant are cleared.
        if(pi.StartupProcess == pai.ProcessNum && pai.ProcessNum > 0) {
          name = pi.RemoteState.ItemName;
          break;
        }
      }
      pai.IsUsed = (name != null);
      pai.ProgramName = name;
    }

    private void OnDropDownOpened(object sender, EventArgs e) {
      ComboBox cb = sender as ComboBox;
      if(cb != null) {
        // Refreshes only the entries of the combo being opened, found through the ProgramItem
        // bound as its DataContext.
        ProgramItem pi = cb.DataContext as ProgramItem;
        if(pi != null) {
          foreach(ProcessAffinityItem pai in pi.ProcessItems) {
            UpdateComboListItem(pai);
          }
        }
      }
    }

    private void OnSelectionChnaged(object sender, SelectionChangedEventArgs e) {
      ComboBox cb = sender as ComboBox;
      // Only a real new selection triggers the refresh. Then every list of every program is
      // updated, since one choice changes what the other lists show.
      if(cb.SelectedValue != null && e.AddedItems != null && e.AddedItems.Count > 0) {
        foreach(ProgramItem item in ProgramItems) {
          foreach(ProcessAffinityItem pai in item.ProcessItems) {
            UpdateComboListItem(pai);
          }
        }
      }
    }

    private void __Window_Loaded(object sender, RoutedEventArgs e) {
      // Maps each startup process above 0 to how many programs use it; two programs both on
      // process 2 give {2: 2}, which counts as a duplicate.
      Dictionary<int, int> procCountDict = new Dictionary<int, int>();

      foreach(ProgramItem pi in ProgramItems) {
        if(pi.StartupProcess > 0) {
          if(procCountDict.Keys.Contains(pi.StartupProcess)) {
            procCountDict[pi.StartupProcess] += 1;
          }
          else {
            procCountDict[pi.StartupProcess] = 1;
          }
        }
      }
      bool duplicatesFound = false;
      foreach(int procNum in procCountDict.Keys) {
        if(procCountDict[procNum] > 1) {
          duplicatesFound = true;
          break;
        }
      }

      if(duplicatesFound) {
        TaskDialogResult res = MPMessageBox.Show(MPMessageBox.Outlook.Question, this, StringTable.StrError, StringTable.StrDuplicateProcessesFoundDoYouWantToResetAll, TaskDialogButton.OKCancel, TaskDialogResult.Ok);
        if(res == TaskDialogResult.Ok) {
          // The nulls do no harm because the reset handler never reads its arguments.
          ResetAllButton_Click(null, null);
        }
      }
    }

    public class ProgramItem : NotifyPropertyChangedBase {
      private int _startupProcess;
      private List<ProcessAffinityItem> _processItems = new List<ProcessAffinityItem>();

      public ProgramItem(ProgramRemoteState prs) {
        RemoteState = prs;
        // Starts from the state's current autorun process.
        StartupProcess = prs.AutorunProcess;
      }

      public ProgramRemoteState RemoteState { get; private set; }

      public int StartupProcess {
        get { return _startupProcess; }
        set {
          // Change notification is raised only when the value actually differs.
          if(value != _startupProcess) {
            _startupProcess = value;
            NotifyPropertyChanged("StartupProcess");
          }
        }
      }

      public List<ProcessAffinityItem> ProcessItems {
        get { return _processItems; }
        set { _processItems = value; }
      }
    }
  }
}

/*
 * Drive selection page: it starts the drive scan when shown, binds to the shared DrivesContext,
 * and allows moving on only while at least one drive is selected.
 */
using System.Windows;
using System.Windows.Controls;
using Jalvador.SharedLibrary;

namespace Jalvador.MotionPerfect
{
    /// <summary>
    /// Interaction logic for ModifyStartupProgramWizardPage_SelectDrives.xaml
    /// </summary>
    public partial class ModifyStartupProgramWizardPage_SelectDrives : WizardPageBase
    {
        private ModifyStartupProgramWizard.DrivesContext _drivesContext;

        public ModifyStartupProgramWizardPage_SelectDrives(WizardDialog wd, ModifyStartupProgramWizard.DrivesContext dc)
            : base(
            LocalResources.StringTable.StrSelectDrives,
            LocalResources.StringTable.StrSelectDrivesForWhichParametersAreToBeSavedInSTARTUPProgram, wd)
        {
            DataContext = _drivesContext = dc;
            dc.PropertyChanged += OnDrivesContext_PropertyChanged;
            InitializeComponent();
        }

        private void OnDrivesContext_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            // Turns the context's AnyDriveSelected notification into a CanMoveToNextPage
            // notification, so bindings on it refresh after each checkbox change.
            if (e.PropertyName == "AnyDriveSelected")
            {
                NotifyPropertyChanged("CanMoveToNextPage");
            }
        }

        public override bool CanMoveToNextPage
        {
            get
            {
                return _drivesContext.AnyDriveSelected;
            }
        }

        /// <summary>
        /// Acts only for elements bound to a DriveInfo, then passes the event to
        /// UIExtensions.MultiSelection_ApplyValue together with the IsSelected descriptor.
        /// </summary>
        protected void MultiSelectCheckUncheck(object obj, RoutedEventArgs args)
        {
            var fe = obj as FrameworkElement;

            var drvi = fe == null ? null : fe.DataContext as ModifyStartupProgramWizard.DriveInfo;
            if (drvi == null) return;

            UIExtensions.MultiSelection_ApplyValue(_pdIsSelected, obj, args);
        }

        public override void OnActivatePage()
        {
            base.OnActivatePage();
            // Runs on every activation; PopulateDrives returns early once drives are listed, so
            // coming back to this page does not rescan.
            _drivesContext.PopulateDrives();
        }

        /// <summary>
        /// Looked up once for the type with a case-sensitive name match; Find returns null if no
        /// such property exists.
        /// </summary>
        private static System.ComponentModel.PropertyDescriptor _pdIsSelected = System.ComponentModel.TypeDescriptor.GetProperties(typeof(ModifyStartupProgramWizard.DriveInfo)).Find("IsSelected", false);
    }
}

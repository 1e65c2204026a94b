/*
 * User control, hosted in a TaskDialogWindow, that lists a TGDConverter's issues and lets the user
 * continue, resolve and then continue, or cancel. The constructor enables the resolve button only
 * when some issue is Compatible. It also compares the minimum client version of each device using
 * the page with the current HMI components version, and shows a message for the first device that
 * is incompatible. InitializeHandlers must be called with the dialog before the buttons do
 * anything.
 */
using Sid.Windows.Controls;
using System.Windows;
using System.Windows.Controls;

using Jalvador.SharedLibrary;
using Jalvador.TGDLib;

namespace Jalvador.PlugIns.HMIDesigner
{
    using Jalvador.CommunicationsLibrary;

    /// <summary>
    /// Interaction logic for UnhandledHMIElements.xaml
    /// </summary>
    public partial class UnhandledHMIElements : System.Windows.Controls.UserControl
    {
        private TGDConverter _converter;

        public enum UserChoice
        {
            Continue,
            ResolveAndContinue,
            Cancel
        }

        public UserChoice Result { get; private set; }

        public bool EnableResolveButton { get; private set; }

        public UnhandledHMIElements(TGDConverter converter)
        {
            _converter = converter;

            // Look for compatible elements. Compatible elements may be dealt with
            // without changing our behaviors. Only enable the "resolve" button if we
            // find them:
            bool compat = false;

            // One Compatible issue is enough to enable the button; with no issues it stays
            // disabled.
            foreach (var issue in _converter.Issues)
                compat |= (issue.ResolutionType == TGDConverter.Issue.Resolution.Compatible);

            EnableResolveButton = compat;

            // The control is its own DataContext, set before InitializeComponent, so XAML bindings
            // to EnableResolveButton and Result point at this instance.
            this.DataContext = this;
            InitializeComponent();

            {
                var project = MPSingletons.MainWindow;
                var root = RootItem.GetOrCreate(project.Project);

               if(root != null)
               {
                    var pageItem = converter.Page;
                    var thisClientVersion = ClientUpdates.CurrentHMIComponentsVersion;

                    // The loop stops at the first incompatible device, so the message shows only
                    // that device's minimum version.
                    foreach (var device in root.UsersOf(pageItem))
                    {
                        bool compatible = VersionCheck.IsHMIContentCompatible(device.Device.MinClientVersion, thisClientVersion._version);

                        if (compatible == false)
                        {
                            string msg = Properties.Localizable.ErrIncompatibleContentVersion;
                            this.__msgVersionsDiffer.Text = string.Format(msg, VersionCheck.FormatSmart(device.Device.MinClientVersion), VersionCheck.FormatSmart(thisClientVersion._version));
                            this.__msgVersionsDiffer.Visibility = Visibility.Visible;
                            break;
                        }
                    }
                
                    // The issue list is filled only when a root item is found.
                    this.__List.ItemsSource = _converter.Issues;
               }
            }
        }

        /// <summary>
        /// Every button sets DialogResult to true, Cancel included, so callers must read Result to
        /// tell the three choices apart.
        /// </summary>
        public void InitializeHandlers(TaskDialogWindow dlg)
        {
            _parent = dlg;

            this.__buttonEdit.Click += delegate
            {
                Result = UserChoice.Continue;
                _parent.DialogResult = true;
            };

            this.__buttonResolveAndEdit.Click += delegate
            {
                Result = UserChoice.ResolveAndContinue;
                _parent.DialogResult = true;
            };

            this.__buttonCancel.Click += delegate
            {
                Result = UserChoice.Cancel;
                _parent.DialogResult = true;
            };
        }

        private TaskDialogWindow _parent;
    }
}

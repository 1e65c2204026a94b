/*
 * Code-behind for the EtherCAT module's diagram. It lets the user pick an EtherCAT state for the
 * module and opens a PDO information dialog from a keyboard shortcut. A nested view model exposes
 * the selectable states and the module control, and a diagram view subclass supplies a ring
 * adorner labelled IN and OUT.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using static Jalvador.CommunicationsLibrary.ETHERCAT;
using Jalvador.SharedLibrary;

namespace Jalvador.PlugIns.ModuleEtherCAT
{
    public partial class EtherCATDiagramControl : UserControl, IDiagramView
    {
        public EtherCATDiagramControl()
        {
            InitializeComponent();
            this.PreviewKeyDown +=
                (o, e) =>
                {
                    // HasFlag with both flags is true only when Ctrl and Shift are both held;
                    // extra modifiers such as Alt do not prevent it.
                    if (
                        e.Key == Key.P
                        && e.KeyboardDevice.Modifiers.HasFlag(ModifierKeys.Control | ModifierKeys.Shift)
                        )
                    {
                        MPSingletons.MainWindow.ShowChildDialog(new EtherCATDisplayPDOInfoWindow());
                    }
                };
        }

        /// <summary>
        /// Ignores the click unless the control's DataContext is the view model and the clicked
        /// element is bound to a State_t; that state is then handed to the module control.
        /// </summary>
        private void StateSelected_Click(object obj, RoutedEventArgs args)
        {
            var viewModel = DataContext as ViewModel;
            if (viewModel == null)
            {
                return;
            }

            var element = obj as FrameworkElement;
            if (element == null || !(element.DataContext is State_t))
            {
                return;
            }

            var state = (State_t)element.DataContext;
            viewModel.ModuleControl.SetNewState(state);
        }

        internal class ViewModel : DiagramViewModel<EtherCATDiagramControl>
        {
            /// <summary>
            /// The four states are listed in EtherCAT startup order and shared by every view model
            /// instance.
            /// </summary>
            private static readonly State_t[] _states =
                new[]
                {
                    State_t.Init, State_t.PreOperational, State_t.SafeOperational, State_t.Operational
                };

            private EtherCATModuleControl _moduleControl;

            public State_t[] States
            {
                get { return _states; }
            }

            public EtherCATModuleControl ModuleControl
            {
                get { return _moduleControl; }
            }

            public ViewModel(EtherCATModuleControl moduleControl)
                : base(moduleControl)
            {
                _moduleControl = moduleControl;
            }
        }
    }

    public class EtherCATDiagramView : DiagramControl
    {
        protected override System.Windows.Documents.Adorner CreateAdorner(UIElement view)
        {
            return new RingDiagramAdorner(this, view, "IN", "OUT", false);
        }
    }
}

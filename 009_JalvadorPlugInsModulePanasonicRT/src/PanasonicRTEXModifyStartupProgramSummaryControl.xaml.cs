/*
 * Summary view of a startup program edit, listing the selected parameters of every drive that has
 * one attached. The control's constructor is private, so it is created only through
 * MyContext.Control, which builds it once and makes the context its DataContext.
 * MyContext.Initialize builds SelectedParams from the STARTUPProgramEditor's drive metadata. The
 * per-group customize button routes back through the context to the editor's CustomizeDrive.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;

namespace Jalvador.PlugIns.ModulePanasonicRTEX
{
    /// <summary>
    /// Interaction logic for PanasonicRTEXModifyStartupProgramSummaryControl.xaml
    /// </summary>
    public partial class PanasonicRTEXModifyStartupProgramSummaryControl : UserControl
    {
        internal class MyContext : Jalvador.SharedLibrary.NotifyPropertyChangedBase
        {
            private STARTUPProgramEditor _startupProgramParser;
            private PanasonicRTEXModifyStartupProgramSummaryControl _control;

            public PanasonicRTEXModifyStartupProgramSummaryControl Control
            {
                get
                {
                    if (_control == null)
                    {
                        // Built on first access and reused afterwards, so every caller gets the
                        // same control bound to this context.
                        _control = new PanasonicRTEXModifyStartupProgramSummaryControl(this);
                    }

                    return _control;
                }
            }

            private IEnumerable<STARTUPProgramEditor.ParamMetadata> _selectedParams;
            public IEnumerable<STARTUPProgramEditor.ParamMetadata> SelectedParams
            {
                get
                {
                    return _selectedParams;
                }

                set
                {
                    // Reference comparison: Initialize always assigns a new list, so each call
                    // raises a notification even if the contents are unchanged.
                    if (_selectedParams != value)
                    {
                        _selectedParams = value;
                        NotifyPropertyChanged("SelectedParams");
                    }
                }
            }

            public MyContext(STARTUPProgramEditor startupProgramParser)
            {
                _startupProgramParser = startupProgramParser;
            }

            internal void Initialize()
            {
                // Drive metadata without an attached Drive is skipped; the rest are processed in
                // ascending _axisIndex order, so the list runs axis by axis.
                var activeDrives = _startupProgramParser.DriveMetadatas.Where(dm => dm.Drive != null).OrderBy(dm => dm._axisIndex);

                var nl = new List<STARTUPProgramEditor.ParamMetadata>();

                foreach (STARTUPProgramEditor.DriveMetadata m in activeDrives)
                {
                    // initialize selected parameters
                    nl.AddRange(from pmi in m
                                let pm = pmi.Value
                                where pm.IsSelected
                                orderby pmi.Key
                                select pm);

                    // A placeholder entry named "Dummy" is appended after each drive's selected
                    // parameters, so every active drive contributes at least one item even when
                    // none of its parameters is selected.
                    nl.Add(new STARTUPProgramEditor.ParamMetadata(m, "Dummy", null));
                }

                SelectedParams = nl;
            }

            internal void CustomizeDrive(STARTUPProgramEditor.DriveMetadata driveMetadata)
            {
                _startupProgramParser.CustomizeDrive(driveMetadata);
            }
        }

        private MyContext _context;
        internal MyContext Context
        {
            get
            {
                return _context;
            }
        }

        private PanasonicRTEXModifyStartupProgramSummaryControl(MyContext context)
        {
            DataContext = _context = context;
            InitializeComponent();
        }

        private void CustomizeDrive_Click(object sender, RoutedEventArgs e)
        {
            var fe = sender as FrameworkElement;
            // The button's DataContext is expected to be a CollectionViewGroup whose Name is the
            // drive metadata; if any step of this chain is null or of another type, the click does
            // nothing.
            var cg = (fe == null) ? null : fe.DataContext as CollectionViewGroup;
            var driveMetadata = (cg == null) ? null : cg.Name as STARTUPProgramEditor.DriveMetadata;
            if (driveMetadata != null)
            {
                _context.CustomizeDrive(driveMetadata);
            }
        }
    }
}

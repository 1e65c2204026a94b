/*
 * Lets the user pick which drive parameters a STARTUP program stores, through a WPF control bound
 * to MyContext. Initialize builds one ParamRow per address. The addresses come from the first
 * drive type's definitions merged with those the drives hold. A row starts selected when any drive
 * already stores its parameter. The buttons run Select with a predicate that overwrites IsSelected
 * on every row. UpdateDriveMetadatas then copies the choice back to each drive's parameter, so
 * Initialize must run first.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace Jalvador.PlugIns.ModulePanasonicRTEX
{
    /// <summary>
    /// Interaction logic for PanasonicRTEXModifyStartupProgramSelectParamsControl.xaml
    /// </summary>
    public partial class PanasonicRTEXModifyStartupProgramSelectParamsControl : UserControl
    {
        /// <summary>
        /// One parameter of the drives shown: its value on those drives and whether it is stored in
        /// the STARTUP program.
        /// </summary>
        internal class ParamRow : Jalvador.SharedLibrary.NotifyPropertyChangedBase
        {
            private bool _isSelected;

            public uint Address { get; set; }
            /// <summary>
            /// Class is the second byte of the address and Index the low byte: address 0x0312 gives
            /// Class 3 and Index 0x12 (18).
            /// </summary>
            public uint Class { get { return (Address & 0xff00) >> 8; } }
            public uint Index { get { return Address & 0xff; } }
            public string Name { get; set; }
            public string Value { get; set; }
            public string DefaultValue { get; set; }
            /// <summary>The value differs from the default on every drive shown.</summary>
            public bool IsNonDefaultOnAll { get; set; }
            /// <summary>The value differs from the default on at least one drive shown.</summary>
            public bool IsNonDefaultOnSome { get; set; }

            public bool IsSelected
            {
                get { return _isSelected; }
                set
                {
                    // Notifying only on a real change keeps bulk Select calls from raising events
                    // for rows that did not change.
                    if (_isSelected != value)
                    {
                        _isSelected = value;
                        NotifyPropertyChanged("IsSelected");
                    }
                }
            }
        }

        /// <summary>
        /// View model of the parameter selection of one drive type (or of one drive when customizing).
        /// </summary>
        internal class MyContext : Jalvador.SharedLibrary.NotifyPropertyChangedBase
        {
            private STARTUPProgramEditor _startupProgramParser;
            private PanasonicRTEXModifyStartupProgramSelectParamsControl _control;
            /// <summary>
            /// Empty arrays rather than null let UpdateDriveMetadatas and the bindings run
            /// harmlessly before Initialize.
            /// </summary>
            private STARTUPProgramEditor.DriveMetadata[] _driveMetadatas = new STARTUPProgramEditor.DriveMetadata[0];
            private ParamRow[] _params = new ParamRow[0];
            private bool _storeAllNonDefault;

            public MyContext(STARTUPProgramEditor startupProgramParser)
            {
                _startupProgramParser = startupProgramParser;
            }

            public PanasonicRTEXModifyStartupProgramSelectParamsControl Control
            {
                get
                {
                    // The control is created on first access and reused. Its constructor is
                    // private, so this property is how the context gets its view.
                    if (_control == null)
                    {
                        _control = new PanasonicRTEXModifyStartupProgramSelectParamsControl(this);
                    }

                    return _control;
                }
            }

            public ParamRow[] Params
            {
                get { return _params; }
                private set
                {
                    _params = value;
                    NotifyPropertyChanged("Params");
                }
            }

            /// <summary>
            /// When set, every parameter with a non-default value is stored besides those selected.
            /// </summary>
            public bool StoreAllNonDefault
            {
                get { return _storeAllNonDefault; }
                set
                {
                    if (_storeAllNonDefault != value)
                    {
                        _storeAllNonDefault = value;
                        NotifyPropertyChanged("StoreAllNonDefault");
                    }
                }
            }

            /// <summary>
            /// Lists the parameters of the drives' type, and those the drives hold beyond them, in
            /// address order, selected where any of the drives stores it.
            /// </summary>
            internal void Initialize(params STARTUPProgramEditor.DriveMetadata[] driveMetadatas)
            {
                _driveMetadatas = driveMetadatas;
                // Each Initialize call clears the store-all option along with rebuilding the rows.
                StoreAllNonDefault = false;
                var definitions = new Dictionary<uint, ParamValue>();
                // Definitions come from the type of driveMetadatas[0] alone, so at least one drive
                // is required. A later definition with the same address replaces an earlier one.
                foreach (var pv in STARTUPProgramEditor.GetParamValues(driveMetadatas[0]._driveType))
                    definitions[pv._valueAddress] = pv;

                // Every address appears once, in ascending order, whether only the definitions
                // list it, only some drive holds it, or both.
                var addresses = definitions.Keys.Union(driveMetadatas.SelectMany(dm => dm.Select(kvp => kvp.Key))).Distinct().OrderBy(a => a);
                var rows = new List<ParamRow>();
                foreach (uint address in addresses)
                {
                    ParamValue definition;
                    // For an address only the drives hold, TryGetValue leaves definition null, and
                    // the name and default fall back to the drives' own metadata.
                    definitions.TryGetValue(address, out definition);
                    var pms = driveMetadatas.Where(dm => dm.HasValueForAddress(address)).Select(dm => dm[address]).ToArray();
                    var info = definition != null ? definition.Info : pms.Select(pm => pm.Info).FirstOrDefault(i => i != null);
                    string defaultValue = definition != null ? definition.DefaultValue : pms.Select(pm => pm.DefaultValue).FirstOrDefault(d => d != null);
                    // nonDefault has one entry per drive holding the address. With three drives,
                    // of which two hold it with non-default values, IsNonDefaultOnAll is false (2
                    // entries against 3 drives) while IsNonDefaultOnSome is true. Value lists the
                    // distinct values, so drives with 10, 10 and 20 show "10, 20".
                    var nonDefault = pms.Select(pm => IsNonDefault(pm.Value, defaultValue)).ToArray();
                    rows.Add(new ParamRow
                    {
                        Address = address,
                        Name = info != null ? info.name : null,
                        Value = string.Join(", ", pms.Select(pm => pm.Value).Distinct()),
                        DefaultValue = defaultValue,
                        IsNonDefaultOnAll = nonDefault.Length == driveMetadatas.Length && nonDefault.All(b => b),
                        IsNonDefaultOnSome = nonDefault.Any(b => b),
                        IsSelected = pms.Any(pm => pm.IsSelected)
                    });
                }
                Params = rows.ToArray();
            }

            private static bool IsNonDefault(string value, string defaultValue)
            {
                // Without a known default nothing counts as non-default. Values are compared as
                // strings, so only an exact text match counts as default.
                return defaultValue != null && value != defaultValue;
            }

            /// <summary>
            /// Writes the selection back to the drives' parameters.
            /// </summary>
            internal void UpdateDriveMetadatas()
            {
                foreach (var row in _params)
                {
                    foreach (var dm in _driveMetadatas)
                    {
                        // A drive that does not hold this address is left untouched.
                        if (!dm.HasValueForAddress(row.Address))
                            continue;
                        var pm = dm[row.Address];
                        // && binds tighter than ||. A drive stores the parameter when the row is
                        // selected, or when store-all is on and this drive's own value differs
                        // from the row default.
                        pm.IsSelected = row.IsSelected || _storeAllNonDefault && IsNonDefault(pm.Value, row.DefaultValue);
                    }
                }
            }

            internal void Select(System.Func<ParamRow, bool> predicate)
            {
                // Every row is overwritten, so earlier manual ticks are replaced, not combined.
                foreach (var row in _params)
                    row.IsSelected = predicate(row);
            }
        }

        private MyContext _context;

        private PanasonicRTEXModifyStartupProgramSelectParamsControl(MyContext context)
        {
            // DataContext is set before InitializeComponent so the XAML bindings resolve against
            // the context as they load.
            DataContext = _context = context;
            InitializeComponent();
        }

        private void SelectAll_Click(object sender, RoutedEventArgs e)
        {
            _context.Select(row => true);
        }

        private void SelectNone_Click(object sender, RoutedEventArgs e)
        {
            _context.Select(row => false);
        }

        private void SelectNonDefaultOnAll_Click(object sender, RoutedEventArgs e)
        {
            _context.Select(row => row.IsNonDefaultOnAll);
        }

        private void SelectNonDefaultOnSome_Click(object sender, RoutedEventArgs e)
        {
            _context.Select(row => row.IsNonDefaultOnSome);
        }
    }
}

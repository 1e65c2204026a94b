/*
 * Edits the startup program's Variables section, which sets VR values. The user types ranges of VR
 * numbers as text, and each change is parsed into the range list, with the result reported through
 * IDataErrorInfo for validation in the UI. When code is generated, the ranges are parsed again and
 * the values are read from the controller in a cancelable operation. Each range is written as a
 * comment followed by one line per variable. A single warning covers values the controller did not
 * return, and the user may cancel.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using Jalvador.CommunicationsLibrary;
using Jalvador.MotionPerfect.LocalResources;
using Jalvador.MotionPerfect.StartupProgram.Generators;
using Jalvador.SharedLibrary;

namespace Jalvador.MotionPerfect.StartupProgram
{
    /// <summary>
    /// Interaction logic for StartupProgram_VRPanel.xaml
    /// </summary>
    public partial class StartupProgram_VRPanel : UserControl, IStartupProgramModifier, IDataErrorInfo
    {
        const string SectionName = "Variables";

        /// <summary>
        /// Defaults to an empty string; OnRangeListChanged validates each new value and stores the
        /// message used by IDataErrorInfo.
        /// </summary>
        public static readonly DependencyProperty RangeListProperty = DependencyProperty.Register("RangeList", typeof(string), typeof(StartupProgram_VRPanel), new PropertyMetadata(String.Empty, OnRangeListChanged));

        /// <summary>
        /// Holds the IntRange entries of the section; IntRange.StringToRanges fills it from
        /// RangeList text, and GenerateCode walks it in order.
        /// </summary>
        private readonly VRDump _variables;
        private readonly StartupProgramStandardSectionProxy _proxy;
        private string _error = String.Empty;

        internal StartupProgram_VRPanel(Controller c, StartupProgramStandardSectionProxy proxy)
        {
            // Set before RangeList is assigned and InitializeComponent runs, so bindings created
            // during initialization see this panel.
            DataContext = this;
            _proxy = proxy;
            var content = _proxy.GetSectionContent(SectionName);
            this._variables = new VRDump(content, null);
            HasExistingCode = _variables.Any();
            // Assigning a non-empty string raises OnRangeListChanged, which parses the text back
            // into _variables.
            RangeList = IntRange.RangesToString(this._variables.OfType<IntRange>());
            InitializeComponent();
        }

        internal bool SetRangesFromString(String str)
        {
            return IntRange.StringToRanges(str, _variables);
        }

        #region IStartupProgramModifier Members
        public bool HasExistingCode { get; private set; }
        public bool CanGenerateCode
        {
            get
            {
                // The text box exists only after InitializeComponent; before then generation is
                // refused. On invalid text, focus moves to the box so the user can correct it.
                if (__TextBoxRangeList != null)
                {
                    if (SetRangesFromString(RangeList) == false)
                    {
                        __TextBoxRangeList.Focus();
                        return false;
                    }
                    return true;
                }
                return false;
            }
        }
        public void GenerateCode(Window uiParent, Controller c)
        {
            var existingContent = _proxy.GetSectionContent(SectionName);
            // The ranges are parsed again from the current text, so a value typed since the last
            // check is used.
            if (SetRangesFromString(RangeList) == false)
            {
                throw new OperationCanceledException();
            }

            // ReadVR fills one flat array with values in the order of the ranges; NaN marks a
            // value the controller did not provide.
            Double[] valuesVR = null;
            CancelableOperation.ExecuteInThread<SimpleCommunicationsContext>(
                delegate(SimpleCommunicationsContext oc)
                {
                    CancelableOperation.Progress.LogMessage(StringTable.StrReadingValues);
                    ParamBlockReader reader = new ParamBlockReader(c);
                    reader.ReadVR(_variables, out valuesVR, oc);
                }, new SimpleCommunicationsContext());

            bool anyMissing = false;

            List<String> finalVersion = new List<string>();

            // The flat index runs on across ranges: for ranges 10-12 and 20, indexes 0 to 2 hold
            // VR 10 to 12 and index 3 holds VR 20.
            int rangeIndex = 0; // how far did we get through the values returned by the controller?
            foreach (IntRange r in _variables)
            {
                DumpHelper.DumpRangeComment(r.Start, r.Count, finalVersion.Add);
                for (int i = 0; i < r.Count; i++)
                {
                    // are any of the values (still) empty?
                    if (anyMissing == false && Double.IsNaN(valuesVR[rangeIndex]))
                    {
                        // Only the first missing value prompts the user; declining cancels
                        // generation, and otherwise NaN values are dumped along with the rest
                        // without further prompts.
                        if (DumpHelper.WarnAboutMissingValues(Window.GetWindow(this)) == false)
                        {
                            throw new OperationCanceledException();
                        }
                        anyMissing = true;
                    }
                    VRDump.DumpVariable(finalVersion.Add, i + r.Start, valuesVR[rangeIndex]);
                    rangeIndex++;
                }
            }

            _proxy.SetSectionContent(SectionName, finalVersion);
        }
        public void RemoveCode()
        {
            // A null content list is passed to the proxy for the section instead of an empty one.
            _proxy.SetSectionContent(SectionName, null);
        }
        public Control UIPanel
        {
            get
            {
                return this;
            }
        }
        public string UITitle
        {
            get
            {
                return StringTable.StrVR;
            }
        }
        #endregion
        #region range validation
        private static void OnRangeListChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            StartupProgram_VRPanel p = d as StartupProgram_VRPanel;
            if (d != null)
            {
                string value = e.NewValue as String;

                // An empty or whitespace list is accepted here without parsing; CanGenerateCode
                // and GenerateCode still parse it.
                if (String.IsNullOrWhiteSpace(value) == false && p.SetRangesFromString(value) == false)
                {
                    p._error = StringTable.StrTheStringDoesNotRepresentAValidDataPleaseCheckTheFormat;
                }
                else
                {
                    p._error = String.Empty;
                }
            }
        }

        public string RangeList
        {
            get { return (string)GetValue(RangeListProperty); }
            set { SetValue(RangeListProperty, value); }
        }
        string IDataErrorInfo.Error
        {
            get
            {
                return _error;
            }
        }
        /// <summary>
        /// Only the RangeList column reports the stored message; all other columns report no error.
        /// </summary>
        string IDataErrorInfo.this[string sType]
        {
            get
            {
                if (String.CompareOrdinal(sType, "RangeList") == 0)
                {
                    return _error;
                }
                return String.Empty;
            }
        }
        #endregion
    }
}

/*
 * Edits the TABLE data section of a startup program in a WPF panel. The user types a list of
 * integer ranges, which is parsed into a TABLEDump collection. Code generation reads the table
 * values for those ranges from the controller in a cancelable operation and writes them as text
 * lines into the section through the proxy. The dependency property's change callback re-parses
 * the text on each edit and stores an error message, which IDataErrorInfo reports for RangeList.
 */
namespace Jalvador.MotionPerfect.StartupProgram
{
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Linq;
    using System.Windows;
    using System.Windows.Controls;

    using Jalvador.CommunicationsLibrary;
    using static Jalvador.CommunicationsLibrary.TOKENTABLE;
    using Jalvador.MotionPerfect.StartupProgram.Generators;
    using Jalvador.MotionPerfect.LocalResources;
    using Jalvador.SharedLibrary;
    using Jalvador.SharedLibrary.XSD;

    public partial class StartupProgram_TABLEPanel : UserControl, IStartupProgramModifier, IDataErrorInfo
    {
        public static readonly DependencyProperty RangeListProperty = DependencyProperty.Register(
            "RangeList",
            typeof(string),
            typeof(StartupProgram_TABLEPanel),
            new PropertyMetadata(string.Empty, OnRangeListChanged));

        const string SectionName = "TABLE DATA";

        /// <summary>
        /// Holds the parsed ranges; SetRangesFromString refills it from the text, so GenerateCode
        /// works on whatever the latest parse produced.
        /// </summary>
        TABLEDump _table;
        StartupProgramStandardSectionProxy _proxy;

        /// <summary>
        /// Set by OnRangeListChanged; empty when the current text parsed or is blank.
        /// </summary>
        string _error = string.Empty;

        #region Construction

        internal StartupProgram_TABLEPanel(Controller c, StartupProgramStandardSectionProxy proxy)
        {
            // Bindings in the XAML resolve against this control, so RangeList is bound through its
            // own dependency property.
            DataContext = this;

            _proxy = proxy;
            _table = new TABLEDump(_proxy.GetSectionContent(SectionName), null);
            HasExistingCode = _table.Any();

            // Assigning RangeList runs OnRangeListChanged when the text is non-empty, which parses
            // it into _table again and sets _error.
            RangeList = IntRange.RangesToString(_table.OfType<IntRange>());

            this.InitializeComponent();
        }

        /// <summary>
        /// Parses str into _table through IntRange.StringToRanges and passes back its success flag.
        /// </summary>
        internal bool SetRangesFromString(string str)
        {
            return IntRange.StringToRanges(str, _table);
        }

        #endregion

        #region IStartupProgramModifier interface

        public bool HasExistingCode { get; private set; }


        public bool CanGenerateCode
        {
            get
            {
                // Until InitializeComponent has created the text box, generation is refused.
                if (this.__TextBoxRangeList != null)
                {
                    // Make sure string parses
                    if (!SetRangesFromString(RangeList))
                    {
                        // Moves focus to the text box so the user can correct the text that failed
                        // to parse.
                        this.__TextBoxRangeList.Focus();
                        return false;
                    }
                    return true;
                }
                return false;
            }
        }

        public void GenerateCode(Window uiParent, Controller c)
        {
            _proxy.GetSectionContent(SectionName);

            // Make sure string parses
            if (!SetRangesFromString(RangeList))
            {
                // Aborts generation before anything is read or written to the section.
                throw new OperationCanceledException();
            }

            double[] valuesTABLE = null;
            // Fills one flat array with the values of every range in range order; the loop below
            // indexes it with a running offset.
            CancelableOperation.ExecuteInThread(
                delegate(SimpleCommunicationsContext oc)
                {
                    CancelableOperation.Progress.LogMessage(StringTable.StrReadingValues);
                    ParamBlockReader pbr = new ParamBlockReader(c);
                    pbr.ReadTable(_table, out valuesTABLE, oc);
                },
                new SimpleCommunicationsContext());


            bool bNullFound = false;
            List<string> textLinesTABLE = new List<string>();
            TokenNormal_t tk = c.TokenTable.FindToken<TokenNormal_t>(tt => tt._name == "TABLE");
            // The highest index allowed is one less than the TABLE token's maximum numeric, or 36
            // when the token table has no TABLE token.
            int nMaxTable = tk != null ? (int)tk._maxNumeric - 1 : 36;
            int rangeStartAddr = 0;
            int nMaxChars = c.StaticData.Programs.MaxCharsPerLine;

            // For ranges 0-4 and 10-11, the first range uses values[0..4], rangeStartAddr becomes
            // 5, and the second range uses values[5..6].
            foreach (IntRange range in _table)
            {
                // NaN values are checked only until the user accepts the first warning; declining
                // cancels the whole generation, and later missing values are dumped without
                // another prompt.
                if (!bNullFound)
                {
                    for (int i = 0; i < range.Count; i++)
                    {
                        if (double.IsNaN(valuesTABLE[rangeStartAddr + i]))
                        {
                            // Popup warning
                            if (!DumpHelper.WarnAboutMissingValues(Window.GetWindow(this)))
                                throw new OperationCanceledException();
                            bNullFound = true;
                            break;
                        }
                    }
                }

                TABLEDump.DumpTableValues(textLinesTABLE.Add, range.Start, valuesTABLE, rangeStartAddr, range.Count, nMaxChars, nMaxTable);
                rangeStartAddr += range.Count;
            }

            // Replaces the section's previous content with the newly generated lines.
            _proxy.SetSectionContent(SectionName, textLinesTABLE);
        }

        public void RemoveCode()
        {
            // Null content clears the section.
            _proxy.SetSectionContent(SectionName, null);
        }

        #endregion

        /// <summary>
        /// Runs on every change of RangeList, including the constructor's assignment; blank text
        /// clears the error without parsing.
        /// </summary>
        private static void OnRangeListChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            StartupProgram_TABLEPanel theControl = d as StartupProgram_TABLEPanel;
            if (d != null)
            {
                string str = e.NewValue as string;
                if (!string.IsNullOrWhiteSpace(str))
                {
                    // Make sure string parses at least
                    if (!theControl.SetRangesFromString(str))
                    {
                        theControl._error = StringTable.StrTheStringDoesNotRepresentAValidDataPleaseCheckTheFormat;
                        return;
                    }
                }
                theControl._error = string.Empty;
            }
        }

        #region Properties

        public string RangeList
        {
            get { return (string)GetValue(RangeListProperty); }
            set { SetValue(RangeListProperty, value); }
        }

        #endregion

        #region IStartupProgramModifier members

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
                return StringTable.StrTABLE;
            }
        }
        #endregion

        #region IDataErrorInfo Members

        string IDataErrorInfo.Error
        {
            get
            {
                return _error;
            }
        }

        /// <summary>
        /// Only the RangeList property reports an error, so WPF validation marks just the range
        /// text box.
        /// </summary>
        string IDataErrorInfo.this[string sType]
        {
            get
            {
                if (string.CompareOrdinal(sType, "RangeList") == 0)
                {
                    return _error;
                }

                return string.Empty;
            }
        }


        #endregion
    }
}

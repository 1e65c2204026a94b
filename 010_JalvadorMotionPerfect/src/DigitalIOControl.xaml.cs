/*
 * Hosts a digital input/output status tool. The nested tool object owns a DigitalIOContext,
 * refreshes it periodically, and keeps the window title in step with the controller's reported
 * input and output counts. Bank visibility and the description toggle are saved to and restored
 * from the tool's XML content. A static path turns a key/value section into the same XML shape and
 * stores it in a registry. Restoring reads the controller's I/O lines first, so that saved entries
 * can be matched against the context's banks. The control itself adds only a configuration dialog
 * and a button that flips description visibility.
 */
using Sid.Windows.Controls;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Xml.Linq;
using Jalvador.MotionPerfect.LocalResources;
using Jalvador.MotionPerfect.Properties;
using Jalvador.SharedLibrary;
using static Jalvador.CommunicationsLibrary.ICommunicationsContext;
using static Jalvador.MotionPerfect.MainWindow;
using static Jalvador.SharedLibrary.MPMessageBox;

namespace Jalvador.MotionPerfect
{
    /// <summary>
    /// Interaction logic for DigitalIOControl.xaml
    /// </summary>
    public partial class DigitalIOControl : UserControl, IToolControl
    {
        class MyTool : ToolWithPeriodicUpdate<DigitalIOControl>
        {
            public DigitalIOContext Context { get; private set; }
            internal MyTool(DigitalIOControl control)
                : base(control, _factory)
            {
                Context = new DigitalIOContext(Controller, AsyncHelper);
                SetTitle();
            }
            /// <summary>
            /// Removing the handler before adding it keeps a single subscription if wake-up runs
            /// more than once without a hibernate in between.
            /// </summary>
            protected override void OnWakeUp()
            {
                base.OnWakeUp();
                Controller.PropertyChanged -= OnControllerPropertyChanged;
                Controller.PropertyChanged += OnControllerPropertyChanged;
            }
            protected override void OnHibernate()
            {
                Controller.PropertyChanged -= OnControllerPropertyChanged;
                base.OnHibernate();

            }
            private void OnControllerPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
            {
                switch (e.PropertyName)
                {
                    case "RealIN":
                    case "RealIO":
                        SetTitle();
                        break;
                }
            }

            private void SetTitle()
            {
                IController con = Controller;
                // Counts below 16 are raised to 16, so with RealIN = 8 and RealIO = 32 the format
                // receives 0, 15, 8 and 31.
                int maxIN = Math.Max(con.RealIN, 16);
                int maxOUT = Math.Max(con.RealIO, 16);

                Title = string.Format(StringTable.TitleDigitalIOStatus, 0, maxIN - 1, 8, maxOUT - 1);
            }

            private void InitBanks()
            {
                try
                {
                    // Reads the controller's I/O lines on a worker through CancelableOperation,
                    // with 1000 passed as its limit; a failure is logged and not rethrown.
                    CancelableOperation.ExecuteInThread((oc) => Controller.UpdateIOLines(oc), new CommunicationsLibrary.SimpleCommunicationsContext(),
                        1000);
                }
                catch (Exception e)
                {
                    Logger.LogMessage(LogMessageType.Error, StringTable.StrDigitalIOLinesUpdateFailed + e.Message);
                }
            }

            /// <summary>
            /// Turns a key/value section into the tool's bank-visibility XML, or returns null for a
            /// null or empty dictionary; a non-empty dictionary with no matching key still yields
            /// an element with an empty visibility list.
            /// </summary>
            public static XElement PRJInfoToXML(Dictionary<string, string> secHiddenBanks)
            {
                if (secHiddenBanks != null && secHiddenBanks.Count > 0)
                {
                    XElement xeVisibilitySetting = new XElement(_keyVisibility);
                    foreach (var setting in secHiddenBanks)
                    {
                        // The pattern is not anchored, so a key only has to contain In_ or I/O_
                        // followed by digits; other keys are skipped.
                        var match = System.Text.RegularExpressions.Regex.Match(setting.Key, @"(?'type'In|I/O)_(?'index'\d+)", System.Text.RegularExpressions.RegexOptions.Compiled);
                        if (match.Success)
                        {
                            bool isBanksOutput = (match.Groups["type"].Value != "In");
                            int index;
                            if (Int32.TryParse(match.Groups["index"].Value, out index))
                            {
                                int bankIndex = index >> 3;

                                // Any value other than "0" gives false.
                                var hidden = setting.Value == "0";

                                // An input element is written for both kinds of key; I/O keys also
                                // add an output element for the same bank index.
                                xeVisibilitySetting.Add(new XElement(_keyBank, hidden, new XAttribute(_keyIndex, bankIndex), new XAttribute(_keyIsInput, true)));
                                if (isBanksOutput)
                                    xeVisibilitySetting.Add(new XElement(_keyBank, hidden, new XAttribute(_keyIndex, bankIndex), new XAttribute(_keyIsInput, false)));
                            }
                        }

                    }

                    return new XElement(_keyDigitalIOBanks, xeVisibilitySetting);
                }
                return null;
            }

            protected override bool ToXml(XElement xeContent)
            {
                // The result is true if either the base or this method added content.
                var contentChanged = base.ToXml(xeContent);

                // The flag is written only when false, matching the default of true used when it
                // is read back.
                if (!Context.IsDescriptionVisibilityEnabled)
                {
                    xeContent.Add(new XAttribute(_keyIsDescriptionVisibilityEnabled, Context.IsDescriptionVisibilityEnabled));
                    contentChanged = true;
                }


                // Selects visible virtual banks and hidden non-virtual banks; banks in any other
                // state are not stored.
                var hiddenbanks = Context.Banks == null ? null : Context.Banks.Where(
                    bank => bank.IsVisible == bank.IsVirtual // show no longer virtual banks, hide virtual banks
                    );

                if (hiddenbanks != null && hiddenbanks.Count() > 0)
                {
                    xeContent.Add(new XElement(_keyDigitalIOBanks,
                        new XElement(_keyVisibility,
                            from bank in hiddenbanks
                            select new XElement(_keyBank, bank.IsVisible, new XAttribute(_keyIndex, bank.Index), new XAttribute(_keyIsInput, bank.IsInput))
                            )
                        )
                        );
                    contentChanged = true;
                }

                return contentChanged;
            }
            protected override void FromXML(XElement xeToolContent)
            {
                base.FromXML(xeToolContent);
                // The refresh period comes from application settings, not from the saved XML.
                PeriodicUpdateRateMS = Jalvador.MotionPerfect.Properties.Settings.Default.DigitalIOStatusRefresh;

                // Any exception ends restoring silently, leaving entries already applied in place
                // and the remaining banks as they were.
                try
                {
                    // The controller's lines are read first so that Context.Banks can be matched
                    // against the saved entries by index and direction.
                    InitBanks();
                    Context.IsDescriptionVisibilityEnabled = xeToolContent.GetAttributeValueOrDefault(_keyIsDescriptionVisibilityEnabled, true);
                    {
                        var xeDIO = xeToolContent.Element(_keyDigitalIOBanks);

                        if (xeDIO != null)
                        {
                            var xeVisibility = xeDIO.Element(_keyVisibility);
                            var xelines = xeVisibility == null ? null : xeVisibility.Elements(_keyBank);
                            if (xelines != null && xelines.Count() > 0)
                            {
                                foreach (var xeline in xelines)
                                {
                                    // A missing Index gives -1 and the entry is skipped; a missing
                                    // IsInput counts as an output bank, and an entry with no
                                    // matching bank is ignored.
                                    var index = xeline.GetAttributeValueOrDefault(_keyIndex, -1);
                                    if (index >= 0)
                                    {
                                        var isInput = xeline.GetAttributeValueOrDefault<bool?>(_keyIsInput, null) == true;
                                        var bank = Context.Banks.FirstOrDefault(b => b.Index == index && isInput == b.IsInput);
                                        if (bank != null)
                                            bank.IsVisible = xeline.GetValueOrDefault(bank.IsVisible);
                                    }
                                }
                            }

                            {
                                var xe = xeDIO.Element(_keyDescriptions);
                                var xedescriptions = xe == null ? null : xe.Elements(_keyLine);
                                // Descriptions are applied only if the user answers Yes; the
                                // dialog defaults to No.
                                if (xedescriptions != null && xedescriptions.Count() > 0 &&
                                  Show(MPMessageBox.Outlook.Question, System.Windows.Window.GetWindow(_control), StringTable.StrDigitalIOTool,
                                       StringTable.StrDigitalIOLinesDescriptionsFound___, TaskDialogButton.YesNo, TaskDialogResult.No) == TaskDialogResult.Yes
                                 )
                                {
                                    foreach (var xeline in xedescriptions)
                                    {
                                        var index = xeline.GetAttributeValueOrDefault(_keyIndex, -1);
                                        if (index >= 0)
                                        {
                                            var isInput = xeline.GetAttributeValueOrDefault<bool?>(_keyIsInput, null) == true;
                                            int bank_index = index >> 3;
                                            var bank = Context.Banks.FirstOrDefault(b => b.Index == bank_index && isInput == b.IsInput);
                                            if (bank != null)
                                            {
                                                var iol = bank.Lines[index - (bank_index << 3)];
                                                iol.IOLine.FriendlyName = xeline.GetValueOrDefault<string>(null);
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
                catch
                {

                }
            }
            /// <summary>
            /// Each periodic or forced update is passed straight to the context.
            /// </summary>
            public override void AsyncUpdate(bool fullUpdate)
            {
                Context.AsyncUpdate(fullUpdate);
            }

            const string _keyIsDescriptionVisibilityEnabled = "IsDescriptionVisibilityEnabled";
            const string _keyDigitalIOBanks = "DigitalIOBanks";
            const string _keyCount = "Count";
            const string _keyVisibility = "Visibility";
            const string _keyBank = "Bank";
            const string _keyIsInput = "IsInput";
            const string _keyDescriptions = "Descriptions";
            const string _keyLine = "Line";
            const string _keyIndex = "Index";

        }

        public static ToolFactory<DigitalIOControl> Factory { get => _factory; }

        /// <summary>
        /// Static initializers run in textual order, so this must stay above _factory, which
        /// receives it as the default position.
        /// </summary>
        static ToolPositionSettings _defaultPosition = new ToolPositionSettings(SizeToContent.Manual) { fwidth = 460, fheight = 260 };

        static ToolFactory<DigitalIOControl> _factory = new ToolFactory<DigitalIOControl>(_defaultPosition);
        private MyTool _tool;
        public ITool Tool { get => _tool; }
        public System.Windows.IInputElement DefaultFocusedElement { get => null; }

        public DigitalIOControl()
        {
            _tool = new MyTool(this);
            InitializeComponent();
        }

        private void btnConfig_Click(object sender, RoutedEventArgs e)
        {
            bool? r = new DigitalIOConfigWindow(_tool.Context) { Owner = Window.GetWindow(this) }.ShowDialog();
            if (r == true)
            {
                _tool.AsyncUpdate(true); // banks may have become visible or hidden - force redisplaying
            }
        }

        private void ShowDescriptionButton_Click(object sender, RoutedEventArgs e)
        {
            _tool.Context.IsDescriptionVisibilityEnabled = !_tool.Context.IsDescriptionVisibilityEnabled;
        }

        /// <summary>
        /// Stores the converted section under a newly created tool name, wrapped as tool content;
        /// nothing is written when the conversion returns null.
        /// </summary>
        public static void PRJInfoToXML(XmlRegistry registry, Dictionary<string, string> secHiddenBanks)
        {
            XElement xeToolContent = MyTool.PRJInfoToXML(secHiddenBanks);
            if (xeToolContent != null)
            {
                string toolName = _factory.CreateToolName();
                XElement xe = Tool<DigitalIOControl>.CreateToolContent(toolName);
                xe.Add(xeToolContent);
                registry.SetXmlContent(toolName, xe);
            }
        }

    }
}

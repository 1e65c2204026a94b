namespace Jalvador.MotionPerfect
{
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Diagnostics.CodeAnalysis;
    using System.Linq;
    using System.Windows;
    using System.Windows.Controls;
    using System.Xml.Linq;

    using Jalvador.CommunicationsLibrary;
    using Jalvador.MotionPerfect.LocalResources;
    using Jalvador.MotionPerfect.Properties;
    using Jalvador.SharedLibrary;
    
    using PropertySettings = Jalvador.MotionPerfect.Properties.Settings;

    /// <summary>
    /// Interaction logic for IOControl.xaml
    /// </summary>
    [SuppressMessage("StyleCop.CSharp.LayoutRules", "SA1501:StatementMustNotBeOnSingleLine", Justification = "Generated initialiser")]
    [SuppressMessage("StyleCop.CSharp.MaintainabilityRules", "SA1406:DebugMustNotContainEmptyDirectives", Justification = "Generated boilerplate")]
    [SuppressMessage("StyleCop.CSharp.LayoutRules", "SA1507:CodeMustNotContainMultipleBlankLinesAtStartOfFile", Justification = "Generated boilerplate")]
    public partial class AnalogueIOControl : UserControl, IToolControl
    {
        #region IToolControl Members
        private static ToolPositionSettings _defaultPosition = new ToolPositionSettings(System.Windows.SizeToContent.Manual) { fwidth = 300, fheight = 200 };
        private static ToolFactory<AnalogueIOControl> _factory
                       = new ToolFactory<AnalogueIOControl>(_defaultPosition);

        /// <summary>
        /// Gets the factory to declare to MotionPerfectToolSet::Startup().
        /// </summary>
        /// <value>The factory.</value>
        public static ToolFactory<AnalogueIOControl> Factory
        {
            get { return _factory;}
        }

        /// <summary>
        /// Gets the tool object.
        /// </summary>
        public ITool Tool
        {
            get { return _tool; }
        }

        readonly MyTool _tool;

        /// <summary>
        /// Gets our default preferred focused element - none, in this case.
        /// </summary>
        public IInputElement DefaultFocusedElement
        {
            get { return null; }
        }
        #endregion

        /// <summary>
        /// Initializes a new instance of the AnalogueIOControl class.
        /// </summary>
        public AnalogueIOControl()
        {
            // The tool is created before InitializeComponent so that handlers wired in the XAML,
            // such as the description button, never see a null _tool.
            _tool = new MyTool(this);
            InitializeComponent();
        }

        private void ShowDescriptionButton_Click(object sender, RoutedEventArgs e)
        {
            // The click toggles the setting on the shared context, so the new state is also what
            // ToXml saves.
            _tool.Context.IsDescriptionVisibilityEnabled = !_tool.Context.IsDescriptionVisibilityEnabled;
        }

        /// <summary>
        /// Gui logic, but because of the xml encode/descode, it needs to be accessed
        /// are more often at the tool level.
        /// </summary>
        class MyTool : ToolWithPeriodicUpdate<AnalogueIOControl>
        {
            private const string _keyIsDescriptionVisibilityEnabled = "IsDescriptionVisibilityEnabled";
            private const string _keyShowAllLines = "ShowAllLines";
            private const string _keyHiddenLines = "HiddenLines";
            private const string _keyInput = "Input";
            private const string _keyOutput = "Output";

            /// <summary>
            /// Initializes a new instance of the AnalogueIOControl::MyTool class.
            /// </summary>
            /// <param name="control">The associated control.</param>
            internal MyTool(AnalogueIOControl control) : base(control, AnalogueIOControl._factory)
            {
                SetTitle();
                // SetTitle runs before Context is assigned and reads only Controller, so it must
                // not come to depend on Context.
                Context = new AnalogIOContext(this.Controller, this.AsyncHelper); 
            }

            private void SetTitle()
            {
                var controller = Controller;
                Title = string.Format(StringTable.TitleAnalogueIOStatus___, controller.RealAIN, controller.RealAOUT);
            }
            /// <summary>
            /// Gets the bound view model.
            /// </summary>
            public AnalogIOContext Context { get; private set; }

            /// <summary>
            /// Wake up the control.
            /// </summary>
            protected override void OnWakeUp()
            {
                base.OnWakeUp();
                // Possibility of double subscription.  This has to be added or removed based on wakup/hibernate calls.
                Controller.PropertyChanged -= new System.ComponentModel.PropertyChangedEventHandler(OnControllerPropertyChanged);
                Controller.PropertyChanged += new System.ComponentModel.PropertyChangedEventHandler(OnControllerPropertyChanged);
            }

            /// <summary>
            /// Hibernate the control.
            /// </summary>
            protected override void OnHibernate()
            {
                // Detaching before base.OnHibernate stops title updates from reaching a
                // hibernating tool.
                Controller.PropertyChanged -= new System.ComponentModel.PropertyChangedEventHandler(OnControllerPropertyChanged);
                base.OnHibernate();
            }

            private void OnControllerPropertyChanged(object sender, PropertyChangedEventArgs e)
            {
                switch (e.PropertyName)
                {
                    // The title shows the counts of analogue inputs and outputs, so it is rebuilt
                    // only when one of those counts changes.
                    case "RealAIN":
                    case "RealAOUT":
                        SetTitle();
                        break;
                }
            }

            /// <summary>
            /// Serialise our state to XML.
            /// </summary>
            /// <param name="xeContent">The base XElement we're to append to.</param>
            /// <returns>True if anything was encoded in XML.</returns>
            protected override bool ToXml(XElement xeContent)
            {
                bool needXml = base.ToXml(xeContent);
                var context = Context;
                // Only non-default settings are written; a missing attribute reads back as false
                // in FromXML, so false values need no storage.
                if (context.ShowAllLines)
                {
                    xeContent.SetAttributeValue(_keyShowAllLines, Context.ShowAllLines);
                    needXml = true;
                }
                if (context.IsDescriptionVisibilityEnabled)
                {
                    xeContent.Add(new XAttribute(_keyIsDescriptionVisibilityEnabled, Context.IsDescriptionVisibilityEnabled));
                    needXml = true;
                }
                if (context.HiddenInputs.Count > 0 || context.HiddenOutputs.Count > 0)
                {
                    // Hidden lines are stored as child elements, for example
                    // <HiddenLines><Input>2</Input><Output>0</Output></HiddenLines>.
                    xeContent.Add(new XElement(_keyHiddenLines,
                                new[]
                                                          {
                                                              from index in Context.HiddenInputs
                                                              select new XElement(_keyInput, index),
                                                              from index in Context.HiddenOutputs
                                                              select new XElement(_keyOutput, index)
                                                          }));
                    needXml = true;
                }
                return needXml;
            }

            /// <summary>
            /// Initializes the control from XML.
            /// </summary>
            /// <param name="xeToolContent">The xml element for the tool.</param>
            protected override void FromXML(XElement xeToolContent)
            {
                base.FromXML(xeToolContent);
                // We need to fetch our actual AIN / AOUTs -before- we load anything from XML,
                // because we need to remove any lines that no longer appear.
                InitLines();
                PeriodicUpdateRateMS = PropertySettings.Default.AnalogueInputRefresh;
                this.Context.ShowAllLines = xeToolContent.GetAttributeValueOrDefault(_keyShowAllLines, false);
                this.Context.IsDescriptionVisibilityEnabled = xeToolContent.GetAttributeValueOrDefault(_keyIsDescriptionVisibilityEnabled, false);

                var xeHidden = xeToolContent.Element(_keyHiddenLines);
                // When the element is absent, the current hidden sets are kept rather than
                // cleared.
                if (xeHidden != null)
                {
                    Context.HiddenInputs.Clear();
                    // An entry that cannot be read as an int becomes -1; Distinct drops repeated
                    // indexes, so a line that is listed twice is added only once.
                    var hiddens = from xeInput in xeHidden.Elements(_keyInput)
                                  select xeInput.GetValueOrDefault(-1);
                    foreach (int index in hiddens.Distinct())
                    {
                        Context.HiddenInputs.Add(index);
                    }
                    Context.HiddenOutputs.Clear();
                    hiddens = from xeOutput in xeHidden.Elements(_keyOutput)
                              select xeOutput.GetValueOrDefault(-1);
                    foreach (int index in hiddens.Distinct())
                    {
                        Context.HiddenOutputs.Add(index);
                    }
                    // This is called after both sets are filled, so the line visibility is
                    // computed from the complete hidden state.
                    Context.UpdateHiddenLines();
                }
            }

            /// <summary>
            /// Handle the refresh timer.
            /// </summary>
            /// <param name="fullUpdate">If set to <c>true</c> [full update].</param>
            public override void AsyncUpdate(bool fullUpdate)
            {
                Context.AsyncUpdate(fullUpdate);
            }

            private void InitLines()
            {
                try
                {
                    // The fetch runs on a worker thread with 1000 as its limit; a failure is
                    // logged and loading continues with whatever lines the controller already
                    // holds.
                    CancelableOperation.ExecuteInThread<SimpleCommunicationsContext>(UpdateIOLines, new SimpleCommunicationsContext(), 1000);
                }
                catch (Exception ex)
                {
                    Logger.LogMessage(LogMessageType.Error, StringTable.StrAnalogueIOLinesUpdateFailed + ex.Message);
                }
            }

            private void UpdateIOLines(SimpleCommunicationsContext oc)
            {
                Controller.UpdateIOLines(oc);
            }
        }
    }
}

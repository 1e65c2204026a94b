/*
 * Shows a sample program in the editor so a color scheme can be previewed. LoadDemoCode creates a
 * DemoProgram, loads its code with the markers stripped, wraps the highlighting definition so its
 * colors can be changed, adds the demo's keyword rules and applies any brushes from the
 * customization. Last, SetDisplayElements scans the raw text with the markers still in place and
 * uses them to add breakpoints, modified-line colouring, the current step line and an error
 * annotation at the matching lines. The constructor swaps in a colorizer that reads the same edit
 * accumulator the modified-line markers fill.
 */
using System;
using System.Linq;
using Jalvador.CommunicationsLibrary;
using Jalvador.MotionPerfect;
using Jalvador.MotionPerfect.Editor;
using Jalvador.MotionPerfect.LocalResources;
using ICSharpCode.AvalonEdit.Document;
using ICSharpCode.AvalonEdit.Highlighting;
using ICSharpCode.AvalonEdit.Rendering;
using Jalvador.SharedLibrary;
using System.Windows.Media;
using System.Windows.Threading;
using System.Text.RegularExpressions;



namespace Jalvador.MotionPerfect
{
    internal class ProgramEditorPreview : ProgramEditor
    {
        /// <summary>
        /// Holds the line numbers flagged as changed; _colorizer reads it to paint those lines with
        /// the unapplied-changes background.
        /// </summary>
        private EditAccumulator _editAccumulator;
        private EditedLineColorizer _colorizer;

        public ProgramEditorPreview()
        {
            _editAccumulator = new EditAccumulator();
            _colorizer = new EditedLineColorizer(_editAccumulator);
            // Replaces the first existing line transformer rather than adding one, so the base
            // editor must already have installed at least one transformer.
            TextArea.TextView.LineTransformers[0] = _colorizer;
        }

        //NOTE: Displays special tags used in demo program.
        private void SetDisplayElements(string programRawText)
        {
            // Raw and stripped text share the same line breaks because no tag contains a newline,
            // so the zero-based index here is the zero-based line of the loaded document.
            var programLines = programRawText.Split('\n');

            for (int _lineNo = 0; _lineNo < programLines.Length; _lineNo++)
            {
                Match _matches = DemoProgram.SpecialTags.Match(programLines[_lineNo]);

                // A line may carry several tags; NextMatch handles each in turn.
                while (_matches.Success)
                {
                    switch (_matches.Value)
                    {
                        case "{breakpoint}":
                            //NOTE: Display breakpoint line.
                            Program.Breakpoints.Add(new Breakpoint(Program, _lineNo, true));
                            break;
                        case "{modified}":
                            //NOTE: Display modified line.
                            _editAccumulator.Add(EditAccumulator.EditType.Change, _lineNo);
                            
                            //NOTE: Force line to update colors.
                            TextArea.TextView.Redraw(Document.GetLineByNumber(_lineNo + 1), DispatcherPriority.Render);
                            break;
                        case "{currentline}":
                            //NOTE: Display current step/run line.
                            SetStepRunCurrentLine(_lineNo);
                            break;
                        case "{error}":
                            //NOTE: Display line with error.
                            SetCompilerError(new ProgramError(_lineNo, StringTable.StrCompileError, 22));
                            // The error is registered for the line and then annotated with
                            // _programErrorTip, positioned automatically and hidden rather than
                            // removed when dismissed.
                            Annotations.AddAnnotation(_lineNo, 0, _programErrorTip, AnnotationLayer.AnnotationBehaviour.HideButDontRemove | AnnotationLayer.AnnotationBehaviour.AutoYPosition | AnnotationLayer.AnnotationBehaviour.AutoXPosition);
                            break;
                    }

                    _matches = _matches.NextMatch();
                }
            }
        }

        /// <summary>
        /// Loads demo code.
        /// </summary>
        /// <param name="programType">Program type (i.e. BASIC or MCode).</param>
        public void LoadDemoCode(CommunicationsLibrary.ProgramType_t programType
            , EditorColorSchemeCustomization colorSchemeCustomization)
        {
            // Content is loaded before the highlighting is wrapped and the markers are applied,
            // because SetDisplayElements addresses lines of the document loaded here.
            var program = new DemoProgram(programType);

            LoadContent(program);

            //NOTE: Changes the current syntax highlighting schema to be customizable.
            //      This is require to let the editor preview to use the given schema.
            this.SyntaxHighlighting = new CustomizeableHighlightingDefinition(SyntaxHighlighting);

            //NOTE: Adds own rules to the active syntax highlighting schema.
            program.AddOwnRules(SyntaxHighlighting);

            #region" Apply ColorSchemeCustomization "
            // A null customization keeps the editor's default brushes and highlighting colors, but
            // markers are still applied; each lookup below is independent and a missing brush
            // leaves that setting unchanged.
            if (colorSchemeCustomization != null)
            {
                CustomizableHighlightingBrush _brush;

                //NOTE: Apply common color scheme.
                _brush = colorSchemeCustomization.GetBrush(EditorColorScheme.s_GroupID_Common
                                                            , EditorColorScheme.s_ColorID_Text);
                if (_brush != null) Foreground = _brush.Brush;

                _brush = colorSchemeCustomization.GetBrush(EditorColorScheme.s_GroupID_Common
                                                            , EditorColorScheme.s_ColorID_Background);
                if (_brush != null) Background = _brush.Brush;

                _brush = colorSchemeCustomization.GetBrush(EditorColorScheme.s_GroupID_Common
                                                            , EditorColorScheme.s_ColorID_Breakpoint);
                if (_brush != null)
                {
                    // A fresh HighlightingColor is created for each decorator slot and only its
                    // background is set.
                    _lineDecorator.BrushLineBreakpoint = new HighlightingColor();
                    _lineDecorator.BrushLineBreakpoint.Background = _brush;
                }

                _brush = colorSchemeCustomization.GetBrush(EditorColorScheme.s_GroupID_Common
                                                            , EditorColorScheme.s_ColorID_DebugStep);
                if (_brush != null)
                {
                    _lineDecorator.BrushLineDebugStep = new HighlightingColor();
                    _lineDecorator.BrushLineDebugStep.Background = _brush;
                }

                _brush = colorSchemeCustomization.GetBrush(EditorColorScheme.s_GroupID_Common
                                                            , EditorColorScheme.s_ColorID_CompileErrorLine);
                if (_brush != null)
                {
                    _lineDecorator.BrushLineCompileError = new HighlightingColor();
                    _lineDecorator.BrushLineCompileError.Background = _brush;
                }

                _brush = colorSchemeCustomization.GetBrush(EditorColorScheme.s_GroupID_Common
                                                            , EditorColorScheme.s_ColorID_RuntimeErrorLine);
                if (_brush != null)
                {
                    LineBackgroundDecorator.BrushLineRuntimeError = new HighlightingColor();
                    LineBackgroundDecorator.BrushLineRuntimeError.Background = _brush;
                }

                _brush = colorSchemeCustomization.GetBrush(EditorColorScheme.s_GroupID_Common
                                                            , EditorColorScheme.s_ColorID_UnappliedChanges);
                if (_brush != null)
                {
                    // This background is the one painted on lines marked {modified} through the
                    // accumulator.
                    _colorizer.ColorTextBackground = new HighlightingColor();
                    _colorizer.ColorTextBackground.Background = _brush;
                }

                var _groupIDs = colorSchemeCustomization.Groups.Keys;

                #region" ProgramContextID, SyntaxID-based groups "
                // The group keyed by the editor context's InternalID holds the syntax colors; each
                // brush's Owner.Name is looked up as a named color in the wrapped definition, and
                // names with no match are skipped.
                if (_groupIDs.Contains(_context.InternalID))
                {
                    HighlightingColor _highlightingColor;

                    EditorColorSchemeCustomization.BrushSet _group;
                    _group = colorSchemeCustomization.Groups[_context.InternalID];

                    foreach (var _customizableBrush in _group.Colors.Values)
                    {
                        _highlightingColor = SyntaxHighlighting.GetNamedColor(_customizableBrush.Owner.Name);
                        if (_highlightingColor != null)
                        {
                            // Only Foreground and Background components are applied; any other
                            // component value is ignored.
                            switch(_customizableBrush.Component)
                            {
                                case CustomizableHighlightingBrush.HCComponent.Foreground:
                                    _highlightingColor.Foreground = _customizableBrush;
                                    break;
                                case CustomizableHighlightingBrush.HCComponent.Background:
                                    _highlightingColor.Background = _customizableBrush;
                                    break;
                            }
                        }
                    }
                }
                #endregion

            }
            #endregion

            // Uses RawCode because the loaded text has the markers removed.
            SetDisplayElements(program.RawCode);
        }

        /// <summary>
        /// Repaints the whole view, e.g. after brushes have been changed from outside.
        /// </summary>
        internal void Redraw()
        {
            TextArea.TextView.Redraw();
        }



        #region" Generics "
        /// <summary>
        /// A Program whose code comes from an embedded sample resource; SaveSourceCode discards
        /// whatever it is given.
        /// </summary>
        private class DemoProgram : Program
        {
            string _programCode;
            string _rawProgramCode;

            public DemoProgram(CommunicationsLibrary.ProgramType_t programType)
                : base(new Project(),
                    NativeProjectItemFactory._cidBAS as NativeProjectItemFactory.NativeItemDescription,
                    "DEMO")
            {
                // Only the basic type loads code; for any other Type both code strings stay null.
                switch (Type)
                {
                    case CommunicationsLibrary.ProgramType_t.basic:
                        var _uri = new Uri("/MotionPerfectV3;component/ApplicationSettings/SampleProgram.bas", UriKind.RelativeOrAbsolute);
                        using (System.IO.Stream _stream = System.Windows.Application.GetResourceStream(_uri).Stream)
                        using (var _streamReader = new System.IO.StreamReader(_stream))
                        {
                            _rawProgramCode = _streamReader.ReadToEnd();
                            // Example: a raw line "PRINT 1 {breakpoint}" is loaded as "PRINT 1 ",
                            // while the raw copy keeps the tag so a breakpoint can be placed on
                            // that same line index.
                            _programCode = SpecialTags.Replace(_rawProgramCode, string.Empty);
                        }
                        break;
                }
            }

            /// <summary>
            /// An atomic alternation of the four literal tags; IgnoreCase lets differently cased
            /// tags match and be stripped, and ExplicitCapture creates no capture groups.
            /// </summary>
            public static readonly Regex SpecialTags = new Regex(@"(?>\{breakpoint\}|\{modified\}|\{currentline\}|\{error\})"
                                            , RegexOptions.ExplicitCapture | RegexOptions.IgnoreCase | RegexOptions.CultureInvariant);
            public string ProgramCode { get { return _programCode; } }
            public string RawCode { get { return _rawProgramCode; } }



            /// <summary>
            /// The editor's load path receives the marker-free text.
            /// </summary>
            public override string LoadSourceCode()
            {
                return _programCode;
            }

            public override void SaveSourceCode(string code)
            {
            }

            /// <summary>
            /// Appends four whole-word rules to the main rule set, e.g. "TO" matches in "FOR I = 1
            /// TO 5" but not inside "TOTAL"; when a named color is absent from the definition, a
            /// blank HighlightingColor is used, so the rule still exists but draws nothing
            /// different.
            /// </summary>
            public void AddOwnRules(IHighlightingDefinition highlighting)
            {
                switch (Type)
                {
                    case CommunicationsLibrary.ProgramType_t.basic:
                        //NOTE: ControllerCommands
                        var _hrControllerCommands = new HighlightingRule();
                        _hrControllerCommands.Regex = new Regex(@"\b(?>FOR|TO|NEXT|GOTO|PRINT|VR)\b"
                                                                , RegexOptions.ExplicitCapture | RegexOptions.IgnoreCase | RegexOptions.CultureInvariant);
                        _hrControllerCommands.Color = highlighting.GetNamedColor("ControllerCommands") ?? new HighlightingColor();
                        highlighting.MainRuleSet.Rules.Add(_hrControllerCommands);

                        var _hrControllerVariables = new HighlightingRule();
                        _hrControllerVariables.Regex = new Regex(@"\b(?>WDOG|VP_SPEED|VFF_GAIN)\b"
                                                                , RegexOptions.ExplicitCapture | RegexOptions.IgnoreCase | RegexOptions.CultureInvariant);
                        _hrControllerVariables.Color = highlighting.GetNamedColor("ControllerVariables") ?? new HighlightingColor();
                        highlighting.MainRuleSet.Rules.Add(_hrControllerVariables);

                        var _hrControllerConstants = new HighlightingRule();
                        _hrControllerConstants.Regex = new Regex(@"\b(?>PLC_AR)\b"
                                                                , RegexOptions.ExplicitCapture | RegexOptions.IgnoreCase | RegexOptions.CultureInvariant);
                        _hrControllerConstants.Color = highlighting.GetNamedColor("ControllerConstants") ?? new HighlightingColor();
                        highlighting.MainRuleSet.Rules.Add(_hrControllerConstants);

                        var _hrLabel = new HighlightingRule();
                        _hrLabel.Regex = new Regex(@"\b(?>__loop)\b"
                                                    , RegexOptions.ExplicitCapture | RegexOptions.IgnoreCase | RegexOptions.CultureInvariant);
                        _hrLabel.Color = highlighting.GetNamedColor("Label") ?? new HighlightingColor();
                        highlighting.MainRuleSet.Rules.Add(_hrLabel);
                        break;
                }
            }
        }
        #endregion
    }
}

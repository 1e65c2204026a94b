/*
 * Extends AvalonEdit syntax highlighting for program text and backs the balloon shown for
 * out-of-range characters. HighlightDefinitionWithLabels wraps a source definition and forwards
 * names, named rule sets and colors to it. It serves its own main rule set, obtained through
 * ShallowCopy, and extra rules are added to that set. It finds the Label and Comment rules there,
 * and UpdateLabelRule keeps one label-usage rule in step with the label list.
 * HighlightDefinition_MC_CONFIG adds command and variable rules built from controller token lists,
 * caches them on the controller and rebuilds them when the cached rule's Id differs from the
 * controller ID.
 */
using System;
using System.Collections.Generic;
using ICSharpCode.AvalonEdit.Highlighting;
using static Jalvador.CommunicationsLibrary.TOKENTABLE;
using Jalvador.MotionPerfect.Editor.BASIC;
using ICSharpCode.AvalonEdit.Rendering;
using Jalvador.MotionPerfect.LocalResources;

namespace Jalvador.MotionPerfect.Editor
{
	/// <summary>
	/// Interaction logic for CharOutOfRangeMessage.xaml
	/// </summary>
	public partial class CharOutOfRangeMessage : System.Windows.Controls.ContentControl, IAnnotationRuntimePosition
	{
		public CharOutOfRangeMessage()
		{
			InitializeComponent();
		}

		///<summary>Поддержка дополнения сообщения об ошибке в правом столбце</summary>
		public void LineAlignmentNotification(System.Windows.HorizontalAlignment halign, System.Windows.VerticalAlignment valign)
		{
			// Right alignment points from a left corner and any other horizontal alignment points
			// from a right corner. Only Top vertical alignment picks a top corner, so Center,
			// Stretch and Bottom all point from the bottom.
			if (System.Windows.HorizontalAlignment.Right == halign)
				this.__Balloon.PointerPosition = System.Windows.VerticalAlignment.Top != valign ? Jalvador.SharedLibrary.BalloonDecorator.BalloonPointerPosition.Bottom_LeftCorner : Jalvador.SharedLibrary.BalloonDecorator.BalloonPointerPosition.Top_LeftCorner;
			else
				this.__Balloon.PointerPosition = System.Windows.VerticalAlignment.Top != valign ? Jalvador.SharedLibrary.BalloonDecorator.BalloonPointerPosition.Bottom_RightCorner : Jalvador.SharedLibrary.BalloonDecorator.BalloonPointerPosition.Top_RightCorner;
		}
	}

	//////////////////////////////
	/// <summary>
	/// Поддержка дополнительных правил для подсветки текста
	/// </summary>
	class HighlightDefinitionWithLabels : IHighlightingDefinition
	{
        private ICSharpCode.AvalonEdit.Highlighting.IHighlightingDefinition _source;
        /// <summary>
        /// The usage rule is created once and only its Regex is replaced later. RuleLabelIsActive
        /// records whether that rule is in _mainRuleSet.Rules, so it is added once and removed
        /// once.
        /// </summary>
        private HighlightingRule RuleLabelUsage;
        private bool RuleLabelIsActive;
		private ProgramCodeLabels _labels;
		private HighlightingRuleSet _mainRuleSet;

		public HighlightDefinitionWithLabels(IHighlightingDefinition source, ProgramCodeLabels labels, params HighlightingRule[] extra)
		{
			if (null == source)
				throw new NullReferenceException("source");

			this._source = source;
			this._labels = labels;

			this.RuleLabelUsage = new HighlightingRule();

			_mainRuleSet = HighlightingRuleSet_Extensions.ShallowCopy(source.MainRuleSet);

			// Matches color names case-insensitively; the usage rule borrows the Label rule's
			// color so label references look like declarations. The scan stops as soon as both
			// rules are found.
			foreach (var rule in _mainRuleSet.Rules)
			{
				if (0 == string.Compare(rule.Color.Name, "Label", true))
				{
					RuleLabelDeclaration = rule;
                    RuleLabelUsage.Color = rule.Color;
				}
				else if (0 == string.Compare(rule.Color.Name,  "Comment", true))
					RuleComment = rule;
				
				if (null != RuleLabelDeclaration && null != RuleComment)
					break;
			}
		}
		#region IHighlightingDefinition Members

		public virtual string Name
		{
			get { return _source.Name; }
		}

		public virtual HighlightingRuleSet MainRuleSet
		{
			get { return this._mainRuleSet; }
		}
		public virtual HighlightingRuleSet GetNamedRuleSet(string name)
		{
			return this._source.GetNamedRuleSet(name);
		}

		public virtual HighlightingColor GetNamedColor(string name)
		{
			return this._source.GetNamedColor(name);
		}
		public virtual IEnumerable<HighlightingColor> NamedHighlightingColors
		{
			get { return this._source.NamedHighlightingColors; }
		}
		#endregion

		/// <summary>
		/// Rebuilds the pattern from _labels. E.g. START and LOOP first give \b(?:START|LOOP|; the
		/// trailing bar becomes ')' and \b is appended, giving \b(?:START|LOOP)\b, matched
		/// case-insensitively. With no labels the rule is removed rather than left with an empty
		/// alternation.
		/// </summary>
		public void UpdateLabelRule()
		{
			System.Text.StringBuilder sb = new System.Text.StringBuilder(512);
			if (this._labels.Count > 0)
			{
				sb.Append(@"\b(?:");
				foreach (var l in this._labels)
				{
					sb.Append(l.Name);
					sb.Append('|');
				}
				sb[sb.Length - 1] = ')';
				sb.Append(@"\b");

				RuleLabelUsage.Regex = new System.Text.RegularExpressions.Regex(sb.ToString(), System.Text.RegularExpressions.RegexOptions.IgnoreCase);
				if (!RuleLabelIsActive)
				{
					this._mainRuleSet.Rules.Add(RuleLabelUsage);
					RuleLabelIsActive = true;
				}
			}
			else if (RuleLabelIsActive)
			{
				RuleLabelIsActive = false;
				_mainRuleSet.Rules.Remove(RuleLabelUsage);
			}
		}

		public HighlightingRule RuleLabelDeclaration
		{
			get;
			private set;
		}

		/// <summary>
		/// Null whenever the usage rule is not currently in the rule set.
		/// </summary>
		public HighlightingRule RuleCurrentLabels
		{
			get{ return RuleLabelIsActive ? RuleLabelUsage : null;}
		}

		public HighlightingRule RuleComment
		{
            get;
            private set;
		}
	}
}

namespace Jalvador.MotionPerfect.Editor.MC_CONFIG
{
	/// <summary>
	/// Поддержка правил для подсветки переменных и комманд контроллера в одном документе
	/// </summary>
	class HighlightDefinition_MC_CONFIG : HighlightDefinitionWithLabels
	{
		/// <summary>
		/// Keys under which the built rules are attached to the Controller object.
		/// </summary>
		internal const string s_nameRuleVariables = "Editor.Rule.ControllerVariables_MC";
		internal const string s_nameRuleCommands = "Editor.Rule.ControllerCommands_MC";

		HighlightingNamedRule _ruleVariables,_ruleCommands;

        /// <summary>
        /// The base class receives no label list. With a null controller no extra rules are added.
        /// </summary>
        public HighlightDefinition_MC_CONFIG(IHighlightingDefinition source, List<TokenBase_t> vars, List<TokenBase_t> cmds, Controller c)
            : base(source, null)
		{

                if (null != c)
                {

                    string cid = Controller.GetControllerID(c);

                    System.Text.StringBuilder sb = new System.Text.StringBuilder(1024);

                    #region COMMANDS
                    // A cached rule is reused only when its Id equals the current controller ID;
                    // otherwise it is discarded and rebuilt. An empty command list then leaves no
                    // command rule.
                    HighlightingNamedRule ruleCmds = c.GetAttachedObject(s_nameRuleCommands) as HighlightingNamedRule;
                    if (null != ruleCmds && ruleCmds.Id != cid)
                    {
                        ruleCmds = null;//rebuild
                    }
                    if (null == ruleCmds && cmds.Count > 0)
                    {
                        sb.Length = 0;
                        ruleCmds = new HighlightingNamedRule(s_nameRuleCommands, cid);
                        sb.Append(@"\b(?>");

                        // Sorts the caller's list in place, in descending order. Inside the atomic
                        // group (?>...) the engine cannot backtrack into another alternative. If
                        // MOVE came before MOVEABS, the text MOVEABS would match MOVE, fail at \b
                        // and never try MOVEABS. Descending order puts the longer name first.
                        cmds.Sort((x, y) => string.Compare(y._name, x._name));
                        int count = 0;
                        foreach (var cmd in cmds)
                        {
                            if (count++ != 0)
                                sb.Append('|');
                            sb.Append(cmd._name);
                        }

                        sb.Append(@")\b");

                        ruleCmds.Regex = new System.Text.RegularExpressions.Regex(
                            sb.ToString(),
                            System.Text.RegularExpressions.RegexOptions.IgnoreCase | System.Text.RegularExpressions.RegexOptions.ExplicitCapture | System.Text.RegularExpressions.RegexOptions.CultureInvariant
                        );

                        // A missing named color falls back to an empty HighlightingColor, so the
                        // rule is still added.
                        ruleCmds.Color = GetNamedColor("ControllerCommands") ?? new HighlightingColor();

                        // Caching on the controller lets later definitions for the same controller
                        // skip rebuilding the regex.
                        c.SetAttachedObject(s_nameRuleCommands, ruleCmds);
                    }
                    _ruleCommands = ruleCmds;
                    if (null != _ruleCommands)
                        this.MainRuleSet.Rules.Add(_ruleCommands);
                    #endregion


                    #region VARIABLES
                    HighlightingNamedRule ruleVars = c.GetAttachedObject(s_nameRuleVariables) as HighlightingNamedRule;
                    if (null != ruleVars && ruleVars.Id != cid)
                    {
                        ruleVars = null;//rebuild
                    }
                    // Unlike cmds, vars may be null, and then no variable rule is built.
                    if (null == ruleVars  && null!=vars&& vars.Count>0)
                    {
                        sb.Length = 0;
                        sb.Append(@"\b(?>");
                        ruleVars = new HighlightingNamedRule(s_nameRuleVariables, cid);

                        vars.Sort((x, y) => string.Compare(y._name, x._name));
                        int count = 0;
                        foreach (var v in vars)
                        {
                            if (count++ != 0)
                                sb.Append('|');
                            sb.Append(v._name);
                        }

                        sb.Append(@")\b");

                        ruleVars.Regex = new System.Text.RegularExpressions.Regex(
                            sb.ToString(),
                            System.Text.RegularExpressions.RegexOptions.IgnoreCase | System.Text.RegularExpressions.RegexOptions.ExplicitCapture | System.Text.RegularExpressions.RegexOptions.CultureInvariant
                        );

                        ruleVars.Color = GetNamedColor("ControllerVariables") ?? new HighlightingColor();

                        c.SetAttachedObject(s_nameRuleVariables, ruleVars);
                    }
                    _ruleVariables = ruleVars;
                    if (null != _ruleVariables)
                        this.MainRuleSet.Rules.Add(_ruleVariables);
                    #endregion
                }
        }
        /// <summary>
        /// Null when no controller was given or no variables were available.
        /// </summary>
        public HighlightingNamedRule RuleControllerVariables
        {
            get{ return _ruleVariables;}
        }
	}

}//MC_CONFIG

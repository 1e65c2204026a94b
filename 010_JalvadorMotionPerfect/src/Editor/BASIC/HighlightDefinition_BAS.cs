/*
 * Adds three regex rules to the BASIC highlighting definition that color the controller's command
 * names, system variables and constants. For each kind, the constructor first looks for a rule
 * cached on the controller under the rule's name. It reuses that rule only if it was built for the
 * same controller ID. Otherwise it builds a word-alternation regex from the token table, gives it
 * a named color and caches it back on the controller. Each rule that exists is appended to the
 * main rule set, and the three properties expose them.
 */
namespace Jalvador.MotionPerfect.Editor.BASIC {
  #region ***  References  ***

  using System;
  using System.Windows.Documents;
  using System.Collections.Generic;
  using System.Text;
  using System.Text.RegularExpressions;
  using ICSharpCode.AvalonEdit.Highlighting;
  using static Jalvador.CommunicationsLibrary.TOKENTABLE;
  using Jalvador.SharedLibrary;

  #endregion

  /// <summary>
  /// Encapsulates the highlighting rules for BASIC program files.
  /// Extends the HighlightDefinitionWithLabels class to provide specific implementation 
  /// for BASIC language syntax highlighting.
  /// </summary>
  internal class HighlightDefinition_BAS : HighlightDefinitionWithLabels {
    #region ***  Constants  ***
    /// <summary>
    /// Keys under which the built rules are cached on the controller; they are also the rule names.
    /// </summary>
    internal const string s_nameRuleCommands = "Editor.Rule.ControllerCommands";
    internal const string s_nameRuleVariables = "Editor.Rule.ControllerVariables";
    internal const string s_nameRuleConstants = "Editor.Rule.ControllerConstants";

    /// <summary>
    /// Custom HighlightingColor names
    /// </summary>
    public const string s_ColorID_ControllerVariables = "ControllerVariables";
    /// <summary>
    /// Names looked up with GetNamedColor; when a name is missing from the definition, the rule
    /// gets an empty HighlightingColor instead.
    /// </summary>
    public const string s_ColorID_ControllerCommands = "ControllerCommands";
    public const string s_ColorID_ControllerConstants = "ControllerConstants";
    #endregion

    #region ***  Variables  ***
    /// <summary>
    /// Rules built from the controller's token table and shared per controller.
    /// </summary>
    private HighlightingNamedRule _ruleCommands;
    private HighlightingNamedRule _ruleVariables;
    private HighlightingNamedRule _ruleConstants;
    #endregion

    #region ***  Constructors  ***
    /// <summary>
    /// When a controller is given, the constructor builds (or reuses the controller's cached)
    /// rules for its commands, system variables and constants.
    /// </summary>
    /// <param name="source">XSHD source data.</param>
    /// <param name="labels">Program code labels.</param>
    /// <param name="c">Controller supplying the token table.</param>
    public HighlightDefinition_BAS(IHighlightingDefinition source, ProgramCodeLabels labels, Controller c)
      : base(source, labels) {
      // Without a controller no rules are added, and all three properties stay null.
      if(c != null) {
        String id = Controller.GetControllerID(c);

        // One builder serves all three patterns and is cleared before each one.
        StringBuilder sb = new StringBuilder(1024);

        HighlightingNamedRule hr = c.GetAttachedObject(HighlightDefinition_BAS.s_nameRuleCommands) as HighlightingNamedRule;
        // A cached rule whose Id differs from this controller's ID is dropped and rebuilt, so a
        // rule built for another controller ID is never reused.
        if(hr != null && hr.Id != id)
          hr = null;

        if(hr == null) {
          // Only tokens of type Normal count as commands.
          List<TokenBase_t> list = new List<TokenBase_t>(c.TokenTable.FilterTokens<TokenBase_t>(t => t._type == TokenType_t.Normal));
          // With no matching tokens no rule is built and nothing is cached, so the field ends up
          // null and the lookup runs again on the next construction.
          if(list.Count > 0) {
            sb.Length = 0;
            hr = new HighlightingNamedRule(HighlightDefinition_BAS.s_nameRuleCommands, id);
            // \b on both sides stops names from matching inside longer identifiers; (?>...) is an
            // atomic group, so once one alternative matches, the regex never goes back to try
            // another.
            sb.Append("\\b(?>");

            // Descending order puts a name before any shorter name that is its prefix. With PRINT
            // and PRINTX on the text PRINTX, ascending order would match PRINT, fail the trailing
            // \b and, because the group is atomic, never try PRINTX; descending order tries PRINTX
            // first and matches.
            list.Sort((x, y) => String.Compare(y._name, x._name));

            Int32 n = 0;
            foreach(TokenBase_t t in list) {
              if(n++ != 0)
                sb.Append('|');
              sb.Append(t._name);
            }
            sb.Append(")\\b");

            // Matching ignores case, and ExplicitCapture keeps the group from capturing.
            hr.Regex = new Regex(sb.ToString(), RegexOptions.IgnoreCase | RegexOptions.ExplicitCapture | RegexOptions.CultureInvariant);
            hr.Color = GetNamedColor(HighlightDefinition_BAS.s_ColorID_ControllerCommands) ?? new HighlightingColor();
            // Caching on the controller lets later definitions for the same controller skip
            // rebuilding the regex.
            c.SetAttachedObject(HighlightDefinition_BAS.s_nameRuleCommands, hr);
          }
        }
        _ruleCommands = hr;
        if(_ruleCommands != null)
          MainRuleSet.Rules.Add(_ruleCommands);

        // Same steps as for commands, using every system variable token with no type filter.
        hr = c.GetAttachedObject(HighlightDefinition_BAS.s_nameRuleVariables) as HighlightingNamedRule;
        if(hr != null && hr.Id != id)
          hr = null;

        if(hr == null) {
          List<TokenSystemVariable_t> list = new List<TokenSystemVariable_t>(c.TokenTable.FilterTokens<TokenSystemVariable_t>());
          if(list.Count > 0) {
            sb.Length = 0;
            hr = new HighlightingNamedRule(HighlightDefinition_BAS.s_nameRuleVariables, id);
            sb.Append("\\b(?>");

            list.Sort((x, y) => String.Compare(y._name, x._name));

            Int32 n = 0;
            foreach(TokenSystemVariable_t t in list) {
              if(n++ != 0)
                sb.Append('|');
              sb.Append(t._name);
            }
            sb.Append(")\\b");

            hr.Regex = new Regex(sb.ToString(), RegexOptions.IgnoreCase | RegexOptions.ExplicitCapture | RegexOptions.CultureInvariant);
            hr.Color = GetNamedColor(HighlightDefinition_BAS.s_ColorID_ControllerVariables) ?? new HighlightingColor();
            c.SetAttachedObject(HighlightDefinition_BAS.s_nameRuleVariables, hr);
          }
        }
        _ruleVariables = hr;
        if(_ruleVariables != null)
          MainRuleSet.Rules.Add(_ruleVariables);

        // Same steps again for constant tokens.
        hr = c.GetAttachedObject(HighlightDefinition_BAS.s_nameRuleConstants) as HighlightingNamedRule;
        if(hr != null && hr.Id != id)
          hr = null;

        if(hr == null) {
          List<TokenConstant_t> list = new List<TokenConstant_t>(c.TokenTable.FilterTokens<TokenConstant_t>());
          if(list.Count > 0) {
            sb.Length = 0;
            hr = new HighlightingNamedRule(HighlightDefinition_BAS.s_nameRuleConstants, id);
            sb.Append("\\b(?>");

            list.Sort((x, y) => String.Compare(y._name, x._name));

            Int32 n = 0;
            foreach(TokenConstant_t t in list) {
              if(n++ != 0)
                sb.Append('|');
              sb.Append(t._name);
            }
            sb.Append(")\\b");

            hr.Regex = new Regex(sb.ToString(), RegexOptions.IgnoreCase | RegexOptions.ExplicitCapture | RegexOptions.CultureInvariant);
            hr.Color = GetNamedColor(HighlightDefinition_BAS.s_ColorID_ControllerConstants) ?? new HighlightingColor();
            c.SetAttachedObject(HighlightDefinition_BAS.s_nameRuleConstants, hr);
          }
        }
        _ruleConstants = hr;
        if(_ruleConstants != null)
          MainRuleSet.Rules.Add(_ruleConstants);
      }
    }
    #endregion

    #region ***  Properties  ***

    /// <summary>
    /// Each property is null when no controller was given or the token table had no tokens of that
    /// kind.
    /// </summary>
    public HighlightingNamedRule RuleControllerCommands { get { return _ruleCommands; } }
    public HighlightingNamedRule RuleControllerVariables { get { return _ruleVariables; } }
    public HighlightingNamedRule RuleControllerConstants { get { return _ruleConstants; } }
    #endregion
  }
}

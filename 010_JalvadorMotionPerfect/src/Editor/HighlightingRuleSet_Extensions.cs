using ICSharpCode.AvalonEdit.Highlighting;

namespace Jalvador.MotionPerfect.Editor
{
	static class HighlightingRuleSet_Extensions
	{
		/// <summary>
		/// performs a partial deep-copy of the HighlightingRuleSet; the rules
		/// themselves are not deep-copied, only the RuleSet.Rules collection and RuleSet.Spans collection
		/// </summary>
		public static HighlightingRuleSet ShallowCopy(this HighlightingRuleSet source)
		{
			var target = new HighlightingRuleSet();
			target.Name = source.Name;
			foreach (var span in source.Spans)
			{
				target.Spans.Add(span);
			}
			foreach (var rule in source.Rules)
			{
				target.Rules.Add(rule);
			}
			return target;
		}
	}
}

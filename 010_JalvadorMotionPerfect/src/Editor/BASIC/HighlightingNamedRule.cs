/*
 * A highlighting rule that also carries a name and an id, both set once in the constructor and
 * read-only afterwards.
 */
using ICSharpCode.AvalonEdit.Highlighting;

namespace Jalvador.MotionPerfect.Editor.BASIC
{
    class HighlightingNamedRule : HighlightingRule
    {
        public HighlightingNamedRule(string name, string id)
        {
            this.Name = name;
            this.Id = id;
        }
        public string Name { get; private set; }
        public string Id { get; private set; }
    }
}

/*
 * Reads the shipped BASIC command templates through Intellisense_BAS.Default. It checks the
 * parameter forms of two commands, one of which has a bracketed variant ending in a repeated
 * parameter, and that an unknown name returns null.
 */
using System.Linq;
using Jalvador.MotionPerfect.Editor.BASIC;
using Xunit;

namespace Jalvador.Tests.P010
{
    public class IntellisenseTests
    {
        // Command templates of the BASIC editor: read from XMLData\MinoLin\MinoLin.xml beside the program.
        [Fact]
        public void ShippedTemplatesGiveEachCommandItsParameterForms()
        {
            var intellisense = Intellisense_BAS.Default;
            Assert.NotNull(intellisense);

            var table = intellisense.GetItem("table");
            Assert.Equal('V', table.ItemType);
            Assert.Equal(2, table.Variants.Count);
            var repeated = table.Variants[1];
            Assert.True(repeated.InBrackets);
            // The second variant is the bracketed form: an index followed by one or more values.
            Assert.Equal(new[] { "index", "value..." }, repeated.Params.Select(p => p.Name).ToArray());
            Assert.True(repeated.Params[1].IsMulti);
            // A repeated last parameter leaves the count to the command's maximum.
            Assert.Equal(table.MaxParams, repeated.MaxParamCount);

            var run = intellisense.GetItem("RUN").Variants.Single();
            Assert.False(run.InBrackets);
            Assert.Equal(',', run.Delimiter);
            // RUN takes unbracketed, comma-separated arguments, two at most.
            Assert.Equal(2, run.MaxParamCount);
            Assert.Null(intellisense.GetItem("NOSUCHCOMMAND"));
        }
    }
}

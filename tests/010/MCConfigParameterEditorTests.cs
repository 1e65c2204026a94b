/*
 * Exercises the MC_CONFIG parameter editor without a project. It covers parameters added from
 * text, lookup by name and optional modifier, undo and redo, and array indexers split off a
 * parameter name.
 */
using System.Linq;
using Jalvador.MotionPerfect.Editor.MC_CONFIG;
using Xunit;

namespace Jalvador.Tests.P010
{
    public class MCConfigParameterEditorTests
    {
        [Fact]
        public void ParametersAddedFromTextAreFoundByModifierAndUndoneAsOneStep()
        {
            // No project: the context starts empty, as for a project without MC_CONFIG.
            var context = new MCConfigParameterEditor(null);
            // The comment line is not a parameter, so the three lines give two parameters, one of
            // them with an AXIS(2) modifier.
            var added = context.AddParameters("IP_ADDRESS = 10.0.0.5\r\n' axis 2 drive\r\nDRIVE_MODE AXIS(2) = 3\r\n").ToList();

            Assert.Equal(2, added.Count);
            Assert.True(context.IsModified);
            // The name lookup ignores case, so ip_address finds IP_ADDRESS.
            Assert.Equal("10.0.0.5", context.FindParameter("ip_address").Value);
            // The modifier matches despite the extra spaces, while DRIVE_MODE looked up without a
            // modifier, or with AXIS(3), is not found.
            Assert.Equal("3", context.FindParameter("DRIVE_MODE", "AXIS( 2 )").Value);
            Assert.Null(context.FindParameter("DRIVE_MODE"));
            Assert.Null(context.FindParameter("DRIVE_MODE", "AXIS(3)"));

            // A changed value goes back on undo; the addition itself is one more undo step.
            context.FindParameter("IP_ADDRESS").Value = "10.0.0.6";
            context.ExecuteUndo();
            Assert.Equal("10.0.0.5", context.FindParameter("IP_ADDRESS").Value);
            // The second undo removes both added parameters at once and leaves nothing more to
            // undo.
            context.ExecuteUndo();
            Assert.Empty(context.Parameters);
            Assert.False(context.CanUndo);

            context.ExecuteRedo();
            Assert.Equal(2, context.Parameters.Count());
            Assert.Equal("3", context.FindParameter("DRIVE_MODE", "AXIS(2)").Value);
        }

        [Fact]
        public void ArrayIndexersAreSplitFromTheName()
        {
            var context = new MCConfigParameterEditor(null);
            Assert.True(context.ParseParameterArrayIndexers("SLOT_MODE(1, 2)", out var name, out var values));
            Assert.Equal("SLOT_MODE", name);
            Assert.Equal(new[] { "1", "2" }, values);
            // A name without brackets returns false but still hands back the name.
            Assert.False(context.ParseParameterArrayIndexers("SLOT_MODE", out name, out values));
            Assert.Equal("SLOT_MODE", name);
        }
    }
}

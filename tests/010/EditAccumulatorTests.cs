using Jalvador.MotionPerfect.Editor;
using Xunit;

namespace Jalvador.Tests.P010
{
    public class EditAccumulatorTests
    {
        [Fact]
        public void PendingEditsFollowTheLinesAddedAndRemovedAfterThem()
        {
            var edits = new EditAccumulator();
            edits.Add(EditAccumulator.EditType.Change, 5);
            edits.Add(EditAccumulator.EditType.Change, 5);
            Assert.Single(edits.Edits);
            Assert.False(edits.LineCountChanged);

            // A line added above moves the changed text down; the controller still has it at 5.
            edits.Add(EditAccumulator.EditType.Add, 2);
            Assert.Equal(6, edits.Edits[0]._lineEditor);
            Assert.Equal(5, edits.Edits[0]._lineController);
            Assert.True(edits.IsLineEdited(6));
            Assert.True(edits.LineCountChanged);

            // Removing the changed line leaves nothing to change there.
            edits.Add(EditAccumulator.EditType.Remove, 6);
            Assert.Equal(EditAccumulator.EditType.None, edits.Edits[0]._type);
            Assert.False(edits.IsLineEdited(6));

            edits.Reset();
            Assert.True(edits.IsEmpty);
        }
    }
}

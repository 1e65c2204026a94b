namespace Jalvador.MotionPerfect
{
    /// <summary>
    /// An edited object that keeps its own undo/redo history (the MC_CONFIG parameter editor
    /// context); the MC_CONFIG editor's Undo/Redo commands go through it.
    /// </summary>
    public interface IEditableObjectWithUndo
    {
        bool CanUndo { get; }
        bool CanRedo { get; }
        void ExecuteUndo();
        void ExecuteRedo();
    }
}

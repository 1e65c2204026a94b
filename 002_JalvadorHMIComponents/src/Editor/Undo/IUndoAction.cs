namespace Jalvador.HMIComponents.Editor.Undo
{
    /// <summary>
    /// Performs an undo/redo operation.
    /// </summary>
    public interface IUndoAction
    {
        /// <summary>
        /// To undo the action.
        /// </summary>
        void Undo();

        /// <summary>
        /// To redo the action.
        /// </summary>
        void Redo();

        /// <summary>
        /// Gets the name of the operation.
        /// </summary>
        /// <value>
        /// The name.
        /// </value>
        string Name { get; }
    }
}

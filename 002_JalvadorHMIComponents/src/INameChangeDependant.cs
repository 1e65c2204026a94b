namespace Jalvador.HMIComponents
{
    /// <summary>
    /// Provides a way for something to let something else know
    /// that it has to change a name of it's control.
    /// </summary>
    public interface INameChangeDependant
    {
        /// <summary>
        /// Should be implemented by everything that changes a control's name.
        /// </summary>
        void ApplyControlNameChange(string oldName, string newName);
    }
}

using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace Jalvador.PlugIns.IECProjectProvider
{
    /// <summary>
    /// Base factory class for and editor used on a CellContentControl
    /// </summary>
    public interface ICellContentControlFactoryBase
    {
        /// <summary>
        /// Creates the UI UIElement which should be used when the cell is in editing mode
        /// </summary>
        /// <param name="editingElementStyle">The style to apply to the editing element</param>
        /// <param name="control">The CellContentControl which contains this editing control</param>
        /// <returns>A new CellContentControl for the editing mode</returns>
        object CreateEditingElement(Style editingElementStyle, CellContentControl control);

        /// <summary>
        /// Begins editing of the cell
        /// </summary>
        void BeginEdit(object editingElement);

        /// <summary>
        /// Ends editing of the cell
        /// </summary>
        /// <param name="editingElement">The editing element to end.</param>
        /// <param name="commit">If true, the cell value is updated from the editing element, otherwise it is not</param>
        void EndEdit(object editingElement, bool commit);

        /// <summary>
        /// Gets whether the cell is currently editing
        /// </summary>
        bool IsEditing(object editingElement);
    }
}

using System.Windows.Forms;
using System.Drawing;

namespace Jalvador.TGDLib
{
    /// <summary>
    /// Abstraction of control's sibling context 
    /// </summary>
    public interface IControlContext
    {
        /// <summary>
        /// Find sibling control by name
        /// </summary>
        /// <param name="name"></param>
        /// <returns></returns>
        Control FindSiblingControl(string name);

        /// <summary>
        /// Resolves a named image in the control's context.
        /// </summary>
        Image FindImage(string name);

        event ImageUpdatedHandler ImageUpdated;

        /// <summary>
        /// Raises ImageUpdated so listeners can swap references from the old image to the new one.
        /// </summary>
        void FireImageUpdated(Image oldImage, Image newImage);

        event PageRenamedHandler PageRenamed;

        /// <summary>
        /// Raises PageRenamed so controls that refer to the page by name can follow the rename.
        /// </summary>
        void FirePageRenamed(string oldPageName, string newPageName);
    }

    public delegate void ImageUpdatedHandler(Image oldImage, Image newImage);

    public delegate void PageRenamedHandler(string oldPageName, string newPageName);
}

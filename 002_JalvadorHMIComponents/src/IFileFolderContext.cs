using System.Linq;
using Jalvador.TGDLib;

namespace Jalvador.HMIComponents
{
    /// <summary>
    /// This context should be provided by anything trying to build a file name for a page or an operator interface.
    /// For example, the full path of a file is not stored in the EOI file since it is sometimes deployed or used
    /// from a different location.
    /// </summary>
    public interface IFileFolderContext
    {
        /// <summary>
        /// Must build a full path to a TGD or TGT file.
        /// </summary>
        string BuildFileLocation(string file);
    }
}

using System.ComponentModel;

namespace Jalvador.SharedLibrary
{
    /// <summary>
    /// Represents an object which has the default/editable name.
    /// This name is identical to the name of the file in which is object serialized.
    /// </summary>
    public interface INamedItem : INotifyPropertyChanged
    {
        /// <summary>
        /// DisplayName is for showing to the user; ItemName matches the serialized file name and is
        /// the one used to identify the item.
        /// </summary>
        string DisplayName { get; }
        string ItemName { get;  }
    }

}

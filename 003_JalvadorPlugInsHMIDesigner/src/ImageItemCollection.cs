/*
 * An observable list of a design's images, tied to an owner design that must not be null.
 * FindByFileName returns the first image whose file name matches ordinally, ignoring case, or null
 * when the name is null or nothing matches.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using Jalvador.HMIComponents;

namespace Jalvador.PlugIns.HMIDesigner
{
    public class ImageItemCollection : ObservableCollection<ImageItem>
    {
        public DesignItem Owner { get; private set; }

        public ImageItemCollection(DesignItem owner)
        {
            if (owner == null)
                throw new ArgumentNullException("owner");
            Owner = owner;
        }

        public ImageItem FindByFileName(string fileName)
        {
            if (fileName == null)
                return null;
            return this.FirstOrDefault(m => String.Compare(fileName, m.Image.FileName,
                                                            StringComparison.OrdinalIgnoreCase) == 0);
        }
    }
}

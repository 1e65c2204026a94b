/*
 * A list of colors whose Add ignores a color already in the list. Add hides the base method rather
 * than overriding it, so calls made through a base-class or interface reference skip this check.
 */
using System.Collections.ObjectModel;
using System.Windows.Media;

namespace Jalvador.SharedLibrary
{
    public class ColorCollection : ObservableCollection<Color>
    {
        public ColorCollection() : base()
        { }

        public new void Add(Color c)
        {
            if (!this.Contains(c))
                base.Add(c);
        }
    }
}

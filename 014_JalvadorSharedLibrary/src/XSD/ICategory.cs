using System.Collections.Generic;

namespace Jalvador.SharedLibrary
{
    /// <summary>A named node of a parameter category tree.</summary>
    public interface ICategory
    {
        string Name { get; }
        IEnumerable<ICategory> SubCategories { get; }
    }
}

/*
 * Declares one Replace method taking a ListDictionary and replacement string.
 */
using System.Collections.Specialized;

namespace Jalvador.PlugIns.HMIDesigner
{
    interface IReplaceMatched
    {
        bool Replace(ListDictionary loadedObjects, string replacement);
    }
}

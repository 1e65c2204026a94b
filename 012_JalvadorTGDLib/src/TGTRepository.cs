using System.Collections.Generic;
using System.IO;
using System.Reflection;

namespace Jalvador.TGDLib
{
    /// <summary>
    /// Loads each platform's TGT file once and caches it for the process lifetime.
    /// </summary>
    public static class TGTRepository
    {
        /// TGT file name extension
        public static readonly string tgtFileExtension = "TGT";

        //Cache dictionary to avoid loading multile times each TGT file
        static Dictionary<Platform, TGT> _items = new Dictionary<Platform, TGT>();

        public static TGT GetItem(Platform platform)
        {
            TGT tgt;
            if (_items.TryGetValue(platform, out tgt))
            {
                return tgt;
            }

            //compose location on disk of the file
            var assembly = typeof(TGTRepository).Assembly;
            // The file is looked up in a TGT folder beside this assembly, e.g. TGT\WindowsCE.TGT.
            var fileLocation = Path.Combine(Path.GetDirectoryName(assembly.Location), "TGT", string.Format("{0}.{1}", platform, tgtFileExtension));

            // A failed load is not cached, so the next call tries again.
            tgt = TGT.Load(fileLocation, TGT.LoadMode.OnlyUsed);

            _items[platform] = tgt;
            return tgt;
        }
    }
}

/*
 * Chooses tree-view item styles for entries of a design's sub-item list: a page style for PageItem
 * entries and a folder style for the image collection. Each style is looked up by key in
 * HMIResourceDictionary on first use and cached in the instance. Any other item gets null, which
 * leaves the container's default style. Instance returns the per-thread singleton, so each thread
 * keeps its own cache.
 */
using System.Windows;
using System.Windows.Controls;

using Jalvador.SharedLibrary;

namespace Jalvador.PlugIns.HMIDesigner
{
    public class DeviceSubItemStyleSelector : StyleSelector
    {
        /// <summary>
        /// A lookup that yields null or something other than a Style leaves the field null, so the
        /// lookup is repeated on the next call.
        /// </summary>
        private Style _pageItemStyle, _imagesItemStyle;

        public static DeviceSubItemStyleSelector Instance
        {
            get { return SingletonPerThread<DeviceSubItemStyleSelector>.Instance; }
        }

        public override Style SelectStyle(object item, DependencyObject container)
        {
            // ReSharper disable PossibleNullReferenceException
            if (item is PageItem)
            {
                if (_pageItemStyle == null)
                    _pageItemStyle = HMIResourceDictionary.Instance["PageTreeViewItemStyle"] as Style;
                return _pageItemStyle;
            }
            if (item is ImageItemCollection)
            {
                if (_imagesItemStyle == null)
                    _imagesItemStyle = HMIResourceDictionary.Instance["ImageFolderTreeViewItemStyle"] as Style;
                return _imagesItemStyle;
            }
            // ReSharper restore PossibleNullReferenceException
            return null;
        }
    }
}

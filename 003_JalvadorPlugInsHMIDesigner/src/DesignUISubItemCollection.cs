/*
 * Keeps one observable list of a design's pages, sorted by page name, followed by the design's
 * image collection as a single entry while that collection is non-empty. The constructor fills the
 * list from design.Pages and design.Images, then subscribes to both collections so that adds,
 * removes, replaces and resets are mirrored here. _pages records which HMIPage each PageItem is
 * subscribed to, so a swapped page can be detached. Renaming a page, or swapping its PageItem's
 * Page, moves the item to its new sorted slot. The sorted scan stops at the first non-page entry,
 * so pages stay ahead of it.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Automation.Peers;
using System.Windows.Controls;

using Sid.Windows.Controls;
using Jalvador.HMIComponents;
using Jalvador.SharedLibrary;
using Jalvador.TGDLib;

namespace Jalvador.PlugIns.HMIDesigner
{
    public class DesignUISubItemCollection : ObservableCollection<object>
    {
        private readonly DesignItem _design;
        /// <summary>
        /// Holds the HMIPage each PageItem is subscribed to. When a PageItem reports a Page change,
        /// its Page already holds the new value, so this is the only record of the old page to
        /// detach from.
        /// </summary>
        private readonly Dictionary<PageItem, HMIPage> _pages = new Dictionary<PageItem, HMIPage>();

        public DesignUISubItemCollection(DesignItem design)
        {
            if (design == null)
                throw new ArgumentNullException("design");
            _design = design;
            // Pages are inserted before the images entry is added, so the images entry ends up
            // after every page.
            foreach (PageItem page in design.Pages)
                InsertSorted(page);

            design.Images.CollectionChanged += OnImageCollectionChanged;
            // The images collection is one entry, present only while it holds items;
            // OnImageCollectionChanged adds or removes it later.
            if (design.Images.Count > 0)
                Add(design.Images);

            design.Pages.CollectionChanged += OnPageCollectionChanged;
        }

        /// <summary>
        /// Hides the base Add so that a PageItem lands in name order. Because this method is
        /// declared with `new`, calls made through an ObservableCollection or IList reference use
        /// the base Add and append at the end.
        /// </summary>
        public new void Add(object item)
        {
            PageItem page = item as PageItem;
            if (page != null)
                InsertSorted(page);
            else
                base.Add(item);
        }

        private void InsertSorted(PageItem p)
        {
            var pos = FindSortedPos(p);
            Insert(pos, p);
            _pages[p] = p.Page;
            // Removing the handler before adding it keeps a PageItem that is inserted again from
            // getting the handler twice.
            p.PropertyChanged -= OnPageNameChanged;
            p.PropertyChanged += OnPageNameChanged;
            if (p.Page != null)
            {
                p.Page.PropertyChanged -= OnPageNameChanged;
                p.Page.PropertyChanged += OnPageNameChanged;
            }
        }

        /// <summary>
        /// A linear scan that returns the index of the first entry that is not a PageItem, or whose
        /// page name sorts after p's. Equal names do not stop the scan, so p goes after existing
        /// ties. p's own slot is counted, not compared. Example: in [A, p, D, images] with p
        /// renamed "Z", the scan passes A, p and D and stops at images, returning 3.
        /// </summary>
        private int FindSortedPos(PageItem p)
        {
            int pos = 0;
            foreach (var t in this)
            {
                PageItem page = t as PageItem;
                // String.Compare is culture-sensitive and ranks null below any string, so a page
                // with no HMIPage or no name sorts first.
                if (page == null || (page != p && String.Compare(p.Page != null ? p.Page.Name : null, page.Page != null ? page.Page.Name : null) < 0))
                    break;
                ++pos;
            }
            return pos;
        }

        private void OnPageCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            switch (e.Action)
            {
                case NotifyCollectionChangedAction.Add:
                    foreach (PageItem item in e.NewItems)
                        InsertSorted(item);
                    break;

                case NotifyCollectionChangedAction.Remove:
                    foreach (PageItem item in e.OldItems)
                    {
                        Remove(item);
                        _pages.Remove(item);
                    }
                    break;

                case NotifyCollectionChangedAction.Replace:
                    foreach (PageItem item in e.OldItems)
                        Remove(item);
                    foreach (PageItem item in e.NewItems)
                        InsertSorted(item);
                    break;

                case NotifyCollectionChangedAction.Reset:
                    // The index advances only when an entry is kept, because RemoveAt shifts the
                    // later entries down.
                    for (var i = 0; i < Count; )
                    {
                        PageItem p = this[i] as PageItem;
                        if (p != null)
                            RemoveAt(i);
                        else
                            ++i;
                    }
                    _pages.Clear();
                    break;
            }
        }

        private void OnImageCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            // Any change to the images marks the design as modified before the images entry is
            // added or removed.
            _design.SetContentModified();
            if (_design.Images.Count == 0)
                Remove(_design.Images);
            else if (!Contains(_design.Images))
                base.Add(_design.Images);
        }

        private void OnPageNameChanged(object sender, PropertyChangedEventArgs e)
        {
            PageItem p = null;
            var hmiPage = sender as HMIPage;
            if (hmiPage != null)
            {
                // For an HMIPage only a Name change matters. Its PageItem is found by a linear
                // search over the dictionary's keys.
                if (String.CompareOrdinal(e.PropertyName, "Name") != 0)
                    return;
                p = _pages.Keys.FirstOrDefault(x => x.Page == hmiPage);
            }
            else
            {
                p = sender as PageItem;
                if (p == null || String.CompareOrdinal(e.PropertyName, "Page") != 0)
                    return;
                // The PageItem's Page was swapped: detach from the recorded old page, record the
                // new one, then subscribe to it.
                if (_pages.TryGetValue(p, out hmiPage) && hmiPage != null)
                    hmiPage.PropertyChanged -= OnPageNameChanged;
                _pages[p] = hmiPage = p.Page;
                if (hmiPage != null)
                {
                    hmiPage.PropertyChanged -= OnPageNameChanged;
                    hmiPage.PropertyChanged += OnPageNameChanged;
                }
            }
            if (p != null)
            {
                var curPos = IndexOf(p);
                if (curPos >= 0)
                {
                    var newPos = FindSortedPos(p);
                    if (newPos != curPos)
                    {
                        // The scan counts p's own slot when the target lies after p, so a downward
                        // move lands one too far. Example: [A, p, D, images] gives newPos 3 and
                        // curPos 1, so newPos becomes 2 and Move(1, 2) yields [A, D, p, images].
                        if (newPos > curPos)
                            --newPos;
                        if (newPos != curPos)
                            Move(curPos, newPos);
                    }
                }
            }
        }
    }
}

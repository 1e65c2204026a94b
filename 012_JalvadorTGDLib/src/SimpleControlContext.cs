/*
 * Provides control lookups over a fixed list of sibling controls, with a parent context as the
 * fallback. Sibling searches use the local list when one was supplied and otherwise ask the
 * parent, while image lookups always go to the parent. It also raises ImageUpdated and PageRenamed
 * when its Fire methods are called.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using System.Drawing;

namespace Jalvador.TGDLib
{
    public class SimpleControlContext : IControlContext
    {
        List<Control> _siblings = null;
        IControlContext _parent = null;
        
        public SimpleControlContext(IEnumerable<Control> siblings, IControlContext parent)
        {
            // Copies the siblings, so later changes to the source sequence are not seen. A null
            // sequence leaves the list null, which sends every search to the parent.
            if (siblings != null)
                _siblings = new List<Control>(siblings);

            _parent = parent;
        }
        public Control FindSiblingControl(string name)
        {
            // When a list is present, a missing name returns null without consulting the parent.
            if ( _siblings != null )
                return _siblings.FirstOrDefault(c => c.Name == name);
            else if ( _parent != null )
                return _parent.FindSiblingControl( name );
            return null;
        }

        public Image  FindImage(String name)
        {
            return (_parent != null) ? _parent.FindImage(name) : null;
        }
        public event ImageUpdatedHandler ImageUpdated;
        public void    FireImageUpdated(Image oldImage , Image newImage)
        {
            if (ImageUpdated != null)
                ImageUpdated( oldImage , newImage );
        }
        public event PageRenamedHandler PageRenamed;
        public void FirePageRenamed(string oldPageName, string newPageName)
        {
            if (PageRenamed != null)
                PageRenamed( oldPageName, newPageName);
        }
    }
}

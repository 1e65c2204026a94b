/*
 * A tree node holding a value, a parent that is fixed at construction, and children that can only
 * be supplied to the constructor.
 */
using System.Collections.Generic;

namespace Jalvador.SharedLibrary
{
    public class TreeNodeT<T>
    {
        public T Value { get; set; }
        public TreeNodeT<T> Parent { get; private set; }

        private List<TreeNodeT<T>> _children = new List<TreeNodeT<T>>();
        public IEnumerable<TreeNodeT<T>> Children
        {
            get { return _children; }
        }

        public TreeNodeT(TreeNodeT<T> parent) 
            : this(parent, null)
        { }

        public TreeNodeT(TreeNodeT<T> parent, IEnumerable<TreeNodeT<T>> children)
        {
            Parent = parent;
            // The given children are added as they are. Their own Parent properties are not
            // changed to point at this node.
            if (children != null)
                _children.AddRange(children);
        }
    }
}

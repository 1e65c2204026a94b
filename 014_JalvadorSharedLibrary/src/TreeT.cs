/*
 * Holds a root node and finds nodes by a depth-first search that tests each node before its
 * children. Reset replaces the whole tree with a root whose Value is default(T).
 */
using System;

namespace Jalvador.SharedLibrary
{
    public class TreeT<T>
    {
        public TreeT()
        {
            Reset();
        }

        public void Reset()
        {
            this.Root = new TreeNodeT<T>(null);
        }

        public TreeNodeT<T> Root { get; set; }

        public TreeNodeT<T> FirstNode(T value)
        {
            // Equals is called on the value being searched for, so it must not be null. The
            // default-valued root also takes part: in an int tree after Reset, FirstNode(0)
            // returns the root.
            return _FirstNode(Root, delegate(T a) { return value.Equals(a); });
        }

        public TreeNodeT<T> FirstNode(Func<T, bool> comparer)
        {
            return _FirstNode(Root, comparer);
        }        

        /// <summary>
        /// The node is tested first, then the children are searched in order. Example: with a root
        /// and children B and C, a match inside B's subtree is returned before C is checked.
        /// </summary>
        TreeNodeT<T> _FirstNode(TreeNodeT<T> node, Func<T, bool> comparer)
        {
            if (comparer(node.Value))
                return node;

            TreeNodeT<T> found = null;
            foreach (TreeNodeT<T> child in node.Children)
            {
                found = _FirstNode(child, comparer);
                if (found != null)
                    break;
            }
            
            return found;
        }
    }
}

/*
 * Stores objects under delimiter-separated paths in a tree where each node's path starts, ignoring
 * case, with its parent's path plus the delimiter. Only added paths get nodes, so a shorter path
 * added later is inserted above the existing nodes it covers. Lookups go down from the root
 * through nodes whose paths prefix the target and return the payload of the exact match, or null.
 */
namespace Jalvador.MotionPerfect
{
    using System;
    using System.Collections.Generic;

    internal class PathMapNode<T> where T : class
    {
        public delegate bool TraverseNodeDelegate(PathMapNode<T> currentNode);

        protected static char _delimiter = InternalRefStr.Delimiter;

        private string _path;
        private List<PathMapNode<T>> _leafs = new List<PathMapNode<T>>();

        public PathMapNode(string path)
        {
            _path = path;
        }

        public T Payload { get; set; }

        public string Path
        {
            get { return _path; }
        }

        /// <summary>
        /// Relation 2 means childPath lies under this leaf, so the search recurses into it; 0
        /// returns the existing node; 1 means childPath lies above the leaf, so a new node is made
        /// here and takes over such leaves.
        /// </summary>
        public PathMapNode<T> AddLeaf(string childPath)
        {
            foreach (PathMapNode<T> leaf in _leafs)
            {
                int relation = GetPathRelation(childPath, leaf._path);
                if (relation == 1) break;
                if (relation == 2) return leaf.AddLeaf(childPath);
                if (relation == 0) return leaf;
            }
            return AddLeafNode(childPath);
        }

        public bool TraverseChildren(string path, TraverseNodeDelegate OnMatch)
        {
            foreach (PathMapNode<T> leaf in _leafs)
            {
                if (false == leaf.Traverse(path, OnMatch)) return false;
            }
            return true;
        }

        /// <summary>
        /// An unrelated node returns true so siblings keep being tried, an equal node calls
        /// OnMatch, and an ancestor descends. A node lying below the target returns false, which
        /// also stops the remaining siblings.
        /// </summary>
        public bool Traverse(string path, TraverseNodeDelegate OnMatch)
        {
            int relation = GetPathRelation(_path, path);
            if (relation < 0) return true;
            if (relation == 0) return OnMatch(this);
            return relation == 1 && TraverseChildren(path, OnMatch);
        }

        /// <summary>
        /// Returns 0 for equal paths, 1 when path1 is an ancestor of path2, 2 when it is a
        /// descendant, and -1 otherwise. With d as the delimiter, A then d then B against "A" gives
        /// 2, while "AB" against "A" gives -1 because the shorter path must end at a d.
        /// </summary>
        public static int GetPathRelation(string path1, string path2)
        {
            int length1 = path1.Length;
            int length2 = path2.Length;

            if (length1 == length2)
            {
                return string.Compare(path1, 0, path2, 0, length1, true) != 0 ? -1 : 0;
            }

            int commonLength;
            if (length1 > length2)
            {
                if (path1[length2] != _delimiter) return -1;
                commonLength = length2;
            }
            else
            {
                if (path2[length1] != _delimiter) return -1;
                commonLength = length1;
            }

            if (string.Compare(path1, 0, path2, 0, commonLength, true) == 0)
            {
                return length1 >= length2 ? 2 : 1;
            }
            return -1;
        }

        /// <summary>
        /// True when pathChild is a shorter prefix of pathParent, ignoring case, and is followed
        /// there by the delimiter.
        /// </summary>
        public static bool IsChildPath(string pathChild, string pathParent)
        {
            int childLength = pathChild.Length;
            int parentLength = pathParent.Length;

            if (childLength >= parentLength) return false;
            if (string.Compare(pathChild, 0, pathParent, 0, childLength, true) != 0) return false;
            return pathParent[childLength] == _delimiter;
        }

        internal PathMapNode<T> AddLeafNode(string path)
        {
            var node = new PathMapNode<T>(path);
            int i = 0;
            // An index loop because RemoveAt shifts later leaves down; i advances only when
            // nothing was moved.
            while (i < _leafs.Count)
            {
                if (GetPathRelation(path, _leafs[i]._path) == 1)
                {
                    node._leafs.Add(_leafs[i]);
                    _leafs.RemoveAt(i);
                }
                else
                {
                    i++;
                }
            }
            _leafs.Add(node);
            return node;
        }

        /// <summary>
        /// Each node prints after its ancestors' paths, each followed by "-&gt;"; the root prints
        /// an empty line.
        /// </summary>
        public void Dump(string ident)
        {
            Console.WriteLine(ident + _path);
            foreach (PathMapNode<T> leaf in _leafs)
            {
                leaf.Dump(ident + _path + "->");
            }
        }
    }

    public class PathTree<T> where T : class
    {
        internal class SearchNodeResult<T1> where T1 : class
        {
            protected string _itemPath;
            public PathMapNode<T1>.TraverseNodeDelegate _callback;
            public T1 _result = default(T1);

            public SearchNodeResult(string itemPath)
            {
                _callback = SearchNodeCallback;
                _itemPath = itemPath;
            }

            /// <summary>
            /// Returning false on an exact match ends the traversal once the payload is taken.
            /// </summary>
            protected bool SearchNodeCallback(PathMapNode<T1> node)
            {
                if (PathMapNode<T1>.GetPathRelation(node.Path, _itemPath) == 0)
                {
                    _result = node.Payload;
                    return false;
                }
                return true;
            }
        }

        private PathMapNode<T> _root = new PathMapNode<T>("");

        public void AddObject(T obj, string path)
        {
            // An existing node with this path is reused, so its payload is replaced.
            PathMapNode<T> node = _root.AddLeaf(path);
            node.Payload = obj;
        }

        public T GetObject(string path)
        {
            var search = new SearchNodeResult<T>(path);
            _root.TraverseChildren(path, search._callback);
            return search._result;
        }

        public void Dump()
        {
            _root.Dump("");
        }
    }
}

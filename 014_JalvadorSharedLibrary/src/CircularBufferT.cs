/*
 * Keeps a fixed-size ring of singly linked nodes. Resize builds the ring, Next overwrites the slot
 * after the current one, and Peek walks the ring once, starting from the first node. Peek reports
 * values in slot order, not in write order: with size 3, the writes a, b, c, d leave the slots as
 * d, b, c, and that is the order Peek visits them.
 */
namespace Jalvador.SharedLibrary
{
    /// <summary>
    /// Circular buffer
    /// </summary>
    /// <typeparam name="T"></typeparam>
    public partial class CircularBufferT<T> where T : new()
    {
        public delegate void NodePeekFunc(T value);

        #region BufferNode

        private class BufferNode
        {
            #region Next

            public BufferNode Next { get; set; }

            #endregion

            #region Value

            public T Value { get; set; }

            #endregion
        }

        #endregion

        #region Members

        private BufferNode _firstNode;

        private BufferNode _currentNode;

        #endregion

        #region Constructors

        /// <summary>
        /// With size zero there are no nodes, so Peek visits nothing and Next throws
        /// NullReferenceException until Resize sets a positive size.
        /// </summary>
        public CircularBufferT()
            : this(0, default(T))
        {
        }

        public CircularBufferT(uint size, T initialValue)
        {
            Resize(size, initialValue);
        }

        #endregion

        #region Methods

        public void Resize(uint size)
        {
            Resize(size, new T());
        }

        /// <summary>
        /// Drops the old ring entirely, so earlier values are lost. It then appends size nodes and
        /// re-links the newest node to the first on each pass, which keeps the ring closed at every
        /// step. It ends with _currentNode on the last node, so the first Next writes into the
        /// first slot. For a reference type T, every node holds the same initialValue instance.
        /// </summary>
        public void Resize(uint size, T initialValue)
        {
            // Reset if previously allocated
            if (_firstNode != null)
            {
                _firstNode = null;
                _currentNode = null;
            }

            if (size > 0)
            {
                for (uint loopCtr = 0; loopCtr < size; loopCtr++)
                {
                    var oldNode = _currentNode;
                    _currentNode = new BufferNode();
                    _currentNode.Value = initialValue;
                    if (oldNode == null)
                    {
                        oldNode = _firstNode = _currentNode;
                    }
                    else
                    {
                        oldNode.Next = _currentNode;
                    }

                    // Make circular
                    _currentNode.Next = _firstNode;
                }
            }
        }

        /// <summary>
        /// Moves forward first and then writes, so _currentNode always holds the most recent value.
        /// </summary>
        public void Next(T value)
        {
            _currentNode = _currentNode.Next;
            _currentNode.Value = value;
        }

        public void Peek(NodePeekFunc func)
        {
            var node = _firstNode;
            while (node != null)
            {
                func(node.Value);
                // The walk stops when the following node is the first node again, so each node is
                // visited exactly once; with size 1 the node points to itself and func is called
                // once.
                node = node.Next == _firstNode ? null : node.Next;
            }
        }

        #endregion
    }
}

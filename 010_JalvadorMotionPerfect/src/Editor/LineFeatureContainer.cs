using System;
using System.Collections.Generic;
using System.Linq;
using ICSharpCode.AvalonEdit.Document;

namespace Jalvador.MotionPerfect.Editor
{
	/// <summary>
	/// Tracks one line through a TextAnchor, so its number follows edits. Each LineDecorationIndex
	/// has one owner slot.
	/// </summary>
	public class LineFeature
	{
		private TextAnchor _anchor;
		/// <summary>
		/// LineDecorationIndex.All is never a slot index. Every method checks for it before
		/// indexing.
		/// </summary>
		private object[] _decorators = new object[6]; // one for each LineDecorationIndex


		public LineFeature()
		{
		}
		public void Initialize(TextAnchor textAnchor)
		{
			if (textAnchor == null)
			{
				throw new ArgumentException("textAnchor");
			}
			// Reset comes first so an instance reused from the cache keeps no old decorations.
			Reset();
			_anchor = textAnchor;
		}
		public void Reset()
		{
			_anchor = null;
			for (int i = 0; i < _decorators.Length; i++)
			{
				_decorators[i] = null;
			}
		}

		/// <summary>
		/// obtain the line number (1-based).
		/// </summary>
		public int Line 
		{ 
			get 
			{ 
				// Valid only after Initialize. Returns -1 when the anchor is deleted or lies past
				// the end of the text.
				if (!_anchor.IsDeleted && (_anchor.Offset <= _anchor.Document.TextLength))
				{
					return _anchor.Line;
				}
				return -1; 
			} 
		}
		public TextAnchor Anchor 
		{
			get { return _anchor; }
		}

		/// <summary>
		/// set a decorator.
		/// </summary>
		/// <param name="dec"></param>
		/// <param name="owner"></param>
		/// <returns>
		///   true if the decorator was newly set (i.e., it was not set before);
		///   false if the decorator value was simply updated
		/// </returns>
		public bool SetDecoration(LineDecorationIndex dec, object owner)
		{
			if (owner == null)
			{
				throw new ArgumentNullException("owner");
			}
			if (dec != LineDecorationIndex.All)
			{
				var prev = _decorators[(int)dec];
				_decorators[(int)dec] = owner;
				// Returns true only if the slot was empty. Replacing an owner returns false.
				return prev == null;
			}
			return false;
		}
		public bool HasDecorations()
		{
			for (int i = 0; i < _decorators.Length; i++)
			{
				if (_decorators[i] != null)
				{
					return true;
				}
			}
			return false;
		}
		public bool RemoveDecoration(LineDecorationIndex dec)
		{
			if (dec != LineDecorationIndex.All)
			{
				var removed = _decorators[(int)dec];
				_decorators[(int)dec] = null;
				return removed != null;
			}
			else
			{
				bool removed = false;
				for (int i = 0; i < _decorators.Length; i++)
				{
					removed |= (_decorators[i] != null);
					_decorators[i] = null;
				}
				return removed;
			}
		}
		/// <summary>
		/// Clears only the first slot held by owner.
		/// </summary>
		public bool RemoveOwner(object owner)
		{
			for (int i = 0; i < _decorators.Length; i++)
			{
				if (_decorators[i] == owner)
				{
					_decorators[i] = null;
					return true;
				}
			}
			return false;
		}
		public bool HasDecorator(LineDecorationIndex dec)
		{
			return (dec != LineDecorationIndex.All) && (_decorators[(int)dec] != null);
		}
	}


	/// <summary>
	/// Coordinates a group of elements that have to be maintained in the AvalonEditor solution
	/// in semi-runtime (breakpoints, runtime error marks, highlight lines, etc.).
	/// </summary>
	public class LineFeatureContainer
	{
		/// <summary>
		/// Pool of LineFeature objects. Pop creates a new one when the pool is empty, and Push
		/// resets an item so pooled items hold no anchor.
		/// </summary>
		private class Cache : Stack<LineFeature>
		{
			public new LineFeature Pop()
			{
				if (Count == 0)
				{
					return new LineFeature();
				}
				return base.Pop();
			}

			public new void Push(LineFeature item)
			{
				item.Reset();
				base.Push(item);
			}
		}

		private Cache _cache = new Cache();
		private List<LineFeature> _elements = new List<LineFeature>();
		private TextDocument _document;
		public delegate void DecorationChangedDelegate(object sender, int line);

		public LineFeatureContainer(TextDocument document)
		{
			if (document == null)
			{
				throw new ArgumentException("document");
			}
			_document = document;
		}
		
		public void RemoveByOwner(object owner)
		{
			// Notifies before pruning. A feature left with no decorations goes back to the cache
			// and out of the list.
			_elements.RemoveAll((f) => 
				{ 
					if (f.RemoveOwner(owner)) 
						RaiseDecorationChanged(f); 
					if (!f.HasDecorations()) 
					{ 
						_cache.Push(f); 
						return true; 
					} 
					return false; 
				});
		}
		
		public event DecorationChangedDelegate DecorationChanged;

		private void RaiseDecorationChanged(LineFeature l)
		{
			// Listeners get a 0-based line. A deleted anchor gives -2.
			if (DecorationChanged != null)
				DecorationChanged(this, l.Line - 1);
		}

        public void RemoveAllDecorations(params LineDecorationIndex[] dec)
        {
            _elements.RemoveAll((f) => 
				{
					bool changed = false;
					for(int i = 0; i < dec.Length; i++)
					{
						if (f.RemoveDecoration(dec[i]))
							changed=true;
					}
					if (changed)
						RaiseDecorationChanged(f); 
					if (!f.HasDecorations()) 
					{ 
						_cache.Push(f); 
						return true; 
					} 
					return false; 
				});
        }
        /// <summary>
        /// sets the deco to the specified line and creates the LineFeature object on the fly (if not yet existing).
        /// </summary>
        /// <param name="line">Line value is 0-based here!</param>
        /// <param name="dec"></param>
        /// <param name="owner"></param>
        public bool SetDecoration(int line, LineDecorationIndex dec, object owner)
        {
			// line is 0-based here
            LineFeature feature = _elements.FirstOrDefault((fe) => (fe.Line == (line+1)));
            if (feature == null)
            {
                // The line must exist in the document. The anchor sits at the line start, and its
                // Deleted event drops the feature once that text is removed.
                var seg = _document.GetLineByNumber(line + 1);
                var anchor = _document.CreateAnchor(seg.Offset);
                anchor.Deleted += OnAnchorDeleted;
                feature = _cache.Pop();
                feature.Initialize(anchor);

                int index = 0;
                foreach (var element in _elements)
                {
                    if (element.Line > line)
                        break;
                    ++index;
                }
                _elements.Insert(index, feature);
            }
            // DecorationChanged is raised only when the slot was previously empty.
            bool res = (feature != null) && feature.SetDecoration(dec, owner);
			if (res)
				RaiseDecorationChanged(feature);
			return res;
		}

		/// <summary>
		/// Deleted features are recycled without raising DecorationChanged.
		/// </summary>
		private void OnAnchorDeleted(object sender, EventArgs args)
		{
			TextAnchor ta = (TextAnchor)sender;
			// remove all the dangling anchors
			_elements.RemoveAll((f) =>
				{
					if (f.Anchor == ta)
					{
						_cache.Push(f);
						return true;
					}
					return false;
				});
		}

		/// <summary>
		/// gets all LineFeatures - this can be used to display the features in a margin or similar
		/// </summary>
		public IEnumerable<LineFeature> Features { get { return _elements; } }




		
	}
}

/*
 * Hosts named pages on one control and shows the selected one, along with a shared focus manager
 * and one popup keyboard created on first use. Changing SelectedIndex hides the keyboard and calls
 * the outgoing and incoming pages' hooks before raising SelectionChanged.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using Jalvador.HMI.Controls;

namespace Jalvador.HMI.Support
{
	class PageManager : Control
	{
		private int _displayInfoMode;
		private TVBFocusManager _focusManager = new TVBFocusManager();
		private List<Page> _pages = new List<Page>();
		public bool BetaMode;
		/// <summary>
		/// -1 means no page is selected, and SelectedPage returns null in that case.
		/// </summary>
		private int _selectedIndex = -1;
		private Page SelectedPage
		{
			get
			{
				if (_selectedIndex < 0 || _pages.Count == 0)
					return null;
				return _pages[_selectedIndex];
			}
		}
		public int SelectedIndex
		{
			get { return _selectedIndex; }
			set
			{
				// Nothing runs when the index is unchanged, so setting the current index again
				// never raises SelectionChanged a second time.
				if (value != _selectedIndex)
				{
					ClosePopupKeyBoard();
					Page oldSel = SelectedPage;
					if (oldSel != null)
						oldSel.PreviewDeSelected();
					if (value >= 0 && value < _pages.Count)
					{
						Page p = _pages[value];
						p.PreviewSelected();
						p.Visible = true;
					}
					// _selectedIndex still holds the old index at this point, so this hides the
					// outgoing page after the incoming one has been made visible.
					if (SelectedPage != null)
						SelectedPage.Visible = false;
					_selectedIndex = value;
					// OnDeSelecetd and SelectionChanged run only after _selectedIndex is updated,
					// so handlers read the new selection.
					if (!ReferenceEquals(oldSel, SelectedPage))
					{
						if (oldSel != null)
							oldSel.OnDeSelecetd();
						if (SelectionChanged != null)
							SelectionChanged(this, EventArgs.Empty);
					}
				}
			}
		}
		public event EventHandler SelectionChanged;

		public PageManager(int displayInfoMode)
		{
			BackColor = SystemColors.Control;
			Visible = false;
			_displayInfoMode = displayInfoMode;
		}

		public Page Add(string pageName)
		{
			Page p = new Page(pageName, this);
			// A page takes the manager's client size at the moment it is added.
			p.Size = ClientSize;
			this.Controls.Add(p);
			_pages.Add(p);
			return p;
		}

		public void Clear()
		{
			_focusManager.Clear();
			ClosePopupKeyBoard();
			// Deselecting runs before the pages are removed and disposed, so the outgoing page's
			// hooks still act on a live control.
			SelectedIndex = -1;
			foreach (Page p in _pages)
			{
				this.Controls.Remove(p);
				p.Dispose();
			}
			_pages.Clear();
		}

		public TVBFocusManager FocusManager
		{
			get { return _focusManager; }
		}

		private Controls.TVBVirtKeyBoard _popupKeyboard;
		/// <summary>
		/// Returns page-level popup keyboard for use.
		/// </summary>
		/// <remarks>
		/// The keyboard is created on first use, on this control's thread.
		/// </remarks>
		public Controls.TVBVirtKeyBoard PopupKeyboard
		{
			get
			{
				if (_popupKeyboard == null)
				{
					// Invoke runs the creation on the thread that owns this control's handle, so
					// the handle must already exist. The Closed handler hides the keyboard again
					// through ClosePopupKeyBoard.
					Invoke(new GenericInvokeDelegate(() =>
					{
						_popupKeyboard = new TVBVirtKeyBoard();
						_popupKeyboard.Visible = false;
						_popupKeyboard.Closed += ((s, a) => this.ClosePopupKeyBoard());
						this.Controls.Add(_popupKeyboard);
					}));
				}
				return _popupKeyboard;
			}
		}
		public void ClosePopupKeyBoard()
		{
			// The disposed check lets Clear and SelectedIndex call this even after the keyboard
			// has been disposed.
			if (_popupKeyboard != null && !_popupKeyboard.IsDisposed)
			{
				_popupKeyboard.Visible = false;
			}
		}

		public int DisplayInfoMode
		{
			get { return _displayInfoMode; }
		}
	}
}

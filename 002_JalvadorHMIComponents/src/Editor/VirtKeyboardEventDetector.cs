/*
 * Tracks which event hosts in the editor have an action list containing an EventActionOpenKeyPad,
 * and raises IsVirtKbdUsedChanged when that set goes from empty to non-empty or back. Host
 * additions and removals in the editor, changes to a host's event-host list, replacement of an
 * ActionList and edits to an action collection each lead to ParseActions, or to RemoveHostsFor
 * followed by AddHostsFor. As a focused-mode provider it also supplies a popup keyboard host.
 * PrepareForDisplay picks a starting keyboard type, ExtendUI adds a selector for the types in use,
 * and SetLayout applies a type and highlights the controls that use it.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using Jalvador.HMIComponents.Properties; // for Localizable properties
using Timer = System.Timers.Timer;
using TooltipIcon = System.Windows.Forms.ToolTipIcon;
using System.Windows.Forms;
using System.Linq;

namespace Jalvador.HMIComponents.Editor
{
	/// <summary>контрол нашего HMI обнаружен</summary>
	internal class VirtKeyboardEventDetector : IFocusedModeProvider
	{
		public const string tvbVirtualKeyboardClass = "Jalvador.HMI.Controls.TVBVirtKeyBoard";
        private const string KeyboardStylePropertyName = "KeyboardStyle";

		private
			HMIEditorControl _editor;
		/// <summary>
		/// Event hosts whose action list currently opens the keypad; IsVirtKbdUsed is whether this
		/// set is non-empty.
		/// </summary>
		private
			HashSet<ContentHost.EventHost> _virtKbdEventHolders = new HashSet<ContentHost.EventHost>();
		/// <summary>
		/// Owner of each subscribed event host, used to find an event host from a changed
		/// collection and to detach event hosts an owner no longer lists.
		/// </summary>
		private
			Dictionary<ContentHost.EventHost, ControlHost> _eventHolderOwners = new Dictionary<ContentHost.EventHost, ControlHost>();
		private
			List<ControlHost> _highlighted = new List<ControlHost>();
		/// <exception cref="System.ArgumentNullException">editor == null</exception>
		public VirtKeyboardEventDetector(HMIEditorControl editor)
		{
			if (editor == null)
				throw new ArgumentNullException("editor");
			this._editor = editor;
            this._editor.ControlHostAdded += (s, a) => { this.AddSource(a); };
            this._editor.ControlHostRemoved += (s, a) => { this.RemoveSource(a); };
		}

		#region source detector
		private void OnActionListPropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			if (e.PropertyName == "ActionList")
			{
				var eh = sender as ContentHost.EventHost;
				if (eh != null)
					this.ParseActions(eh, true);
			}
		}

		private void ParseActions(ContentHost.EventHost eh, bool generateEvent)
		{
			// Captured before the set changes so the event fires only when the state actually
			// flips.
			bool oldstate = this.IsVirtKbdUsed;
			bool isVirtKeyboard = false;
			EventActionList al = eh.ActionList;
			if (al != null)
			{
				// Removing before adding leaves exactly one subscription when the same list is
				// parsed again; the other handlers use the same pattern.
				al.Actions.CollectionChanged -= OnActionCollectionChanged;
				al.Actions.CollectionChanged += OnActionCollectionChanged;
				EventActionOpenKeyPad op;
				foreach (EventActionBase act in al.Actions)
				{
					op = act as EventActionOpenKeyPad;
					if (op != null)
					{
						isVirtKeyboard = true;
						break;
					}
				}
			}
			if (isVirtKeyboard)
				_virtKbdEventHolders.Add(eh);
			else
				_virtKbdEventHolders.Remove(eh);

			// Callers that batch several updates pass false and raise the event once themselves.
			if (generateEvent && oldstate != this.IsVirtKbdUsed && null != IsVirtKbdUsedChanged)
				IsVirtKbdUsedChanged(this, EventArgs.Empty);
		}

		private void OnActionCollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
		{
			var coll = sender as System.Collections.ObjectModel.ObservableCollection<EventActionBase>;
			if (coll != null)
			{
				// Linear search for the event host whose current action list owns the changed
				// collection.
				var eh = this._eventHolderOwners.Keys
					.FirstOrDefault(evh => evh.ActionList != null && evh.ActionList.Actions == coll);
				if (eh != null)
					this.ParseActions(eh, true);
			}
		}
		public void AddSource(ControlHost src)
		{
			AddHostsFor(src, true);
		}
		public void AddHostsFor(ControlHost src, bool generateEvent)
		{
			src.EventHostsChanged -= this.OnEventHostListChanged;
			src.EventHostsChanged += this.OnEventHostListChanged;
			foreach (var eh in src.EventHosts)
			{
				eh.PropertyChanged -= this.OnActionListPropertyChanged;
				eh.PropertyChanged += this.OnActionListPropertyChanged;
				// Recorded so RemoveHostsFor can still find event hosts this owner has since
				// dropped from its list.
				this._eventHolderOwners[eh] = src;
				this.ParseActions(eh, generateEvent);
			}
		}

		private void RemoveHostsFor(ControlHost owner, bool generateEvent)
		{
			bool oldstate = this.IsVirtKbdUsed;

			owner.EventHostsChanged -= this.OnEventHostListChanged;
			// Joining the owner's current event hosts with those recorded for it covers both
			// listed and dropped ones. ToList runs the lazy query before the loop removes
			// dictionary entries, which would otherwise break the enumeration.
			var known = this._eventHolderOwners.Where(p => p.Value == owner).Select(p => p.Key);
			foreach (var eh in owner.EventHosts.Union(known).ToList())
			{
				ControlHost recorded;
				// Only entries that belong to this owner are detached; an event host recorded
				// under another owner is left alone.
				if (eh.Host == owner || (this._eventHolderOwners.TryGetValue(eh, out recorded) && recorded == owner))
				{
					eh.PropertyChanged -= this.OnActionListPropertyChanged;
					var ac = eh.ActionList;
					if (ac != null)
						ac.Actions.CollectionChanged -= this.OnActionCollectionChanged;
					this._virtKbdEventHolders.Remove(eh);
					this._eventHolderOwners.Remove(eh);
				}
			}

			if (generateEvent && oldstate != this.IsVirtKbdUsed && null != IsVirtKbdUsedChanged)
				IsVirtKbdUsedChanged(this, EventArgs.Empty);
		}
		public void RemoveSource(ControlHost src)
		{
			RemoveHostsFor(src, true);
		}
		private void OnEventHostListChanged(object sender, EventArgs args)
		{
			bool oldstate = this.IsVirtKbdUsed;
			var src = sender as ControlHost;
			if (src != null)
			{
				// just update the event set:
				this.RemoveHostsFor(src, false);
				this.AddHostsFor(src, false);
			}
			// The inner calls pass false, so this raises at most one event, and none if removal
			// and re-adding end in the same state.
			if (oldstate != this.IsVirtKbdUsed && null != IsVirtKbdUsedChanged)
				IsVirtKbdUsedChanged(this, EventArgs.Empty);
		}

		public event EventHandler IsVirtKbdUsedChanged;
		public bool IsVirtKbdUsed
		{
			get
			{
				return this._virtKbdEventHolders.Count > 0;
			}
		}

		#endregion


		#region IHostControlProvider Members
		internal IEnumerable<KeyValuePair<PropertyDescriptor, object>> GetVirtKeyboardParamListFromInstance( Control c )
		{
			return null;
		}
        public  string ControlTypeFullName { get { return tvbVirtualKeyboardClass; } }

        private string _startupLayout;
        private PropertyDescriptor _layoutProperty;

		public void PrepareForDisplay()
		{
		    EventActionOpenKeyPad pad = null;
            ContentHost.EventHost eh =null;
            // The first event host whose control is selected in the editor is used; otherwise the
            // last one enumerated wins, and HashSet order is not defined.
            foreach(var ehc in this._virtKbdEventHolders)
            {
                var h = ehc.Host as ControlHost;
                if (h == null) continue;
                eh = ehc;
                if (this._editor.Selection.Contains(h))
                  break;
            }
            if (eh != null && eh.HasActionList)
            {
                // The property is found by its exact name on the popup content's type; if that
                // type has none, no layout is applied.
                _layoutProperty = System.ComponentModel.TypeDescriptor.GetProperties(Control.Content.GetType())
                                                        .Find(VirtKeyboardEventDetector.KeyboardStylePropertyName, false);
                if (_layoutProperty != null)
                {
                    foreach (var action in eh.ActionList.Actions)
                    {
                        pad = action as EventActionOpenKeyPad;
                        if (pad != null)
                        {
                            // Every open-keypad action is applied in turn, so with several of them
                            // the last one sets _startupLayout.
                            _startupLayout = pad.InputType;
                            this.SetLayout(pad.InputType);
                        }
                    }
                }
            }
		}

        private void SetLayout(string layoutValue)
        {
            // устанавливаем тип виртуальной клавиатуры
            if (_layoutProperty!=null && _layoutProperty.Converter!=null)
            {
                try
                {
                    // A value the converter cannot handle throws NotSupportedException, which is
                    // ignored so highlighting still runs.
                    object val = _layoutProperty.Converter.ConvertFromString(layoutValue);
                    _layoutProperty.SetValue(Control.Content, val);
                }
                catch(NotSupportedException)
                {}
            }
            // выделяем те контролы, которые используют тип этой клавиатуры
            _highlighted.Clear();
            // The same _highlighted instance is cleared and refilled, so a mode holding it sees
            // the new contents; each control is added once even when several actions match.
            foreach (var eh in this._virtKbdEventHolders)
            {
                var h = eh.Host as ControlHost;
                if (h == null) continue;

                foreach (var action in eh.ActionList.Actions)
                {
                    var pad = action as EventActionOpenKeyPad;
                    if (pad != null && layoutValue == pad.InputType && false == _highlighted.Contains(h))
                        _highlighted.Add(h);
                }
            }
            // _editMode stays null until ExtendUI has run.
            if (this._editMode != null)
                this._editMode.HighlightedControls = _highlighted;       
        }
		ControlHost _host;
		
		/// <summary>инстанс контрола из палитры</summary>
		public ControlHost Control
		{
			get
			{
				// The popup host is created on first access and cached.
				if (_host == null)
					_host = _editor.GetOrCreatePopupHost(ControlTypeFullName);
				return _host;
			}
		}

		public string ToolTip
		{
			get
			{
				return Localizable.StrVirtualKeyboardSettings;
			}
		}

		#endregion

		Mode_FocusedEdit _editMode;

		#region IFocusedModeProvider Members

		public void ExtendUI(Mode_FocusedEdit mode, System.Windows.Forms.Control mainView)
		{
            this._editMode = mode;
            var ui = new KeyboardTypeSelectorControl();
            try
            {
                var kTypeList = new List<string>();
                foreach (var eventHost in this._virtKbdEventHolders)
                    foreach (EventActionBase action in eventHost.ActionList.Actions)
                    {
                        var pad = action as EventActionOpenKeyPad;
                        // Distinct keyboard types fill the combo box in first-seen order.
                        if (pad != null && !kTypeList.Contains(pad.InputType))
                            kTypeList.Add(pad.InputType);
                    }
                var cb = ui.comboBoxKbdTypes;
                cb.Items.AddRange(kTypeList.ToArray());
                // Preselects the type chosen by PrepareForDisplay; the handler is attached
                // afterwards so this initial selection does not call SetLayout.
                cb.SelectedItem = _startupLayout;
                cb.SelectedIndexChanged += (s,e) => { this.SetLayout(cb.SelectedItem as string); };
                

                // set view size
                cb.Width = cb.DropDownWidth + SystemInformation.VerticalScrollBarThumbHeight;
                ui.Location = new Point(mainView.Left + 6, mainView.Top);
                ui.ResumeLayout();
            }
            finally
            {
                ui.ResumeLayout(true);
            }
            // The selector takes the main view's old top position and the view moves down by its
            // height, so the two do not overlap.
            mainView.Top += ui.Height;
            mode.Controls.Add(ui);
            mode.HighlightedControls = _highlighted;
        }
		#endregion
	}
}// end of ns

/*
 * Wraps a Windows Forms control placed on an editor page and pairs each of its properties and
 * events, as enumerated by a TGT, with a host object that carries a data binding or an event
 * action list. Replacing a binding or an action list through its setter records an undo action in
 * the editor and marks the page modified. A loaded ComponentDescriptor is applied member by member
 * through ApplyPropertyValue and ApplyEventValue, and CreateDescriptor turns the current state
 * back into a descriptor. Members that find no host are kept aside in _originalType and written
 * back unchanged. InitMemberHosts or CopyMemberHosts must run before values are applied, because
 * every lookup searches the host lists they build.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Linq;
using System.Windows.Forms;
using Jalvador.TGDLib;
using static Jalvador.TGDLib.TGDData;
using Jalvador.HMIComponents.Editor.Undo;

namespace Jalvador.HMIComponents.Editor
{
    public class ContentHost : System.Windows.Forms.Control
    {
        #region Member hosting structures

        /// <summary>
        /// Links a component-model member descriptor, the TGT metadata for the same member and the
        /// owning ContentHost. The constructor is protected, so instances are only created through
        /// PropertyHost or EventHost.
        /// </summary>
        public class MemberHost : NotifyPropertyChangedBase
        {
        	public ContentHost Host { get; private set; }
        	public MemberDescriptor Descriptor { get; private set; }
        	public Member TGTInfo { get; private set; }

        	protected MemberHost(ContentHost host, MemberDescriptor descriptor, Member tgtInfo)
        	{
        	    Host = host;
        	    Descriptor = descriptor;
        	    TGTInfo = tgtInfo;
        	}
        }

        public class PropertyHost : MemberHost, INameChangeDependant
        {
            /// <summary>
            /// Hides the base member with a typed view; the `as` cast yields null if the stored
            /// descriptor is not a PropertyDescriptor.
            /// </summary>
            public PropertyDescriptor Descriptor => base.Descriptor as PropertyDescriptor;
            public Property TGTInfo => base.TGTInfo as Property;

            /// <summary>
            /// Null means the property is unbound; IsBound is computed from this field alone.
            /// </summary>
            PropertyDataBinding _binding;
            public PropertyDataBinding Binding
            {
                get { return _binding; }
                set
                {
                    // Assigning the value already held does nothing: no undo entry, no
                    // notifications and no page-modified flag.
                    if (_binding != value)
                    {
                        var editor = (Host == null) ? null : Host.Editor;
                        if (editor != null)
                        {
                            // The undo action is created before the field changes, so it captures
                            // both the previous binding and the new one, keyed by host name and
                            // property name.
                            editor.AddUndoAction(
                                new UndoPropertyBindingChange(editor, Host.Name, Descriptor.Name,
                                    _binding,
                                    value
                                ));
                        }
                        _binding = value;
                        // IsBound is raised as well as Binding because it is derived from the same
                        // field.
                        NotifyPropertyChanged("IsBound");
                        NotifyPropertyChanged("Binding");
                        Host.Editor.IsPageModified = true;
                    }
                }
            }

            public bool IsBound => (_binding != null);

            /// <summary>
            /// Returns a binding the caller can edit without touching the stored one. When unbound,
            /// it builds a fresh binding with a null source, the TGT binding mode passed for both
            /// mode arguments, the TGT default write event and a refresh-time argument of 500.
            /// </summary>
            public PropertyDataBinding GetBindingCopy()
            {
                PropertyDataBinding binding;
                if (_binding != null)
                {
                    binding = _binding.Clone();
                }
                else
                {
                    string controlName = Host.Content.Name;
                    string memberName = Descriptor.Name;
                    binding = new PropertyDataBinding(controlName, memberName, null,
                        TGTInfo.BindingMode, TGTInfo.BindingMode, TGTInfo.DefaultWriteEvent, 500);
                }

                return binding;
            }

            public PropertyHost(ContentHost host, PropertyDescriptor descriptor, Property tgtInfo) :
                base(host, descriptor, tgtInfo)
            {
            }

            /// <summary>
            /// The clone shares the descriptor and TGT metadata but gets its own binding copy. The
            /// field is assigned directly, so cloning adds no undo entry and leaves the
            /// page-modified flag alone. Because _binding is non-null here, GetBindingCopy always
            /// takes its Clone branch.
            /// </summary>
            public ContentHost.PropertyHost CloneFor(ContentHost host)
            {
                var clone = new PropertyHost(host, Descriptor, TGTInfo);
                if (_binding != null)
                    clone._binding = GetBindingCopy();

                return clone;
            }

            /// <summary>
            /// Updates control-name references inside the existing binding object in place. It does
            /// not go through the Binding setter, so a rename records no undo action for the
            /// binding.
            /// </summary>
            public void ApplyControlNameChange(string oldName, string newName)
            {
                var binding = Binding;
                if (binding != null)
                    binding.ApplyControlNameChange(oldName, newName);
            }
        }

        /// <summary>
        /// Event counterpart of PropertyHost; its state is the list of actions to run when the
        /// event fires, or null when none are assigned.
        /// </summary>
        public class EventHost : MemberHost
        {
            public EventDescriptor Descriptor => base.Descriptor as EventDescriptor;
            public Event TGTInfo => base.TGTInfo as Event;

            EventActionList _actionList;
            public EventActionList ActionList
            {
                get { return _actionList; }
                set
                {
                    // Same change-only rule as PropertyHost.Binding: the undo entry holds the old
                    // and new lists, then both ActionList and HasActionList are raised.
                    if (_actionList != value)
                    {
                        var host = Host;
                        var editor = (host == null) ? null : host.Editor;
                        if (editor != null)
                        {
                            editor.AddUndoAction(
                                new UndoEventActionsChanged(editor, Host.Name, Descriptor.Name,
                                    _actionList,
                                    value
                                ));
                        }
                        _actionList = value;
                        NotifyPropertyChanged("ActionList");
                        NotifyPropertyChanged("HasActionList");
                        Host.Editor.IsPageModified = true;
                    }
                }
            }

            public bool HasActionList => (_actionList != null);

            /// <summary>
            /// When no list exists, returns an empty list owned by this host with UIControl and
            /// UIMember already set to the control and event names.
            /// </summary>
            public EventActionList GetActionListCopy()
            {
                EventActionList copy;
                if (_actionList != null)
                {
                    copy = _actionList.Clone();
                }
                else
                {
                    string controlName = Host.Content.Name;
                    string memberName = Descriptor.Name;
                    copy = new EventActionList(this)
                    {
                        UIControl = controlName,
                        UIMember = memberName
                    };
                }

                return copy;
            }

            public EventHost(ContentHost host, EventDescriptor descriptor, Event tgtInfo) :
                base(host, descriptor, tgtInfo)
            {
            }

            /// <summary>
            /// Like PropertyHost.CloneFor, the new host gets an independent list copy with no undo
            /// entry recorded.
            /// </summary>
            public ContentHost.EventHost CloneFor(ContentHost host)
            {
                var clone = new EventHost(host, Descriptor, TGTInfo);
                if (_actionList != null)
                    clone._actionList = GetActionListCopy();

                return clone;
            }

            /// <summary>
            /// Only actions that implement INameChangeDependant are updated; any other action in
            /// the list keeps its text unchanged.
            /// </summary>
            public void ApplyControlNameChange(string oldName, string newName)
            {
                var actionList = ActionList;
                if (actionList != null)
                {
                    foreach (EventActionBase action in actionList.Actions)
                    {
                        var dependant = action as INameChangeDependant;
                        if (dependant != null)
                            dependant.ApplyControlNameChange(oldName, newName);
                    }
                }
            }
        }


        #endregion

        /// <summary>
        /// Full type name of the placeholder control used in place of an unrecognized control;
        /// IsDummyType compares against it ordinally, so case must match exactly.
        /// </summary>
        public const string ControlDummyClassName = "Jalvador.HMI.Controls.TVBUnknown";
        public event EventHandler PropertyHostsChanged;

        public IEnumerable<PropertyHost> PropertyHosts => _propertyHosts;
        /// <summary>
        /// Rebuilt as a whole by InitMemberHosts and CopyMemberHosts; the name lookups below search
        /// this list.
        /// </summary>
        protected readonly List<PropertyHost> _propertyHosts = new List<PropertyHost>();

        public event EventHandler EventHostsChanged;
        public IEnumerable<EventHost> EventHosts => _eventHosts;
        protected readonly List<EventHost> _eventHosts = new List<EventHost>();

        /// <summary>
        /// Flags combine. VisualEffects holds the requested effects, and AllowedVisualEffects masks
        /// which of them IsVisualEffectOn reports.
        /// </summary>
        [Flags]
        public enum VisualEffect : byte
        {
            None = 0,
            ContentHighlight = 0x01,
            BorderHighlight = 0x02,
            Frame = 0x04,
            AnchorIcon = 0x08,
        }

        public HMIEditorControl Editor => _editor;
        public Control Content => _content;

        public bool IsPopup { get { return _isPopup; } set { _isPopup = value; } }

        /// <summary>
        /// 0xFF sets every bit, so every effect starts out allowed.
        /// </summary>
        private VisualEffect _allowedVisualEffects = (VisualEffect) 0xFF;
        #region Hosting and mimicking

        protected readonly HMIEditorControl _editor;
        protected Control _content;
        /// <summary>
        /// Holds the original assembly and type names plus any loaded properties and events that
        /// found no matching host. CreateDescriptor writes all of these back.
        /// </summary>
        protected ComponentDescriptor _originalType = new ComponentDescriptor();
        protected bool _isPopup;

        /// <summary>
        /// Static counter shared by all hosts and advanced only when no name is supplied, so the
        /// first unnamed host becomes "host_1" and the next "host_2".
        /// </summary>
        static int _hostID = 1;

        public ContentHost(HMIEditorControl editor, Control content, string hostName, string originalAssemblyName,
            string originalTypeName)
        {
            if (editor == null) throw new ArgumentNullException(nameof(editor));
            _editor = editor;
            if (content == null) throw new ArgumentNullException(nameof(content));
            // Only the original type name is required; originalAssemblyName may be null or empty.
            if (String.IsNullOrEmpty(originalTypeName)) throw new ArgumentException(nameof(originalTypeName));
            _content = content;
            Name = String.IsNullOrEmpty(hostName) ? $"host_{_hostID++}" : hostName;

            // Dummy detection looks at the runtime type of the hosted control, not at
            // originalTypeName.
            _isDummy = IsDummyType(content.GetType().FullName);

            _originalType.AssemblyName = originalAssemblyName;
            _originalType.ControlType = originalTypeName;

            // For the placeholder control, sets its Message property, if it has one, to the short
            // form of the original type name. The null-conditional call skips this when no such
            // property exists.
            if (_isDummy)
            {
                var messageProp = content.GetType().GetProperty("Message");
                messageProp?.SetValue(content, Property.ShortTypeName(originalTypeName), null);
            }
        }

        /// <summary>
        /// After disposal Content returns null, and the stored original type information is
        /// dropped.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            _content = null;
            _originalType = null;
            base.Dispose(disposing);
        }

        /// <summary>
        /// Clearing first means a repeated call replaces the hosts instead of appending. Existing
        /// bindings and action lists are discarded without undo entries, and both change events
        /// fire only after both lists are rebuilt.
        /// </summary>
        public void InitMemberHosts(TGT tgt)
        {
            if (tgt == null)
                throw new ArgumentNullException(nameof(tgt));
            _propertyHosts.Clear();
            tgt.EnumeratePropertiesOf(_content, (component, property, pd) =>
            {
                _propertyHosts.Add(new PropertyHost(this, pd, property));
                return true;
            });

            _eventHosts.Clear();
            tgt.EnumerateEventsOf(_content, (component, ev, ed) =>
            {
                _eventHosts.Add(new EventHost(this, ed, ev));
                return true;
            });

            FirePropertyHostsChanged();
            FireEventHostsChanged();
        }

        /// <summary>
        /// Requires the exact same runtime content type, so a subclass is rejected. Bindings and
        /// actions are copied through CloneFor so each host can edit them independently, and the
        /// popup flag is copied too. Unrecognized members kept in _originalType are not copied.
        /// </summary>
        public void CopyMemberHosts(ContentHost host)
        {
            if (host == null)
                throw new ArgumentNullException(nameof(host));
            if (host.Content.GetType() != this.Content.GetType())
                throw new ArgumentException(Properties.Localizable.StrCopyingHostedContentOfDifferentType, nameof(host));

            _propertyHosts.Clear();
            foreach (PropertyHost prop in host.PropertyHosts)
            {
                _propertyHosts.Add(prop.CloneFor(this));
            }

            _eventHosts.Clear();
            foreach (EventHost evnt in host.EventHosts)
            {
                _eventHosts.Add(evnt.CloneFor(this));
            }

            _isPopup = host.IsPopup;

            FirePropertyHostsChanged();
            FireEventHostsChanged();
        }

        /// <summary>
        /// SingleOrDefault returns null when no host matches and throws if two hosts share the
        /// name. The ApplyPropertyValue and ApplyEventValue lookups use FirstOrDefault, which
        /// accepts duplicates.
        /// </summary>
        public PropertyHost GetPropertyHost(string propName)
        {
            return PropertyHosts.SingleOrDefault(ph => ph.Descriptor.Name == propName);
        }

        public EventHost GetEventHost(string eventName)
        {
            return EventHosts.SingleOrDefault(ph => ph.Descriptor.Name == eventName);
        }

        /// <summary>
        /// Returns silently for a null or empty value, a read-only property or a disposed host.
        /// Otherwise it parses the string to the property's type using the given context and sets
        /// it on the hosted control. An empty string therefore can never be applied through this
        /// path.
        /// </summary>
        public virtual void ApplyPropertyValue(PropertyDescriptor descriptor, string value, IControlContext context)
        {
            if (string.IsNullOrEmpty(value))
                return;

            if (descriptor.IsReadOnly)
            {
                return;
            }

            if (_content == null)
                return;

            object actualValue = Serializers.ParseValue(value, descriptor.PropertyType, context);
            descriptor.SetValue(_content, actualValue);
        }

        /// <summary>
        /// The plain value is applied before the binding. Assigning host.Binding goes through its
        /// setter, so loading a bound property also records an undo action and marks the page
        /// modified.
        /// </summary>
        public virtual void ApplyPropertyValue(ComponentDescriptor.Property prop, IControlContext context)
        {
            string propName = prop.Name;
            PropertyHost host = PropertyHosts.FirstOrDefault(ph_ => (ph_.Descriptor.Name == propName));
            if (host != null)
            {
                ApplyPropertyValue(host.Descriptor, prop.Value, context);
                if (prop.Binding.HasValue)
                {
                    MCSourceBase source = MCSourceBase.FromTGDBinding(prop.Binding._mcSource);
                    host.Binding = new PropertyDataBinding(
                        _content.Name,
                        propName,
                        source,
                        prop.Binding._mode,
                        host.TGTInfo.BindingMode,
                        prop.Binding._writeEvent,
                        prop.Binding._refreshTime);

                    // For a binding that reads another control's property, it looks up that
                    // sibling and checks by reflection that the property exists, setting the flag
                    // when it does not. If the sibling itself is not found, the flag is left as it
                    // was.
                    var sourceToControlProperty = source as MCSourceToControlProperty;
                    if (sourceToControlProperty != null)
                    {
                        var c = context.FindSiblingControl(sourceToControlProperty.ControlName);
                        if (c != null)
                        {
                            var displayedProp = c.GetType().GetProperty(sourceToControlProperty.PropertyName);
                            sourceToControlProperty.RefersToUnrecognizedProperty = (displayedProp == null);
                        }
                    }
                }
            }
            else
            {
                // A property with no matching host is stored as a clone so that CreateDescriptor
                // can write it back unchanged.
                _originalType.Properties.Add(prop.Clone());
            }
        }

        public void ApplyEventValue(ComponentDescriptor.Event ev, IControlContext context)
        {
            string evName = ev.Name;
            EventHost host = EventHosts.FirstOrDefault(e_ => (e_.Descriptor.Name == evName));
            if (host != null)
            {
                // An event with zero actions leaves any existing list untouched. Otherwise a new
                // list replaces it through the setter, which adds an undo entry and marks the page
                // modified.
                if (ev.Actions.Count > 0)
                {
                    var list = new EventActionList(host)
                    {
                        UIControl = _content.Name,
                        UIMember = ev.Name
                    };
                    foreach (ComponentDescriptor.EventAction act in ev.Actions)
                    {
                        var action = EventActionBase.FromTGDAction(act.Action);
                        list.Actions.Add(action);
                    }
                    host.ActionList = list;
                }
            }
            else
            {
                _originalType.Events.Add(ev.Clone());
            }
        }


        /// <summary>
        /// Returns null for a null value. Any non-null PasswordChar value is reported as "*"; every
        /// other value goes through Serializers.SerializeValue.
        /// </summary>
        public static string ValueFromControl(PropertyDescriptor pd, Control c)
        {
            object value = pd.GetValue(c);
            if (value != null)
                if (pd.Name.Equals("PasswordChar"))
                    return "*";
                else
                    return Serializers.SerializeValue(value);
            return null;
        }

        /// <summary>
        /// Every property host and event host is considered for the descriptor, while each
        /// unrecognized member that was set aside is appended as a clone.
        /// </summary>
        public virtual ComponentDescriptor CreateDescriptor()
        {
            var cd = new ComponentDescriptor();
            var c = Content;
            var type = c.GetType();

            foreach (PropertyHost pHost in PropertyHosts)
            {
                PropertyDescriptor pd = pHost.Descriptor;
                string epValue = ValueFromControl(pd, c);
                string defValue = pHost.TGTInfo.DefaultValue;

                // A property is saved when it is bound, or when its serialized value is non-empty
                // and either there is no default or the value differs from it. Example: value "10"
                // with default "10" is skipped unless bound, while value "10" with an empty
                // default is saved.
                bool save =
                     (pHost.Binding != null) ||
                     (!string.IsNullOrEmpty(epValue) && (string.IsNullOrEmpty(defValue) || epValue != defValue));
                if (save)
                {
                    var prop = new ComponentDescriptor.Property();
                    prop.PropertyType = pd.PropertyType.ToString();
                    prop.Name = pd.Name;
                    prop.Value = epValue;

                    var binding = pHost.Binding;
                    // Binding details are filled in only when the binding has a source, so a bound
                    // property with a null source is saved with its value but no binding data.
                    if ((binding != null) && (binding.MCSource != null))
                    {
                        prop.Binding._mcSource = binding.MCSource.TGDString;
                        prop.Binding._mode = binding.Mode;
                        prop.Binding._writeEvent = binding.WriteEvent;
                        prop.Binding._refreshTime = binding.RefreshTime;
                    }

                    cd.Properties.Add(prop);
                }
            }

            foreach (EventHost ehost in EventHosts)
            {
                if (ehost.ActionList != null)
                {
                    var ev = new ComponentDescriptor.Event();
                    ev.Name = ehost.Descriptor.Name;
                    foreach (EventActionBase act in ehost.ActionList.Actions)
                    {
                        // Lets EventActionOpenKeyPad adjust each action against the hosted control
                        // before its TGD string is taken.
                        EventActionOpenKeyPad.PatchAction(Content, act);
                        var ea = new ComponentDescriptor.EventAction { Action = act.TGDString };
                        ev.Actions.Add(ea);
                    }
                    cd.Events.Add(ev);
                }
            }

            cd.Name = c.Name;
            cd.ControlType = type.ToString();
            cd.AssemblyName = LoadedAssembly.GetAssemblyName(type);
            cd.IsPopup = IsPopup;

            // When present, the stored unrecognized members are appended and the type and assembly
            // names are replaced by the constructor's original ones. This is how a dummy host
            // saves under the type it stands in for.
            if (_originalType != null)
            {
                foreach (ComponentDescriptor.Property p in _originalType.Properties)
                {
                    cd.Properties.Add(p.Clone());
                }
                foreach (ComponentDescriptor.Event ev in _originalType.Events)
                {
                    cd.Events.Add(ev.Clone());
                }
                cd.ControlType = _originalType.ControlType;
                cd.AssemblyName = _originalType.AssemblyName;
            }

            return cd;
        }


        #endregion

        #region Visual effects

        VisualEffect _visualEffects;
        /// <summary>
        /// The setter repaints only when the mask actually changes.
        /// </summary>
        public VisualEffect AllowedVisualEffects
        {
            get { return _allowedVisualEffects; }
            set
            {
                if (value != _allowedVisualEffects)
                {
                    _allowedVisualEffects = value;
                    Invalidate();
                }
            }
        }

        public VisualEffect VisualEffects
        {
            get { return _visualEffects; }
            set
            {
                if (value != _visualEffects)
                {
                    _visualEffects = value;
                    Invalidate();
                }
            }
        }


        /// <summary>
        /// Requires every bit of effect to be both requested and allowed. Example: with
        /// ContentHighlight and Frame requested but Frame not allowed, IsVisualEffectOn(Frame) is
        /// false while HasVisualEffect(Frame) is true.
        /// </summary>
        protected bool IsVisualEffectOn(VisualEffect effect)
        {
            return ((_visualEffects & _allowedVisualEffects & effect) == effect);
        }

        protected bool IsVisualEffectAllowed(VisualEffect effect)
        {
            return ((_allowedVisualEffects & effect) == effect);
        }

        /// <summary>
        /// Goes through the VisualEffects property, so a repaint happens only when the flags
        /// change.
        /// </summary>
        public void SetVisualEffect(VisualEffect effect, bool on)
        {
            if (on)
                VisualEffects |= effect;
            else
                VisualEffects &= ~effect;
        }

        /// <summary>
        /// Ignores the allowed mask and checks only the requested flags.
        /// </summary>
        public bool HasVisualEffect(VisualEffect effect)
        {
            return ((_visualEffects & effect) == effect);
        }


        #endregion

        #region Validation against PLC variables, pages and labels

        /// <summary>
        /// Only existing bindings and action lists are validated; unbound properties and events
        /// without actions are skipped.
        /// </summary>
        public void ValidateAgainst(IBindingAndEventActionValidator validator)
        {
            foreach (PropertyHost p in PropertyHosts)
            {
                if (p.Binding != null)
                    p.Binding.ValidateAgainst(validator);
            }
            foreach (EventHost e in EventHosts)
            {
                if (e.ActionList != null)
                    e.ActionList.ValidateAgainst(validator);
            }
        }

        #endregion

        #region Rename control

        /// <summary>
        /// Propagates a control rename to every property and event host on this control.
        /// </summary>
        internal void ApplyControlNameChange(string oldName, string newName)
        {
            foreach (PropertyHost p in PropertyHosts)
                p.ApplyControlNameChange(oldName, newName);
            foreach (EventHost e in EventHosts)
                e.ApplyControlNameChange(oldName, newName);
        }

        #endregion

        #region Unrecognized types

        // True for objects of ContentHost type hosting unrecognized controls, which have been replaced with
        // dummy ones.
        public bool IsDummy => _isDummy;
        /// <summary>
        /// Set once in the constructor from the runtime type of the hosted control.
        /// </summary>
        private bool _isDummy;

        /// <summary>
        /// Both return the live lists, so changes made through them alter what CreateDescriptor
        /// writes.
        /// </summary>
        public List<ComponentDescriptor.Property> UnrecognizedProperties => _originalType.Properties;
        public List<ComponentDescriptor.Event> UnrecognizedEvents => _originalType.Events;

        /// <summary>
        /// Returns null for a recognized control even though _originalType.ControlType is still
        /// set.
        /// </summary>
        public string UnrecognizedType
        {
            get
            {
                if (!IsDummy)
                    return null;
                return _originalType.ControlType;
            }
        }

        /// <summary>
        /// Also true for a recognized control that received properties or events without a matching
        /// host.
        /// </summary>
        public bool HasUnrecognizedContent
        {
            get
            {
                return _isDummy || (_originalType.Properties.Count > 0) || (_originalType.Events.Count > 0);
            }
        }

        public static bool IsDummyType(string typeName)
        {
            return (String.CompareOrdinal(ControlDummyClassName, typeName) == 0);
        }

        #endregion

        #region Firing events

        /// <summary>
        /// The null-conditional invoke makes firing with no subscribers a no-op.
        /// </summary>
        private void FirePropertyHostsChanged()
        {
            PropertyHostsChanged?.Invoke(this, EventArgs.Empty);
        }

        private void FireEventHostsChanged()
        {
            EventHostsChanged?.Invoke(this, EventArgs.Empty);
        }


        #endregion
    }
}

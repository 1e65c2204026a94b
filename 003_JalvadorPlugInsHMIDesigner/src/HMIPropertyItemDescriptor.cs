/*
 * Supplies a property-grid item for one property across one or more selected HMI content hosts,
 * choosing display and editor templates from the shared HMI resource dictionary. The constructor
 * passes each host's Content to the base descriptor, keeps the hosts, and hooks the first host's
 * property host. Setting the value goes through the editor control's undo grouping. For Top/Left
 * and Width/Height it also listens to each control's Location or Size changes, and it keeps those
 * registrations so Dispose, also run by the finalizer, can remove them.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Forms;
using Jalvador.HMIComponents.Editor;
using Jalvador.SharedLibrary;
using Jalvador.TGDLib;
using Jalvador.PlugIns.HMIDesigner.Properties;
using System.ComponentModel.Design;

namespace Jalvador.PlugIns.HMIDesigner
{
    internal class HMIPropertyItemDescriptor : PropertyItemDescriptor
    {
        #region Private Fields
        DataTemplate _dtDisplayNameTemplate;
        DataTemplate _dtBindingEditor;
        /// <summary>
        /// Only the ContentHost items from the constructor's objects, in their original order; null
        /// when objects was null.
        /// </summary>
        ContentHost[] _hosts;
        ContentHost _firstHost;
        /// <summary>
        /// Property host on the first host that matches the first descriptor's name; null when
        /// there is no host.
        /// </summary>
        ContentHost.PropertyHost _firstPropertyHost;
        /// <summary>
        /// Descriptor and control pairs passed to AddValueChanged, kept so Dispose can remove
        /// exactly those handlers; stays null until the first one is wired.
        /// </summary>
        List<KeyValuePair<PropertyDescriptor, Control>> _patchedNotifications;
        #endregion

        #region Public Properties
        public PageEditor Editor { get; private set; }

        public HMIEditorControl EditorControl
        {
            // Yields null rather than throwing when no editor was supplied.
            get { return Editor == null ? null : Editor.__EditorComponent.EditorControl; }
        }

      
        public IEnumerable<ContentHost> Hosts
        {
            get { return _hosts; }
        }

        #endregion

        #region Constructor

        /// <summary>
        /// Any object that is not a ContentHost is dropped before reaching the base class, so the
        /// base values come from the hosts' Content controls.
        /// </summary>
        public HMIPropertyItemDescriptor(object[] objects, PropertyDescriptor[] descriptors, PageEditor editor)
            : base((objects == null ? null : objects.OfType<ContentHost>().Select(host => host.Content).ToArray()), descriptors)
        {
            _hosts = (objects == null ? null : objects.OfType<ContentHost>().ToArray());
            _firstHost = (_hosts == null || _hosts.Length == 0 ? null : _hosts[0]);
            // Only the first descriptor's name is looked up, and only on the first host.
            _firstPropertyHost = (_firstHost == null ? null : _firstHost.GetPropertyHost(descriptors[0].Name));
            if (_firstPropertyHost != null)
            {
                _firstPropertyHost.PropertyChanged += new PropertyChangedEventHandler(PropertyHost_PropertyChanged);
            }
            Editor = editor;
            //Default DataTemplate for displaying the Property Name
            _dtDisplayNameTemplate = HMIResourceDictionary.Instance["dtPropertyDisplayName"] as DataTemplate;
            _dtBindingEditor = HMIResourceDictionary.Instance["dtBindingEditor"] as DataTemplate;
            // Runs before the validation check, and after _hosts is set because the patching reads
            // it.
            PatchSizeAndLocationNotifications(objects, descriptors);
            if (PropertyHost != null && PropertyHost.IsBound)
            {
                // A property that is already bound gets its binding queued for validation as soon
                // as the item is built.
                editor.Validator.ScheduleValidation(PropertyHost.Binding);
            }
        }

        public override void Dispose()
        {
            if (_firstPropertyHost != null)
            {
                // A newly created delegate removes the earlier one because delegates with the same
                // target and method compare equal.
                _firstPropertyHost.PropertyChanged -= new PropertyChangedEventHandler(PropertyHost_PropertyChanged);
                // Clearing the reference makes a second Dispose skip this block, which matters
                // because the finalizer calls Dispose again.
                _firstPropertyHost = null;
            }
            if (_patchedNotifications != null)
            {
                foreach (KeyValuePair<PropertyDescriptor, Control> pair in _patchedNotifications)
                {
                    // Removes the handler from the same descriptor and control pair it was added
                    // to in WireUpToPropertyChange.
                    pair.Key.RemoveValueChanged(pair.Value, new EventHandler(this.PropertyChangedHandler));
                }
                _patchedNotifications.Clear();
                _patchedNotifications = null;
            }
            base.Dispose();
        }

        ~HMIPropertyItemDescriptor()
        {
            Dispose();
        }
        #endregion

     

        #region Event Handlers
        private void PropertyHost_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {

        }
        #endregion

        #region Public Methods
    
        public override DataTemplate DisplayNameTemplate
        {
            get
            {
                return _dtDisplayNameTemplate;
            }
        }

        public ContentHost.PropertyHost PropertyHost
        {
            get
            {
                return _firstPropertyHost;
            }
        }

        public override object Value
        {
            get
            {
                return base.Value;
            }
            set
            {
                bool undoOpened = false;
                try
                {
                    // The undo group is titled from the localized format with DisplayName, so the
                    // whole base assignment, across every selected control, forms one undo step.
                    undoOpened = EditorControl.OpenUndoGroup(string.Format(Localizable.StrChanged_0_, DisplayName));
                    base.Value = value;
                }
                finally
                {
                    // The group is closed only if it was opened, and the finally block closes it
                    // even when the base setter throws.
                    if (undoOpened)
                    {
                        EditorControl.CloseUndoGroup();
                    }
                }
            }
        }

        public override DataTemplate EditorTemplate
        {
            get
            {
                // Without a property type, none of the special editors can be chosen.
                if (Type == null)
                {
                    return base.EditorTemplate;
                }
                // Checks run in order and the first match wins; for example, an enum property
                // named "Name" gets the control-name editor, not the enum editor.
                if (Type.FullName == typeof(Control).FullName)
                {
                    return HMIResourceDictionary.Instance["dtFormsControlEditor"] as DataTemplate;
                }
                else if (Type.FullName == typeof(System.Drawing.Image).FullName)
                {
                    return HMIResourceDictionary.Instance["dtFormsImageEditor"] as DataTemplate;
                }
                else if (Name == "Name")
                {
                    return HMIResourceDictionary.Instance["dtControlNameEditor"] as DataTemplate;
                }
                else if (Name == "Text")
                {
                    // A "Text" property declared on the TVBComboBox type gets a read-only string
                    // editor; on any other type it gets the normal text editor.
                    if (PropertyHost.Descriptor.ComponentType.FullName == "Jalvador.HMI.Controls.TVBComboBox")
                    {
                        return HMIResourceDictionary.Instance["dtReadOnlyStringEditor"] as DataTemplate;
                    }
                    else
                    {
                        return HMIResourceDictionary.Instance["dtControlTextEditor"] as DataTemplate;
                    }
                }
                else if (Name == "ItemsString")
                {
                    return HMIResourceDictionary.Instance["dtItemsStringEditor"] as DataTemplate;
                }
                else if (Type.IsEnum)
                {
                    return HMIResourceDictionary.Instance["dtEnumEditor"] as DataTemplate;
                }
                else if (Name == "PreferredLocale" && Type.Name == "String")
                {
                    return HMIResourceDictionary.Instance["dtLocaleEditor"] as DataTemplate;
                }
                else if (Type == typeof(Double))
                {
                    return HMIResourceDictionary.Instance["dtDoubleEditor"] as DataTemplate;
                }

                return base.EditorTemplate;
            }
        }
        #endregion

        #region Private Methods
        void PatchSizeAndLocationNotifications(object[] objects, PropertyDescriptor[] descriptors)
        {
            // Descriptor i is paired with _hosts[i], so the hosts must be at least as many as the
            // descriptors and in matching order.
            for (int i = 0; i < descriptors.Length; i++)
            {
                if (descriptors[i].Name == "Top" || descriptors[i].Name == "Left")
                {
                    // Top and Left are watched through the control's Location property, and Width
                    // and Height through Size.
                    WireUpToPropertyChange(_hosts[i].Content, "Location");
                }
                else if (descriptors[i].Name == "Width" || descriptors[i].Name == "Height")
                {
                    WireUpToPropertyChange(_hosts[i].Content, "Size");
                }
            }
        }

        void WireUpToPropertyChange(Control ctrl, string propertyName)
        {
            // The name lookup is case-sensitive, and a control without that property is skipped
            // without adding a handler.
            PropertyDescriptor pd = TypeDescriptor.GetProperties(ctrl).Find(propertyName, false);
            if (pd != null)
            {
                // The registration is recorded just below so that Dispose can undo it.
                pd.AddValueChanged(ctrl, new EventHandler(this.PropertyChangedHandler));
                if (_patchedNotifications == null)
                {
                    _patchedNotifications = new List<KeyValuePair<PropertyDescriptor, Control>>();
                }
                _patchedNotifications.Add(new KeyValuePair<PropertyDescriptor, Control>(pd, ctrl));
            }
        }
        #endregion
    }  

}

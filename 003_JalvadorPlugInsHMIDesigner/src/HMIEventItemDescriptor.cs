/*
 * Describes events of the selected page controls for the event grid, and picks how each event's
 * value is shown and edited. The constructor keeps only the ContentHost objects and passes their
 * content to the base descriptor. It listens to the first host's event host for the first
 * descriptor's event. When that event host reports an ActionList change, it raises EditorTemplate
 * again, so the grid can switch between a button and a plain text block.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Collections;
using System.Drawing.Design;
using System.Linq;
using System.Windows;
using WF = System.Windows.Forms;
using Jalvador.SharedLibrary;
using Jalvador.HMIComponents.Editor;
using Jalvador.HMIComponents;
using Jalvador.TGDLib;

namespace Jalvador.PlugIns.HMIDesigner
{
    class HMIEventItemDescriptor : EventItemDescriptor
    {
        DataTemplate _dtEventDisplayName;
        DataTemplate _editorTemplateButton;
        DataTemplate _editorTemplateTextBlock;
        ContentHost[] _hosts;
        public PageEditor Editor { get; private set; }
        public HMIEditorControl EditorControl { get { return this.Editor == null ? null : this.Editor.__EditorComponent.EditorControl; } }
        public IEnumerable<ContentHost> Hosts { get { return _hosts; } }
        ContentHost _firstHost;
        ContentHost.EventHost _firstEventHost;

        /// <summary>
        /// Any object that is not a ContentHost is dropped, and a null array stays null. The base
        /// gets the hosted content, not the hosts themselves.
        /// </summary>
        public HMIEventItemDescriptor(object[] objects, EventDescriptor[] descriptors, PageEditor editor)
            : base(objects == null ? null
                    : objects.OfType<ContentHost>()
                    .Select(host => host.Content)
                    .ToArray(), descriptors)
        {
            _hosts = objects == null ? null
                    : objects.OfType<ContentHost>().ToArray();
            // The first host stands in for the whole selection when the editor is chosen and when
            // ActionList changes are watched.
            _firstHost = _hosts == null || _hosts.Length == 0 ? null : _hosts[0];

            // The event is looked up by the first descriptor's name. This is skipped when there
            // are no hosts, so a null or empty selection leaves _firstEventHost null.
            _firstEventHost = _firstHost == null ? null : _firstHost.GetEventHost(descriptors[0].Name);
            if (_firstEventHost != null)
            {
                _firstEventHost.PropertyChanged += EventHost_PropertyChanged;
            }
            this.Editor = editor;
            // The "as" casts yield null if a resource key is missing or holds a different type.
            _dtEventDisplayName = HMIResourceDictionary.Instance["dtEventDisplayName"] as DataTemplate;
            _editorTemplateButton = HMIResourceDictionary.Instance["dtEventActionEditorButton"] as DataTemplate;
            _editorTemplateTextBlock = HMIResourceDictionary.Instance["dtEventActionEditorTextBlock"] as DataTemplate;
        }

        /// <summary>
        /// Detaches the handler added in the constructor, so the event host no longer calls into
        /// this descriptor.
        /// </summary>
        ~HMIEventItemDescriptor()
        {
            if (_firstEventHost != null)
            {
                _firstEventHost.PropertyChanged -= EventHost_PropertyChanged;
            }
        }

        /// <summary>
        /// Only ActionList changes matter here, because they decide which template EditorTemplate
        /// returns.
        /// </summary>
        private void EventHost_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "ActionList")
            {
                NotifyPropertyChanged("EditorTemplate");
            }
        }

        public override DataTemplate DisplayNameTemplate
        {
            get { return _dtEventDisplayName; }
        }

        public override DataTemplate EditorTemplate
        {
            get
            {
                // The button editor is used only when a single instance is selected and its event
                // already has an action list. Any other case gets the text block.
                if (this.HasSingleInstance == false || _firstEventHost.HasActionList == false)
                    return _editorTemplateTextBlock;
                return _editorTemplateButton;
            }
        }

        public ContentHost.EventHost EventHost
        {
            get { return _firstEventHost; }
        }


    }
}

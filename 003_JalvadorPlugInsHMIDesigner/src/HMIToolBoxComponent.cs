/*
 * Builds and caches, per platform, the toolbox of HMI components offered by the designer, and
 * supplies its items. ToolboxTools reads the platform's TGT repository item and wraps each used,
 * non-internal component in an HMIToolBoxComponent. It sorts them by name and puts them in one
 * active category. GetToolboxContentFor builds this once per platform and hands back the same
 * instance afterwards. Each item exposes its name, an icon loaded from a folder beside the TGDData
 * assembly, and selection and filter state with change notifications. Dragging an item starts a
 * copy drag-drop that carries the item under a fixed format string.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Jalvador.TGDLib;
using System.Windows.Media.Imaging;
using System.Windows;
using Jalvador.SharedLibrary;
using System.ComponentModel;
using System.Windows.Media;
using System.Windows.Controls;
using System.Reflection;
using System.IO;
using Jalvador.HMIComponents;

namespace Jalvador.PlugIns.HMIDesigner
{
    internal class HMIToolBoxHelper
    {
        /// <summary>
        /// Toolbox contents for one platform: the component listener and the categories built from
        /// it.
        /// </summary>
        internal class ToolboxTools
        {
            public readonly Platform Platform;
            public readonly ObservableCollectionEx<ToolBoxCategory> Categories = new ObservableCollectionEx<ToolBoxCategory>();

            private ToolBoxComponentListener _listener = new ToolBoxComponentListener();

            public ToolboxTools(Platform platform)
            {
                // With no repository item the toolbox still gets its category, just with no
                // components.
                var tgt = TGDLib.TGTRepository.GetItem(platform);
                if (tgt != null)
                {
                    foreach (TGDLib.Component c in tgt.Components)
                    {
                        if (c.IsUsed && !c.IsInternal)
                        {
                            _listener.AddComponent(new HMIToolBoxComponent(c));
                        }
                    }
                }
                // The list is sorted in place before the category is built on it, so the category
                // shows components by name.
                _listener.Components.Sort((a, b) => string.Compare(a.Name, b.Name));
                ToolBoxCategory category = new ToolBoxCategory(Jalvador.PlugIns.HMIDesigner.Properties.Localizable.StrHMIComponents, _listener.Components) { IsActive = true };
                Categories.Add(category);

                Platform = platform;
            }
        }

        /// <summary>
        /// Cache keyed by platform; in the code shown, entries are added but never removed.
        /// </summary>
        private static Dictionary<Platform, ToolboxTools> _toolboxTools = new Dictionary<Platform, ToolboxTools>();


        /// <summary>
        /// Later calls for the same platform return the cached instance, so categories and item
        /// selection state are shared between callers.
        /// </summary>
        internal static ToolboxTools GetToolboxContentFor(Platform platform)
        {
            ToolboxTools tbt = null;
            if (!_toolboxTools.TryGetValue(platform, out tbt))
            {
                // Stores the new toolbox in the cache and returns it in the same statement.
                tbt = _toolboxTools[platform] = new ToolboxTools(platform);
            }
            return tbt;
        }
    }

    internal class HMIToolBoxComponent : SharedLibrary.NotifyPropertyChangedBase, IToolBoxComponent, IHMIComponentDescription
    {
        private bool _isSelected;
        private TGDLib.Component _componentDescription;

        /// <summary>
        /// Icon folder is TGT\Icons under the directory of the assembly that holds TGDData,
        /// computed once when the class is initialized.
        /// </summary>
        public static readonly string s_ComponentImageFolder = System.IO.Path.Combine(Path.GetDirectoryName(System.Reflection.Assembly.GetAssembly(typeof(TGDData)).Location), "TGT\\Icons");
        public HMIToolBoxComponent(TGDLib.Component c)
        {
            _componentDescription = c;
            // The icon is loaded eagerly and may be null if loading failed.
            Icon = LoadComponentImage(c.TypeName);
        }

        public string Name
        {
            get { return _componentDescription.Name; }
        }

        public ImageSource Icon { get; private set; }

        public bool IsSelected
        {
            get
            {
                return _isSelected;
            }
            set
            {
                if (value != _isSelected)
                {
                    _isSelected = value;
                    NotifyPropertyChanged("IsSelected");
                }
            }
        }

        public bool IsEnabled
        {
            get { return true; }
        }

        /// <summary>
        /// Drop targets must ask the DataObject for this exact format string to get the dragged
        /// component back.
        /// </summary>
        public string ObjectTypeDescriptor
        {
            get { return "Jalvador-IHMIComponentDescription"; }
        }

        public void DoDragDrop(DependencyObject source)
        {
            DataObject data = new DataObject(ObjectTypeDescriptor, this);
            // Only the Copy effect is allowed; the call returns when the drag operation ends.
            DragDrop.DoDragDrop(source, data, DragDropEffects.Copy);
        }

        public string Comment
        {
            get { return Name; }
        }

        private IFindReplaceTextParams _filter;
        private bool _matchFilter;

        /// <summary>
        /// Match state is recomputed only when a different filter object is assigned, and both
        /// Filter and MatchesFilter are notified.
        /// </summary>
        public IFindReplaceTextParams Filter
        {
            get { return _filter; }
            set 
            { 
                if (_filter != value)
                {
                    _filter = value;
                    _matchFilter = false;
                    // A null filter or an empty search string leaves the item unmatched.
                    if (_filter != null && !string.IsNullOrEmpty(_filter.SearchString))
                    {
                        // Comparing upper-cased text makes the substring test ignore case, so the
                        // search "btn" matches "PushBtn".
                        _matchFilter = this.Name.ToUpper().Contains(_filter.SearchString.ToUpper());
                    }
                    NotifyPropertyChanged("Filter");
                    NotifyPropertyChanged("MatchesFilter");
                }
            }
        }

        /// <summary>
        /// Property MatchesFilter
        /// return true if the Name contains the search text of the Filter
        /// </summary>
        public bool MatchesFilter
        {
            get { return _matchFilter; }
        }

        /// <summary>
        /// Looks for "&lt;typeName&gt;.png" in the icon folder and falls back to
        /// UnknownComponent.png; any exception while loading yields null.
        /// </summary>
        private static BitmapImage LoadComponentImage(string typeName)
        {
            BitmapImage bi = null;
            //load the comp icon
            string iconPath = System.IO.Path.Combine(s_ComponentImageFolder, typeName + ".png");
            try
            {
                if (!File.Exists(iconPath))
                {
                    iconPath = System.IO.Path.Combine(s_ComponentImageFolder, "UnknownComponent.png");
                }
                bi = new BitmapImage(new Uri(iconPath, UriKind.Absolute));
                // Freezing makes the bitmap immutable so it can be shared, including across
                // threads.
                bi.Freeze();
            }
            catch (Exception)
            {

            }
            return bi;
        }

        /// <summary>
        /// Reference to the TGT description of the Component
        /// </summary>
        public TGDLib.Component ComponentDescription
        {
            get { return _componentDescription; }
        }
    }

}

/*
 * Wraps each FunctionBlockInfo as a toolbox entry and groups the entries into categories by
 * library, so the toolbox can list, filter, select and drag function blocks. FillCategories builds
 * the components and registers all of them with one FunctionBlockComponentListener. When a tool is
 * selected, the listener follows its Context project to the active editor and passes the block on
 * through ChangeBlock. Each component holds its own selection and filter state and reports changes
 * to the toolbox view through PropertyChanged.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Media;
using Jalvador.PlugIns.IECProjectProvider.Controls;
using Jalvador.PlugIns.IECProjectProvider.Windows;
using Jalvador.SharedLibrary;

namespace Jalvador.PlugIns.IECProjectProvider
{
    /// <summary>
    /// A function block shown in the toolbox. Selecting it makes it the block the active FBD/LD
    /// editor inserts next; dragging it carries the block name.
    /// </summary>
    public class FunctionBlockToolBoxComponent : IToolBoxComponent
    {
        /// <summary>
        /// FillCategories compares this against a block's library name, not the formatted category
        /// name, to decide which new category is returned through udfbCategory.
        /// </summary>
        public static string CategoryUdfbsName { get { return Properties.Localizable.StrUserDefinedFunctionBlock; } }
        public static string CategoryLibrariesName { get { return Properties.Localizable.StrLibraries; } }

        private bool _isSelected;
        private IFindReplaceTextParams _filter;

        public FunctionBlockToolBoxComponent(FunctionBlockInfo info)
        {
            FunctionBlock = info;
        }

        public FunctionBlockInfo FunctionBlock { get; private set; }

        public string Name { get { return FunctionBlock.DisplayName; } }
        public ImageSource Icon { get { return FunctionBlock.Icon; } }
        public string Comment { get { return FunctionBlock.DetailedInfo; } }
        public bool IsEnabled { get { return true; } }

        /// <summary>
        /// PropertyChanged is raised only when the value actually changes, so assigning the same
        /// value twice notifies once.
        /// </summary>
        public bool IsSelected
        {
            get { return _isSelected; }
            set
            {
                if (_isSelected == value)
                    return;
                _isSelected = value;
                NotifyPropertyChanged("IsSelected");
            }
        }

        public IFindReplaceTextParams Filter
        {
            get { return _filter; }
            // There is no equality check, so every assignment, even of the same filter, raises
            // MatchesFilter, which is the property the view re-reads.
            set
            {
                _filter = value;
                NotifyPropertyChanged("MatchesFilter");
            }
        }

        public bool MatchesFilter
        {
            get
            {
                // A null filter or empty search text matches every block. Otherwise the block name
                // is tested against the regex the filter builds, with the options it returns for
                // false.
                if (_filter == null || string.IsNullOrEmpty(_filter.SearchString))
                    return true;
                return System.Text.RegularExpressions.Regex.IsMatch(Name, _filter.ToRegexSearchString(), _filter.ToRegexOptions(false));
            }
        }

        public void DoDragDrop(DependencyObject source)
        {
            // The drag payload holds only the block name and is offered as a copy.
            DragDrop.DoDragDrop(source, new FBDataObject(Name), DragDropEffects.Copy);
        }

        public event PropertyChangedEventHandler PropertyChanged;

        internal void NotifyPropertyChanged(string name)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(name));
        }

        /// <summary>
        /// Builds one category per library of the given blocks (the project's user blocks in
        /// CategoryUdfbsName, library blocks in CategoryLibrariesName) with one listener for all.
        /// With systemOnly, only registry blocks are listed.
        /// </summary>
        public static void FillCategories(ref List<ToolBoxCategory> categories, ref FunctionBlockComponentListener listener,
            List<FunctionBlockInfo> blocks, bool systemOnly, ref ToolBoxCategory udfbCategory, ref ToolBoxCategory libsCategory)
        {
            // The list and the listener may each be passed as null and are then created here.
            // Passing the ones from an earlier call appends to them instead.
            if (categories == null)
                categories = new List<ToolBoxCategory>();
            if (listener == null)
                listener = new FunctionBlockComponentListener();
            // The categories already present are indexed so that blocks of a known library join
            // the existing category. ToDictionary throws if two existing categories share a name.
            Dictionary<string, ToolBoxCategory> byName = categories.ToDictionary(c => c.Name);
            foreach (FunctionBlockInfo fbi in blocks)
            {
                // Structures never appear in the toolbox. With systemOnly, project database blocks
                // are skipped as well.
                if (fbi.IsStruct || (systemOnly && fbi.IsDbObject))
                    continue;
                // A block without a library name falls under StrLibraries, the same text as
                // CategoryLibrariesName, so it lands in the libraries category.
                string library = string.IsNullOrEmpty(fbi.LibraryName) ? Properties.Localizable.StrLibraries : fbi.LibraryName;
                string name = string.Format(Properties.Localizable.FormatFunctionBlock, library);
                ToolBoxCategory category;
                if (!byName.TryGetValue(name, out category))
                {
                    category = new ToolBoxCategory(name, new ObservableCollectionEx<IToolBoxComponent>());
                    byName[name] = category;
                    categories.Add(category);
                    // udfbCategory and libsCategory are assigned only when their category is
                    // created in this call. If the category was already in the list, the ref
                    // values stay as passed.
                    if (library == CategoryUdfbsName)
                        udfbCategory = category;
                    else if (library == CategoryLibrariesName)
                        libsCategory = category;
                }
                FunctionBlockToolBoxComponent component = new FunctionBlockToolBoxComponent(fbi);
                category.Components.Add(component);
                // Every component is also registered with the listener, which keeps a single
                // selection across all categories.
                listener.AddComponent(component);
            }
        }

        /// <summary>
        /// Keeps one block selected across the toolbox and hands the selected block to the active
        /// editor of the context project.
        /// </summary>
        public class FunctionBlockComponentListener : ToolBoxComponentListener
        {
            public FunctionBlockComponentListener()
            {
                // This is subscribed once, here, so components added later also route their
                // selection through OnToolSelected.
                ToolSelected += OnToolSelected;
            }

            /// <summary>
            /// The owner sets this. While it is null, selecting a tool changes nothing.
            /// </summary>
            public IEC61331.IECProject Context { get; set; }

            /// <summary>Refreshes the enabled state shown for every component.</summary>
            public void UpdateComponents()
            {
                // This only raises IsEnabled change notifications so the view re-reads the value;
                // no state changes.
                foreach (FunctionBlockToolBoxComponent c in Components.OfType<FunctionBlockToolBoxComponent>())
                    c.NotifyPropertyChanged("IsEnabled");
            }

            private void OnToolSelected(object sender, IToolBoxComponent component)
            {
                FunctionBlockToolBoxComponent fb = component as FunctionBlockToolBoxComponent;
                // Each link from project to editor control is checked. A missing main window,
                // active document or K5EditorControl, or a control that is not a K5ControlBase,
                // ends the handler silently.
                if (fb == null || Context == null || Context.MainWindow == null)
                    return;
                IDocumentContainer doc = Context.MainWindow.ActiveDocument;
                K5EditorControl editor = doc == null ? null : doc.Content as K5EditorControl;
                K5ControlBase control = editor == null ? null : editor.Control as K5ControlBase;
                if (control != null)
                    fb.FunctionBlock.ChangeBlock(control);
            }
        }
    }
}

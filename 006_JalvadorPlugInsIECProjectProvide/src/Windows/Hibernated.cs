using System;
using System.Linq;
using System.Xml.Linq;
using Jalvador.PlugIns.IECProjectProvider.Controls;
using Jalvador.PlugIns.IECProjectProvider.IEC61331;
using Jalvador.SharedLibrary;

namespace Jalvador.PlugIns.IECProjectProvider.Windows
{
    /// <summary>
    /// The saved state of an IEC editor: which project and item (and, for an SFC child, which step
    /// or transition item) it shows. The host keeps it while the editor is closed or hibernated and
    /// wakes it in a document container. OpenItemWindow opens the editor through the main window.
    /// </summary>
    public class Hibernated : IHibernatedContent
    {
        public const string XmlKey = "IEC"; // the key IECControllerItemFactory registers the hibernation manager under

        private string _projectName;
        private string _itemName;
        private SFCChildContext _sfcChild;
        private IECItem _item;
        private IDocumentControl _control;

        public Hibernated()
        {
        }

        public Hibernated(XElement element)
        {
            if (element == null)
                return;
            XElement e = element.Name == XmlKey ? element : element.Element(XmlKey);
            if (e == null)
                return;
            _projectName = (string)e.Attribute("Project");
            _itemName = (string)e.Attribute("Item");
        }

        public Hibernated(K5EditorControl editor)
        {
            _control = editor;
            if (editor.Control != null)
                SetItem(editor.Control.Context);
            _sfcChild = editor.SFCChildContext;
        }

        public Hibernated(IItemBase program)
        {
            SetItem(program as IECItem);
        }

        private void SetItem(IECItem item)
        {
            _item = item;
            if (item != null)
            {
                _projectName = item.IECProject.DisplayName;
                _itemName = item is IECProject ? null : item.DisplayName;
            }
        }

        /// <summary>Both the project and (unless the project itself is edited) the item are known.</summary>
        public bool IsComplete
        {
            get { return !string.IsNullOrEmpty(_projectName); }
        }

        private IECItem FindItem()
        {
            if (_item != null)
                return _item;
            IECProject project = IECControllerItemFactory.IECItems.FirstOrDefault(p => p.DisplayName == _projectName);
            if (project == null)
                return null;
            if (string.IsNullOrEmpty(_itemName))
                return project;
            return project.AllItems.FirstOrDefault(i => i.DisplayName == _itemName);
        }

        /// <summary>Opens (or activates) the editor of the item.</summary>
        public void OpenItemWindow(IECItem item)
        {
            SetItem(item);
            _sfcChild = null;
            if (item != null && item.MainWindow != null)
                _control = item.MainWindow.OpenDocumentContent(this, true);
        }

        /// <summary>Opens the editor of one item of an SFC chart.</summary>
        public void OpenItemWindow(SFCChildContext context)
        {
            _sfcChild = context;
            SetItem(context.Parent.Context);
            if (_item != null && _item.MainWindow != null)
                _control = _item.MainWindow.OpenDocumentContent(this, true);
        }

        /// <summary>The editor opened by OpenItemWindow, or null.</summary>
        public K5EditorControl EditorWindow()
        {
            return _control as K5EditorControl;
        }

        #region IHibernatedContent
        public XElement ToXml()
        {
            XElement e = new XElement(XmlKey, new XAttribute("Project", _projectName ?? string.Empty));
            if (!string.IsNullOrEmpty(_itemName))
                e.Add(new XAttribute("Item", _itemName));
            return e;
        }

        public IDocumentControl AwakeIn(IDocumentContainer container, bool activate)
        {
            IECItem item = FindItem();
            if (item == null)
            {
                container.Close();
                return null;
            }
            K5EditorControl editor = _sfcChild != null ? new K5EditorControl(_sfcChild, container) : new K5EditorControl(item, container);
            _control = editor;
            return editor;
        }

        public bool Match(IHibernatedContent obj, out bool completeMatch)
        {
            completeMatch = false;
            Hibernated other = obj as Hibernated;
            if (other == null)
                return false;
            bool same = other._projectName == _projectName && other._itemName == _itemName;
            bool sameChild = (other._sfcChild == null && _sfcChild == null) ||
                (other._sfcChild != null && _sfcChild != null && other._sfcChild.Parent == _sfcChild.Parent &&
                 other._sfcChild.ItemID == _sfcChild.ItemID && other._sfcChild.Level == _sfcChild.Level);
            completeMatch = same && sameChild;
            return completeMatch;
        }
        #endregion
    }
}

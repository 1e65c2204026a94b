/*
 * Holds a sleeping MC_CONFIG editor and records only which page was active and that page's state.
 * A snapshot is built from saved XML, from a live editor, or empty. ToXml wraps the captured
 * ActivePage element in an MC_CONFIG element, and FromXml reads it back. AwakeIn finds the
 * project's MC_CONFIG item, settles any conflict with a document that already has it open, builds
 * a new editor in the given container and restores the active page.
 */
namespace Jalvador.MotionPerfect.Editor.MC_CONFIG
{
    using System;
    using System.Xml.Linq;
    using System.Windows;
    using Jalvador.CommunicationsLibrary;
    using Jalvador.SharedLibrary;
    using Jalvador.MotionPerfect.LocalResources;

    class MC_CONFIGEditorHibernated : IHibernatedContent
    {
        public const string MC_CONFIG_KEY = "MC_CONFIG";

        private XElement _activePageContent;
        #region IXmlSerializable Members

        /// <summary>
        /// Scans only direct children, and if several are named ActivePage the last one wins. If
        /// none is found, the field keeps its earlier value, which is null for a fresh instance.
        /// For example, ToXml gives &lt;MC_CONFIG&gt;&lt;ActivePage .../&gt;&lt;/MC_CONFIG&gt;, and
        /// FromXml on that element finds the ActivePage child again.
        /// </summary>
        public void FromXml(System.Xml.Linq.XElement node)
        {
            // Determine which page is active if possible
            foreach (XElement element in node.Elements())
            {
                if (element.Name == MC_CONFIGEditor.ACTIVE_PAGE)
                {
                    _activePageContent = element;
                }
            }
        }

        /// <summary>
        /// When nothing was captured, the null content adds nothing and the result is an empty
        /// MC_CONFIG element.
        /// </summary>
        public System.Xml.Linq.XElement ToXml()
        {
            return new XElement(MC_CONFIG_KEY, 
                                _activePageContent);
        }

        #endregion

        public MC_CONFIGEditorHibernated(XElement element)
        {
            FromXml(element);
        }
        public MC_CONFIGEditorHibernated(MC_CONFIGEditor editor)
        {
            // Null when the editor has no current page.
            _activePageContent = editor.ToXml(string.Empty);
        }

        public MC_CONFIGEditorHibernated()
        {
        }

        #region IHibernatedContent Members

        /// <summary>
        /// Closes the container and returns null when no project is open or no MC_CONFIG item is
        /// found. It takes the first matching item; if that item is not a Program_MC_CONFIG, the
        /// cast gives null and the same early exit follows.
        /// </summary>
        public IDocumentControl AwakeIn(IDocumentContainer container, bool activate)
        {
            IMainWindow mainWindow = MainWindow.Instance;
            if ((null == mainWindow.Project) || (!mainWindow.Project.IsProject))
            {
                container.Close();
                return null;
            }

            Program_MC_CONFIG mcConfig = null;
            foreach (IProjectItem item in mainWindow.Project.Items)
            {
                if (NativeProjectItemFactory._cidMCConfig.IsDescriptorOfItem(item.DisplayName, item.Type, item.Storage))
                {
                    mcConfig = item as Program_MC_CONFIG;
                    break;
                }
            }

            if (null == mcConfig)
            {
                container.Close();
                return null;
            }

            // Check for document already open
            IDocumentContainer docAlreadyOpen = mainWindow.HasOpenedDocumentFor(mcConfig);
            // If the user answers Yes, the existing container is closed and a new editor is built.
            // Any other answer closes the new container, brings the existing one to the front and
            // returns null.
            if (null != docAlreadyOpen)
            {
                if (MPMessageBox.Show(MPMessageBox.Outlook.Question, mainWindow.Window,
                    StringTable.StrItemAlreadyEditedHeader, StringTable.StrItemAlreadyEditedPrompt,
                    Sid.Windows.Controls.TaskDialogButton.Cancel, Sid.Windows.Controls.TaskDialogResult.Yes)
                    == Sid.Windows.Controls.TaskDialogResult.Yes)
                {
                    docAlreadyOpen.Close();
                }
                else
                {
                    container.Close();
                    docAlreadyOpen.Activate();
                    return null;
                }
            }


            // The editor must be built before FromXml because its constructor creates the pages
            // that the saved title is matched against. A null snapshot leaves the general page
            // current.
            MC_CONFIGEditor editor = new MC_CONFIGEditor(mcConfig, container, mainWindow.Controller);

            container.Content = editor;
            container.DataContext = mcConfig;
            container.Title = mcConfig.DisplayName;

            editor.FromXml(_activePageContent);

            // Either brings the container to the front or only installs it.
            if (activate)
            {
                container.Activate();
            }
            else
            {
                container.Install();
            }

            return editor;
        }

        /// <summary>
        /// Any other MC_CONFIGEditorHibernated is a complete match, whatever active page it stores.
        /// Null and other types never match.
        /// </summary>
        public bool Match(IHibernatedContent obj, out bool completeMatch)
        {
            if (null == obj)
            {
                completeMatch = false;
                return false;
            }

            MC_CONFIGEditorHibernated hib = obj as MC_CONFIGEditorHibernated;
            if (null == hib)
            {
                completeMatch = false;
                return false;
            }

            completeMatch = true;
            return true;
        }

        #endregion
    }
}

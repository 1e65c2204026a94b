/*
 * Serves as the code-behind for the plug-in's XAML resources and as a set of static helpers for
 * the host. Static getters look up named elements and styles in a lazily created instance, one per
 * thread. The helpers check IP text, ask a controller for its address, and replace an image file.
 * The private handlers are wired from the XAML templates. Each resolves the clicked element's
 * DataContext to a design, page or image and then calls the design, page or RootItem methods that
 * change it and mark the design modified.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Jalvador.CommunicationsLibrary;
using Jalvador.SharedLibrary;
using Jalvador.PlugIns.HMIDesigner.Properties;

namespace Jalvador.PlugIns.HMIDesigner
{
    /// <summary>
    /// The plug-in's shared resources: the menu entries and tool button it installs in the main window, the
    /// project tree styles of a design, its pages and images (with their commands), the property grid
    /// templates (merged from HMIResourceDictionary_PropertyGrid.xaml), the acknowledgements and the
    /// application-wide resources its views look up ("ToStringConverter", "HMIPageDocumentViewer").
    /// </summary>
    public partial class HMIResourceDictionary : ResourceDictionary
    {
        /// <summary>
        /// One per thread: the elements it holds belong to the thread that made them.
        /// </summary>
        [ThreadStatic]
        private static HMIResourceDictionary _instance;

        private HMIResourceDictionary()
        {
            // Loads the XAML content. The constructor is private, so only Instance creates
            // dictionaries.
            InitializeComponent();
        }

        /// <summary>
        /// Created on first use; it is also merged into the application's resources, where the plug-in's
        /// views find the resources they name.
        /// </summary>
        public static HMIResourceDictionary Instance
        {
            get
            {
                // The field is per thread, so each thread builds its own dictionary the first time
                // it asks.
                if (_instance == null)
                {
                    _instance = new HMIResourceDictionary();
                    // Application resources belong to the dispatcher's thread, so a dictionary
                    // created on any other thread is returned but not merged.
                    if (Application.Current != null && Application.Current.Dispatcher.CheckAccess())
                        Application.Current.Resources.MergedDictionaries.Add(_instance);
                }
                return _instance;
            }
        }

        /// <summary>
        /// The parent argument is not used; on a given thread every call returns the same object
        /// stored under the key.
        /// </summary>
        public static object GetMenuItem_Program(object parent) { return Instance["miProgram"]; }

        public static object GetMenuItem_Edit(object parent) { return Instance["miEdit"]; }

        public static object GetMenuItem_Tools(object parent) { return Instance["miTools"]; }

        public static object GetMenuItem_Help(object parent) { return Instance["miHelp"]; }

        public static object GetLounchWin32HMIClient_Button(object parent) { return Instance["btnLounchWin32HMIClient"]; }

        /// <summary>
        /// The as cast gives null if the key holds something other than a Style.
        /// </summary>
        public static Style GetRootTreeViewItemStyle() { return Instance["RootTreeViewItemStyle"] as Style; }

        /// <summary>
        /// Null when the text is an IP address (returned in ip), else the error text.
        /// </summary>
        public static string VerifyIPAddress(string text, out IPAddress ip)
        {
            // The text is trimmed before parsing, and null is passed on as null.
            if (!IPAddressValidationRule.TryParse(text == null ? null : text.Trim(), out ip))
            {
                // The out value is reset to None on failure, so callers never see a partly parsed
                // result.
                ip = IPAddress.None;
                // The error message shows the text as given, untrimmed.
                return string.Format(Localizable.StrInvalidIPAddress0, text);
            }
            return null;
        }

        /// <summary>
        /// Asks the controller for the IP address of its built-in Ethernet port; false when it is not
        /// connected or does not answer with an address.
        /// </summary>
        public static bool GetControllerIP(IController c, out IPAddress ip)
        {
            // Set first, so every false return leaves ip as None.
            ip = IPAddress.None;
            if (c == null || c.CommandQueue == null) return false;
            try
            {
                ETHERNET.Value_t value;
                string raw;
                if (!ETHERNET.ExecuteGet(c.CommandQueue, -1, ETHERNET.Function_t.IPAddress, out value, out raw, null))
                    return false;
                // The controller's raw reply goes through the same check as user input, so a reply
                // that is not an address gives false.
                return VerifyIPAddress(raw, out ip) == null;
            }
            catch (Exception)
            {
                // Any exception from the query is reported as false instead of being thrown.
                return false;
            }
        }

        /// <summary>
        /// Lets the user pick a new file for the image: it replaces the image file and the image is reloaded.
        /// </summary>
        public static void OpenImageModifyDlg(ImageItem img)
        {
            // Does nothing when there is no item or the item has no image object.
            if (img == null || img.Image == null) return;
            var dlg = new Microsoft.Win32.OpenFileDialog { Filter = Localizable.FilterImageFiles, Title = Localizable.CmdImageModify };
            if (dlg.ShowDialog() != true) return;
            // Overwrites the item's existing file, so the image keeps its file name and only the
            // content changes.
            File.Copy(dlg.FileName, img.FileNameAndPath, true);
            long size;
            // Image.FromFile keeps the file locked until it is disposed. Copying it into a new
            // Bitmap lets the using block release the file while the image keeps its pixels.
            using (var src = System.Drawing.Image.FromFile(img.FileNameAndPath))
            {
                size = new FileInfo(img.FileNameAndPath).Length;
                img.Image.SetLoadedImage(new System.Drawing.Bitmap(src), size);
            }
            // Marks the owning design changed so the new image is saved with it.
            img.Device.SetContentModified();
        }

        #region Project tree
        /// <summary>
        /// Finds the design for a clicked element. It accepts the design itself, a page's Device,
        /// or an image collection's Owner, and returns null for any other DataContext or a
        /// non-element sender.
        /// </summary>
        static DesignItem DesignOf(object sender)
        {
            var fe = sender as FrameworkElement;
            if (fe == null) return null;
            return fe.DataContext as DesignItem ?? (fe.DataContext is PageItem ? ((PageItem)fe.DataContext).Device : null)
                   ?? (fe.DataContext is ImageItemCollection ? ((ImageItemCollection)fe.DataContext).Owner : null);
        }

        private void RootTreeViewItem_Loaded(object sender, RoutedEventArgs e)
        {
            var tvi = sender as TreeViewItem;
            var design = tvi == null ? null : tvi.DataContext as DesignItem;
            // Loaded can fire more than once. The ItemsSource type check keeps the sub-item
            // collection from being rebuilt each time.
            if (design != null && !(tvi.ItemsSource is DesignUISubItemCollection))
            {
                tvi.ItemContainerStyleSelector = DeviceSubItemStyleSelector.Instance;
                tvi.ItemsSource = new DesignUISubItemCollection(design);
            }
        }

        private void AddPage_Click(object sender, RoutedEventArgs e)
        {
            var design = DesignOf(sender);
            if (design == null) return;
            var w = new NewPageWindow { Owner = Application.Current == null ? null : Application.Current.MainWindow };
            if (w.ShowDialog() != true) return;
            // The name is checked after the dialog closes. It may not be blank, contain invalid
            // file-name characters, or match an existing page name in any case. On failure an
            // error box is shown over the same owner and no page is added.
            string failure = design.Owner.CanBePageName(w.PageName);
            if (failure != null)
            {
                MPMessageBox.Show(MPMessageBox.Outlook.Error, w.Owner, Localizable.CmdAddPage, failure);
                return;
            }
            var page = design.AddPage(w.PageName);
            // The page is created first and only then told it was added by the user.
            page.OnAddedByUser();
        }

        private void AddImage_Click(object sender, RoutedEventArgs e)
        {
            var design = DesignOf(sender);
            if (design == null) return;
            // Null means the user cancelled the file dialog. Otherwise the files are already
            // copied into the folder and registered with the root.
            var images = design.Owner.AddImage(null);
            if (images == null) return;
            // Images the design already lists under the same file name are skipped, so choosing a
            // file twice adds one entry.
            foreach (var img in images)
                if (design.Images.FindByFileName(img.FileName) == null)
                    design.Images.Add(new ImageItem(design) { Image = img });
            // The design is marked modified even when every chosen image was already listed.
            design.SetContentModified();
        }

        private void DeviceProperties_Click(object sender, RoutedEventArgs e)
        {
            var design = DesignOf(sender);
            if (design == null) return;
            var w = new DevicePropertiesWindow(design) { Owner = Application.Current == null ? null : Application.Current.MainWindow };
            if (w.ShowDialog() == true)
            {
                // The dialog's values are copied into the design only when the user confirms.
                w.SetParamsTo(design);
                design.SetContentModified();
            }
        }

        private void ModifyTGIFile_Click(object sender, RoutedEventArgs e)
        {
            var design = DesignOf(sender);
            var w = new ModifyTGIFileWindow(design) { Owner = Application.Current == null ? null : Application.Current.MainWindow };
            // The dialog is shown modally, and its result is not used here.
            w.ShowDialog();
        }

        private void OpenPage_Click(object sender, RoutedEventArgs e)
        {
            var page = (sender as FrameworkElement)?.DataContext as PageItem;
            var mw = MPSingletons.MainWindow;
            // Opens nothing unless the sender carries a PageItem and a main window exists.
            if (page != null && mw != null)
                PageEditor.RequestOpenEditor(mw, page);
        }

        private void PageTreeViewItem_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            OpenPage_Click(sender, e);
            // Handling the event stops it from bubbling to ancestor tree items, which would
            // otherwise receive the same double click.
            e.Handled = true;
        }

        private void StartupPage_Click(object sender, RoutedEventArgs e)
        {
            var page = (sender as FrameworkElement)?.DataContext as PageItem;
            // A non-page DataContext is ignored.
            if (page != null) page.MakeStartup();
        }

        private void RemovePage_Click(object sender, RoutedEventArgs e)
        {
            var page = (sender as FrameworkElement)?.DataContext as PageItem;
            if (page != null) page.Device.RemoveItem(page, false);
        }

        private void ModifyImage_Click(object sender, RoutedEventArgs e)
        {
            OpenImageModifyDlg((sender as FrameworkElement)?.DataContext as ImageItem);
        }

        private void RemoveImage_Click(object sender, RoutedEventArgs e)
        {
            var img = (sender as FrameworkElement)?.DataContext as ImageItem;
            // The design is marked modified only when Remove actually found and removed the item.
            if (img != null && img.Device.Images.Remove(img))
                img.Device.SetContentModified();
        }
        #endregion
    }
}

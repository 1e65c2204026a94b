/*
 * Shows an about dialog listing version details for the application, a fixed set of library
 * assemblies and the installed plug-ins, and can copy them to the clipboard as an aligned text
 * report. The static constructor fills the shared library list once. Each instance builds its own
 * plug-in list from the solution's plug-ins when the window is created. The copy handler reads
 * both lists to size its columns and then writes them out. Mouse-up anywhere, the cross button or
 * Escape closes the dialog with a DialogResult of true.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using FtpLib;
using Sid.Windows.Controls;
using Jalvador.CommunicationsLibrary;
using Jalvador.SharedLibrary;
using Jalvador.SharedLibrary.Properties;
using Xceed.Wpf.AvalonDock;
using Jalvador.MotionPerfect.LocalResources;
using ICSharpCode.SharpDevelop.Widgets;
using ICSharpCode.AvalonEdit;
using Aga.Controls.Tree;

namespace Jalvador.MotionPerfect
{
    /// <summary>
    /// Interaction logic for AboutBox.xaml
    /// </summary>
    public partial class AboutBox : Window
    {
        /// <summary>
        /// Adds a flag marking an assembly as a dependency of a plug-in rather than a plug-in
        /// itself; in the copied report the flag indents the module name by two spaces.
        /// </summary>
        private class AssemblyInfoEx : AssemblyInfo
        {
            public AssemblyInfoEx(System.Reflection.Assembly a,bool isDependency=false)
                : base(a)
            {
                IsDependency = isDependency;
            }

            public bool IsDependency { get; set; }
        }

        /// <summary>
        /// Filled only by the static constructor and shared by every instance, so the library
        /// entries are loaded once per run however often the dialog opens.
        /// </summary>
        static List<AssemblyInfoEx> _assemblyInfos = new List<AssemblyInfoEx>();
        public static System.Collections.IEnumerable AssemblyInfos { get { return _assemblyInfos; } }

        public AboutBox()
        {
            // Set before InitializeComponent so bindings created from the markup resolve against
            // this window straight away.
            DataContext = this;
            InitializeComponent();

            MainWindow mainWindow = MainWindow.Instance;

            mainWindow.RunTryCatchBlock(() =>
            {
                var l = new List<AssemblyInfoEx>();
                // Any exception while loading ends the whole loop and is swallowed, so the list
                // keeps whatever was added before the failure and may be partial.
                try
                {
                    foreach (var pi in Solution.Instance.GetPlugIns())
                    {
                        // Each plug-in is added just before its dependants, so dependants appear
                        // directly under their plug-in in the list and in the report.
                        l.Add(new AssemblyInfoEx(System.Reflection.Assembly.LoadFile(pi.AssemblyLocation)));
                        foreach (var dpia in pi.DependantsAssemblyLocation)
                        {
                            l.Add(new AssemblyInfoEx(System.Reflection.Assembly.LoadFile(dpia), true));
                        }
                    }
                }
                catch (Exception) { }
                // Assigned after the try block, so the list is shown even when loading stopped
                // early.
                __PlugInsList.ItemsSource = l;
            });
        }
        /// <summary>
        /// Runs once before the type is first used; each library is found through a type it
        /// defines, after the executing assembly.
        /// </summary>
        static AboutBox()
        {
            _assemblyInfos.Add(new AssemblyInfoEx(System.Reflection.Assembly.GetExecutingAssembly()));
            _assemblyInfos.Add(new AssemblyInfoEx(typeof(CommunicationsPort).Assembly)); // CommunicationLibrary assembly
            _assemblyInfos.Add(new AssemblyInfoEx(typeof(Localizable).Assembly));        // SharedLibrary assembly
            _assemblyInfos.Add(new AssemblyInfoEx(typeof(DockingManager).Assembly));    // AvalonDock assembly
            _assemblyInfos.Add(new AssemblyInfoEx(typeof(TextEditor).Assembly));         // AvalonEdit assembly
            _assemblyInfos.Add(new AssemblyInfoEx(typeof(ColorPicker).Assembly));       // Sharpdevelop assembly for color picker
            _assemblyInfos.Add(new AssemblyInfoEx(typeof(TaskDialog).Assembly));         // TaskDialog assembly
            _assemblyInfos.Add(new AssemblyInfoEx(typeof(TreeList).Assembly));          // Aga.Controls assembly for TreeList
            _assemblyInfos.Add(new AssemblyInfoEx(typeof(FtpConnection).Assembly));     // FtpLib assembly
        }

        #region AssemblyVersion Property
        /// <summary>
        /// Returns the product version string (major, minor, build, revision).
        /// </summary>
        public static string ProductVersion
        {
            get { return string.Format("{0}.{1}.{2}.{3}{4}", VersionInfo.Major, VersionInfo.Minor, VersionInfo.Build, VersionInfo.Revision, VersionInfo.NameSuffix); }
        }
        #endregion

        #region Copyright Property
        /// <summary>
        /// Returns the copyright year string to display in this Window.
        /// </summary>
        public static string Copyright
        {
            get
            {
                // The year is passed as argument {0} of the format string taken from the string
                // table.
                return string.Format(StringTable.StrCopyrightJalvador_0_, VersionInfo.BuildYear);
            }
        } 
        #endregion

        /// <summary>
        /// Releasing any mouse button anywhere in the window closes it, because setting
        /// DialogResult ends a modal dialog.
        /// </summary>
        private void Window_MouseUp(object sender, MouseButtonEventArgs e)
        {
            this.DialogResult = true;
        }

        private void CrossButton_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = true;
        }

        private void CopyrightHyperlink_Click(object sender, RoutedEventArgs e)
        {
            MainWindow.Instance.RunTryCatchBlock(() =>
                {
                    System.Diagnostics.Process.Start(__CopyrightLink.NavigateUri.AbsoluteUri);
                });
        }

        private void CopyToClipboardButton_Click(object sender, RoutedEventArgs e)
        {
            MainWindow.Instance.RunTryCatchBlock(() =>
                {
                    StringBuilder sb = new StringBuilder(2048);
                    // Widths are the maxima over both lists, so columns line up across the Modules
                    // and Plug-Ins sections; with a longest name of 12 characters, every name
                    // column becomes 15 wide.
                    int namePadding = 0;
                    int versionPadding = 0;
                    foreach (AssemblyInfo inf in _assemblyInfos)
                    {
                        if (inf.ModuleName.Length > namePadding)
                            namePadding = inf.ModuleName.Length;
                        if (inf.Version.ToString().Length > versionPadding)
                            versionPadding = inf.Version.ToString().Length;
                    }
                    // The dependants' two-space indent is not counted here, so an indented name is
                    // at most namePadding + 2 long and is still followed by at least one space.
                    foreach (AssemblyInfo inf in __PlugInsList.Items)
                    {
                        if (inf.ModuleName.Length > namePadding)
                            namePadding = inf.ModuleName.Length;
                        if (inf.Version.ToString().Length > versionPadding)
                            versionPadding = inf.Version.ToString().Length;
                    }

                    sb.Append("Motion Perfect Version Information\r\n");
                    sb.Append("\r\n");
                    sb.Append("Modules:\r\n");

                    foreach (AssemblyInfo inf in _assemblyInfos)
                    {
                        sb.Append(inf.ModuleName);
                        if (inf.ModuleName.Length < namePadding + 3)
                            sb.Append(' ', namePadding + 3 - inf.ModuleName.Length);
                        string v = inf.Version.ToString();
                        string d = inf.BuiltOn.ToString();
                        // The version is padded only when a build date follows; a 7-character
                        // longest version pads each version to 10 characters.
                        if (d.Length > 0 && v.Length < versionPadding + 3)
                            v = v.PadRight(versionPadding + 3, ' ');
                        sb.Append(v); sb.Append(d);
                        sb.Append("\r\n");
                    }
                    sb.Append("\r\nPlug-Ins:\r\n");
                    foreach (AssemblyInfoEx inf in __PlugInsList.Items)
                    {
                        // PadLeft to the length plus 2 adds exactly two leading spaces.
                        string n = inf.IsDependency ? inf.ModuleName.PadLeft(inf.ModuleName.Length + 2, ' ') : inf.ModuleName;
                        sb.Append(n);
                        if (n.Length < namePadding + 3)
                            sb.Append(' ', namePadding + 3 - n.Length);
                        string v = inf.Version.ToString();
                        string d = inf.BuiltOn.ToString();
                        if (d.Length > 0 && v.Length < versionPadding + 3)
                            v = v.PadRight(versionPadding + 3, ' ');
                        sb.Append(v); sb.Append(d);
                        sb.Append("\r\n");
                    }

                    // A clipboard failure is logged and not rethrown, so the copy ends without any
                    // message shown to the user.
                    try
                    {
                        Clipboard.SetText(sb.ToString());
                    }
                    catch (Exception cpEx)
                    {
                        Logger.LogMessage(LogMessageType.Error, cpEx.Message);

                    }

                });

        }

        private void AcknowledgementsHyperlink_Click(object sender, RoutedEventArgs e)
        {
            // Owned by this dialog and shown modally, so the handler blocks until the
            // acknowledgements window closes.
            var ackW = new AcknowledgementsWindow();
            ackW.Owner = this;
            ackW.ShowDialog();
        }

        private void Window_PreviewKeyUp(object sender, KeyEventArgs e)
        {
            // Marking the key as handled after closing stops the Escape release from being
            // processed further.
            if (e.Key == Key.Escape)
            {
                this.DialogResult = true;
                e.Handled = true;
            }
        }
    }
}

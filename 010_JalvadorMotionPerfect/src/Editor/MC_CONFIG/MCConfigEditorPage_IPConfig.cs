/*
 * Shows an MC_CONFIG page with three text boxes, one for each of IP_ADDRESS, IP_NETMASK and
 * IP_GATEWAY. The boxes are tied to parameters through the context given to Initialize. Refresh
 * copies parameter values into the boxes whenever the context reports a change. Losing focus
 * writes a box back, creating, changing or releasing its parameter. Edits are ignored until
 * Initialize has run.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Xml.Linq;
using Jalvador.MotionPerfect.LocalResources;
using Jalvador.SharedLibrary;

namespace Jalvador.MotionPerfect.Editor.MC_CONFIG
{
    /// <summary>
    /// The MC_CONFIG editor page for the controller's Ethernet settings at power-up: IP_ADDRESS,
    /// IP_NETMASK and IP_GATEWAY. An emptied field removes its parameter from MC_CONFIG.
    /// </summary>
    public class MCConfigEditorPage_IPConfig : UserControl, IMCConfigEditorPage
    {
        /// <summary>
        /// The order matches the labels array in the constructor, and each name is both the box's
        /// Tag and its key in _fields.
        /// </summary>
        private static readonly string[] s_names = { "IP_ADDRESS", "IP_NETMASK", "IP_GATEWAY" };
        private readonly Dictionary<string, TextBox> _fields = new Dictionary<string, TextBox>();
        private IMCConfigParameterEditor _context;
        private bool _updating;

        /// <summary>App installs the page factory, so every MC_CONFIG editor gets this page after the General one.</summary>
        public static void Install(IComponentHost host)
        {
            MC_CONFIGEditor.RegisterPageFactory(Singleton<Factory>.Instance);
        }

        private class Factory : IMCConfigEditorPageFactory
        {
            public IMCConfigEditorPage CreatePage() { return new MCConfigEditorPage_IPConfig(); }
        }

        public MCConfigEditorPage_IPConfig()
        {
            var grid = new Grid { Margin = new Thickness(6) };
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(160) });
            string[] labels = { StringTable.StrIPAddress, StringTable.StrSubnetMask, StringTable.StrDefaultGateway };
            for (int i = 0; i < s_names.Length; i++)
            {
                grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
                var label = new Label { Content = labels[i] };
                // The Tag carries the parameter name that OnFieldLostFocus reads back.
                var box = new TextBox { Margin = new Thickness(2), Tag = s_names[i] };
                box.LostFocus += OnFieldLostFocus;
                Grid.SetRow(label, i);
                Grid.SetRow(box, i);
                Grid.SetColumn(box, 1);
                grid.Children.Add(label);
                grid.Children.Add(box);
                _fields[s_names[i]] = box;
            }
            Content = grid;
        }

        public void Initialize(IMCConfigParameterEditor context)
        {
            _context = context;
            // Any add, removal or update of a parameter reloads all three boxes, which overwrites
            // text typed but not yet committed by losing focus.
            _context.ParametersUpdated += (s, e) => Refresh();
            _context.ParameterAdded += (s, e) => Refresh();
            _context.ParameterRemoved += (s, e) => Refresh();
            Refresh();
        }

        private void Refresh()
        {
            _updating = true;
            foreach (var name in s_names)
            {
                var p = _context.FindParameter(name);
                // A parameter that is absent from MC_CONFIG shows as an empty box.
                _fields[name].Text = p == null ? string.Empty : p.Value;
            }
            _updating = false;
        }

        private void OnFieldLostFocus(object sender, RoutedEventArgs e)
        {
            var box = (TextBox)sender;
            // Read-only boxes, set through IsEditing, change nothing, and neither does anything
            // before Initialize or during a refresh.
            if (_updating || _context == null || box.IsReadOnly) return;
            var name = (string)box.Tag;
            var p = _context.FindParameter(name);
            // Empty or whitespace-only text releases the parameter. Otherwise the trimmed text is
            // written, but only when it differs, and the parameter is requested first if it is
            // missing.
            if (string.IsNullOrWhiteSpace(box.Text))
            {
                if (p != null) _context.ReleaseParameter(p);
            }
            else if (p == null || p.Value != box.Text.Trim())
            {
                (p ?? _context.RequestParameter(name, null)).Value = box.Text.Trim();
            }
        }

        public bool IsEditing
        {
            // Setting false makes every box read-only, so OnFieldLostFocus skips them.
            set { foreach (var box in _fields.Values) box.IsReadOnly = !value; }
        }

        public string Category { get { return StringTable.StrEthernetSettings; } }

        public UIElement UI { get { return this; } }

        public void FillToolBar(ToolBar control) { }

        public void ClearToolBar(ToolBar control) { }

        /// <summary>The page keeps no state of its own: its values live in MC_CONFIG.</summary>
        public void FromXml(XElement element) { }

        /// <summary>
        /// The values live in MC_CONFIG, so the element is written empty to match FromXml, which
        /// reads nothing.
        /// </summary>
        public XElement ToXml(string elementName) { return new XElement(elementName); }
    }
}

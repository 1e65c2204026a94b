/*
 * Records a window's state and restore bounds, stores them as one XML element with two attributes,
 * and applies them back to a window. Saving runs FromWindow, then SaveToFile, then SaveAsXml;
 * restoring runs FromFile, then TryLoadFromXml, then Apply. The two static file helpers swallow
 * every exception, so a missing or malformed file or a failed write leaves both the window and the
 * caller unaffected.
 */
using System;
using System.Linq;
using System.Text;
using System.Windows;
using System.Xml;
using System.IO;
using System.Windows.Forms;
using System.Windows.Markup;

namespace Jalvador.UI
{
    public class WindowPosition
    {
        /// <summary>
        /// Rectangular coordinates
        /// </summary>
        public Rect NormalPos { get; set; }

        /// <summary>
        /// Window Status
        /// </summary>
        public WindowState State { get; set; }

        /// <summary>
        /// Root element name; FromFile checks it before reading anything else.
        /// </summary>
        public const string _keyItem = "WindowPosition";
        private const string _keyState = "WindowState";
        private const string _keyNormalPos = "NormalPos";
        /// <summary>
        /// Converting with the invariant culture keeps the rectangle text, such as "10,20,800,600",
        /// independent of the user's number format.
        /// </summary>
        private static readonly RectConverter _rectConverter = new RectConverter();

        public static WindowPosition FromWindow(Window wnd)
        {
            // RestoreBounds gives the normal-size rectangle even while the window is maximized or
            // minimized, so a restore keeps the size to return to.
            return new WindowPosition() { State = wnd.WindowState, NormalPos = wnd.RestoreBounds };
        }

        /// <summary>
        /// Apply saved status to the window
        /// </summary>
        /// <param name="wnd"></param>
        public void Apply(Window wnd)
        {
            wnd.WindowState = State;

            wnd.Left = NormalPos.Left;
            wnd.Top = NormalPos.Top;
            wnd.Width = NormalPos.Width;
            wnd.Height = NormalPos.Height;
        }

        #region Serialization

        public void SaveAsXml(XmlWriter sw)
        {
            // For example, this writes <WindowPosition WindowState="Maximized"
            // NormalPos="10,20,800,600" />.
            sw.WriteStartElement(_keyItem);
            sw.WriteAttributeString(_keyState, State.ToString());
            sw.WriteAttributeString(_keyNormalPos, _rectConverter.ConvertToInvariantString(NormalPos));
            sw.WriteEndElement();
            sw.Flush();
        }

        /// <summary>
        /// Tries to load
        /// </summary>
        /// <param name="element"></param>
        public bool TryLoadFromXml(XmlElement element)
        {
            try
            {
                // A missing attribute reads as an empty string, which makes the parse throw, and
                // that becomes false here. State may already be overwritten when NormalPos fails,
                // but FromFile discards the object in that case.
                State = (WindowState)Enum.Parse(typeof(WindowState), element.GetAttribute(_keyState));
                NormalPos = (Rect)_rectConverter.ConvertFromInvariantString(element.GetAttribute(_keyNormalPos));
            }
            catch (Exception)
            {
                return false;
            }

            return true;
        }

        #endregion

        #region File Serialization

        /// <summary>
        /// Returns the position from file, or default to null
        /// </summary>
        /// <param name="filename"></param>
        /// <returns></returns>
        public static WindowPosition FromFile(string filename)
        {
            XmlDocument xmlDoc = new XmlDocument();
            // With no resolver, external DTDs and entities are not fetched. Load itself throws on
            // a missing file or bad XML, and only RestoreWindowPositionFromFile catches that.
            xmlDoc.XmlResolver = null;
            xmlDoc.Load(filename);

            if (xmlDoc.DocumentElement == null || xmlDoc.DocumentElement.Name != _keyItem) return null;

            WindowPosition pos = new WindowPosition();
            if (!pos.TryLoadFromXml(xmlDoc.DocumentElement)) return null;

            return pos;
        }

        /// <summary>
        /// Save WindowPosition to file
        /// </summary>
        /// <param name="filename"></param>
        public void SaveToFile(string filename)
        {
            try
            {
                // FileMode.Create replaces any existing file. Failures are swallowed, so callers
                // get no sign that nothing was written.
                using (FileStream fos = new FileStream(filename, FileMode.Create, FileAccess.ReadWrite))
                {
                    using (XmlTextWriter sw = new XmlTextWriter(fos, System.Text.Encoding.UTF8))
                    {
                        sw.Formatting = System.Xml.Formatting.Indented;
                        sw.Indentation = 4;
                        sw.WriteStartDocument();
                        SaveAsXml(sw);
                        sw.WriteEndDocument();
                    }
                }
            }
            catch (Exception)
            {
                
            }
        }

        /// <summary>
        /// Saves window position to file
        /// </summary>
        /// <param name="wnd"></param>
        /// <param name="filename"></param>
        public static void SaveWindowPositionToFile(Window wnd, string filename)
        {
            try
            {
                WindowPosition pos = FromWindow(wnd);
                pos.SaveToFile(filename);
            }
            catch (Exception)
            {
                
            }
        }

        /// <summary>
        /// Restore window position from a file to a window
        /// </summary>
        /// <param name="wnd"></param>
        /// <param name="filename"></param>
        public static void RestoreWindowPositionFromFile(Window wnd, string filename)
        {
            try
            {
                WindowPosition pos = WindowPosition.FromFile(filename);
                // A null result, meaning a wrong root element or bad attributes, leaves the window
                // as it is.
                if (pos != null) pos.Apply(wnd);
            }
            catch (Exception)
            {
                
            }
        }
        #endregion
    }
}

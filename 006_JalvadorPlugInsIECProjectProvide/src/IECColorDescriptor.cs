using System;
using System.ComponentModel;
using System.Globalization;
using System.Windows.Media;
using Jalvador.PlugIns.IECProjectProvider.Properties;

namespace Jalvador.PlugIns.IECProjectProvider
{
    /// <summary>
    /// One colour of the IEC editors, kept in EditorSettings under its setting name as a Windows
    /// colour value (0x00BBGGRR written in decimal), the form the native editors take.
    /// </summary>
    public class IECColorDescriptor : INotifyPropertyChanged
    {
        public IECColorDescriptor(string settingName)
        {
            SettingName = settingName;
            Reload();
        }

        public string SettingName { get; private set; }

        /// <summary>The setting name without its "Color_" prefix, words split at "_".</summary>
        public string DisplayName
        {
            get { return SettingName.Replace("Color_", string.Empty).Replace('_', ' '); }
        }

        private Color _color;
        public Color Color
        {
            get { return _color; }
            set
            {
                if (_color == value)
                    return;
                _color = value;
                if (PropertyChanged != null)
                    PropertyChanged(this, new PropertyChangedEventArgs("Color"));
            }
        }

        public static Color FromColorRef(int value)
        {
            return Color.FromRgb((byte)(value & 0xFF), (byte)((value >> 8) & 0xFF), (byte)((value >> 16) & 0xFF));
        }

        public static int ToColorRef(Color color)
        {
            return color.R | (color.G << 8) | (color.B << 16);
        }

        public void Reload()
        {
            int value;
            int.TryParse(EditorSettings.Default[SettingName] as string, NumberStyles.Integer, CultureInfo.InvariantCulture, out value);
            Color = FromColorRef(value);
        }

        public void Save()
        {
            EditorSettings.Default[SettingName] = ToColorRef(Color).ToString(CultureInfo.InvariantCulture);
        }

        public event PropertyChangedEventHandler PropertyChanged;
    }
}

using System;
using System.Globalization;
using System.Windows.Data;
using Jalvador.SharedLibrary.XSD;

namespace Jalvador.MotionPerfect
{
    // These images are in the MotionPerfect project, i.e. this project, not JalvadorSharedLibrary.
    // To avoid compile-time dependency link errors we'll just use the URI.
    // Make sure to use 'pack' so that the image gets captured by the resources system on compile.

    [ValueConversion(typeof(WorkHistoryEntry.Type), typeof(string))]
    class HistoryItemType2ImageConverter : IValueConverter
    {
        static string[] s_Images = new string[] {
            "pack://application:,,,/MotionPerfectV3;component/Images/Connections_16.png",   // HistoryItemType.Workspace
            "pack://application:,,,/MotionPerfectV3;component/Images/ProjectFolder_16.png", // HistoryItemType.Project
        };

        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // Any type other than Project, including values added later, shows the workspace icon.
            WorkHistoryEntry.Type t = (WorkHistoryEntry.Type)value;
            return s_Images[t == WorkHistoryEntry.Type.Project ? 1 : 0];
        }


        /// <summary>
        /// Converting back is not supported; the binding source is left unchanged.
        /// </summary>
        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            return Binding.DoNothing;
        }
    }

    [ValueConversion(typeof(commsLink_t), typeof(string))]
    class CommIconConverter : IValueConverter
    {
        static string[] s_Images = new string[] {
            "pack://application:,,,/MotionPerfectV3;component/Images/CommEthernet.png",   // XSD.commsLink_t.Enet
            "pack://application:,,,/MotionPerfectV3;component/Images/CommSerial.png",    // XSD.commsLink_t.Serial
            "pack://application:,,,/MotionPerfectV3;component/Images/CommUSB.png",       // XSD.commsLink_t.USB 
            "pack://application:,,,/MotionPerfectV3;component/Images/CommPCI.png",       // XSD.commsLink_t.Backplane
        };

        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            var commLink = (commsLink_t)value;
            // The enum value is used as the array index, so the array order must follow
            // commsLink_t; a value of 4 or more throws IndexOutOfRangeException.
            return s_Images[(int)commLink];
        }


        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            return Binding.DoNothing;
        }
    }
}

/*
 * Supplies a per-thread lazily created instance of the resource dictionary and one shared export
 * icon. Because ThreadStatic gives each thread its own null field, each thread builds its own
 * dictionary. The icon is loaded once and frozen when possible, so any thread can use it.
 */
using System;
using System.Windows;
using System.Windows.Media.Imaging;

namespace Jalvador.MotionPerfect
{
    public partial class InterfaceConfiguration_ResourceDictionary
    {
        #region static bitmap cache
        [ThreadStatic]
        private static InterfaceConfiguration_ResourceDictionary _instance;

        public static InterfaceConfiguration_ResourceDictionary Instance
        {
            get { return _instance ?? (_instance = new InterfaceConfiguration_ResourceDictionary()); }
        }

        public static readonly BitmapImage IconExportToFile;

        static InterfaceConfiguration_ResourceDictionary()
        {
            IconExportToFile = new BitmapImage(new Uri("pack://application:,,,/JalvadorSharedLibrary;component/Images/ProgramModify16.png", UriKind.RelativeOrAbsolute));

            if (IconExportToFile.CanFreeze)
            {
                IconExportToFile.Freeze();
            }
        }
        #endregion
    }
}

/*
 * Holds two settings pages and a converter. PageSettingsEditor_General binds its XAML to the
 * editor settings' Default instance. PageSettingsGeneral offers a routed command whose
 * availability and action both come from CacheFileHelper. StartupModeConverter turns a StartupMode
 * into a bool and back, so that each option can be shown as selected or not.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Input;
using System.Windows.Data;

using Jalvador.SharedLibrary;

namespace Jalvador.MotionPerfect
{
	public partial class PageSettingsEditor_General : PageSettingsBase
	{
		public PageSettingsEditor_General()
		{
			TreePath = LocalResources.StringTable.TitleProgramEditorGeneral;
			InitializeComponent();
			// Bindings in this page read and write the shared editor settings instance directly,
			// so edits change that object as soon as they are made.
			DataContext = Jalvador.MotionPerfect.Properties.EditorSettings.Default;
		}
	}

	public partial class PageSettingsGeneral : PageSettingsBase
	{
        /// <summary>
        /// The CanExecute and Executed handlers below answer for this command: it is enabled while
        /// CacheFileHelper.CanCleanCache is true, and running it calls CleanCache.
        /// </summary>
        public static readonly RoutedCommand Cmd_CleanCachedData = new RoutedCommand("Cmd_CleanCachedData", typeof(PageSettingsGeneral));

		public PageSettingsGeneral()
		{
			InitializeComponent();
            TreePath = LocalResources.StringTable.TitleGeneral;
		}

        private void Cmd_CleanCachedData_CanExecute(object sender, CanExecuteRoutedEventArgs args)
        {
            args.CanExecute = CacheFileHelper.CanCleanCache;
        }

        private void Cmd_CleanCachedData_Executed(object sender, ExecutedRoutedEventArgs args)
        {
            CacheFileHelper.CleanCache();
        }
	}

	public class StartupModeConverter : Singleton<StartupModeConverter>, IValueConverter
	{
		
		#region IValueConverter Members
		/// <summary>
		/// Returns true only when both value and parameter are StartupMode values and equal. A
		/// null, a value of another type or a differing mode returns false; for example, a value of
		/// one mode with the parameter of another gives false.
		/// </summary>
		public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
		{
            bool selected = false;

			StartupMode? modeSelector = value as StartupMode?;
			if (!modeSelector.HasValue)
            {
                return selected;
            }
			
			StartupMode? expectedMode = parameter as StartupMode?;
			if (!expectedMode.HasValue)
            {
                return selected;
            }

			selected = (modeSelector == expectedMode);
            return selected;
		}

		/// <summary>
		/// Only a true input writes back, and then it writes the parameter's mode. False, null or a
		/// non-bool input returns Binding.DoNothing, so clearing one option leaves the stored mode
		/// unchanged.
		/// </summary>
		public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            bool? b = value as bool?;
			if (!b.HasValue)
            {
				return Binding.DoNothing;
            }
			
			StartupMode? startupMode = parameter as StartupMode?;
			if (!startupMode.HasValue)
            {
				return Binding.DoNothing;
            }
			
			if ((b == true) && (b != null))
            {
				return startupMode;
            }
            
			return Binding.DoNothing;		
		}
		#endregion
	}
}

namespace Jalvador.PlugIns.HMIDesigner
{
	using System;
	using System.Windows.Data;
	using System.Globalization;

	/// <summary>
	/// IValueConverter for formatting local System.Version strings.  This wraps the string
	/// formatting, which will now read the field count value from a configuration file.
	/// </summary>
	public class VersionToStringConverter : System.Windows.Data.IValueConverter
	{
		/// <summary>
		/// A delegate to query the overriding selection of version fields.
		/// </summary>
		/// <param name="conv">VersionToStringConverter that is calling this handler.</param>
		/// <returns>Integer representing the number of version fields to use (between two and four).</returns>
		public delegate int GetFiledCountHandler(VersionToStringConverter conv);

		/// <summary>
		/// Delegate to access the field count from application configuration.
		/// </summary>
		GetFiledCountHandler _getFieldCountHandler;

		static GetFiledCountHandler s_hmiToolsFiledCountHandler = (VersionToStringConverter conv) => { return Jalvador.PlugIns.HMIDesigner.Properties.Settings.Default.VersionFieldCheck; };

		/// <summary>
		/// Provide the desired field count, this value will be overridden if FiledCountProvider delegate is not
		/// NULL. 
		/// </summary>
		public int FieldCount {
			get {
				return _fieldCount;
			}
			set {
				// Values outside 1 to 4 are ignored and the previous count is kept.
				if (value > 0 && value < 5) {
					_fieldCount = value;
				}
			}
		}
		int _fieldCount = 4;
	
		/// <summary>
		/// Default ctor: no version field overriding and default field count (4)
		/// </summary>
		public VersionToStringConverter()
			:this(null)
		{
		}

		/// <summary>
		/// Construct a string converter that uses a delegate to provide version field control
		/// from an external common source. This helond to schieve a common version field
		/// counting programwide without framework busting/backdooring  of code.
		/// </summary>
		/// <param name="filedCountProvider"></param>
		public VersionToStringConverter(GetFiledCountHandler filedCountProvider)
		{
			_getFieldCountHandler = filedCountProvider;
		}

		object IValueConverter.Convert(object value, Type targetType, object parameter, CultureInfo culture)
		{
			Version version = value as Version;
			if (version == null)
			{
				// UnsetValue lets the binding fall back to its FallbackValue or default.
				return System.Windows.DependencyProperty.UnsetValue;
			}
			// A handler, when given, replaces FieldCount entirely; the shared instance reads the
			// VersionFieldCheck setting on every conversion.
			int fieldCount = _getFieldCountHandler != null ? _getFieldCountHandler(this) : _fieldCount;
			// revision may not have been specified, roll back if necessary
			if (version.Revision < 0 && fieldCount > 3)
			{
				fieldCount = 3;
			}
			// build may not have been specified, roll back if necessary
			if (version.Build < 0 && fieldCount > 2)
			{
				fieldCount = 2;
			}

			// format according to field count
			return version.ToString(fieldCount);
		}

		object IValueConverter.ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
		{
			// we don't support reversal
			return Binding.DoNothing;
		}

		static VersionToStringConverter s_instance;
		public static VersionToStringConverter HMIVersionConverterInstance {
			get {
				if (s_instance == null) {
					// Created on first access and shared afterwards.
					s_instance = new VersionToStringConverter(s_hmiToolsFiledCountHandler);
				}
				return s_instance;
			}
		}
	}
}

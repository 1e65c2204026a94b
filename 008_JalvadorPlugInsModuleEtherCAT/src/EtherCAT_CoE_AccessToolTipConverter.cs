/*
 * Turns a CoE object's access flags into the multi-line, localized tooltip text shown through a
 * WPF binding. Convert accepts null, an Access value or a boxed int and passes it to
 * ConvertToString. Any other input yields DependencyProperty.UnsetValue so the binding falls back.
 * ConvertToString lists the readable states, then the writable states, then the mapping, backup
 * and settings flags, one per line.
 */
using System;
using System.Text;
using System.Windows;
using System.Windows.Data;
using Jalvador.SharedLibrary;

namespace Jalvador.PlugIns.ModuleEtherCAT
{
	using Access = Jalvador.CommunicationsLibrary.ETHERCAT.CoE.Access;

	internal class EtherCAT_CoE_AccessToolTipConverter : Singleton<EtherCAT_CoE_AccessToolTipConverter>, IValueConverter
	{
		object IValueConverter.Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
		{
			// A missing value shows the localized "undefined" text instead of an empty tooltip.
			if (value == null)
				return ConvertToString(null);

			if (value is Access || value is int)
				return ConvertToString((Access)value);

			return DependencyProperty.UnsetValue;

		}
		public static string ConvertToString(Access? _access)
		{
			if (_access != null)
			{
				var access = (Access)_access;

				var Sb = new StringBuilder();
				// The "readable in" header appears only when at least one read bit is set, and the
				// matching state lines follow it; with R_PreOp and R_Op set, the text is the
				// header, the pre-operational line, then the operational line.
				if ((access & Access.R_All) != 0)
				{
					Sb.AppendLine(Properties.Localizable.StrReadableIn);
					if (access.HasFlag(Access.R_PreOp)) Sb.AppendLine(Properties.Localizable.StrPreOperationalState);
					if (access.HasFlag(Access.R_SafeOp)) Sb.AppendLine(Properties.Localizable.StrSafeOperationalState);
					if (access.HasFlag(Access.R_Op)) Sb.AppendLine(Properties.Localizable.StrOperationalState);
				}
				if ((access & Access.W_All) != 0)
				{
					Sb.AppendLine(Properties.Localizable.StrWritableIn);
					if (access.HasFlag(Access.W_PreOp)) Sb.AppendLine(Properties.Localizable.StrPreOperationalState);
					if (access.HasFlag(Access.W_SafeOp)) Sb.AppendLine(Properties.Localizable.StrSafeOperationalState);
					if (access.HasFlag(Access.W_Op)) Sb.AppendLine(Properties.Localizable.StrOperationalState);
				}
				if (access.HasFlag(Access.RxPDO)) Sb.AppendLine(Properties.Localizable.StrMappableInRxPDOProfile);
				if (access.HasFlag(Access.Backup)) Sb.AppendLine(Properties.Localizable.StrCanBeUsedForBackup);
				if (access.HasFlag(Access.Settings)) Sb.AppendLine(Properties.Localizable.StrCanBeUsedForSettings);
				if (access.HasFlag(Access.TxPDO)) Sb.AppendLine(Properties.Localizable.StrMappableInTxPDOProfile);

				// AppendLine leaves a line break after the last entry, and TrimEnd removes it so
				// the tooltip does not end in a blank line.
				return Sb.ToString().TrimEnd();
			}
			else
				return Properties.Localizable.StrUndefined;


		}

		object IValueConverter.ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
		{
			// Tooltips are display-only, so nothing is ever written back to the source.
			return Binding.DoNothing;
		}


	}
}

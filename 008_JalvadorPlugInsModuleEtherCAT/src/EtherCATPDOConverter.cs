#region Using Directives

using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

using Jalvador.SharedLibrary;
using Jalvador.CommunicationsLibrary.ETHERCAT;
using System.Windows.Data;

#endregion

namespace Jalvador.PlugIns.ModuleEtherCAT
{

	public class EtherCATPDOConverter : Singleton<EtherCATPDOConverter>, IValueConverter
	{
		object IValueConverter.Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
		{
			var entries = value as IEnumerable<PDOEntry_t>;
			// This tests value, not entries. A non-null value of another type leaves entries null,
			// and both helpers then return null.
			if (value == null)
				return Binding.DoNothing;
			// Any non-null parameter selects the multi-line form. The parameter's own value is
			// never read.
			if (parameter == null)
				return PDOs2ShortString(entries);
			else
				return PDOs2MultiLineString(entries);
		}
		object IValueConverter.ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
		{
			// The conversion is one-way, so edits made in the target are never written back to the
			// source.
			return Binding.DoNothing;
		}

		public static string PDOs2ShortString(IEnumerable<PDOEntry_t> entries)
		{
			// Null or empty input gives null, not an empty string.
			if (entries == null || !entries.Any())
				return null;
			var sb = new StringBuilder();
			// The flag turns on after the first entry, so a separator goes before every entry
			// except the first.
			var first = false;
			foreach (var e in entries)
			{
				if (first)
					sb.Append(",");
				first = true;
				switch (e.Type)
				{
					case PDOType_e.TPt: sb.Append("p"); break;
					case PDOType_e.TPointerIMP: sb.Append("ptr"); break;
					case PDOType_e.TAxisStatus: sb.Append("SW"); break;
					case PDOType_e.TAxisPosition: sb.Append("AP"); break;
					case PDOType_e.TAxisSpeed: sb.Append("AS"); break;
					case PDOType_e.TAxisTorque: sb.Append("AT"); break;
					case PDOType_e.TAxisDigitIn: sb.Append("DI"); break;
					case PDOType_e.TAxisAnalogIn: sb.Append("AI"); break;
					case PDOType_e.TAxisVelocityM: sb.Append("AVm"); break;
					case PDOType_e.TAxisVelocityI: sb.Append("AVi"); break;
					case PDOType_e.TAxisVelocityU: sb.Append("AVu"); break;
					case PDOType_e.TAxisDesiredPos: sb.Append("ADP"); break;
					case PDOType_e.TAxisSetPoint: sb.Append("ASP"); break;
					case PDOType_e.TAxisCurrentM: sb.Append("ACM"); break;
					case PDOType_e.TAxisFollowingE: sb.Append("AFE"); break;
					case PDOType_e.TAxisCams: sb.Append("AC"); break;
					case PDOType_e.TAxisTPValue: sb.Append("TPS"); break;
					case PDOType_e.TAxisTP11Value: sb.Append("TP11"); break;
					case PDOType_e.TAxisTP12Value: sb.Append("TP12"); break;
					case PDOType_e.TAxisTP21Value: sb.Append("TP21"); break;
					case PDOType_e.TAxisTP22Value: sb.Append("TP22"); break;
					case PDOType_e.TControlWord: sb.Append("CW"); break;
					case PDOType_e.TTransitionParameter: sb.Append("TP"); break;
					case PDOType_e.TTargetSpeed: sb.Append("TS"); break;
					case PDOType_e.TTargetTorque: sb.Append("TT"); break;
					case PDOType_e.TDigitalOut: sb.Append("DO"); break;
					case PDOType_e.TAnalogOut: sb.Append("AO"); break;
					case PDOType_e.TTargetVelocityM: sb.Append("TVm"); break;
					case PDOType_e.TTargetVelocityI: sb.Append("TVi"); break;
					case PDOType_e.TTargetVelocityU: sb.Append("TVu"); break;
					case PDOType_e.TTargetPosition: sb.Append("TDP"); break;
					case PDOType_e.TSetPosition: sb.Append("TSP"); break;
					case PDOType_e.TTargetCurrentM: sb.Append("TCM"); break;
					case PDOType_e.TTargetCurrentI: sb.Append("TCM"); break;
					case PDOType_e.TTargetCurrentU: sb.Append("TCM"); break;
					case PDOType_e.TU_SL_Threshold: sb.Append("TUSL"); break;
					case PDOType_e.TL_SL_Threshold: sb.Append("TLSL"); break;
					case PDOType_e.TPFValue: sb.Append("TPF"); break;

					// An unlisted type still gets a "?" code, so the number of codes always equals
					// the number of entries.
					default: sb.Append("?"); break;
				}
			}

			return sb.ToString();
		}

		public static string PDOs2MultiLineString(IEnumerable<PDOEntry_t> entries)
		{
			if (entries == null || entries.Any() == false)
				return null;
			var sb = new StringBuilder();

			var first = false;
			// OrderBy is stable, so entries with equal Index keep their input order.
			foreach (var e in entries.OrderBy(e => e.Index))
			{
				// Lines are joined with a bare '\n', and there is no trailing newline.
				if (first)
					sb.Append('\n');
				first = true;
				// An entry with Index 3, Description "Pos" and Length 4 becomes "3: Pos (4
				// bytes)".
				sb.Append(e.Index);
				sb.Append(": ");
				sb.Append(e.Description);
				sb.Append(" (");
				sb.Append(e.Length);
				sb.Append(" bytes)");
			}

			return sb.ToString();

		}
	}
}

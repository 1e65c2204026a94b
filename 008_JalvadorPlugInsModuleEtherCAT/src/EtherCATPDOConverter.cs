/*
 * Turns a sequence of PDO entries into display text for WPF bindings, either as a compact
 * comma-separated code list or as one line per entry. The binding's Convert call picks the format
 * from the converter parameter and hands the entries to one of the two public static helpers,
 * which can also be called directly. Converting back is not supported.
 */
#region Using Directives

using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

using Jalvador.SharedLibrary;
using static Jalvador.CommunicationsLibrary.ETHERCAT;
using System.Windows.Data;

#endregion

namespace Jalvador.PlugIns.ModuleEtherCAT
{

	public class EtherCATPDOConverter : Singleton<EtherCATPDOConverter>, IValueConverter
	{
		/// <summary>
		/// A null value returns Binding.DoNothing, so the target keeps its current value. A null
		/// parameter selects the short form, and any non-null parameter, whatever its content,
		/// selects the multi-line form.
		/// </summary>
		object IValueConverter.Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
		{
			// A value of any other type leaves entries null, and both helpers then return null.
			var entries = value as IEnumerable<PDOEntry_t>;
			if (value == null)
				return Binding.DoNothing;
			if (parameter == null)
				return PDOs2ShortString(entries);
			else
				return PDOs2MultiLineString(entries);
		}
		/// <summary>
		/// Only one-way binding is supported, and Binding.DoNothing leaves the source untouched.
		/// </summary>
		object IValueConverter.ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
		{
			return Binding.DoNothing;
		}

		/// <summary>
		/// Keeps the input order, so StatusWord followed by ActualPosition yields "SW,AP". Null or
		/// empty input gives null rather than an empty string.
		/// </summary>
		public static string PDOs2ShortString(IEnumerable<PDOEntry_t> entries)
		{
			if (entries == null || !entries.Any())
				return null;
			var sb = new StringBuilder();
			// Despite its name, true means an entry has already been written, so a comma goes
			// before every entry except the first.
			var first = false;
			foreach (var e in entries)
			{
				if (first)
					sb.Append(",");
				first = true;
				switch (e.Type)
				{
					case PDOType_e.PaddingParam: sb.Append("p"); break;
					case PDOType_e.PtrToTelegram: sb.Append("ptr"); break;
					case PDOType_e.StatusWord: sb.Append("SW"); break;
					case PDOType_e.ActualPosition: sb.Append("AP"); break;
					case PDOType_e.ActualSpeed: sb.Append("AS"); break;
					case PDOType_e.ActualTorque: sb.Append("AT"); break;
					case PDOType_e.DigitalInputs: sb.Append("DI"); break;
					case PDOType_e.AnalogueInputs: sb.Append("AI"); break;
					case PDOType_e.ActualVRMapped: sb.Append("AVm"); break;
					case PDOType_e.ActualVRint: sb.Append("AVi"); break;
					case PDOType_e.ActualVRuint: sb.Append("AVu"); break;
					case PDOType_e.ActualDriveParam: sb.Append("ADP"); break;
					case PDOType_e.ActualSlaveParam: sb.Append("ASP"); break;
					case PDOType_e.ActualControlMode: sb.Append("ACM"); break;
					case PDOType_e.ActualFE: sb.Append("AFE"); break;
					case PDOType_e.ActualCurrent: sb.Append("AC"); break;
					case PDOType_e.TouchProbeStatus: sb.Append("TPS"); break;
					case PDOType_e.TouchProbe1Pos1: sb.Append("TP11"); break;
					case PDOType_e.TouchProbe1Pos2: sb.Append("TP12"); break;
					case PDOType_e.TouchProbe2Pos1: sb.Append("TP21"); break;
					case PDOType_e.TouchProbe2Pos2: sb.Append("TP22"); break;
					case PDOType_e.ControlWord: sb.Append("CW"); break;
					case PDOType_e.TargetPosition: sb.Append("TP"); break;
					case PDOType_e.TargetSpeed: sb.Append("TS"); break;
					case PDOType_e.TargetTorque: sb.Append("TT"); break;
					case PDOType_e.DigitalOutputs: sb.Append("DO"); break;
					case PDOType_e.AnalogueOutputs: sb.Append("AO"); break;
					case PDOType_e.TargetVRMapped: sb.Append("TVm"); break;
					case PDOType_e.TargetVRint: sb.Append("TVi"); break;
					case PDOType_e.TargetVRuint: sb.Append("TVu"); break;
					case PDOType_e.TargetDriveParam: sb.Append("TDP"); break;
					case PDOType_e.TargetSlaveParam: sb.Append("TSP"); break;
					case PDOType_e.TargetControlMode: sb.Append("TCM"); break;
					case PDOType_e.TargetMaxTorque: sb.Append("TCM"); break;
					case PDOType_e.TargetMaxCurrent: sb.Append("TCM"); break;
					case PDOType_e.TargetUpperSpeedLimit: sb.Append("TUSL"); break;
					case PDOType_e.TargetLowerSpeedLimit: sb.Append("TLSL"); break;
					case PDOType_e.TouchProbeFunction: sb.Append("TPF"); break;

					// Unlisted types still get a placeholder, so the number of codes always
					// matches the number of entries.
					default: sb.Append("?"); break;
				}
			}

			return sb.ToString();
		}

		/// <summary>
		/// Sorts by Index and joins the lines with line feeds, so an entry with Index 3,
		/// Description Status and Length 2 becomes "3: Status (2 bytes)". Null or empty input gives
		/// null.
		/// </summary>
		public static string PDOs2MultiLineString(IEnumerable<PDOEntry_t> entries)
		{
			if (entries == null || entries.Any() == false)
				return null;
			var sb = new StringBuilder();

			// This is the same separator flag as in the short form, here putting a line feed
			// before every line except the first.
			var first = false;
			foreach (var e in entries.OrderBy(e => e.Index))
			{
				if (first)
					sb.Append('\n');
				first = true;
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

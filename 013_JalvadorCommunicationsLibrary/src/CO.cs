/*
 * Builds CANopen read and write command strings, sends them through Command.Execute on a command
 * queue, and turns the text replies into typed values or success flags. Each read overload formats
 * a ?CO_READ or ?CO_READ_AXIS request whose last argument is -1. It then hands the reply to
 * ParseOutput, which checks it with Command.SplitAnswerToLinesAndCheckForSuccess and converts the
 * first line according to the DataType code. A write counts as successful only when the reply is
 * the integer -1. The IOSTATUSMASK pair sends a status mask, or -1 in its place, by slot, address
 * and index.
 */
namespace Jalvador.CommunicationsLibrary {
	using System;
	using System.Globalization;

	public class CO : Command {

		/// <summary>
		/// Codes sent as the type argument; the commands carry the member cast to int, so Int32
		/// goes out as 4 and Real64 as 17.
		/// </summary>
		public enum DataType : int {
			Bool = 1,
			Int8 = 2,
			Int16 = 3,
			Int32 = 4,
			Uint8 = 5,
			Uint16 = 6,
			Uint32 = 7,
			Real32 = 8,
			String = 9,
			Real64 = 17,
			Int64 = 21,
			Uint64 = 27,
			Unknown = -1,
		}

		/// <summary>
		/// Example: slot 1, address 2, index 24640, subindex 0 and Int32 send
		/// "?CO_READ(1,2,24640,0,4,-1)", with the uint values written in decimal; value stays null
		/// when the send fails.
		/// </summary>
		public static bool ExecuteCANOpenRead(CommandQueue commandQueue, int slot, uint address, uint index, uint subindex, DataType type, out object value, ICommunicationsContext context) {
			value = null;
			string response;
			if (!Command.Execute(commandQueue, string.Format("?CO_READ({0},{1},{2},{3},{4},-1)", slot, address, index, subindex, (int)type), out response, context)) {
				return false;
			}
			return ParseOutput(type, response, ref value, context, "CO_READ");
		}

		/// <summary>
		/// Size-limited string read: type code 9 is fixed and max_size comes before the trailing
		/// -1, so max_size 32 gives a command ending in ",9,32,-1)".
		/// </summary>
		public static bool ExecuteCANOpenRead(CommandQueue commandQueue, int slot, uint address, uint index, uint subindex, int max_size, out object value, ICommunicationsContext context) {
			value = null;
			string response;
			if (!Command.Execute(commandQueue, string.Format("?CO_READ({0},{1},{2},{3},{4},{5},-1)", slot, address, index, subindex, (int)DataType.String, max_size), out response, context)) {
				return false;
			}
			return ParseOutput(DataType.String, response, ref value, context, "CO_READ");
		}

		public static bool ExecuteCANOpenReadAxis(CommandQueue commandQueue, int axis, uint index, uint subindex, DataType type, out object value, ICommunicationsContext context) {
			value = null;
			string response;
			if (!Command.Execute(commandQueue, string.Format("?CO_READ_AXIS({0},{1},{2},{3},-1)", axis, index, subindex, (int)type), out response, context)) {
				return false;
			}
			return ParseOutput(type, response, ref value, context, "CO_READ_AXIS");
		}

		public static bool ExecuteCANOpenReadAxis(CommandQueue commandQueue, int axis, uint index, uint subindex, int max_size, out object value, ICommunicationsContext context) {
			value = null;
			string response;
			if (!Command.Execute(commandQueue, string.Format("?CO_READ_AXIS({0},{1},{2},{3},{4},-1)", axis, index, subindex, (int)DataType.String, max_size), out response, context)) {
				return false;
			}
			return ParseOutput(DataType.String, response, ref value, context, "CO_READ_AXIS");
		}

		/// <summary>
		/// Example failures: an empty line array is reported as "invalid response", and "300" for
		/// Int8 throws in sbyte.Parse, which is reported with errorContext and yields false.
		/// </summary>
		private static bool ParseOutput(DataType type, string response, ref object value, ICommunicationsContext context, string errorContext) {
			string[] lines;
			if (!Command.SplitAnswerToLinesAndCheckForSuccess(response, out lines, true, errorContext, context)) {
				return false;
			}
			if (lines == null || lines.Length == 0) {
				Command.ReportError(context, errorContext, "invalid response");
				return false;
			}

			string answer = lines[0];
			try {
				// Real32/Real64 replies use a '.' decimal point, so they are parsed with the
				// invariant culture.
				switch (type) {
					case DataType.Bool: value = bool.Parse(answer); break;
					case DataType.Int8: value = sbyte.Parse(answer); break;
					case DataType.Int16: value = short.Parse(answer); break;
					case DataType.Int32: value = int.Parse(answer); break;
					case DataType.Int64: value = long.Parse(answer); break;
					case DataType.Uint8: value = byte.Parse(answer); break;
					case DataType.Uint16: value = ushort.Parse(answer); break;
					case DataType.Uint32: value = uint.Parse(answer); break;
					case DataType.Uint64: value = ulong.Parse(answer); break;
					case DataType.Real32: value = float.Parse(answer, CultureInfo.InvariantCulture); break;
					case DataType.Real64: value = double.Parse(answer, CultureInfo.InvariantCulture); break;
					case DataType.String: value = answer; break;
					// Unknown and any unlisted code land here, so true is returned with value
					// still null.
					default: break;
				}
			}
			catch (Exception ex) {
				Command.ReportError(context, errorContext, ex.Message);
				return false;
			}
			return true;
		}

		public static bool ExecuteCANOpenWrite(CommandQueue commandQueue, int slot, uint address, uint index, uint subindex, DataType type, object value, ICommunicationsContext context) {
			string response;
			// value is formatted with the invariant culture, so floating-point values are written
			// with a '.' separator.
			if (!Command.Execute(commandQueue, string.Format(CultureInfo.InvariantCulture, "?CO_WRITE({0},{1},{2},{3},{4},-1,{5})", slot, address, index, subindex, (int)type, value), out response, context)) {
				return false;
			}
			int result;
			// A sent command succeeds only if the reply parses as the integer -1; any other reply,
			// such as 0, gives false.
			return !string.IsNullOrWhiteSpace(response) && int.TryParse(response, out result) && result == -1;
		}

		public static bool ExecuteCANOpenWriteAxis(CommandQueue commandQueue, int axis, uint index, uint subindex, DataType type, object value, ICommunicationsContext context) {
			string response;
			if (!Command.Execute(commandQueue, string.Format(CultureInfo.InvariantCulture, "?CO_WRITE_AXIS({0},{1},{2},{3},-1,{4})", axis, index, subindex, (int)type, value), out response, context)) {
				return false;
			}
			int result;
			return !string.IsNullOrWhiteSpace(response) && int.TryParse(response, out result) && result == -1;
		}

		public static bool ExecuteSetIoStatusMask(CommandQueue commandQueue, int slot, int address, uint index, uint statusmask, ICommunicationsContext context) {
			// The mask comes before the index: slot 0, address 1, index 2 and mask 5 send
			// "IOSTATUSMASK(0,1,1,5,2)"; no reply is checked.
			return Command.Execute(commandQueue, string.Format("IOSTATUSMASK({0},{1},1,{2},{3})", slot, address, statusmask, index), context);
		}

		public static bool ExecuteGetIoStatusMask(CommandQueue commandQueue, int slot, int address, int index, out int statusmask, ICommunicationsContext context) {
			statusmask = 0;
			string response;
			// Same command with -1 in the mask position; the reply text is then parsed as the
			// mask.
			if (!Command.Execute(commandQueue, string.Format("IOSTATUSMASK({0},{1},1,-1,{2})", slot, address, index), out response, context)) {
				return false;
			}
			if (string.IsNullOrEmpty(response)) {
				return false;
			}
			// An empty or unparsable reply gives false with statusmask left at 0.
			return int.TryParse(response, out statusmask);
		}
	}
}

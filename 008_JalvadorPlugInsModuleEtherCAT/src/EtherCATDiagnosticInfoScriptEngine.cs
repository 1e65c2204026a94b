using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Jalvador.CommunicationsLibrary;
using Jalvador.PlugIns.ModuleEtherCAT.Properties;
using Jalvador.SharedLibrary;
using Jalvador.SharedLibrary.ScriptEngine;

namespace Jalvador.PlugIns.ModuleEtherCAT
{
	/// <summary>
	/// Runs the diagnostic info script (EtherCATDiagnosticInfoScript.mpv3_scr or a custom one) for
	/// one device and returns what the script printed.
	/// The script sees these globals: slot, position, address, alias, vendor_id, product_id, revision,
	/// name, serial_no, dump_esc, dump_sii, dump_mdp; and these functions besides the built-in ones:
	/// ETHERCAT(function, ...) sends ETHERCAT($function, ...) and returns the reply lines (null when
	/// the controller refuses it); CO_READ(index, subindex, datatype) reads a CoE object of the device
	/// at the globals slot and address (null when it fails); progress(done, total) moves the
	/// wizard's progress bar within this device's share.
	/// </summary>
	internal static class EtherCATDiagnosticInfoScriptEngine
	{
		public static string Execute(EtherCATDiagnosticInfoWizard.DeviceInfo deviceInfo, Script script, ProgressEstimator pe, ICommunicationsContext oc)
		{
			EtherCATDevice device = deviceInfo.Device;
			CommandQueue queue = MPSingletons.CommandQueue;

			var globals = new Dictionary<string, object>
			{
				{ "slot", device.Slot },
				{ "position", device.Position },
				{ "address", device.Address },
				{ "alias", device.Alias },
				{ "vendor_id", device.VendorID },
				{ "product_id", device.ProductID },
				{ "revision", device.Revision },
				{ "name", device.ProductName },
				{ "serial_no", device.SerialNo },
				{ "dump_esc", deviceInfo.ESC },
				{ "dump_sii", deviceInfo.SII },
				{ "dump_mdp", deviceInfo.MDP },
			};

			Func<int, object[], string[]> ethercat = (function, parameters) =>
			{
				string[] response;
				return ETHERCAT.ExecuteLowLevel(queue, oc, out response, true, (ETHERCAT.Functions)function, parameters) ? response : null;
			};

			Func<int, uint, uint, uint, CO.DataType, object> coRead = (slot, address, index, subIndex, dataType) =>
			{
				object value;
				return CO.ExecuteCANOpenRead(queue, slot, address, index, subIndex, dataType, out value, oc) ? value : null;
			};

			CancelableOperation.Progress.LogMessage(string.Format(Localizable.StrProcessing_0_Device, device.ProductName ?? device.Position.ToString()));
			return Execute(script, globals, ethercat, coRead, pe, oc);
		}

		/// <summary>
		/// Runs the script with the given globals, sending ETHERCAT commands and CoE reads through the
		/// two delegates. A script error ends the run with ScriptException; a cancel ends the report
		/// with the cancel message.
		/// </summary>
		internal static string Execute(Script script, IDictionary<string, object> globals,
			Func<int, object[], string[]> ethercat, Func<int, uint, uint, uint, CO.DataType, object> coRead,
			ProgressEstimator pe, ICommunicationsContext oc)
		{
			var output = new StringWriter();
			var context = new ScriptContext();
			context.Output = output;
			context.IsCancelled = () => oc != null && oc.Cancel;
			foreach (var global in globals)
				context.SetVariable(global.Key, global.Value);

			context.AddFunction("ETHERCAT", -1, args =>
			{
				if (args.Length < 1 || !(args[0] is long))
					throw new ArgumentException(string.Format(Localizable.Str_0_Parameter_1_ShouldBeOf_2_Type, "ETHERCAT", 1, Localizable.StrInteger));
				object[] parameters = args.Skip(1).ToArray();
				if (parameters.Any(p => !(p is long) && !(p is string)))
					throw new ArgumentException(Localizable.StrUnexpectedParameterTypePassedToETHERCATFunction);
				return ethercat((int)(long)args[0], parameters);
			});

			context.AddFunction("CO_READ", 3, args =>
			{
				for (int i = 0; i < args.Length; i++)
				{
					if (!(args[i] is long))
						throw new ArgumentException(string.Format(Localizable.Str_0_Parameter_1_ShouldBeOf_2_Type, "CO_READ", i + 1, Localizable.StrInteger));
				}
				object slot = context.GetVariable("slot"), address = context.GetVariable("address");
				if (!(slot is long))
					throw new ArgumentException(string.Format(Localizable.StrFunctionExpects_0_VariableToBeGloballyDefined, "slot"));
				if (!(address is long))
					throw new ArgumentException(string.Format(Localizable.StrFunctionExpects_0_VariableToBeGloballyDefined, "address"));
				return coRead((int)(long)slot, (uint)(long)address, (uint)(long)args[0], (uint)(long)args[1], (CO.DataType)(long)args[2]);
			});

			context.AddFunction("progress", 2, args =>
			{
				if (!(args[0] is long || args[0] is double) || !(args[1] is long || args[1] is double))
					throw new ArgumentException(string.Format(Localizable.Str_0_Parameter_1_ShouldBeOf_2_Type, "progress", args[0] is long || args[0] is double ? 2 : 1, Localizable.StrInteger));
				if (pe != null)
					pe.Report(Convert.ToDouble(args[0]), Convert.ToDouble(args[1]));
				return null;
			});

			try
			{
				script.Execute(context);
			}
			catch (OperationCanceledException)
			{
				output.WriteLine();
				output.WriteLine(Localizable.StrScriptExecutionCancelled);
			}

			if (pe != null)
				pe.Report(1, 1);
			return output.ToString();
		}
	}
}

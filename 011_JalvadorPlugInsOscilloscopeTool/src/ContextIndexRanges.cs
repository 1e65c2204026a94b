/*
 * Builds the lists of index values that can be chosen for one controller: axes, processes, comms
 * slots, ports, digital and analogue inputs and outputs, and table blocks. When the controller
 * supplies live axis or IO line objects, each entry wraps that object and follows its name
 * changes. Otherwise the entries are plain numbers counted from the controller's static limits.
 * The table list starts empty and is resized later through UpdateBlockValues. Dispose detaches the
 * wrapped entries from their source objects.
 */
using System.Collections.Generic;
using Jalvador.SharedLibrary;
using Jalvador.SharedLibrary.XSD;


namespace Jalvador.PlugIns.OscilloscopeTool
{
	/// <summary>
	/// A slimmed down controller parameters for OpenMS.
	/// </summary>
	public class ContextIndexRanges : System.IDisposable
	{
		public readonly IList<IValueAndName> _AxisIndices;
		public readonly IList<IValueAndName> _SlotIndices;
		public readonly IList<IValueAndName> _ProcIndices;
		public readonly IList<IValueAndName> _PortIndices;
		
		/// <summary>
		/// First digital output number when only a channel total is known; outputs run from this
		/// value up to the total minus one.
		/// </summary>
		private const int _firstOP = 8;
		public readonly IList<IValueAndName> _IN_Indices;
		public readonly IList<IValueAndName> _OUT_Indices;

		public readonly IList<IValueAndName> _AIN_Indices;
		public readonly IList<IValueAndName> _AOUT_Indices;

		public readonly IList<IValueAndName> _TABLE_Indices;
		
		static void InitSimpleValues(IList<IValueAndName> list, int count)
		{
			InitSimpleValues(list, count, 0);
		}
		/// <summary>
		/// Values start at the offset argument. For example, count 3 with offset 0 gives
		/// 0, 1, 2.
		/// </summary>
		static void InitSimpleValues(IList<IValueAndName> list, int count, int offset)
		{
			list.Clear();
			for (int i = 0; i < count; i++)
				list.Add(new ValueWithNameBase(i + offset));
		}
		
		public ContextIndexRanges(IController controller)
		{
			controllerStaticData_t controllerStaticData = controller.StaticData;
			_AxisIndices = new List<IValueAndName>();
			// Live axis objects take priority over the static maximum; if neither source exists,
			// the list stays empty but is not null.
			if (controller.Axes != null)
				foreach (var axis in controller.Axes)
					_AxisIndices.Add(new ValueWithNameFromAxis(axis));
			else if (controllerStaticData.Axes != null)
				InitSimpleValues(_AxisIndices, controllerStaticData.Axes.MaxAxes);

			
			// The process and slot lists stay null when the static data lacks that section, so
			// anyone using them must check for null.
			if (controllerStaticData.Programs != null)
			{
				_ProcIndices = new List<IValueAndName>();
				InitSimpleValues(_ProcIndices, controllerStaticData.Programs.MaxProcesses);
			}
			

			if (controllerStaticData.CommsBus != null)
			{
				_SlotIndices = new List<IValueAndName>();
				// The count is CommsSlots + 1. For example, 4 slots give the values -1 to 3.
				InitSimpleValues(_SlotIndices, controllerStaticData.CommsBus.CommsSlots + 1, -1);
			}

			_PortIndices = new List<IValueAndName>();
			// Always five port entries, numbered -1 to 3.
			InitSimpleValues(_PortIndices, 5, -1);
			
			_IN_Indices = new List<IValueAndName>();
			_OUT_Indices = new List<IValueAndName>();
			if (controller.DigitalIOLines != null)
			{
				foreach (var hardwareAddress in controller.DigitalIOLines)
				{
					var line = new ValueWithNameFromIOLine(hardwareAddress);
					// Any direction other than Output counts as input, and any other than Input
					// counts as output, so a line of a third direction is added to both lists as
					// the same object.
					if (hardwareAddress.Bank.direction != CommunicationsLibrary.IOSPACE.Direction.Output)
						_IN_Indices.Add(line);
					if (hardwareAddress.Bank.direction != CommunicationsLibrary.IOSPACE.Direction.Input)
						_OUT_Indices.Add(line);
				} 
			} 
			else if (controllerStaticData.IO != null && controllerStaticData.IO.Digital != null)
			{
				var totalChannels = controllerStaticData.IO.Digital.TotalChannels;
				InitSimpleValues(_IN_Indices, totalChannels);
				// For example, 16 channels give 16 inputs and 8 outputs, numbered 8 to 15.
				InitSimpleValues(_OUT_Indices, totalChannels - _firstOP, _firstOP);
			}


			_AIN_Indices = new List<IValueAndName>();
			_AOUT_Indices = new List<IValueAndName>();
			if (controller.AnalogueIOLines != null)
			{
				foreach (var hardwareAddress in controller.AnalogueIOLines)
				{
					var line = new ValueWithNameFromIOLine(hardwareAddress);
					if (hardwareAddress.Bank.direction != Jalvador.CommunicationsLibrary.IOSPACE.Direction.Output)
						_AIN_Indices.Add(line);
					if (hardwareAddress.Bank.direction != Jalvador.CommunicationsLibrary.IOSPACE.Direction.Input)
						_AOUT_Indices.Add(line);
				}
			}
			else if (controllerStaticData.IO != null && controllerStaticData.IO.Analogue != null)
			{
				var totalChannels = controllerStaticData.IO.Analogue.TotalChannels;
				// Analogue channels have no output offset, so inputs and outputs both run from 0
				// to the total minus one.
				InitSimpleValues(_AIN_Indices, totalChannels);
				InitSimpleValues(_AOUT_Indices, totalChannels);
			}

			// An observable list, so bound views see the rows that UpdateBlockValues adds or
			// removes.
			_TABLE_Indices = new ObservableCollectionEx<IValueAndName>();
		}

		/// <summary>
		/// Trims or extends the table list to exactly count entries and keeps the existing ones;
		/// e.g. with 5 entries, count 3 removes values 3 and 4, and a later count of 7 adds values
		/// 3 to 6.
		/// </summary>
		public void UpdateBlockValues(int count)
		{
			var list = _TABLE_Indices;
			while (list.Count > count)
				list.RemoveAt(count);
			for (int i = list.Count; i < count; i++)
				list.Add(new ValueWithNameBase(i));
		}
		public void Dispose()
		{
			var lists = new[]
			{
				_AxisIndices,
				_SlotIndices,
				_ProcIndices,
				_PortIndices,
				_IN_Indices,
				_OUT_Indices,
				_AIN_Indices,
				_AOUT_Indices,
				_TABLE_Indices,
			};
			foreach (var lis in lists)
			{
				// The process and slot lists can be null, as set up in the constructor.
				if (lis == null)
					continue;
				foreach (var component in lis)
				{
					component.Dispose();
				}
			}
		}
	}
}

// Stand-in for the simulator engine MC400SimulatorLib.dll: the controller's oscilloscope. SCOPE(ON,...)
// sets it up, TRIGGER starts a capture: from the next servo cycle on, every period cycles each source is
// sampled into TABLE (source k, sample i at start + k * length + i) until length samples per source are in.
using System;
using System.Collections.Generic;

namespace PluginLibrary
{
	internal class Scope
	{
		public bool on, capturing;
		public int period, start, length;
		public string[] sources = new string[0];
		public long trigger_cycle;
		/* SCOPE_POS: samples taken per source; SCOPE_CYCLE_COUNT: captures completed since SCOPE(ON) */
		public int pos, cycle_count;

		public void set_on(int period, int start, int length, string[] sources)
		{
			this.period = period;
			this.start = start;
			this.length = length;
			this.sources = sources;
			on = true;
			capturing = false;
			pos = cycle_count = 0;
		}

		public void off()
		{
			on = capturing = false;
		}

		public void trigger(long cycle)
		{
			if (!on) return;
			trigger_cycle = cycle;
			pos = 0;
			capturing = true;
		}

		/// <summary>Takes the samples due up to the given servo cycle.</summary>
		public void advance(long cycle, Func<string, double> value, Dictionary<int, double> table)
		{
			if (!capturing) return;
			long due = cycle > trigger_cycle ? Math.Min(length, (cycle - trigger_cycle - 1) / period + 1) : 0;
			for (; pos < due; pos++)
			{
				for (int k = 0; k < sources.Length; k++)
				{
					table[start + k * length + pos] = value(sources[k]);
				}
			}
			if (pos == length)
			{
				capturing = false;
				cycle_count++;
			}
		}
	}
}

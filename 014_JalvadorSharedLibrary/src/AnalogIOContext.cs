/*
 * Holds one controller's analogue input and output lines for the UI. InitLines rebuilds the line
 * objects, splits them by bank direction, subscribes to each line's changes, and reapplies
 * visibility from the hidden-index sets. Those sets are edited whenever a line's IsVisible
 * changes, so hidden choices outlive rebuilds. SyncUpdate reads AIN or AOUT for each line through
 * the controller's command queue, skips hidden lines unless ShowAllLines is set, and stops on
 * cancellation.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Jalvador.CommunicationsLibrary;
using static Jalvador.CommunicationsLibrary.SystemVariable;
using System.Windows;
using System.Collections;
using System.ComponentModel;

namespace Jalvador.SharedLibrary
{
	public class AnalogIOContext : IOContext
	{
		public GridLength DescriptionWidth
		{
			get { return _descriptionWidth; }
			set
			{
				if (_descriptionWidth != value)
				{
					_descriptionWidth = value;
					NotifyPropertyChanged("DescriptionWidth");
				}
			}
		}
		GridLength _descriptionWidth = new GridLength(80);
		public IEnumerable<AnalogueIOLine> Lines
		{
			get { return _lines; }
		}
		public IEnumerable<AnalogueIOLine> Inputs
		{
			get { return _inputs; }
		}
		public IEnumerable<AnalogueOutputLine> Outputs
		{
			get { return _outputs; }
		}
		/// <summary>
		/// Null until InitLines first runs; HasAnyLinesToDisplay and SyncUpdate treat null as
		/// having no lines.
		/// </summary>
		List<AnalogueIOLine> _lines;
		IEnumerable<AnalogueIOLine> _inputs;
		IEnumerable<AnalogueOutputLine> _outputs;

		/// <summary>
		/// Hidden state is keyed by line Index, in separate sets for inputs and outputs, so input 3
		/// and output 3 are tracked independently.
		/// </summary>
		HashSet<int> _hiddenInputs = new HashSet<int>();
		public HashSet<int> HiddenInputs { get { return _hiddenInputs; } }
		HashSet<int> _hiddenOutputs = new HashSet<int>();
		public HashSet<int> HiddenOutputs { get { return _hiddenOutputs; } }

		void OnAnalogueLinePropertyChanged(Object sender, PropertyChangedEventArgs e)
		{
			var line = sender as AnalogueIOLine;
			if (line == null)
				return;

			// The line's bank direction picks the set, and only IsVisible changes edit it.
			var hiddenLines = line.IOLine.Bank.direction == Jalvador.CommunicationsLibrary.IOSPACE.Direction.Input ? _hiddenInputs : _hiddenOutputs;
			if (e.PropertyName == "IsVisible")
			{
				if (line.IsVisible)
				{
					hiddenLines.Remove(line.Index);
				}
				else
				{
					hiddenLines.Add(line.Index);
				}
			}
		}

		/// <summary>
		/// Rebuilds every line object from the controller. The hidden sets are kept, so each new
		/// line takes the visibility chosen for its index.
		/// </summary>
		public override void InitLines()
		{
			var ioLines = GetLines();
			var lines = new List<AnalogueIOLine>(); ;
			var inputs = new List<AnalogueIOLine>(); ;
			var outputs = new List<AnalogueOutputLine>(); ;

			if (ioLines != null)
			{
				// The count is used only to test for an empty sequence.
				var max = ioLines.Count();
				if (max > 0)
				{
					foreach (var ioLine in ioLines)
					{
						AnalogueIOLine l;
						if (ioLine.Bank.direction == Jalvador.CommunicationsLibrary.IOSPACE.Direction.Input )
						{
							var ai = new AnalogueIOLine(this, ioLine);
							inputs.Add(ai);
							l = ai;
						}
						else
						{
							var ao = new AnalogueOutputLine(this, ioLine);
							outputs.Add(ao);
							l = ao;
						}
						l.PropertyChanged += OnAnalogueLinePropertyChanged;
						lines.Add(l);
					}
				}
			}
			_lines = lines;
			_inputs = inputs;
			_outputs = outputs;
			NotifyPropertyChanged("Lines");
			NotifyPropertyChanged("Inputs");
			NotifyPropertyChanged("Outputs");
			// Applies the hidden sets to the fresh lines. The IsVisible changes this raises come
			// back through OnAnalogueLinePropertyChanged, which re-adds or removes the same index
			// and so leaves the sets unchanged.
			UpdateHiddenLines();
		}
		protected override IEnumerable<IIOLine> GetLines()
		{
			var controller = Controller;
			if (controller != null)
				return controller.AnalogueIOLines;

			return null;
		}
		/// <summary>
		/// With ShowAllLines set, any non-empty list counts; otherwise at least one line must be
		/// visible. A null or empty list gives false.
		/// </summary>
		public override bool HasAnyLinesToDisplay
		{
			get
			{
				var lines = _lines;
				if (lines != null && lines.Count > 0)
				{
					if (!_showAllLines)
					{
						return lines.Any(i => i.IsVisible);
					}
					return true;
				}
				return false;
			}
		}
		public override void SyncUpdate(ICommunicationsContext context)
		{
			var controller = Controller;
			// One request object is reused for every line, with its name and pin parameter reset
			// each time.
			InfoWithParam_t iop = new InfoWithParam_t("AIN", 0);
			var lines = _lines;
			if (lines == null)
				return;

			var limitToVisible = !ShowAllLines;
			// Cancellation is checked before each line, so lines after the cancel point keep their
			// previous values.
			for (int ndx = 0; ndx < lines.Count && !context.Cancel; ndx++)
			{
				var line = lines[ndx];
				if (limitToVisible && !line.IsVisible)
					continue;

				var isInput = line.IOLine.Bank.direction == CommunicationsLibrary.IOSPACE.Direction.Input;
				var error = isInput ? Properties.Localizable.ErrGetAnalogueInputX : Properties.Localizable.StrFailedToGetAnalogueOutput_0_;
				var pinNo = line.Index;
				iop.name = isInput ? "AIN" : "AOUT";
				iop.UpdateParameters(pinNo);
				int newValue;
				// If either the get or the integer parse fails, an error naming the pin is logged
				// and RawValue is left unchanged.
				if (!SystemVariable.ExecuteGet(controller.CommandQueue, iop, null, 0, context) || !int.TryParse(iop.value, out newValue))
				{
					Logger.LogMessage(LogMessageType.Error, string.Format(error, pinNo));
				}
				else
				{
					line.RawValue = newValue;
				}
			}
		}

		bool _showAllLines;
		public bool ShowAllLines
		{
			get { return _showAllLines; }
			set
			{
				if (_showAllLines == value)
					return;

				_showAllLines = value;
				NotifyPropertyChanged("ShowAllLines");
				// HasAnyLinesToDisplay depends on ShowAllLines, so it is announced as changed too.
				NotifyPropertyChanged("HasAnyLinesToDisplay");
			}
		}

		bool _displayVertically;
		public bool DisplayVertically
		{
			get { return _displayVertically; }
			set
			{
				if (_displayVertically != value)
				{
					_displayVertically = value;
					NotifyPropertyChanged("DisplayVertically");
				}
			}
		}

		public AnalogIOContext(IController controller, AsyncActionHelper asyncHelper) : base(controller, asyncHelper) { }

		void UpdateLinesVisibility(IEnumerable<AnalogueIOLine> lines, HashSet<int> hiddenLines )
		{
			if (lines != null)
			{
				foreach (var l in lines)
				{
					// A line whose index is not in the set becomes visible, so removing an index
					// from a set unhides it on the next call.
					l.IsVisible = !hiddenLines.Contains(l.Index);
				}
			}
		}

		/// <summary>
		/// HiddenInputs and HiddenOutputs are exposed, so code that edits them calls this to apply
		/// the change to the current lines.
		/// </summary>
		public void UpdateHiddenLines()
		{
			UpdateLinesVisibility(_inputs, _hiddenInputs);
			UpdateLinesVisibility(_outputs, _hiddenOutputs);
			NotifyPropertyChanged("HasAnyLinesToDisplay");
		}
	}
}

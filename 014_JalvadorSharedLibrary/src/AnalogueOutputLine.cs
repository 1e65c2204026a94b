/*
 * Adds an editable target value to an output line. While IsEdited is false, each new RawValue from
 * the controller is copied into EditValue, so the editor follows the device; while editing,
 * incoming readings leave the user's value alone. SetFromEditValue queues an async action that
 * writes AOUT, reads it back and stores the result as RawValue.
 */
using System;
using System.Linq;
using Jalvador.CommunicationsLibrary;
using static Jalvador.CommunicationsLibrary.SystemVariable;
using System.Windows;

namespace Jalvador.SharedLibrary
{
	public class AnalogueOutputLine : AnalogueIOLine
	{
		public bool IsEdited
		{
			get { return _isEdited; }
			set
			{
				if (_isEdited != value)
				{
					_isEdited = value;
					NotifyPropertyChanged("IsEdited");
				}
			}
		}
		public override int RawValue
		{
			get { return base.RawValue; }
			set
			{
				if (base.RawValue != value)
				{
					base.RawValue = value;
					// Copying only when not editing keeps an in-progress slider or text edit from
					// being overwritten by polling.
					if (!IsEdited)
						EditValue = value;
				}
			}
		}
		public int EditValue
		{
			get { return _editValue; }
			set
			{
				if (_editValue != value)
				{
					_editValue = value;
					NotifyPropertyChanged("EditValue");
					NotifyPropertyChanged("GradientEditValue");
				}
			}
		}
		public double GradientEditValue
		{
			get
			{
				return Math.Min(1.0, Math.Max(0.0, IsBipolar ? ((double)_editValue + (double)_halfMaxValue) / (double)_maxValue : (double)_editValue / (double)_maxValue));
			}
			set
			{
				if ( value != GradientEditValue )
				{
					// Inverse of the gradient mapping: with 12 bits and bipolar, 0.75 gives
					// 0.75*4096-2048 = 1024. The cast truncates toward zero.
					EditValue = (int)(IsBipolar ? value * _maxValue - _halfMaxValue : value * _maxValue );
				}
			}
		}

		bool _isEdited;
		int _editValue;

		public AnalogueOutputLine(AnalogIOContext context, IIOLine ioLine) : base(context, ioLine) { }

		public void SetFromEditValue()
		{
			// This local starts as null on every call, so the ?? always builds a new lambda.
			AsyncActionHelper.CancelableAction<int> setAnalogueOutputAction = null;
			var newValue = EditValue;
			// Nothing is queued when the edited value already matches the device value.
			if (newValue != RawValue)
			{
				Context.AsyncHelper.AddAction(setAnalogueOutputAction ?? (setAnalogueOutputAction = (oc, newValue_) =>
				{
					var setAction = new InfoWithParam_t("AOUT", Index) { value = newValue_.ToString() };
					if (!SystemVariable.ExecuteSet(MPSingletons.CommandQueue, setAction, oc))
					{
						Logger.LogMessage(LogMessageType.Error, string.Format(Jalvador.SharedLibrary.Properties.Localizable.StrFailedToSetAnalogueOutput_0_1_, Index, newValue_));
					}
					// The value is read back even after a failed set, so RawValue reflects what
					// the device actually holds.
					if (SystemVariable.ExecuteGet(MPSingletons.CommandQueue, setAction, null, 0, oc))
					{
						int newVal;
						if (int.TryParse(setAction.value, out newVal))
						{
							// Setting RawValue here also refreshes EditValue unless editing has
							// resumed.
							RawValue = newVal;
						}
						else
						{
							Logger.LogMessage(LogMessageType.Error, string.Format(Jalvador.SharedLibrary.Properties.Localizable.StrFailedToGetAnalogueOutput_0_, Index));
						}
					}
					else
					{
						Logger.LogMessage(LogMessageType.Error, string.Format(Jalvador.SharedLibrary.Properties.Localizable.StrFailedToGetAnalogueOutput_0_, Index));
					}
				})
				, newValue);
			}
		}
	}
}

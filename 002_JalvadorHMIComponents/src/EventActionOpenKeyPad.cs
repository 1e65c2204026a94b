/*
 * Opens a keypad of a given input type for a named control and is stored as
 * "OpenKeyPad;inputType;controlName". The validator checks the input type and the control name
 * separately, and IsValid needs both to pass. PatchAction presets the control name when the action
 * belongs to a text box. ApplyControlNameChange keeps that name in step when the control is
 * renamed.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Linq;
using Jalvador.HMIComponents.Properties;

namespace Jalvador.HMIComponents
{
	public class EventActionOpenKeyPad : EventActionBase, INameChangeDependant
	{
		string _controlName;

		protected override void ValidateCore( IBindingAndEventActionValidator validator )
		{
			HasValidInputType = validator.IsKeyPadInputTypeValid( InputType );
			HasValidControlName = validator.HasControl( ControlName );
		}

		public override bool IsValid
		{
			get { return HasValidInputType && HasValidControlName; }
		}

		public string ControlName
		{
			get { return _controlName; }
			set
			{
				if( _controlName != value )
				{
					_controlName = value;
					NotifyPropertyChanged( @"ControlName" );
				}
			}
		}

		bool _hasValidControlName;
		public bool HasValidControlName
		{
			get { return _hasValidControlName; }
			set
			{
				if( _hasValidControlName != value )
				{
					_hasValidControlName = value;
					NotifyPropertyChanged( @"HasValidControlName" );
				}
			}
		}

		string _inputType;
		public string InputType
		{
			get { return _inputType; }
			set
			{
				if( _inputType != value )
				{
					_inputType = value;
					NotifyPropertyChanged( @"InputType" );
				}
			}
		}

		bool _hasValidInputType;
		public bool HasValidInputType
		{
			get { return _hasValidInputType; }
			set
			{
				if( _hasValidInputType != value )
				{
					_hasValidInputType = value;
					NotifyPropertyChanged( @"HasValidInputType" );
				}
			}
		}

		public static EventActionBase CreateFromTGDAction( string s )
		{
			if( string.IsNullOrEmpty( s )
			|| !s.StartsWith( @"OpenKeyPad;", StringComparison.InvariantCultureIgnoreCase ) )
				return null;

			try
			{
				// "OpenKeyPad;A;B" splits into three parts, giving InputType "A" and ControlName
				// "B"; any parts after the third are ignored.
				string[] parts = s.Split( ';' );

				if( parts.Length < 3 )
					throw new ApplicationException( string.Format( HMIComponents.Properties.Localizable.StrInvalidFormatForOpenKeyPadAction_0_, s ) );

				return new EventActionOpenKeyPad()
				{
					InputType = parts[ 1 ].Trim(),
					ControlName = parts[ 2 ].Trim()
				};
			}
			catch( Exception )
			{
				return null;
			}
		}

		public override string TGDString
		{
			get
			{
				return string.Format( @"OpenKeyPad;{0};{1}", InputType, ControlName );
			}
		}

		public override string UIString
		{
			get
			{
				return string.Format( HMIComponents.Properties.Localizable.StrOpen_0_KeypadFor_1_, InputType, ControlName );
			}
		}

		public override IEnumerable<MCSourceBase> MCSourceRefs { get { return Enumerable.Empty<MCSourceBase>(); } }

		/// <summary>
		/// Changes only an EventActionOpenKeyPad whose owner is a TextBoxBase; other actions and
		/// owners are left alone.
		/// </summary>
		public static void PatchAction( Control owner, EventActionBase action )
		{
			EventActionOpenKeyPad eaokp = action as EventActionOpenKeyPad;

			//Preseting ControlName to current Control is just a UI convenience.
			if( eaokp != null
			&& owner is TextBoxBase )
				eaokp.ControlName = owner.Name;
		}

		public void ApplyControlNameChange( string oldName, string newName )
		{
			// Uses an ordinal, case-sensitive match, and an empty or null ControlName is never
			// renamed.
			if( !string.IsNullOrEmpty( ControlName ) && string.Compare( ControlName, oldName, StringComparison.Ordinal ) == 0 )
			{
				ControlName = newName;
			}
		}
	}
}

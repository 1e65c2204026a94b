/*
 * Sets a value source to a fixed value and is stored as "VS;binding;value". The target is parsed
 * as a TGD binding, and the action subscribes to its Validated event so that revalidating the
 * target revalidates the action, with a flag guarding against recursion. Validation checks the
 * value against the target, and IsValid also requires a valid target. Control renames are passed
 * to the target when it supports them.
 */
using System;
using System.Collections.Generic;

namespace Jalvador.HMIComponents
{
	public class EventActionSetVariable : EventActionBase, INameChangeDependant
	{
		MCSourceBase _target;

		public MCSourceBase Target
		{
			get { return _target; }
			set
			{
				if( _target != value )
				{
					if( _target != null )
						_target.Validated -= OnTargetValidated;

					_target = value;

					if( _target != null )
						_target.Validated += OnTargetValidated;

					NotifyPropertyChanged( "Target" );
				}
			}
		}

		string _value;

		/// <summary>
		/// True except while OnTargetValidated is revalidating this action.
		/// </summary>
		private bool _isNotInOnTargetValidated = true;
		public string Value
		{
			get { return _value; }
			set
			{
				if( _value != value )
				{
					_value = value;
					NotifyPropertyChanged( "Value" );
				}
			}
		}

		bool _hasValidValue;

		public bool HasValidValue
		{
			get { return _hasValidValue; }
			set
			{
				if( _hasValidValue != value )
				{
					_hasValidValue = value;
					NotifyPropertyChanged( "HasValidValue" );
				}
			}
		}

		/// <summary>
		/// Clears the flag so the nested ValidateCore does not validate the target again; the
		/// finally block restores the flag even if validation throws.
		/// </summary>
		private void OnTargetValidated( object sender, ValidatedEventArgs e )
		{
			if( _isNotInOnTargetValidated )
			{
				try
				{
					_isNotInOnTargetValidated = false;
					ValidateAgainst( e.Validator );
				}
				finally
				{
					_isNotInOnTargetValidated = true;
				}
			}
		}

		protected override void ValidateCore( IBindingAndEventActionValidator validator )
		{
			// Without a target the value cannot be checked, so it is marked invalid and validation
			// stops here.
			if( _target == null )
			{
				HasValidValue = false;
				return;
			}

			if( _isNotInOnTargetValidated )
			{
				_target.ValidateAgainst( validator );
			}

			HasValidValue = _target.IsValueValid( validator, Value );
		}

		public override bool IsValid
		{
			get { return _target != null && _target.IsValid && HasValidValue; }
		}

		public static EventActionBase CreateFromTGDAction( string s )
		{
			if( string.IsNullOrEmpty( s )
			|| !s.StartsWith( @"VS;", StringComparison.InvariantCultureIgnoreCase ) )
				return null;

			try
			{
				// Splits on every ';', so "VS;T;a;b" gives the value "a" and drops the rest.
				string[] parts = s.Split( ';' );

				if( parts.Length < 3 )
					throw new ApplicationException( string.Format( HMIComponents.Properties.Localizable.StrInvalidFormatForVSAction_0_, s ) );

				MCSourceBase src = MCSourceBase.FromTGDBinding( parts[ 1 ].Trim() );

				if( src == null )
					return null;

				return new EventActionSetVariable() { Target = src, Value = parts[ 2 ].Trim() };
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
				return string.Format( @"VS;{0};{1}", _target == null ? string.Empty : _target.TGDString, Value );
			}
		}

		public override string UIString
		{
			get
			{
				// A missing target is shown as "(?)", and the values of String targets are wrapped
				// in single quotes.
				return string.Format( HMIComponents.Properties.Localizable.StrSet_0_To_1_, _target == null ? "(?)" : _target.UIString, _target != null && _target.HasValidValueType && _target.ValueType == CommunicationsLibrary.EDPROG.VariableType.String ? "'" + Value + "'" : Value );
			}
		}

		public override IEnumerable<MCSourceBase> MCSourceRefs
		{
			get
			{
				yield return Target;
			}
		}

		public override EventActionBase Clone()
		{
			EventActionSetVariable clone = base.Clone() as EventActionSetVariable;

			if( _target != null )
			{
				// Removes this action's handler from the cloned target before the clone's Target
				// setter attaches the clone's own handler.
				MCSourceBase targetClone = _target.Clone();
				targetClone.Validated -= OnTargetValidated;
				clone.Target = targetClone;
			}

			return clone;
		}

		#region INameChangeDependant Members

		public void ApplyControlNameChange( string oldName, string newName )
		{
			// Only targets that implement INameChangeDependant take part in renames.
			INameChangeDependant targetND = Target as INameChangeDependant;

			if( targetND != null )
				targetND.ApplyControlNameChange( oldName, newName );
		}

		#endregion
	}
}

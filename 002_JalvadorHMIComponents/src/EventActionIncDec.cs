/*
 * Increments or decrements a value source, or appends to it, using "Exec;" text of the form
 * target=target op value. CreateFromTGDAction tries a generic pattern on the compacted expression,
 * then ParseSpecialCase for LOOKUP program variables and TABLE entries. The action listens to its
 * target's Validated event, so revalidating the target also revalidates the action, and a flag
 * stops the two from recursing into each other. Validation checks the value against the target and
 * limits the operation by the target's value type. TGDString writes the numeric form or the string
 * form depending on that type.
 */
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;

namespace Jalvador.HMIComponents
{
	public class EventActionIncDec : EventActionBase
	{
		/// <summary>
		/// All groups are named, so target, op and value are numbered 1, 2 and 3, and \1 makes the
		/// right side repeat the target: "X=X+5" gives target "X", op '+' and value "5".
		/// </summary>
		static Regex _pattern = new Regex( @"^(?'target'[^=]*){1}=\1{1}(?'op'[+-])(?'value'[+-]?\d+(?:\.\d*)?(?:e[+-]?\d+)?)$", RegexOptions.IgnoreCase | RegexOptions.Compiled | RegexOptions.CultureInvariant );
		/// <summary>
		/// Matches LOOKUP("P","V")=LOOKUP("P","V",3)+1, optionally with a PROC(n) after each
		/// LOOKUP; the \k back-references require the same program, variable and PROC number on
		/// both sides.
		/// </summary>
		static Regex s_patternNumericProgramVariable = new Regex( @"^\s*(?'lookup'LOOKUP\s*\(\s*""(?'prog'\w+)""\s*,\s*""(?'var'\w+)""\s*\)(?:\s*PROC\(\s*(?'proc'\d+)\s*\))?)\s*=\s*LOOKUP\s*\(\s*""\k'prog'""\s*,\s*""\k'var'""\s*,\s*3\s*\)(?:\s*PROC\(\s*\k'proc'\s*\))?\s*(?'op'[+-])\s*(?'value'[+-]?\d+(?:\.\d*)?(?:e[+-]?\d+)?)\s*$", RegexOptions.IgnoreCase | RegexOptions.Compiled | RegexOptions.CultureInvariant );
		/// <summary>
		/// Same shape with third argument 5, but only '+' followed by a quoted string is allowed,
		/// and the text inside the quotes becomes the value.
		/// </summary>
		static Regex s_patternStringProgramVariable = new Regex( @"^\s*(?'lookup'LOOKUP\s*\(\s*""(?'prog'\w+)""\s*,\s*""(?'var'\w+)""\s*\)(?:\s*PROC\(\s*(?'proc'\d+)\s*\))?)\s*=\s*LOOKUP\s*\(\s*""\k'prog'""\s*,\s*""\k'var'""\s*,\s*5\s*\)(?:\s*PROC\(\s*\k'proc'\s*\))?\s*\+\s*""(?'value'.*)""\s*$", RegexOptions.IgnoreCase | RegexOptions.Compiled | RegexOptions.CultureInvariant );
		/// <summary>
		/// \1 is the index group, so both TABLE indexes must match: "TABLE(3,TABLE(3)-2)" gives mc
		/// "TABLE(3)", op '-' and val "2".
		/// </summary>
		static Regex s_special_TABLE_Parser = new Regex( @"^TABLE\((?'index'\d+),(?'mc'TABLE\(\1\))(?'op'[+-])(?'val'\S+?)\)$", RegexOptions.IgnoreCase | RegexOptions.Compiled | RegexOptions.CultureInvariant );
		char _operation = '+';

		MCSourceBase _target;
		string _value;

		/// <summary>
		/// True except while OnTargetValidated is revalidating this action.
		/// </summary>
		private bool _isNotInOnTargetValidated = true;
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
		public char Operation
		{
			get { return _operation; }
			set
			{
				if( _operation != value )
				{
					_operation = value;
					NotifyPropertyChanged( "Operation" );
				}
			}
		}

		bool _hasValidOperation;
		public bool HasValidOperation
		{
			get { return _hasValidOperation; }
			set
			{
				if( _hasValidOperation != value )
				{
					_hasValidOperation = value;
					NotifyPropertyChanged( "HasValidOperation" );
				}
			}
		}

		/// <summary>
		/// Runs when the target raises Validated. Clearing the flag first makes ValidateCore skip
		/// validating the target again, and the finally block restores the flag even if validation
		/// throws.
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
			if( _target != null )
			{
				if( _isNotInOnTargetValidated )
				{
					_target.ValidateAgainst( validator );
				}

				if( _target.IsValid )
				{
					HasValidValue = _target.IsValueValid( validator, Value );

					// String targets only support appending, so the operation is forced to '+' and
					// counted as valid.
					if( _target.ValueType == CommunicationsLibrary.EDPROG.VariableType.String )
					{
						Operation = @"+"[ 0 ];
						HasValidOperation = true;
					}
					else
					{
						// Every other value type accepts only '+' or '-'.
						HasValidOperation = Operation == @"+"[ 0 ] || Operation == @"-"[ 0 ];
					}
				}
				else
				{
					HasValidValue = HasValidOperation = false;
				}
			}
			else
			{
				HasValidValue = HasValidOperation = false;
			}
		}

		public override bool IsValid
		{
			get { return _target != null && _target.IsValid && HasValidValue && HasValidOperation; }
		}

		public static EventActionBase CreateFromTGDAction( string s )
		{
			if( string.IsNullOrEmpty( s )
			|| !s.StartsWith( @"Exec;", StringComparison.InvariantCultureIgnoreCase ) )
				return null;

			try
			{
				string s2 = s.Substring( 5 ); //strip off "Exec;"
				string comsd = MCSourceBase.CompactExecExpression( s2 );
				Match match = _pattern.Match( comsd );
				if( match.Success )
				{
					MCSourceBase target = MCSourceBase.FromExecExpression( match.Groups[ @"target" ].Value );

					if( target == null )
						return null;

					return new EventActionIncDec()
					{
						Target = target,
						Operation = match.Groups[ 2 ].Value[ 0 ],
						Value = match.Groups[ 3 ].Value
					};
				}
				else
					return ParseSpecialCase( comsd );

			}
			catch( Exception )
			{
				return null;
			}
		}

		private static EventActionIncDec ParseSpecialCase( string s )
		{
			if( string.IsNullOrEmpty( s ) )
				return null;

			Match m;

			if( (m = s_patternNumericProgramVariable.Match( s )).Success )
			{
				// The as-cast gives null for any other source type; a null target here falls
				// through to the TABLE check.
				var targ = MCSourceToProgramVariable.CreateFromExecExpression( m.Groups[ @"lookup" ].Value ) as MCSourceToProgramVariable;

				if( targ != null )
				{
					return new EventActionIncDec()
					{
						Operation = m.Groups[ @"op" ].Value[ 0 ],
						Value = m.Groups[ @"value" ].Value,
						Target = targ,
					};
				}
			}
			else if( (m = s_patternStringProgramVariable.Match( s )).Success )
			{
				var targ2 = MCSourceToProgramVariable.CreateFromExecExpression( m.Groups[ @"lookup" ].Value ) as MCSourceToProgramVariable;

				if( targ2 != null )
				{
					return new EventActionIncDec()
					{
						Operation = @"+"[ 0 ],
						Value = m.Groups[ @"value" ].Value,
						Target = targ2,
					};
				}

				// In the string branch, a target that cannot be created ends the parse with null.
				return null;
			}

			if( (m = s_special_TABLE_Parser.Match( s )).Success )
			{
				MCSourceBase targ = MCSourceToTABLE.CreateFromExecExpression( m.Groups[ @"mc" ].Value );

				if( targ == null )
					return null;

				double val;

				// The value must parse as a double but is stored as its original text.
				if( !double.TryParse( m.Groups[ @"val" ].Value, out val ) )
					return null;

				// The fields are assigned directly, so the setters and their notifications are not
				// used.
				return new EventActionIncDec()
				{
					_target = targ,
					_operation = m.Groups[ @"op" ].Value[ 0 ],
					_value = m.Groups[ @"val" ].Value,
				};
			}

			return null;
		}

		public override string TGDString
		{
			get
			{
				if( _target == null )
					return null;

				// For example, read form "R" with Operation '-' and Value "2" calls
				// ToExecWrite("R-2"); any type other than Numeric is written as read+"value"
				// string concatenation.
				if( _target.ValueType == CommunicationsLibrary.EDPROG.VariableType.Numeric )
				{
					return @"Exec;" + _target.ToExecWrite( _target.ToExecRead() + Operation + Value );
				}

				return @"Exec;" + _target.ToExecWrite( _target.ToExecRead() + @"+""" + Value + @"""" );
			}
		}

		public override string UIString
		{
			get
			{
				// A String target with a valid type is shown as an append; otherwise '-' is shown
				// as a decrement and anything else as an increment.
				if( _target != null && _target.HasValidValueType && _target.ValueType == CommunicationsLibrary.EDPROG.VariableType.String )
					return string.Format( HMIComponents.Properties.Localizable.StrAppend_0_With_1_, _target.UIString, Value );

				string targUIString = _target == null ? string.Empty : _target.UIString;

				if( Operation == @"-"[ 0 ] )
					return string.Format( HMIComponents.Properties.Localizable.StrDecrement_0_By_1_, targUIString, Value );

				return string.Format( HMIComponents.Properties.Localizable.StrIncrement_0_By_1_, targUIString, Value );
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
			EventActionIncDec clone = base.Clone() as EventActionIncDec;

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
	}
}

/*
 * Toggles a value source between zero and non-zero, stored as "Exec;" text that writes (target=0)
 * back into the target. CreateFromTGDAction tries a generic pattern on the compacted expression
 * and then ParseSpecialCase for the TABLE and LOOKUP forms. The action subscribes to its target's
 * Validated event so that revalidating the target also revalidates the action, and a flag stops
 * the recursion. IsValid depends only on the target.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Text.RegularExpressions;

namespace Jalvador.HMIComponents
{
	public class EventActionToggleValue : EventActionBase
	{
		/// <summary>
		/// \1 makes the target repeat inside the comparison, so "X=(X=0)" gives target "X".
		/// </summary>
		static Regex s_pattern = new Regex( @"^([^=]+)=\(\1=0\)$", RegexOptions.IgnoreCase | RegexOptions.Compiled | RegexOptions.CultureInvariant );
		/// <summary>
		/// All groups are named, so \1 is the index: "TABLE(2,(TABLE(2)=0))" gives mc "TABLE(2)".
		/// </summary>
		static Regex s_special_TABLE_Parser = new Regex( @"^TABLE\((?'index'\d+),\((?'mc'TABLE\(\1\))=0\)\)$", RegexOptions.IgnoreCase | RegexOptions.Compiled | RegexOptions.CultureInvariant );
		/// <summary>
		/// \2 and \3 are the prog and var groups, so both LOOKUPs must name the same program and
		/// variable; the right-hand LOOKUP's third argument can be any digits.
		/// </summary>
		static Regex s_special_LOOKUP_Parser = new Regex( @"^(?'mc'LOOKUP\(""(?'prog'[^""]+)"",""(?'var'[^""]+)""\))=\(LOOKUP\(""\2"",""\3"",(?'vartype'\d+)\)=0\)$", RegexOptions.IgnoreCase | RegexOptions.Compiled | RegexOptions.CultureInvariant );

		MCSourceBase _target;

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

		/// <summary>
		/// Runs when the target raises Validated. Clearing the flag makes the nested ValidateCore
		/// skip validating the target again, and the finally block restores the flag even on
		/// failure.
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
			// Nothing else is checked here, because the action's validity comes entirely from the
			// target.
			if( _target != null && _isNotInOnTargetValidated )
			{
				_target.ValidateAgainst( validator );
			}
		}

		public override bool IsValid
		{
			get { return _target != null && _target.IsValid; }
		}

		public static EventActionBase CreateFromTGDAction( string s )
		{
			if( string.IsNullOrEmpty( s )
			|| !s.StartsWith( @"Exec;", StringComparison.InvariantCultureIgnoreCase ) )
				return null;

			try
			{
				EventActionToggleValue retVal = null;
				string s2 = s.Substring( 5 ); //strip off "Exec;"
				string comsd = MCSourceBase.CompactExecExpression( s2 );
				Match match = s_pattern.Match( comsd );

				if( match.Success )
				{
					MCSourceBase target = MCSourceBase.FromExecExpression( match.Groups[ 1 ].Value );

					// If the target cannot be parsed, retVal stays null and null is returned.
					if( target != null )
						retVal = new EventActionToggleValue()
						{
							Target = target
						};
				}
				else
				{
					retVal = ParseSpecialCase( comsd );
				}

				return retVal;
			}
			catch( Exception )
			{
				return null;
			}
		}

		private static EventActionToggleValue ParseSpecialCase( string s )
		{
			if( string.IsNullOrEmpty( s ) )
				return null;

			Match m;

			if( (m = s_special_TABLE_Parser.Match( s )).Success )
			{
				MCSourceBase targ = MCSourceToTABLE.CreateFromExecExpression( m.Groups[ @"mc" ].Value );

				if( targ == null )
					return null;

				// The field is set directly, so the Target setter is not used.
				return new EventActionToggleValue { _target = targ };
			}

			if( (m = s_special_LOOKUP_Parser.Match( s )).Success )
			{
				MCSourceBase targ = MCSourceToProgramVariable.CreateFromExecExpression( m.Groups[ @"mc" ].Value );

				if( targ == null )
					return null;

				return new EventActionToggleValue { _target = targ };
			}

			return null;
		}

		public override string TGDString
		{
			get
			{
				if( _target == null )
					return null;

				// For example, read form "X" calls ToExecWrite("(X=0)"), and the result gets the
				// "Exec;" prefix.
				return string.Format( @"Exec;" + _target.ToExecWrite( string.Format( @"({0}=0)", _target.ToExecRead() ) ) );
			}
		}

		public override string UIString
		{
			get
			{
				if( _target != null )
					return string.Format( HMIComponents.Properties.Localizable.StrToggle0, _target.UIString );

				return string.Empty;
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
			EventActionToggleValue clone = base.Clone() as EventActionToggleValue;

			if( _target != null )
			{
				MCSourceBase targetClone = _target.Clone();
				// Removes this action's handler from the cloned target before the clone's Target
				// setter attaches the clone's own handler.
				targetClone.Validated -= OnTargetValidated;
				clone.Target = targetClone;
			}

			return clone;
		}
	}
}

/*
 * Copies the value of one source into a target source, read from and written back as "Exec;" text.
 * CreateFromTGDAction removes the prefix, compacts the expression and splits it at its first '='
 * into target and source. When there is no '=', it falls back to ParseSpecialCase for the
 * TABLE(index,source) form. Validation is passed to both sources, and IsValid holds only when both
 * exist and report valid. TGDString rebuilds the text by handing the source's read form to the
 * target's write form.
 */
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;

namespace Jalvador.HMIComponents
{
	public class EventActionCopyValue : EventActionBase
	{
		/// <summary>
		/// The lazy first group splits at the first '=', so "A=B=C" gives target "A" and source
		/// "B=C".
		/// </summary>
		static Regex s_pattern = new Regex( @"^(.*?)=(.*)$", RegexOptions.Compiled | RegexOptions.CultureInvariant );
		/// <summary>
		/// Matches "TABLE(4,X)" with index "4" and src "X"; because of the anchor, the lazy src
		/// group runs up to the final ')'.
		/// </summary>
		static Regex s_special_TABLE_Parser = new Regex( @"^TABLE\((?'index'\d+),(?'src'.+?)\)$", RegexOptions.IgnoreCase | RegexOptions.Compiled | RegexOptions.CultureInvariant );

		MCSourceBase _target;
		MCSourceBase _source;

		public MCSourceBase Target
		{
			get { return _target; }
			set
			{
				if( _target != value )
				{
					_target = value;
					NotifyPropertyChanged( @"Target" );
				}
			}
		}

		public MCSourceBase Source
		{
			get { return _source; }
			set
			{
				if( _source != value )
				{
					_source = value;
					NotifyPropertyChanged( @"Source" );
				}
			}
		}

		protected override void ValidateCore( IBindingAndEventActionValidator validator )
		{
			if( _target != null )
				_target.ValidateAgainst( validator );

			if( _source != null )
				_source.ValidateAgainst( validator );
		}

		public override bool IsValid
		{
			get { return _target != null && _target.IsValid && _source != null && _source.IsValid; }
		}

		/// <summary>
		/// Returns null for anything that parses as a double, so a literal such as "5" is rejected
		/// as a source and the whole parse returns null.
		/// </summary>
		static MCSourceBase ParseSourceElement( string src )
		{
			double d;

			if( double.TryParse( src, out d ) )
				return null;

			return MCSourceBase.FromExecExpression( src );
		}

		public static EventActionBase CreateFromTGDAction( string s )
		{
			if( string.IsNullOrEmpty( s )
			|| !s.StartsWith( @"Exec;", StringComparison.InvariantCultureIgnoreCase ) )
				return null;

			// Any exception from compacting or parsing the expression becomes a null result.
			try
			{
				string comsd = MCSourceBase.CompactExecExpression( s.Substring( 5 ) );
				Match m = s_pattern.Match( comsd );

				if( !m.Success )
					return ParseSpecialCase( comsd );

				MCSourceBase target = MCSourceBase.FromExecExpression( m.Groups[ 1 ].Value );

				if( target == null )
					return null;

				MCSourceBase source = ParseSourceElement( m.Groups[ 2 ].Value );

				if( source == null )
					return null;

				return new EventActionCopyValue() { Target = target, Source = source };
			}
			catch( Exception )
			{
				return null;
			}
		}

		private static EventActionCopyValue ParseSpecialCase( string s )
		{
			if( string.IsNullOrEmpty( s ) )
				return null;

			Match m;

			if( (m = s_special_TABLE_Parser.Match( s )).Success )
			{
				MCSourceBase src = ParseSourceElement( m.Groups[ @"src" ].Value );
				if( src == null )
					return null;

				int idx;
				if( !int.TryParse( m.Groups[ @"index" ].Value, out idx ) )
					return null;

				// The fields are set directly, so no property-change notifications are raised
				// here.
				return new EventActionCopyValue() { _target = new MCSourceToTABLE() { Index = idx }, _source = src };
			}

			return null;
		}

		public override string TGDString
		{
			get
			{
				if( _target == null || _source == null )
					return null;

				return @"Exec;" + _target.ToExecWrite( _source.ToExecRead() );
			}
		}

		public override string UIString
		{
			get
			{
				return string.Format( @"'{0}' = '{1}'", _target != null ? _target.UIString : string.Empty, _source != null ? _source.UIString : string.Empty );
			}
		}

		public override IEnumerable<MCSourceBase> MCSourceRefs
		{
			get
			{
				// Yields exactly two entries, Target first and then Source, and either may be
				// null.
				for( int i = 0; i < 2; i++ )
					yield return i == 0 ? Target : Source;
			}
		}

		public override EventActionBase Clone()
		{
			// Clones of both sources are assigned to the copy through the setters, which raise
			// change notifications on the clone.
			EventActionCopyValue clone = base.Clone() as EventActionCopyValue;

			if( _source != null )
				clone.Source = _source.Clone();
			if( _target != null )
				clone.Target = _target.Clone();

			return clone;
		}
	}
}

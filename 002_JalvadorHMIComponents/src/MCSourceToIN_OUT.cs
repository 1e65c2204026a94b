/*
 * Represents one digital input or output by IOType and Index; both parse paths feed Create, which
 * turns the kind text into IOType and the index text into a number. Only outputs can be written,
 * so IsEditable, and validation under EditableOnly, follow IOType.
 */
using System;
using System.Text.RegularExpressions;

namespace Jalvador.HMIComponents
{
	/// <summary>
	/// A digital input or output. In a TGD binding an input is "IN:n" and an output "READ_OP:n",
	/// the two forms 001's ReadBinding polls; exec code reads "IN(n)" or "READ_OP(n)" and writes an
	/// output with "OP(n,value)". Inputs cannot be written.
	/// </summary>
	public class MCSourceToIN_OUT : MCSourceIndexedBase
	{
		public enum DigitalIOType
		{
			IN,
			OUT
		}

		const string MarkerIN = "IN";
		const string MarkerReadOP = "READ_OP";
		/// <summary>
		/// Case-insensitive with digits only: "read_op(7)" parses as output 7, while "IN(-1)" does
		/// not match.
		/// </summary>
		static Regex s_exec = new Regex( @"^(?'kind'IN|READ_OP)\((?'index'\d+)\)$", RegexOptions.IgnoreCase | RegexOptions.CultureInvariant );

		DigitalIOType _ioType = DigitalIOType.IN;

		public DigitalIOType IOType
		{
			get { return _ioType; }
			set
			{
				if( _ioType != value )
				{
					_ioType = value;
					NotifyPropertyChanged( "IOType" );
					// IsEditable is derived from the type, so its change is announced too.
					NotifyPropertyChanged( "IsEditable" );
					FireValidationEvent();
				}
			}
		}

		static MCSourceBase Create( string kind, string index )
		{
			int i;
			if( !int.TryParse( index, out i ) )
				return null;
			return new MCSourceToIN_OUT()
			{
				IOType = string.Compare( kind, MarkerIN, StringComparison.OrdinalIgnoreCase ) == 0 ? DigitalIOType.IN : DigitalIOType.OUT,
				Index = i
			};
		}

		public static MCSourceBase CreateFromTGDBinding( string s )
		{
			if( string.IsNullOrEmpty( s ) )
				return null;
			string[] parts = s.Split( ':' );
			// Unlike the exec form this check is case-sensitive, so "in:3" is rejected; "IN:x"
			// passes here but Create returns null.
			if( parts.Length != 2 || ( parts[ 0 ] != MarkerIN && parts[ 0 ] != MarkerReadOP ) )
				return null;
			return Create( parts[ 0 ], parts[ 1 ] );
		}

		public static MCSourceBase CreateFromExecExpression( string s )
		{
			Match m = s_exec.Match( s ?? string.Empty );
			if( !m.Success )
				return null;
			return Create( m.Groups[ "kind" ].Value, m.Groups[ "index" ].Value );
		}

		public override bool IsEditable
		{
			get { return _ioType == DigitalIOType.OUT; }
		}

		public override string UIString
		{
			// Shows the enum name, so output 5 reads "OUT(5)" although its TGD text is
			// "READ_OP:5".
			get { return string.Format( "{0}({1})", _ioType, Index ); }
		}

		public override string TGDString
		{
			get { return string.Format( "{0}:{1}", _ioType == DigitalIOType.IN ? MarkerIN : MarkerReadOP, Index ); }
		}

		public override string ToExecRead()
		{
			return string.Format( "{0}({1})", _ioType == DigitalIOType.IN ? MarkerIN : MarkerReadOP, Index );
		}

		public override string ToExecWrite( string value )
		{
			return string.Format( "OP({0},{1})", Index, value );
		}

		protected override void ValidateCore( IBindingAndEventActionValidator validator )
		{
			// Inputs and outputs share one index check; with EditableOnly an input never
			// validates.
			HasValidValueType = validator.IsINIndexValid( Index ) && ( !EditableOnly || IsEditable );
		}
	}
}

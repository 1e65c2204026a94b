using System;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using Jalvador.CommunicationsLibrary;

namespace Jalvador.HMIComponents
{
	/// <summary>
	/// A variable of a controller program. In a TGD binding it is "PROGRAM:var:prog:proc", the form
	/// 001's ReadBinding and VSEventHandler read (proc -1 for none). Exec code reads it as
	/// LOOKUP("prog","var",type) and writes LOOKUP("prog","var")=value, each followed by PROC(p)
	/// when a process is given; type is 3 for a number and 5 for a string. An element of an array
	/// variable carries its indices in the name, e.g. "var(1,2)".
	/// </summary>
	public class MCSourceToProgramVariable : MCSourceBase
	{
		public static readonly char[] DefaultElementSeparator = new char[] { ',' };

		const string TGDPrefix = "PROGRAM";
		const int LookupTypeNumeric = 3;
		const int LookupTypeString = 5;
		static Regex s_exec = new Regex( @"^LOOKUP\(""(?'prog'[^""]+)"",""(?'var'[^""]+)""(?:,(?'type'\d+))?\)(?:PROC\((?'proc'\d+)\))?$", RegexOptions.IgnoreCase | RegexOptions.CultureInvariant );
		static Regex s_indexedName = new Regex( @"^(?'name'[^(]+)\((?'index'[^)]*)\)$", RegexOptions.CultureInvariant );

		string _programName;
		string _variableName;
		int[] _arrayIndex;
		int _processID = -1;

		public string ProgramName
		{
			get { return _programName; }
			set
			{
				if( _programName != value )
				{
					_programName = value;
					NotifyPropertyChanged( "ProgramName" );
					FireValidationEvent();
				}
			}
		}

		public string VariableName
		{
			get { return _variableName; }
			set
			{
				if( _variableName != value )
				{
					_variableName = value;
					NotifyPropertyChanged( "VariableName" );
					FireValidationEvent();
				}
			}
		}

		/// <summary>
		/// Indices of the addressed element, or null for the whole variable.
		/// </summary>
		public int[] ArrayIndex
		{
			get { return _arrayIndex; }
			set
			{
				if( _arrayIndex != value )
				{
					_arrayIndex = value;
					NotifyPropertyChanged( "ArrayIndex" );
					FireValidationEvent();
				}
			}
		}

		/// <summary>
		/// Process the program runs on, or -1 when none is named.
		/// </summary>
		public int ProcessID
		{
			get { return _processID; }
			set
			{
				if( _processID != value )
				{
					_processID = value;
					NotifyPropertyChanged( "ProcessID" );
					FireValidationEvent();
				}
			}
		}

		/// <summary>
		/// Takes name and type from the program's variable; with indexed access an array variable
		/// is addressed element-wise, starting at index 0 in each dimension.
		/// </summary>
		public void SetVariable( EDPROG.VariableEntry var, bool indexedAccess )
		{
			if( var == null ) throw new ArgumentNullException( "var" );
			VariableName = var.name;
			ArrayIndex = indexedAccess ? new int[ Math.Max( 1, var.GetIndexArrayLength() ) ] : null;
			ValueType = ( indexedAccess && var.type == EDPROG.VariableType.NumericArray ) ? EDPROG.VariableType.Numeric : var.type;
			HasValidValueType = true;
		}

		#region static helpers

		/// <summary>
		/// "1, 2" gives {1, 2}. Null, empty or unparsable text gives null.
		/// </summary>
		public static int[] StringToArray( string value, char[] separators )
		{
			if( string.IsNullOrEmpty( value ) )
				return null;
			string[] parts = value.Split( separators == null || separators.Length == 0 ? DefaultElementSeparator : separators );
			int[] result = new int[ parts.Length ];
			for( int i = 0; i < parts.Length; i++ )
			{
				if( !int.TryParse( parts[ i ].Trim(), out result[ i ] ) )
					return null;
			}
			return result;
		}

		/// <summary>
		/// {1, 2} gives "1,2" with ','. Null gives null.
		/// </summary>
		public static string ArrayToString( int[] value, char separator )
		{
			if( value == null )
				return null;
			return string.Join( separator.ToString(), value.Select( i => i.ToString() ).ToArray() );
		}

		/// <summary>
		/// "var" and {1, 2} give "var(1,2)", or "var[1,2]" without parentheses; no indices give
		/// the name alone.
		/// </summary>
		public static string GetIndexedName( string name, bool parentheses, int[] indices )
		{
			if( indices == null || indices.Length == 0 )
				return name;
			string list = ArrayToString( indices, DefaultElementSeparator[ 0 ] );
			return parentheses ? string.Format( "{0}({1})", name, list ) : string.Format( "{0}[{1}]", name, list );
		}

		#endregion

		static MCSourceToProgramVariable Create( string prog, string var, int proc )
		{
			var result = new MCSourceToProgramVariable() { ProgramName = prog, ProcessID = proc };
			Match m = s_indexedName.Match( var );
			if( m.Success )
			{
				int[] index = StringToArray( m.Groups[ "index" ].Value, DefaultElementSeparator );
				if( index == null )
					return null;
				result.VariableName = m.Groups[ "name" ].Value;
				result.ArrayIndex = index;
			}
			else
				result.VariableName = var;
			return result;
		}

		public static MCSourceBase CreateFromTGDBinding( string s )
		{
			if( string.IsNullOrEmpty( s ) )
				return null;
			string[] parts = s.Split( ':' );
			int proc;
			if( parts.Length != 4 || parts[ 0 ] != TGDPrefix || string.IsNullOrEmpty( parts[ 1 ] ) || string.IsNullOrEmpty( parts[ 2 ] )
			|| !int.TryParse( parts[ 3 ], out proc ) )
				return null;
			return Create( parts[ 2 ], parts[ 1 ], proc );
		}

		public static MCSourceBase CreateFromExecExpression( string s )
		{
			if( string.IsNullOrEmpty( s ) )
				return null;
			Match m = s_exec.Match( CompactExecExpression( s ) );
			if( !m.Success )
				return null;
			int proc = m.Groups[ "proc" ].Success ? int.Parse( m.Groups[ "proc" ].Value ) : -1;
			var result = Create( m.Groups[ "prog" ].Value, m.Groups[ "var" ].Value, proc );
			if( result != null && m.Groups[ "type" ].Success )
				result.ValueType = int.Parse( m.Groups[ "type" ].Value ) == LookupTypeString ? EDPROG.VariableType.String : EDPROG.VariableType.Numeric;
			return result;
		}

		string IndexedName
		{
			get { return GetIndexedName( _variableName, true, _arrayIndex ); }
		}

		string ProcSuffix
		{
			get { return _processID < 0 ? string.Empty : string.Format( " PROC({0})", _processID ); }
		}

		public override bool IsEditable
		{
			get { return true; }
		}

		public override string UIString
		{
			get { return string.Format( "{0}.{1}", _programName ?? StrUndefined, _variableName == null ? StrUndefined : IndexedName ); }
		}

		public override string TGDString
		{
			get { return string.Format( "{0}:{1}:{2}:{3}", TGDPrefix, IndexedName, _programName, _processID ); }
		}

		public override string ToExecRead()
		{
			int type = ValueType == EDPROG.VariableType.String ? LookupTypeString : LookupTypeNumeric;
			return string.Format( @"LOOKUP(""{0}"",""{1}"",{2}){3}", _programName, IndexedName, type, ProcSuffix );
		}

		public override string ToExecWrite( string value )
		{
			return string.Format( @"LOOKUP(""{0}"",""{1}""){2}={3}", _programName, IndexedName, ProcSuffix, value );
		}

		protected override void ValidateCore( IBindingAndEventActionValidator validator )
		{
			bool valid = !string.IsNullOrEmpty( _programName ) && !string.IsNullOrEmpty( _variableName )
				&& validator.HasProgram( _programName )
				&& validator.HasVariable( _programName, _variableName )
				&& ( _processID < 0 || validator.IsProcessIDValid( _processID ) );
			if( valid )
			{
				var vars = validator.GetProgramVariables( _programName );
				EDPROG.VariableEntry entry = vars == null ? null : vars.FirstOrDefault( v => v.name == _variableName );
				int badIndex;
				if( entry != null )
				{
					valid = entry.CheckVarIndexValidity( _arrayIndex, out badIndex );
					ValueType = ( _arrayIndex != null && entry.type == EDPROG.VariableType.NumericArray ) ? EDPROG.VariableType.Numeric : entry.type;
				}
			}
			HasValidValueType = valid;
		}
	}
}

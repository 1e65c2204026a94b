using System;
using System.Text.RegularExpressions;

namespace Jalvador.HMIComponents
{
	/// <summary>
	/// A named system variable, written "SYSTEM:name" in a TGD binding and "name" in exec code. The
	/// axis, slot, process and port sources derive from it and add a modifier with its number,
	/// e.g. "name SLOT(2)"; <see cref="Modifier"/> tells which (see
	/// <see cref="SystemVariableModifier"/>).
	/// </summary>
	public class MCSourceToSystemVariable : MCSourceIndexedBase
	{
		const string TGDPrefix = "SYSTEM";
		static Regex s_name = new Regex( @"^[A-Za-z_]\w*$", RegexOptions.CultureInvariant );
		static Regex s_modified = new Regex( @"^(?'name'[A-Za-z_]\w*)\s*(?'mod'[A-Za-z]+)\((?'index'\d+)\)$", RegexOptions.CultureInvariant );

		string _sysVariableName;
		bool _hasValidSysVariableName;
		bool _isEditable = true;

		/// <summary>
		/// One of the <see cref="SystemVariableModifier"/> tokens.
		/// </summary>
		public virtual string Modifier
		{
			get { return SystemVariableModifier.Global; }
		}

		public string SysVariableName
		{
			get { return _sysVariableName; }
			set
			{
				if( _sysVariableName != value )
				{
					_sysVariableName = value;
					NotifyPropertyChanged( "SysVariableName" );
					FireValidationEvent();
				}
			}
		}

		public bool HasValidSysVariableName
		{
			get { return _hasValidSysVariableName; }
			set
			{
				if( _hasValidSysVariableName != value )
				{
					_hasValidSysVariableName = value;
					NotifyPropertyChanged( "HasValidSysVariableName" );
				}
			}
		}

		bool IsGlobal
		{
			get { return Modifier == SystemVariableModifier.Global; }
		}

		public static MCSourceBase CreateFromTGDBinding( string s )
		{
			if( string.IsNullOrEmpty( s ) )
				return null;
			string[] parts = s.Split( ':' );
			if( parts.Length != 2 || parts[ 0 ] != TGDPrefix || !s_name.IsMatch( parts[ 1 ] ) )
				return null;
			return new MCSourceToSystemVariable() { SysVariableName = parts[ 1 ] };
		}

		public static MCSourceBase CreateFromExecExpression( string s )
		{
			if( string.IsNullOrEmpty( s ) || !s_name.IsMatch( s ) )
				return null;
			return new MCSourceToSystemVariable() { SysVariableName = s };
		}

		/// <summary>
		/// Parses "SYSTEM:name:MOD(n)" for the given modifier into <paramref name="result"/>.
		/// </summary>
		internal static MCSourceBase FromModifiedTGD( string s, MCSourceToSystemVariable result )
		{
			if( string.IsNullOrEmpty( s ) )
				return null;
			string[] parts = s.Split( ':' );
			if( parts.Length != 3 || parts[ 0 ] != TGDPrefix || !s_name.IsMatch( parts[ 1 ] ) )
				return null;
			return FromModifiedExec( parts[ 1 ] + " " + parts[ 2 ], result );
		}

		/// <summary>
		/// Parses "name MOD(n)" for the given modifier into <paramref name="result"/>.
		/// </summary>
		internal static MCSourceBase FromModifiedExec( string s, MCSourceToSystemVariable result )
		{
			Match m = s_modified.Match( s ?? string.Empty );
			int index;
			if( !m.Success
			|| string.Compare( m.Groups[ "mod" ].Value, result.Modifier, StringComparison.OrdinalIgnoreCase ) != 0
			|| !int.TryParse( m.Groups[ "index" ].Value, out index ) )
				return null;
			result.SysVariableName = m.Groups[ "name" ].Value;
			result.Index = index;
			return result;
		}

		public override bool IsEditable
		{
			get { return _isEditable; }
		}

		public override string UIString
		{
			get
			{
				string name = string.IsNullOrEmpty( _sysVariableName ) ? StrUndefined : _sysVariableName;
				return IsGlobal ? name : string.Format( "{0} {1}({2})", name, Modifier, Index );
			}
		}

		public override string TGDString
		{
			get
			{
				return IsGlobal
					? string.Format( "{0}:{1}", TGDPrefix, _sysVariableName )
					: string.Format( "{0}:{1}:{2}({3})", TGDPrefix, _sysVariableName, Modifier, Index );
			}
		}

		public override string ToExecRead()
		{
			return IsGlobal ? _sysVariableName : string.Format( "{0} {1}({2})", _sysVariableName, Modifier, Index );
		}

		public override string ToExecWrite( string value )
		{
			return string.Format( FmtEqual, ToExecRead(), value );
		}

		/// <summary>
		/// Range check of <see cref="Index"/> for the modifier; a global variable has none.
		/// </summary>
		protected virtual bool IsIndexValid( IBindingAndEventActionValidator validator )
		{
			return true;
		}

		protected override void ValidateCore( IBindingAndEventActionValidator validator )
		{
			HasValidSysVariableName = !string.IsNullOrEmpty( _sysVariableName )
				&& validator.IsSystemVariableNameValid( _sysVariableName, Modifier, false );
			bool editable = HasValidSysVariableName && validator.IsSystemVariableNameValid( _sysVariableName, Modifier, true );
			if( editable != _isEditable )
			{
				_isEditable = editable;
				NotifyPropertyChanged( "IsEditable" );
			}
			HasValidValueType = HasValidSysVariableName && IsIndexValid( validator ) && ( !EditableOnly || editable );
		}
	}
}

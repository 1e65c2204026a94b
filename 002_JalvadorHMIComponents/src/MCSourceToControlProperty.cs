/*
 * Binds to a property of another control by the text %Control.Property%, which both parse paths
 * accept unchanged. Validation asks the validator whether the control and property exist, records
 * when only the property is missing, and takes the value type from the property's runtime type.
 * The source is never editable, and control renames reach it through ApplyControlNameChange.
 */
using System;
using System.Linq;
using System.Text.RegularExpressions;
using Jalvador.CommunicationsLibrary;

namespace Jalvador.HMIComponents
{
	/// <summary>
	/// A property of another control on the page, written "%Control.Property%" both in a TGD
	/// binding and in exec code (001 resolves the text when the page runs). It can only be read.
	/// </summary>
	public class MCSourceToControlProperty : MCSourceBase, INameChangeDependant
	{
		/// <summary>
		/// Exactly one dot, and neither name may hold '.' or '%': "%Button1.Text%" gives control
		/// "Button1" and property "Text", while "%a.b.c%" does not match.
		/// </summary>
		static Regex s_pattern = new Regex( @"^%(?'control'[^.%]+)\.(?'property'[^.%]+)%$", RegexOptions.CultureInvariant );

		string _controlName;
		string _propertyName;
		bool _refersToUnrecognizedProperty;

		public MCSourceToControlProperty()
		{
			// Stays String until ValidateCore finds the property and may switch it to Numeric.
			ValueType = EDPROG.VariableType.String;
		}

		public string ControlName
		{
			get { return _controlName; }
			set
			{
				if( _controlName != value )
				{
					_controlName = value;
					NotifyPropertyChanged( "ControlName" );
					FireValidationEvent();
				}
			}
		}

		public string PropertyName
		{
			get { return _propertyName; }
			set
			{
				if( _propertyName != value )
				{
					_propertyName = value;
					NotifyPropertyChanged( "PropertyName" );
					FireValidationEvent();
				}
			}
		}

		/// <summary>
		/// Set when the control exists but has no property of that name.
		/// </summary>
		public bool RefersToUnrecognizedProperty
		{
			get { return _refersToUnrecognizedProperty; }
			set
			{
				if( _refersToUnrecognizedProperty != value )
				{
					_refersToUnrecognizedProperty = value;
					NotifyPropertyChanged( "RefersToUnrecognizedProperty" );
				}
			}
		}

		public static MCSourceBase CreateFromTGDBinding( string s )
		{
			// Null is matched as empty text, so it yields null instead of throwing.
			Match m = s_pattern.Match( s ?? string.Empty );
			if( !m.Success )
				return null;
			return new MCSourceToControlProperty() { ControlName = m.Groups[ "control" ].Value, PropertyName = m.Groups[ "property" ].Value };
		}

		public static MCSourceBase CreateFromExecExpression( string s )
		{
			return CreateFromTGDBinding( s );
		}

		public override bool IsEditable
		{
			get { return false; }
		}

		public override string UIString
		{
			get { return string.Format( "{0}.{1}", _controlName ?? StrUndefined, _propertyName ?? StrUndefined ); }
		}

		public override string TGDString
		{
			get { return string.Format( "%{0}.{1}%", _controlName, _propertyName ); }
		}

		public override string ToExecRead()
		{
			return TGDString;
		}

		public override string ToExecWrite( string value )
		{
			return string.Format( FmtEqual, ToExecRead(), value );
		}

		protected override void ValidateCore( IBindingAndEventActionValidator validator )
		{
			bool hasControl = validator.HasControl( _controlName );
			bool hasProperty = hasControl && validator.HasControlProperty( _controlName, _propertyName, false );
			// True only when the control exists but the property does not; a missing control
			// leaves it false.
			RefersToUnrecognizedProperty = hasControl && !hasProperty;
			if( hasProperty && validator.Controls != null )
			{
				var control = validator.Controls.FirstOrDefault( c => c.Name == _controlName );
				var pi = control == null ? null : control.GetType().GetProperty( _propertyName );
				if( pi != null )
				{
					Type t = pi.PropertyType;
					// A bool or int property is primitive and becomes Numeric; strings, enums and
					// other types become String.
					bool numeric = t.IsPrimitive || t == typeof( decimal );
					ValueType = numeric ? EDPROG.VariableType.Numeric : EDPROG.VariableType.String;
				}
			}
			// IsEditable is always false, so a source required to be editable never validates.
			HasValidValueType = hasProperty && !EditableOnly;
		}

		public void ApplyControlNameChange( string oldName, string newName )
		{
			// The comparison is ordinal and case-sensitive: a binding to "Button1" ignores a
			// rename of "button1".
			if( !string.IsNullOrEmpty( _controlName ) && string.CompareOrdinal( _controlName, oldName ) == 0 )
				ControlName = newName;
		}
	}
}

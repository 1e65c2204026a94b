/*
 * Validates a proposed control name from a binding. It rejects null and whitespace-only text. When
 * Scope is a FrameworkElement whose data context is a property item descriptor, it also rejects a
 * name that a host in that descriptor's editor already uses.
 */
namespace Jalvador.PlugIns.HMIDesigner
{
	using System;
	using System.Globalization;
	using System.Windows.Controls;
	using System.Windows;
  using Jalvador.HMIComponents;
	using Jalvador.HMIComponents.Editor;

	public class ControlNameValidationRule : ValidationRule
	{
    private object _scope;
    public object Scope
    {
      get
      {
        return _scope;
      }
      set
      {
        this._scope = value;
      }
    }

    public override ValidationResult Validate(object value, CultureInfo cultureInfo)
    {
      if (value == null)
      {
        return new ValidationResult(false, Properties.Localizable.StrNameCannotBeEmpty);
      }

      var name = value.ToString();
      if (name.Trim().Length == 0)
      {
        return new ValidationResult(false, Properties.Localizable.StrNameCannotBeEmpty);
      }

      // If Scope is unset or is not a FrameworkElement, only the emptiness checks apply.
      FrameworkElement scope = this.Scope as FrameworkElement;
      if (scope != null)
      {
        HMIPropertyItemDescriptor item = scope.DataContext as HMIPropertyItemDescriptor;
        if (item != null)
        { 
          HMIEditorControl control = item.EditorControl;
          if (control.FindHostByContentName(name) != null)
          {
            return new ValidationResult(false, Properties.Localizable.StrNameAlreadyInUse);
          }
        }
      }
      // A name passes if it is not blank and no host in the editor already has it.
      return ValidationResult.ValidResult;
    }
	}
}

#region

using System.Globalization;
using System.Net;
using System.Text.RegularExpressions;
using System.Windows.Controls;
using Jalvador.SharedLibrary.Properties;

#endregion

namespace Jalvador.SharedLibrary
{
	/// <summary>
	/// An XAML providable validation rule intended for validating IP address input.
	/// </summary>
	public class IPAddressValidationRule : ValidationRule
	{
		#region Class Fields
		/// <summary>
		/// The pattern only checks the dotted four-group shape; range checks like 0 to 255 are left
		/// to IPAddress.TryParse.
		/// </summary>
		public static readonly Regex _regexIPAddress = new Regex(@"^[0-9]{1,3}\.[0-9]{1,3}\.[0-9]{1,3}\.[0-9]{1,3}\z", RegexOptions.CultureInvariant | RegexOptions.IgnoreCase | RegexOptions.Singleline | RegexOptions.Compiled);
		#endregion

		#region Implementation of ValidationRule
		/// <summary>
		/// When overridden in a derived class, performs validation checks on a value and
		/// returns a <see cref="T:System.Windows.Controls.ValidationResult"/> object that indicates whether the value passes or fails the validation check.
		/// </summary>
		/// <returns>
		/// A <see cref="T:System.Windows.Controls.ValidationResult"/> object that represents the result of the validation check. 
		/// </returns>
		/// <param name="value">The value to check.
		///                 </param>
		public override ValidationResult Validate(object value, CultureInfo cultureInfo)
		{
			IPAddress address;
			if (TryParse(value, out address))
			{
				return new ValidationResult(true, null);
			}
			return new ValidationResult(false, Localizable.StrInvalidIPAddressSpecified);
		}
		#endregion

		public static bool TryParse(object value, out IPAddress address)
		{
			string stringValue = value == null ? string.Empty : value.ToString();
			// Empty or whitespace input is valid and yields a null address, so a field may be left
			// blank.
			if (string.IsNullOrWhiteSpace(stringValue))
			{
				address = null;
				return true;
			}
			Match m = _regexIPAddress.Match(stringValue);
			if (!m.Success)
			{
				address = null;
				return false;
			}
			if (!IPAddress.TryParse(stringValue, out address))
			{
				return false;
			}
			return true;
		}
	}
}

namespace Jalvador.PlugIns.HMIDesigner
{
  using System;
  using System.Data;
  using System.Windows;
  using System.Windows.Controls;
  using System.ComponentModel;
  using System.Collections.Generic;
  using System.Globalization;
  using System.Reflection;
  using System.Linq;
  using Jalvador.SharedLibrary;
  using Jalvador.PlugIns.HMIDesigner.Properties;

	/// <summary>
	/// Interaction logic for TGILocalePicker.xaml
	/// </summary>
	public partial class TGILocalePicker : UserControl, INotifyPropertyChanged
	{
		public event PropertyChangedEventHandler PropertyChanged;

		protected void NotifyPropertyChanged(string propertyName)
		{
			if (this.PropertyChanged != null)
			{
				this.PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
			}
		}

    // Get the list of available locales supporte dby the intelligent HMI Client
    private static IList<string> _localesFromClient;
    /// <summary>
    /// Returns null when no V2 client is installed or any reflection step fails; the constructor
    /// treats null as no filter and lists every culture.
    /// </summary>
    public static IList<string> GetAvailableLocalesFromClient()
    {
      ClientUpdates.Update? hmiClientUpdate = ClientUpdates.Find(TGDLib.Platform.WindowsCE);
      if (!hmiClientUpdate.HasValue)
      {
        return null;
      }
      try
      {
        // Use reflection to read the static field that contains the list of supported locales
        Assembly client = Assembly.LoadFile(hmiClientUpdate.Value._exe);
        System.Type typeLayouts = client.GetType("Jalvador.HMI.Controls.TVBVKPad", true, true);
        // LayoutResource must be a public static field, hence GetValue(null); GetLocales is then
        // called on its value, and any return type other than IList<string> yields null.
        FieldInfo fiResource = typeLayouts.GetField("LayoutResource");
        if (fiResource != null)
        {
          object res = fiResource.GetValue(null);
          object actualValue = res.GetType().InvokeMember("GetLocales", BindingFlags.Instance | BindingFlags.Public | BindingFlags.InvokeMethod, null, res, null);
          return actualValue as IList<string>;
        }
      }
      catch (Exception ex)
      {
        // we don not want to break the picker in case something goes wrong here - just ignore the expection
      }
      return null;
    }

    /// <summary>
    /// Data bindnig wrapper for supplementary keyboard layouts.
    /// Encapsulates a CultureInfo object with a IsSelected flag that is used for CheckBox data binding.
    /// </summary>
    public class SupplementaryKbdInfo : INotifyPropertyChanged
    {
      public event PropertyChangedEventHandler PropertyChanged;

      protected void NotifyPropertyChanged(string propertyName)
      {
        if (this.PropertyChanged != null)
        {
          this.PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }
      }

      public SupplementaryKbdInfo(CultureInfo ci, bool selected)
      {
        this.CultureInfo = ci;
        _isSelected = selected;
      }

      public CultureInfo CultureInfo { get; private set; }

      private bool _isSelected;
      public bool IsSelected
      {
        get
        {
          return _isSelected;
        }
        set
        {
          if (value != _isSelected)
          {
            _isSelected = value;
            this.NotifyPropertyChanged("IsSelected");
          }
        }
      }
    }

    private CultureInfo _uiCultureInfo = CultureInfo.CurrentCulture;
    private string _cultureInfo;

    List<SupplementaryKbdInfo> _supplementaryLocales;
    public List<SupplementaryKbdInfo> SupplementaryLocales
    {
      get
      {
        return _supplementaryLocales;
      }
      set
      {
        if (value != _supplementaryLocales)
        {
          _supplementaryLocales = value;
          this.NotifyPropertyChanged("SupplementaryLocales");
        }
      }
    }

    /// <summary>
    /// Set the supplementary keyboards based on a list of locale names.
    /// </summary>
    /// <param name="locales"></param>
    public void SetSupplementaryKbdLayouts(string[] locales)
    {
      foreach (SupplementaryKbdInfo ci in _supplementaryLocales)
      {
        // Null clears every box. Matching is exact and case-sensitive on CultureInfo.Name, and
        // names not in the list are ignored.
        ci.IsSelected = locales == null ? false : locales.Contains(ci.CultureInfo.Name);
      }
    }

    /// <summary>
    /// Return a list of selected suplementary layouts as locale names.
    /// </summary>
    /// <returns>List of selected supplementary layouts.</returns>
    public string[] GetSupplementaryKbdLayouts()
    {
      List<string> selected = new List<string>(4);
      foreach (SupplementaryKbdInfo ci in _supplementaryLocales)
      {
        if (ci.IsSelected)
        {
          selected.Add(ci.CultureInfo.Name);
        }
      }
      // Null, not an empty array, when nothing is checked, so it round-trips with
      // SetSupplementaryKbdLayouts(null). Order follows the display-name sort.
      return selected.Count > 0 ? selected.ToArray() : null;
    }


    public TGILocalePicker()
    {
      // Cached for the process, but a null result is retried by the next picker. Design mode skips
      // loading the client.
      if (_localesFromClient == null && !DesignerProperties.GetIsInDesignMode(this))
      {
        _localesFromClient = GetAvailableLocalesFromClient();
      }

      // ui culture info
      this.DataContext = this;

			var list = new List<CultureInfo>(CultureInfo.GetCultures(CultureTypes.AllCultures));
			list.Sort((x, y) => string.Compare(x.DisplayName, y.DisplayName));
			// init supplementary list
			_supplementaryLocales = new List<SupplementaryKbdInfo>(list.Count);
      foreach (CultureInfo ci in list)
      {
        // Only the supplementary list is filtered, case-insensitively against the client's
        // locales; the UI culture combo gets the full sorted list.
        if (_localesFromClient != null && !_localesFromClient.Any(x => string.Compare(x, ci.Name, StringComparison.OrdinalIgnoreCase) == 0))
        {
          continue;
        }
        _supplementaryLocales.Add(new SupplementaryKbdInfo(ci, false));
      }

      InitializeComponent();

			this.__cbUICulture.ItemsSource = list;
		}

		private void UICultireInfoHelp_Click(object sender, RoutedEventArgs e)
		{
			MPMessageBox.Show(MPMessageBox.Outlook.Information, 
          Window.GetWindow(this), 
          Localizable.StrUICulture,
          Localizable.StrUICultureHelp);
		}

		private void SupplementaryKbdLayoutsHelp_Click(object sender, RoutedEventArgs e)
		{
			MPMessageBox.Show(MPMessageBox.Outlook.Information, 
          Window.GetWindow(this),
          Localizable.StrSupplementaryKbdLayouts,
          Localizable.StrSupplementaryKbdLayoutsHelp);
		}

    public string UICultureInfo
    {
      get
      {
        return _cultureInfo;
      }
      set
      {
        if (_cultureInfo != value)
        {
          _cultureInfo = value;
          this.NotifyPropertyChanged("UICultureInfo");
        }
      }
    }
	}
}

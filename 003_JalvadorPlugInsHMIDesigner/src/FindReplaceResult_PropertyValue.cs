/*
 * Represents a regex hit in one property value, including Name, of one component on an HMI page.
 * FindIn builds a hit and its display text from page data. Select opens the page editor, re-checks
 * the live value and selects the control. The inherited Replace reaches one of the ReplaceIn
 * overrides; both use the CheckOrReplace pattern, one for live control hosts and one for loaded
 * page data.
 */
using System;
using System.Linq;
using System.Text.RegularExpressions;
using Jalvador.HMIComponents.Editor;
using Jalvador.SharedLibrary;
using Jalvador.SharedLibrary.Interfaces;
using Jalvador.TGDLib;

namespace Jalvador.PlugIns.HMIDesigner
{
  using CompDescriptor = TGDData.ComponentDescriptor;
  using PropDescriptor = TGDData.ComponentDescriptor.Property;

  class FindReplaceResult_PropertyValue : FindReplaceResultInControl
  {
    private const string PropertyNameName = "Name";

    public FindReplaceResult_PropertyValue(PageItem page, CompDescriptor c, PropDescriptor prop, TextSegment docContent, Regex search)
      : base(page, c.Name, prop.Name, search)
    {
      _contentInDocument = docContent;
    }

    public override bool Select()
    {
      bool ret = false;
      PageEditor editor = FindPageAndOpenEditor();
      if (editor != null)
      {
        var ph_c = editor.GetAllHosts.FirstOrDefault(x => string.CompareOrdinal(x.Content.Name, _controlName) == 0);
        if (ph_c != null)
        {
          var v = ph_c.PropertyHosts.FirstOrDefault(x => string.CompareOrdinal(x.Descriptor.Name, _memberName) == 0);
          if (v != null
            && CheckOrReplace(v, null))
          {
            editor.SelectedNames = new string[] { _controlName };
            ret = true;
          }
        }
      }
      IsValid = ret;
      return ret;
    }

    /// <summary>
    /// Names are compared ordinally, so a rename to "Button2" fails if any component already has
    /// that name.
    /// </summary>
    public bool CanBeControlName(string name, System.Collections.Generic.IEnumerable<string> existingNames)
    {
      return CompDescriptor.IsValidName(name) && !existingNames.Any(x => x == name);
    }

    private bool CheckOrReplace(ContentHost.PropertyHost ph, string replacement)
    {
      string value = ContentHost.ValueFromControl(ph.Descriptor, ph.Host.Content);

      // Empty or null values never match. A null replacement turns this into a check only, which
      // Select uses.
      if (string.IsNullOrEmpty(value))
        return false;

      Match m = _search.Match(value);
      if (replacement == null)
        return m.Success;

      // Only the first match is replaced. An unchanged result counts as success. A new Name must
      // be valid and unused before the host applies the value, and an exception while applying it
      // returns false.
      string result = _search.Replace(value, replacement, 1);
      if (string.CompareOrdinal(result, value) == 0)
        return true;

      if (string.CompareOrdinal(ph.Descriptor.Name, PropertyNameName) == 0)
      {
        if (!CanBeControlName(result, ph.Host.Editor.Hosts.Select(h => h.Content.Name)))
          return false;
      }
      try
      {
        ph.Host.ApplyPropertyValue(ph.Descriptor, result, ph.Host.Editor.Environment);
        return true;
      }
      catch (Exception)
      { }
      return false;

    }

    private bool CheckOrReplace(TGDData page, PropDescriptor prop, string replacement)
    {
      string value = prop.Value;

      if (string.IsNullOrEmpty(value))
        return false;

      Match m = _search.Match(value);
      if (replacement == null)
        return m.Success;

      string result = _search.Replace(value, replacement, 1);
      // Unlike the live-host overload, an unchanged result counts as failure here. The new text is
      // written straight into the property descriptor.
      if (string.CompareOrdinal(result, value) == 0)
        return false;

      if (string.CompareOrdinal(prop.Name, PropertyNameName) == 0)
      {
        if (!CanBeControlName(result, page.Components.Select(c => c.Name)))
          return false;
      }
      prop.Value = result;
      return true;
    }

    public static IFindReplaceResult FindIn(PageItem page, CompDescriptor c, PropDescriptor prop
      , Regex search)
    {
      try
      {
        // Any exception, such as one from a null property value, makes FindIn return null instead
        // of a hit.
        Match m = search.Match(prop.Value);
        if (m.Success)
        {
          TextSegment ds;
          // For Name, the highlight starts at the first '{' in the localized template plus the
          // match index, and spans the match length.
          if(prop.Name == PropertyNameName)
            ds = new TextSegment(string.Format(Properties.Localizable.StrComponentX, prop.Value)
            , Properties.Localizable.StrComponentX.IndexOf('{') + m.Index, m.Length);
          else
          {
            // Other properties are shown as Control.Property=Value. The highlight starts one past
            // the first '=' in the formatted text, plus the match index; for example, a match at
            // index 2 of "Hello" starts two characters after that '='.
            string s = string.Format(Properties.Localizable.StrPropertyX, string.Format("{0}.{1}={2}", c.Name, prop.Name, prop.Value));
            ds = new TextSegment(s, s.IndexOf('=') + 1 + m.Index, m.Length);
          }
          return new FindReplaceResult_PropertyValue(page, c, prop, ds, search);
        }
      }
      catch (Exception)
      { }
      return null;
    }

    public override bool ReplaceIn(Jalvador.HMIComponents.Editor.ContentHost target, string replacement)
    {
      var pho = target.PropertyHosts.FirstOrDefault(x => string.CompareOrdinal(x.Descriptor.Name, _memberName) == 0);
      if (pho == null)
        return false;
      return CheckOrReplace(pho, replacement);
    }

    public override bool ReplaceIn(TGDData page, CompDescriptor target, string replacement)
    {
      var pd = target.Properties.FirstOrDefault(x => string.CompareOrdinal(x.Name, _memberName) == 0);
      if (pd == null)
        return false;
      return CheckOrReplace(page, pd, replacement);
    }

  }

}

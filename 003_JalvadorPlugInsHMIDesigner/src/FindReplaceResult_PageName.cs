/*
 * Represents a search hit in a page's name. Select opens the page in its editor. Replace renames
 * the page through the HMI root item attached to the project, matching page file names regardless
 * of case.
 */
using System;
using System.Collections.Specialized;
using System.Linq;
using System.Text.RegularExpressions;
using Jalvador.SharedLibrary;
using Jalvador.SharedLibrary.Interfaces;
using Jalvador.HMIComponents;

namespace Jalvador.PlugIns.HMIDesigner
{
  class FindReplaceResult_PageName : FindReplaceResultBase, IReplaceMatched
  {

    public FindReplaceResult_PageName(PageItem page, TextSegment contentInDocument, Regex search)
    : base(page, search)
    {
      _contentInDocument = contentInDocument;
    }

    public override Uri Icon
    { get { return RootItem.UriPageIcon; } }

    public string DocumentName
    { get { return _designName; } }

    public override string Location
    { get { return string.Empty; } }

    public override bool Select()
    {
      bool ret = FindPageAndOpenEditor() != null;
      IsValid = ret;
      return ret;
    }

    public bool Replace(ListDictionary loadedObjects, string replacement)
    {
      bool ret = false;
      RootItem root = _project.GetAttachedObject("HMI_RootItemObject") as RootItem;
      if (root != null)
      {
        var p = root.Pages.FirstOrDefault(page => string.Compare(page.FileName, _pageFileName, true) == 0);
        if (p != null)
        {
          // Every match in the name is replaced. A result equal to the current name counts as
          // success without renaming. Otherwise the rename happens only when CanBePageName returns
          // null, and an exception from RenamePage leaves the result false.
          string result = _search.Replace(p.Name, replacement);
          if (string.CompareOrdinal(result, p.Name) == 0)
            ret = true;
          else if (root.CanBePageName(result) == null)
          {
            try
            {
              root.RenamePage(p, result);
              ret = true;
            }
            catch(Exception)
            { }
          }
        }
      }

      IsValid = !ret;
      return ret;
    }
  }
}

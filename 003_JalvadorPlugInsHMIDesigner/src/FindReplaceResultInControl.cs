/*
 * Base for find/replace hits found in one named control of an HMI page; it keeps the control name,
 * member name and page display name. Replace finds the page through the design and page file name
 * held by the base class. It then hands the work to one of two abstract ReplaceIn overloads: the
 * live ContentHost when an editor has the page open, or otherwise the component descriptor in page
 * data loaded from disk. The loadedObjects dictionary, keyed by page file name, is shared across
 * calls, so later hits reuse a page's editor or loaded data.
 */
using System;
using Jalvador.SharedLibrary.Interfaces;
using Jalvador.TGDLib;
using Jalvador.HMIComponents.Editor;
using Jalvador.SharedLibrary;
using System.Collections.Specialized;
using System.Linq;
using System.Text.RegularExpressions;

namespace Jalvador.PlugIns.HMIDesigner
{
  using CompDescriptor = TGDData.ComponentDescriptor;
  using PropDescriptor = TGDData.ComponentDescriptor.Property;

  abstract class FindReplaceResultInControl : FindReplaceResultBase, IReplaceMatched
  {
    protected string _memberName;
    protected string _controlName;
    protected string _pageDisplayName;

    public abstract bool ReplaceIn(ContentHost target, string replacement);
    public abstract bool ReplaceIn(TGDData page, CompDescriptor target, string replacement);

    public FindReplaceResultInControl(PageItem page, string controlName, string memberName, Regex search)
      : base(page, search)
    {
      _memberName = memberName;
      _controlName = controlName;
      _pageDisplayName = page.DisplayName;
    }

    public override Uri Icon
    { get { return RootItem.UriPageIcon; } }

    public string DocumentName { get { return _pageDisplayName; } }

    public override string Location { get { return string.Empty; } }

    /// <summary>
    /// Returns true only when a subclass reports a replacement. IsValid is then cleared so a
    /// replaced hit is not acted on again, while a failed hit stays valid.
    /// </summary>
    public bool Replace(ListDictionary loadedObjects, string replacement)
    {
      bool hasReplaced = false;
      DesignItem d = _project.FindItemByName<DesignItem>(_designName);
      if (d != null)
      {
        var p = d.Pages.FirstOrDefault(pg => pg.FileName == _pageFileName);
        if (p != null)
        {
          // An open editor takes priority, so edits go into the live controls rather than into
          // data loaded from the file.
          PageEditor editor = GetOpenedEditor(loadedObjects, p);
          if (editor != null)
          {
            var ph = editor.GetAllHosts.FirstOrDefault(x => string.CompareOrdinal(x.Content.Name, _controlName) == 0);
            if (ph != null)
              hasReplaced = ReplaceIn(ph, replacement);
          }
          else
          {
            var page = GetLoadedPage(loadedObjects, p);
            if (page != null)
            {
              var comp = page.Components.FirstOrDefault(x => string.CompareOrdinal(x.Name, _controlName) == 0);
              if (comp != null)
                hasReplaced = ReplaceIn(page, comp, replacement);
            }
          }
        }
      }
      IsValid = !hasReplaced;
      return hasReplaced;
    }

    protected static PageEditor GetOpenedEditor(ListDictionary loadedObjects, PageItem p)
    {
      try
      {
        // A missing key yields null, and the catch covers indexer exceptions such as a null key. A
        // cached TGDData makes this return null, so the caller keeps using that loaded data.
        object ed = loadedObjects[p.Page.FileName];
        if (ed != null)
          return ed as PageEditor;
      }
      catch (Exception)
      { }
      var openedDoc = p.Parent.Project.Controller.MainWindow.HasOpenedDocumentFor(p.Page);
      if (openedDoc == null)
        return null;
      var editor = openedDoc.Content as PageEditor;
      if (editor != null)
        loadedObjects[p.Page.FileName] = editor;
      return editor;
    }

    protected static TGDData GetLoadedPage(ListDictionary loadedObjects, PageItem p)
    {
      try
      {
        object pgObj = loadedObjects[p.Page.FileName];
        if (pgObj != null)
          return pgObj as TGDData;
      }
      catch (Exception)
      { }
      // A failed load caches nothing and returns null, so another hit on the same page tries to
      // load it again.
      TGDData page = new TGDData();
      try
      {
        page.Load(p.FileNameAndPath);
        loadedObjects[p.Page.FileName] = page;
        return page;
      }
      catch (Exception)
      { }
      return null;
    }
  }
}

/*
 * Holds one help file name and passes it, with a fixed caller number of 0, to HyperHelpInterop
 * calls. These calls show topics, the table of contents, the index and search, run keyword
 * lookups, and show text popups. Popup position and margins start from shared static defaults and
 * can be changed per instance through popupPosition and popupMargins.
 */
using System.IO;
using System.Windows.Forms;
using HyperHelp.Interop;
using System.Windows;
using System.Windows.Interop;

namespace HyperHelp {
   public class HelpFile {
      protected string _helpFileName;
      protected const int _callerNo = 0;
      protected static HyperHelpInterop.Point _popupDefaultPosition = new HyperHelpInterop.Point(200, 400);
      protected static HyperHelpInterop.Rect  _popupDefaultMargins  = new HyperHelpInterop.Rect(5, 5, 5, 10);
      protected HyperHelpInterop.Point _popupPosition;
      protected HyperHelpInterop.Rect  _popupMargins;

      public string fileName {
         get {
            return this._helpFileName;
         }
         set {
              _helpFileName = value;
         }
       }

      
      public HyperHelpInterop.Point popupPosition {
         get {
            return _popupPosition;
         }
         set {
            _popupPosition = value;
         }
       }

      public HyperHelpInterop.Rect popupMargins {
         get {
            return _popupMargins;
         }
         set {
            _popupMargins = value;
         }
       }

     /// <summary>
     /// Leaves the file name null, so fileName must be set before Exists is called, since Exists
     /// reads its Length.
     /// </summary>
     public HelpFile() {
         _popupPosition = _popupDefaultPosition;
         _popupMargins  = _popupDefaultMargins;
     }
     public HelpFile(string fileName): this() {
         _helpFileName = fileName;
     }
      
      public bool Exists() {
         bool result = false;
         // An empty name gives false without touching the file system.
         if (_helpFileName.Length > 0) 
            result = File.Exists(_helpFileName);
         return result;
      }

      public void ShowPopup(string text) {
         // Uses the instance position, which stays at the default 200, 400 unless popupPosition
         // was set.
         ShowPopup(text, _popupPosition);
      }

      public void ShowPopup(string text, HyperHelpInterop.Point pt) {
         HyperHelpInterop.HH_POPUP popup = new HyperHelpInterop.HH_POPUP();
         popup.clrBackground = -1;
         popup.clrForeground = -1;
         popup.hinst  = 0;
         popup.idString = 0;
         popup.pszFont = "";
         popup.pszText = text;
         popup.pt = pt;
         popup.rcMargins = popupMargins;
         // Text popups pass a null file name, so they do not depend on fileName; the point comes
         // from the argument and the margins from popupMargins.
         HyperHelpInterop.HtmlHelp_DisplayTextPopup(_callerNo, null, ref popup);
      }

      public void CloseAll() {
         HyperHelpInterop.HtmlHelp_CloseAll();
      }

      public void ShowIndex(string key) {
         HyperHelpInterop.HtmlHelp_DisplayIndex(_callerNo, _helpFileName, key);
      }

      public void ShowSearch() {
         // Searches with a default-initialized query structure.
         HyperHelpInterop.HH_FTS_QUERY query = new HyperHelpInterop.HH_FTS_QUERY();
         HyperHelpInterop.HtmlHelp_DisplaySearch(_callerNo, _helpFileName, ref query);
      }

      public void ShowTOC() {
         HyperHelpInterop.HtmlHelp_DisplayTOC(_callerNo, _helpFileName);
      }

      public void LookupKeyWord(string keyWord) {
         HyperHelpInterop.HH_AKLINK link = new HyperHelpInterop.HH_AKLINK();
         link.pszKeywords = keyWord;
         HyperHelpInterop.HtmlHelp_KeywordLookup(_callerNo, _helpFileName, ref link);
      }

      public void LookupALink(string lookupString) {
         HyperHelpInterop.HH_AKLINK link = new HyperHelpInterop.HH_AKLINK();
         link.pszKeywords = lookupString;
         HyperHelpInterop.HtmlHelp_AlinkLookup(_callerNo, _helpFileName, ref link);
      }

      public void ShowDefaultTopic() {
         HyperHelpInterop.HtmlHelp_DisplayTopic(_callerNo, _helpFileName);
      }

      /// <summary>
      /// DisplayHelp calls this only for nonzero IDs and uses ShowDefaultTopic for 0.
      /// </summary>
      public void ShowContextTopic(uint topicID) {
         HyperHelpInterop.HtmlHelp_HelpContext(_callerNo, _helpFileName, topicID);
      }

   }
}

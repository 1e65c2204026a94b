/*
 * Provides find and replace results for HMI pages, covering property binding sources, event names
 * and event actions. Each class has a static FindIn that runs a regex over a component descriptor
 * from the page data. On a hit, it builds a display string and a TextSegment that marks where the
 * match sits inside that string, and returns a result object. Select opens the page editor and
 * selects the control, but only if the live host still holds a matching value, and it sets IsValid
 * accordingly. Each replaceable result has two ReplaceIn overloads. One edits a live ContentHost
 * in an open editor, the other edits the stored TGDData descriptor. Both replace only the first
 * regex match, and both return false when the text no longer matches or does not parse back.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Jalvador.HMIComponents;
using Jalvador.SharedLibrary.Interfaces;
using Jalvador.TGDLib;
using ComponentDescriptor = Jalvador.TGDLib.TGDData.ComponentDescriptor;
using Jalvador.SharedLibrary;
using Jalvador.HMIComponents.Editor;
using System.Text.RegularExpressions;
using PI = Jalvador.PlugIns.HMIDesigner.Properties.Localizable;

namespace Jalvador.PlugIns.HMIDesigner
{
    // This base class for Find / Replacements in controls of pages
    class FindReplaceResult_PropertyBinding : FindReplaceResultInControl
    {
        public FindReplaceResult_PropertyBinding(PageItem page,
                            ComponentDescriptor c, ComponentDescriptor.Property prop,
                            TextSegment docContent, Regex search
                            )
            : base(page, c.Name, prop.Name, search)
        {
            this._contentInDocument = docContent;
        }
        /// <summary>
        /// Looks up the control by its exact ordinal name, then the property by name, and checks
        /// the live binding source again. If the page changed after the search, the result is
        /// marked invalid instead of selecting the wrong control.
        /// </summary>
        public override bool Select()
        {
            bool selected = false;
            PageEditor editor = FindPageAndOpenEditor();
            if (editor != null)
            {
                ContentHost chost = editor.GetAllHosts
                            .FirstOrDefault(x => string.CompareOrdinal(x.Content.Name, _controlName) == 0);
                if (chost != null)
                {
                    ContentHost.PropertyHost phost = chost.PropertyHosts
                                .FirstOrDefault(x => string.CompareOrdinal(x.Descriptor.Name, _memberName) == 0);
                    if (phost != null && phost.Binding != null
                        && CheckMatch(phost.Binding.MCSource.TGDString).Success
                        )
                    {
                        editor.SelectedNames = new string[] { _controlName };
                        selected = true;
                    }
                }
            }
            this.IsValid = selected;
            return selected;
        }
        /// <summary>
        /// An empty or null source returns Match.Empty, whose Success is false, so callers can test
        /// Success without a null check.
        /// </summary>
        Match CheckMatch(string mcSource)
        {
            if (string.IsNullOrEmpty(mcSource))
                return Match.Empty;
            return _search.Match(mcSource);
        }
        MCSourceBase Replace(string mcSource, string replacement)
        {
            Match m = CheckMatch(mcSource);
            if (!m.Success)
                return null;
            // The count of 1 replaces only the first occurrence, even if the pattern appears more
            // than once in the source.
            string result = _search.Replace(mcSource, replacement, 1);
            try
            {
                // If the replaced text no longer parses as a binding, the exception is swallowed
                // and null is returned, so callers report the replacement as failed.
                return MCSourceBase.FromTGDBinding(result);
            }
            catch (Exception )
            {
            }
            return null;
        }
        /// <summary>
        /// Returns null when the property has no binding or the pattern doesn't match its source
        /// text.
        /// </summary>
        static public IFindReplaceResult FindIn(PageItem page, ComponentDescriptor c, ComponentDescriptor.Property prop, Regex search)
        {
            if (prop.Binding != null)
            {
                Match m = search.Match(prop.Binding._mcSource);
                if (m.Success)
                {
                    string s = string.Format(PI.StrBindingX, string.Format("{0}.{1}={2}", c.Name, prop.Name, prop.Binding._mcSource));
                    // The segment offset is counted from just after the first '=' in the display
                    // text. For example, with "Btn1.Text=abc" and a match at index 1 of "abc", '='
                    // is at 9, so the segment starts at 9+1+1=11, which is 'b'.
                    TextSegment t = new TextSegment(s, s.IndexOf('=') + 1 + m.Index, m.Length);
                    return new FindReplaceResult_PropertyBinding(page, c, prop, t, search);
                }
            }
            return null;
        }
        /// <summary>
        /// Edits the binding on a host that is open in an editor. It fails when the property is
        /// missing, unbound, no longer matching, or not parseable after the replacement.
        /// </summary>
        public override bool ReplaceIn(ContentHost target, string replacement)
        {
            ContentHost.PropertyHost phost = target.PropertyHosts
                    .FirstOrDefault(x => string.CompareOrdinal(x.Descriptor.Name, _memberName) == 0);
            if (phost == null || !phost.IsBound)
                return false;
            string source = phost.Binding.MCSource.TGDString;
            if (!CheckMatch(source).Success)
                return false;
            MCSourceBase newSource = Replace(source, replacement);
            if (newSource == null)
                return false;
            // The binding is cloned, changed and assigned back through the Binding setter, rather
            // than edited in place.
            PropertyDataBinding c = phost.Binding.Clone();
            c.MCSource = newSource;
            phost.Binding = c;
            return true;
        }
        /// <summary>
        /// Works on the stored page data, where the binding source is kept as a string. The parsed
        /// result is turned back into text with TGDString.
        /// </summary>
        public override bool ReplaceIn(TGDData page, ComponentDescriptor target, string replacement)
        {
            ComponentDescriptor.Property prop = target.Properties
                    .FirstOrDefault(x => string.CompareOrdinal(x.Name, _memberName) == 0);
            if (prop == null || prop.Binding == null)
                return false;
            string source = prop.Binding._mcSource;
            if (!CheckMatch(source).Success)
                return false;
            MCSourceBase newSource = Replace(source, replacement);
            if (newSource == null)
                return false;
            prop.Binding._mcSource = newSource.TGDString;
            return true;
        }
    }
    // This class supports finds / replacement in one event name
    // ** Emcompasses on name of the event vs. actions of the event**
    class FindReplaceResult_EventName : FindReplaceResultBase
    {
        /// <summary>
        /// Event name results carry only the page, control and event names, and no member to
        /// replace. Select is the only action they provide.
        /// </summary>
        protected string _eventName;
        protected string _controlName;
        protected string _pageDisplayName;
        public FindReplaceResult_EventName(PageItem page, string controlName, string eventName,
                                        TextSegment docContent, Regex search)
            : base(page, search)
        {
            _eventName = eventName;
            _controlName = controlName;
            _pageDisplayName = page.DisplayName;
            this._contentInDocument = docContent;
        }
        public override System.Uri Icon { get { return RootItem.UriPageIcon; } }
        public string DocumentName { get { return _pageDisplayName; } }
        /// <summary>
        /// The location is empty, so the result is identified by DocumentName and the display text.
        /// </summary>
        public override string Location { get { return string.Empty; } }
        public override bool Select()
        {
            bool selected = false;
            PageEditor editor = FindPageAndOpenEditor();
            if (editor != null)
            {
                ContentHost chost = editor.GetAllHosts
                            .FirstOrDefault(x => string.CompareOrdinal(x.Content.Name, _controlName) == 0);
                if (chost != null)
                {
                    ContentHost.EventHost ehost = chost.EventHosts
                                .FirstOrDefault(x => string.CompareOrdinal(x.Descriptor.Name, _eventName) == 0);
                    // A matching event is selected only if it still has an action list on the live
                    // host.
                    if (ehost != null && ehost.HasActionList)
                    {
                        editor.SelectedNames = new string[] { _controlName };
                        selected = true;
                    }
                }
            }
            this.IsValid = selected;
            return selected;
        }
    }
 
    // This base class for Find / Replacements in controls of pages
    class FindReplaceResult_EventAction : FindReplaceResultInControl
    {
        /// <summary>
        /// The exact action text that was found. CheckMatch accepts only actions equal to it, so a
        /// replace touches that one action and not others that also match the pattern.
        /// </summary>
        string _action;
        public FindReplaceResult_EventAction(PageItem page,
                            ComponentDescriptor c, ComponentDescriptor.Event evt, ComponentDescriptor.EventAction ea,
                            TextSegment docContent, Regex search)
            : base(page, c.Name, evt.Name, search)
        {
            _action = ea.Action;
            this._contentInDocument = docContent;
        }
        public override bool Select()
        {
            bool selected = false;
            PageEditor editor = FindPageAndOpenEditor();
            if (editor != null)
            {
                ContentHost chost = editor.GetAllHosts
                            .FirstOrDefault(x => string.CompareOrdinal(x.Content.Name, _controlName) == 0);
                if (chost != null)
                {
                    ContentHost.EventHost ehost = chost.EventHosts
                                .FirstOrDefault(x => string.CompareOrdinal(x.Descriptor.Name, _memberName) == 0);
                    if (ehost != null && ehost.HasActionList)
                    {
                        // The loop does not stop at the first hit. Any matching action selects the
                        // control, and selected stays true once set.
                        foreach (EventActionBase action in ehost.ActionList.Actions)
                            if (CheckMatch(action.TGDString).Success)
                            {
                                editor.SelectedNames = new string[] { _controlName };
                                selected = true;
                            }
                    }
                }
            }
            this.IsValid = selected;
            return selected;
        }
        Match CheckMatch(string action)
        {
            if (string.IsNullOrWhiteSpace(action))
                return Match.Empty;
            // The comparison is ordinal and case-sensitive. If the action was edited since the
            // search, it no longer counts as a match.
            if (string.CompareOrdinal(_action, action) != 0)
                return Match.Empty;
            return _search.Match(action);
        }
        public override bool ReplaceIn(ContentHost target, string replacement)
        {
            ContentHost.EventHost eHost = target.EventHosts
                    .FirstOrDefault(x => string.CompareOrdinal(x.Descriptor.Name, _memberName) == 0);
            if (eHost == null || eHost.HasActionList == false)
                return false;
            // Acts on the first action that passes CheckMatch. A failed parse or a null result
            // ends the whole call with false, without trying later actions.
            for (int idx = 0; idx < eHost.ActionList.Actions.Count; idx++)
            {
                EventActionBase action = eHost.ActionList.Actions[idx];
                string s = action.TGDString;
                if (CheckMatch(s).Success)
                {
                    try
                    {
                        EventActionBase newAction = EventActionBase.FromTGDAction(_search.Replace(s, replacement, 1));
                        if (newAction == null)
                            return false;
                        // The action list is cloned, the one entry is swapped, and the clone is
                        // assigned back through the ActionList setter. A change of ActionList is
                        // what the event item descriptor listens for.
                        EventActionList ael = eHost.ActionList.Clone();
                        ael.Actions[idx] = newAction;
                        eHost.ActionList = ael;
                        return true;
                    }
                    catch (Exception )
                    {
                        return false;
                    }
                }
            }
            return false;
        }
        public override bool ReplaceIn(TGDData page, ComponentDescriptor target, string replacement)
        {
            ComponentDescriptor.Event comp = target.Events
                    .FirstOrDefault(x => string.CompareOrdinal(x.Name, _memberName) == 0);
            if (comp == null)
                return false;
            // Replaces the first matching action in the stored event, writing back the text of the
            // parsed action, not the raw replaced string.
            foreach (ComponentDescriptor.EventAction ea in comp.Actions)
            {
                string src = ea.Action;
                if(CheckMatch(src).Success)
                {
                    try
                    {
                        EventActionBase newAction = EventActionBase.FromTGDAction(_search.Replace(src, replacement, 1));
                        if (newAction == null)
                            return false;
                        ea.Action = newAction.TGDString;
                        return true;
                    }
                    catch(Exception )
                    {
                        return false;
                    }
                }
            }
            return false;
        }

        // This actually combines the actions values with a ; separation.
        // It could potentially yield different results than concatenating them all together
        static string ActionList2Str(List<ComponentDescriptor.EventAction> actions)
        {
            // The capacity allows each action plus one separator, so the builder doesn't need to
            // grow.
            int capacity = 0;
            foreach (ComponentDescriptor.EventAction ea in actions)
                capacity += ea.Action.Length + 1;
            StringBuilder sb = new StringBuilder(capacity + 2);
            foreach (ComponentDescriptor.EventAction ea in actions)
            {
                sb.Append(ea.Action);
                sb.Append(';');
            }
            // Drops the trailing ';' added after the last action. For example, actions "A" and "B"
            // give "A;B;", which becomes "A;B".
            return sb.ToString(0, sb.Length - 1);
        }
        /// <summary>
        /// A match in the event name takes priority and returns an event name result. Otherwise,
        /// the first action whose text matches gives an action result. Any exception makes the
        /// method return null.
        /// </summary>
        static public IFindReplaceResult FindIn(PageItem page, ComponentDescriptor c, ComponentDescriptor.Event ev, Regex search)
        {
            try
            {
                Match m = search.Match(ev.Name);
                if (m.Success)
                {
                    string actionList = ActionList2Str(ev.Actions);
                    string s = string.Format(PI.StrEventX,
                        string.Format("{0}.{1}={2}", c.Name, ev.Name, actionList)
                        );
                    // The offset counts from just after the first '.', which is the one between
                    // the control and event names. For example, in "Btn1.Click=..." the '.' is at
                    // 4, so a match at index 0 of "Click" starts at 5.
                    TextSegment t = new TextSegment(s, s.IndexOf('.') + 1 + m.Index, m.Length);
                    return new FindReplaceResult_EventName(page, c.Name, ev.Name, t, search);
                }
                if (ev.Actions.Count > 0)
                {
                    foreach (ComponentDescriptor.EventAction ea in ev.Actions)
                    {
                        string action = ea.Action;
                        m = search.Match(action, 0);
                        if (m.Success)
                        {
                            string s = string.Format(PI.StrActionX,
                                        string.Format("{0}.{1}={2}", c.Name, ev.Name, action)
                                        );
                            // For action hits, the display text shows only the matching action
                            // after '=', not the whole list, so the offset is measured from that
                            // '='.
                            TextSegment t = new TextSegment(s, s.IndexOf('=') + 1 + m.Index, m.Length);
                            return new FindReplaceResult_EventAction(page, c, ev, ea, t, search);
                        }
                    }
                }
            }
            catch(Exception )
            {
            }
            return null;
        }
    }
}

/*
 * Collects, from the hosts of a page editor that carry unrecognized content, a list of issues to
 * show the user. A host whose control type is unknown gives a single ControlType issue. A known
 * control gives one MissingProperty or MissingEvent issue for each unsupported property or event.
 * Every issue carries display text and a resolution type. The converter's Resolve asks each issue
 * to resolve itself and counts the ones that did. Only MissingProperty issues marked Compatible
 * can succeed, by removing the property from the host's unrecognized list.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Jalvador.HMIComponents;
using Jalvador.HMIComponents.Editor;
using Jalvador.TGDLib;

namespace Jalvador.PlugIns.HMIDesigner
{
    public class TGDConverter
    {
        public HMIPage Page { get; private set; }

        public TGDConverter(PageEditor pe)
        {
            Page = pe.Page;

            // Check for unrecognized properties and their values:
            //
            foreach (var box in pe.__EditorComponent.EditorControl.HostsOfUnrecognizedContent)
            {
                // The flag is checked again for each host, so hosts that no longer report
                // unrecognized content are skipped.
                if (box.HasUnrecognizedContent)
                {
                    // A dummy host stands for a whole unsupported control and gets one issue; its
                    // individual properties and events are not listed.
                    if (box.IsDummy)
                    {
                        _issues.Add(new ControlType(box));
                    }
                    else
                    {
                        foreach (var p in box.UnrecognizedProperties)
                        {
                            _issues.Add(new MissingProperty(box, p.Name));
                        }
                        foreach (var e in box.UnrecognizedEvents)
                        {
                            _issues.Add(new MissingEvent(box, e.Name));
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Base for one reported problem; ResolutionType starts as Preserve, and only a subclass
        /// can raise it to Compatible.
        /// </summary>
        public abstract class Issue
        {
            public string ComponentName { get; protected set; }
            public string Object { get; protected set; }
            public string Details { get; protected set; }
            public ContentHost Target { get; protected set; }

            public Resolution ResolutionType { get; protected set; }

            public enum Resolution
            {
                Compatible,
                Preserve
            }

            public Issue(ContentHost target, string componentName, string objectName, string details)
            {
                Target = target;
                ComponentName = componentName;
                Object = objectName;
                Details = details;
                ResolutionType = Resolution.Preserve;
            }

            public abstract bool Resolve();
        }

        public class MissingProperty : Issue
        {
            string _propertyName;
            bool _resolveByRemoving;

            /// <summary>
            /// Object reads as "ShortType.Property"; a null UnrecognizedType is replaced by an
            /// empty string before shortening.
            /// </summary>
            public MissingProperty(ContentHost target, string propertyName)
                : base(target,
                    target.Content.Name,
                    string.Format("{0}.{1}", TGDLib.Property.ShortTypeName(target.UnrecognizedType ?? string.Empty) /* Label, Numeric, ..*/, propertyName),
                    Properties.Localizable.StrPropertyIsUnsupported)
            {
                _propertyName = propertyName;

                // Removal is offered only when the control's own type is recognized, and only for
                // two pairs matched by runtime type name: ForeColor on the two keypad controls and
                // Enabled on labels and progress bars. Everything else stays Preserve and never
                // resolves.
                if(string.IsNullOrEmpty(target.UnrecognizedType))
                {
                    // We'll remove those. Type is unknown:
                    if(propertyName == "ForeColor")
                    {
                        // Here we have our virtual keypads where we'll remove this and they'll have the same color as the others.

                        if((target.Content.GetType().FullName == "Jalvador.HMI.Controls.TVBVKPad")
                            || (target.Content.GetType().FullName == "Jalvador.HMI.Controls.TVBVirtKeyBoard"))
                        {
                            _resolveByRemoving = true;
                            ResolutionType = Resolution.Compatible;
                        }
                    }
                    else if (propertyName == "Enabled")
                    {
                        // Here we may have labels and progress bars:

                        if ((target.Content.GetType().FullName == "Jalvador.HMI.Controls.TVBLabel")
                            || (target.Content.GetType().FullName == "Jalvador.HMI.Controls.TVBProgressBar"))
                        {
                            _resolveByRemoving = true;
                            ResolutionType = Resolution.Compatible;
                        }
                    }
                }
            }

            public override bool Resolve()
            {
                if (_resolveByRemoving)
                {
                    // The property is looked up by name at resolve time. If it is already gone,
                    // for example after an earlier Resolve, this returns false.
                    var prop = Target.UnrecognizedProperties.FirstOrDefault(p => p.Name == _propertyName);

                    if(prop != null)
                    {
                        Target.UnrecognizedProperties.Remove(prop);
                        return true;
                    }
                }

                return false;
            }
        }

        public class MissingEvent : Issue
        {
            string _eventName;

            public MissingEvent(ContentHost target, string eventName)
                : base(target,
                    target.Content.Name,
                    string.Format("{0}.{1}", TGDLib.Property.ShortTypeName(target.UnrecognizedType ?? string.Empty) /* Label,..*/, eventName),
                    Properties.Localizable.StrEventIsUnsupported)
            {
                _eventName = eventName;
            }

            public override bool Resolve()
            {
                return false;
            }
        }

        public class ControlType : Issue
        {
            /// <summary>
            /// Unlike the other issues, UnrecognizedType is passed on without an empty-string
            /// fallback.
            /// </summary>
            public ControlType(ContentHost target)
                : base(target,
                    target.Content.Name,
                    TGDLib.Property.ShortTypeName(target.UnrecognizedType),
                    Properties.Localizable.StrComponentIsUnsupported)
            {
            }

            public override bool Resolve()
            {
                return false;
            }
        }

        public bool HasIssues { get { return _issues.Count > 0; } }

        public IEnumerable<Issue> Issues { get { return _issues; } }

        public int IssueCount
        {
            get
            {
                return _issues.Count;
            }
        }
        private List<Issue> _issues = new List<Issue>();

        /// <summary>
        /// Calls Resolve on every issue without removing any from the list, so HasIssues and
        /// IssueCount stay the same afterwards. With three issues of which one is a compatible
        /// ForeColor, the result is 1.
        /// </summary>
        public int Resolve()
        {
            int fixedIssues = 0;

            foreach(Issue issue in _issues)
                if (issue.Resolve())
                    ++fixedIssues;

            return fixedIssues;
        }
    }
}

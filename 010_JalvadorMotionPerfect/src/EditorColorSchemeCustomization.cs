/*
 * Holds editable brushes for the colour scheme. For each EditorColorScheme group the constructor
 * builds a BrushSet of CustomizableHighlightingBrush objects, one per foreground or background
 * that has a fixed colour. Descriptors exposes these as property items grouped by category; each
 * item wraps a brush's SolidColorBrush and reports its colour changes. ApplyChanges writes the
 * edited colours into each brush's Owner as new frozen brushes, and Reload asks each brush to
 * reload. The groups are captured in the constructor, so groups added to the scheme afterwards are
 * not included.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;

using ICSharpCode.AvalonEdit.Highlighting;
using ICSharpCode.AvalonEdit.Rendering;
using Jalvador.SharedLibrary;
using System.Windows.Markup;
using System.Windows.Media;
using System;
using System.Collections;
using System.Windows.Controls;
using Jalvador.MotionPerfect.Properties;


namespace Jalvador.MotionPerfect { 
    public class EditorColorSchemeCustomization
    {
        /// <summary>
        /// Creates one BrushSet per group, keyed by the group ID.
        /// </summary>
        public EditorColorSchemeCustomization(EditorColorScheme cs)
        {
            _target = cs;

            Groups = new Dictionary<string, BrushSet>();
            foreach (EditorColorScheme.ColorSet colorSet in cs.Groups.Values)
            {
                Groups[colorSet.ID] = new BrushSet(colorSet);
            }
        }



        /// <summary>
        /// Adapts one SolidColorBrush to IPropertyItemDescriptor. The group's UI name becomes the
        /// Category, the brush's UI name becomes the DisplayName, and Value reads and writes the
        /// brush's Color. It watches the brush's Color dependency property, so edits made elsewhere
        /// raise a change notification for Value.
        /// </summary>
        private class ColorPropertyDescriptor : NotifyPropertyChangedBase, IPropertyItemDescriptor, IDisposable
        {
            public object DisplayName
            {
                get; private set;
            }

            public DataTemplate DisplayNameTemplate
            {
                get
                {
                    return null;
                }
            }

            public object Description
            {
                get
                {
                    return null; 
                }
            }

            public string Category { get; private set; }
            public bool IsReadOnly
            {
                get
                {
                    return false;
                }
            }
            public object Value
            {
                get
                {
                    return _brush.Color;
                }
                // Accepts either a Color or colour text. Text is parsed with ColorConverter first,
                // so "#FF0000FF" becomes opaque blue. Anything else is ignored, and an equal
                // colour is not assigned again.
                set
                {
                    if(value is string)
                    {
                        value = ColorConverter.ConvertFromString((string)value);
                    }

                    if(value is Color)
                    {
                        Color c = (Color)value;
                        if(_brush.Color != c)
                        {
                            _brush.Color = c;
                        }
                    }
                }
            }
            public Type Type
            {
                get
                {
                    return typeof(Color);
                }
            }
            public DataTemplate EditorTemplate
            {
                get
                {
                    return null;
                }
            }

            private SolidColorBrush _brush = null;

            /// <summary>
            /// Detaches the value-changed handler and drops the brush. A second call does nothing
            /// because _brush is then null, and the finalizer calls this as well.
            /// </summary>
            public void Dispose()
            {
                if(_brush != null)
                {
                    _descriptor.RemoveValueChanged(_brush, ColorChangedNotification);
                    _brush = null;
                }
            }

            /// <summary>
            /// One DependencyPropertyDescriptor for SolidColorBrush.Color is shared by every
            /// instance, and both AddValueChanged and RemoveValueChanged go through it.
            /// </summary>
            static ColorPropertyDescriptor()
            {
                _descriptor = DependencyPropertyDescriptor.FromProperty(SolidColorBrush.ColorProperty, typeof(SolidColorBrush));
            }
            
            public ColorPropertyDescriptor(string category, string name, SolidColorBrush brush)
            {
                this.Category = category;
                this.DisplayName = name;

                _brush = brush;
                // From here until Dispose runs, colour changes on the brush raise the Value
                // notification.
                _descriptor.AddValueChanged(brush, ColorChangedNotification);
            }
            ~ColorPropertyDescriptor()
            {
                Dispose();
            }

            private void ColorChangedNotification(object o, EventArgs e)
            {
                NotifyPropertyChanged("Value");
            }

            private static DependencyPropertyDescriptor _descriptor = null;
        }
        
        /// <summary>
        /// Returns null when the group ID or the brush name is unknown.
        /// </summary>
        public CustomizableHighlightingBrush GetBrush(string groupName, string brushName)
        {
            BrushSet g = null;
            if(Groups.TryGetValue(groupName, out g))
            {
                return g.GetBrush(brushName);
            }
            return null;
        }

        public void ApplyChanges()
        {
            foreach (var brushSet in Groups.Values)
            {
                brushSet.ApplyChanges();
            }
        }

        public void Reload()
        {
            foreach(var brushSet in Groups.Values)
            {
                brushSet.Reload();
            }
        }

        private EditorColorScheme _target = null;

        public Dictionary<string, BrushSet> Groups { get; private set; }

        /// <summary>
        /// The query is lazy and builds new descriptors on each enumeration, each of which
        /// subscribes to its brush. Results are not cached, so repeated enumeration yields new
        /// objects for the same brushes.
        /// </summary>
        public IEnumerable Descriptors
        {
            get
            {
                return from brushSet in Groups.Values
                       from brush in brushSet.Colors.Values
                       select new ColorPropertyDescriptor(brushSet.UIName, brush.UIName, brush.Brush);
            }
        }

        #region BrushSet

        /// <summary>
        /// Editable counterpart of one ColorSet. It holds a brush per colour component that has a
        /// fixed value, keyed by the brush's UIName.
        /// </summary>
        public class BrushSet
        {
            public string UIName { get; private set; }
            public string ID { get; private set; }
            public Dictionary<string, CustomizableHighlightingBrush> Colors { get; private set; }
            public BrushSet(EditorColorScheme.ColorSet colors)
            {
                UIName = colors.UIName;
                ID = colors.ID;
                Colors = new Dictionary<string, CustomizableHighlightingBrush>(); 

                    if(colors == null) throw new ArgumentNullException("colors");

                    // Each colour falls into one of four cases. If both components are fixed it
                    // gets a foreground brush and a background brush; if only one is fixed it gets
                    // one brush for that component; if neither is, it gets none. A component is
                    // left out when its brush cannot resolve to a single Color with a null
                    // context. A later brush whose UIName repeats an existing key replaces the
                    // earlier one.
                    foreach (HighlightingColor c in colors.Colors.Values)
                    {
                        if(c.Foreground != null && c.Foreground.GetColor(null).HasValue)
                        {
                            if(c.Background != null && c.Background.GetColor(null).HasValue)
                            {                                
                                {
                                    var cbrush = new CustomizableHighlightingBrush(c.Foreground.GetColor(null).Value,
                                                                                   c.Name,
                                                                                   c, 
                                                                                   CustomizableHighlightingBrush.HCComponent.Foreground);
                                    Colors[cbrush.UIName] = cbrush;
                                }

                                {                                
                                    var cbrush = new CustomizableHighlightingBrush(c.Background.GetColor(null).Value,
                                                                                   c.Name, 
                                                                                   c, 
                                                                                   CustomizableHighlightingBrush.HCComponent.Background);
                                    Colors[cbrush.UIName] = cbrush;
                                }

                            }                         
                            else
                            {
                                var cbrush = new CustomizableHighlightingBrush(c.Foreground.GetColor(null).Value,
                                                                               c.Name, 
                                                                               c, 
                                                                               CustomizableHighlightingBrush.HCComponent.Foreground);
                                Colors[cbrush.UIName] = cbrush;
                            }
                        }
                        else
                        {
                            if (c.Background != null && c.Background.GetColor(null).HasValue)
                            {
                                var cbrush = new CustomizableHighlightingBrush(c.Background.GetColor(null).Value,
                                                                               c.Name, 
                                                                               c,
                                                                               CustomizableHighlightingBrush.HCComponent.Background);
                                Colors[cbrush.UIName] = cbrush;
                               
                            }
                        }

                    }

            }


            public CustomizableHighlightingBrush GetBrush(string name)
            {
                CustomizableHighlightingBrush c = null;
                Colors.TryGetValue(name, out c);
                return c; 
            }

            /// <summary>
            /// Each edited colour becomes a new SolidColorHighlightingBrush, assigned to the
            /// matching component of its Owner. Brushes without an Owner are skipped, and so are
            /// components other than foreground or background.
            /// </summary>
            public void ApplyChanges()
            {
                foreach(CustomizableHighlightingBrush c in Colors.Values)
                {
                    if(c.Owner != null)
                    {
                        var sb = new SolidColorHighlightingBrush(c.Color);
                        sb.Brush.Freeze();//call freeze to make sure brush is constant (required by Highlighting lib)
                        switch (c.Component)
                        {
                            case CustomizableHighlightingBrush.HCComponent.Foreground:
                                c.Owner.Foreground = sb;
                                break;
                            case CustomizableHighlightingBrush.HCComponent.Background:
                                c.Owner.Background = sb;
                                break;
                            default:
                               break;
                        }
                    }
                }
            }

            /// <summary>
            /// Delegates to each brush; what state a brush reloads from is decided by
            /// CustomizableHighlightingBrush.
            /// </summary>
            public void Reload()
            {
                foreach(CustomizableHighlightingBrush c in Colors.Values)
                {
                    c.Reload();
                }
            }
            
        }

        #endregion
    }

    /// <summary>
    /// Null-tolerant accessors: each returns the component's brush resolved with a null context, or
    /// null when that component is not set.
    /// </summary>
    static class HiglightingColorExtensions
    {
        public static Brush ForegroundBrush(this HighlightingColor color)
        {
            if (color.Foreground != null)
            {
                return color.Foreground.GetBrush(null);
            }
            return null;
        }
        public static Brush BackgroundBrush(this HighlightingColor color)
        {
            if (color.Background != null)
            {
                return color.Background.GetBrush(null);
            }
            return null;
        }
    }
}

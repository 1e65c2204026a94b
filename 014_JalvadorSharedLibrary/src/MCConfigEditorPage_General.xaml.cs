/*
 * A toolbox item wrapping one parameter string, either a standard entry or a user favourite. Its
 * name is the string itself, its filter match is a case-insensitive substring test, and dragging
 * it offers that string as copied data for the page's drop handler.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Media;

namespace Jalvador.SharedLibrary
{
    partial class MCConfigEditorPage_General
    {
        #region ParameterToolBoxComponent

        private class ParameterToolBoxComponent : NotifyPropertyChangedBase, IToolBoxComponent, IDragDropSource
        {
            private bool _isUser;
            private bool _selected;

            IFindReplaceTextParams _filter;
            bool _matchFilter;

            public ParameterToolBoxComponent(string value, bool isUser)
            {
                _value = value;
                _isUser = isUser;
            }

            /// <summary>
            /// Distinguishes user favourites, which the delete-favourite command accepts, from
            /// standard items, which it refuses.
            /// </summary>
            public bool IsUser { get { return _isUser; } }

            string _value = string.Empty;
            public string Name { get { return _value; } }
            public ImageSource Icon { get { return null; } }
            public bool IsSelected
            {
                get { return _selected; }
                set
                {
                    if (_selected != value)
                    {
                        _selected = value;
                        NotifyPropertyChanged("IsSelected");
                    }
                }
            }
            public bool IsEnabled { get { return true; } }
            public string Comment { get { return string.Empty; } }

            public IFindReplaceTextParams Filter
            {
                get { return _filter; }
                set
                {
                    // The match is recomputed only when a different filter object is assigned. A
                    // null filter or an empty search string gives no match. Example: searching
                    // "gain" matches "MaxGain=3", since both sides are upper-cased.
                    if (_filter != value)
                    {
                        _filter = value;

                        _matchFilter = false;
                        if (_filter != null && !string.IsNullOrEmpty(_filter.SearchString))
                        {
                            _matchFilter = Name.ToUpper().Contains(_filter.SearchString.ToUpper());
                        }
                        NotifyPropertyChanged("Filter");
                        NotifyPropertyChanged("MatchesFilter");
                    }
                }
            }
            public bool MatchesFilter { get { return _matchFilter; } }

            public void DoDragDrop(DependencyObject source)
            {
                // Starts a copy drag carrying the raw parameter string.
                System.Windows.DragDrop.DoDragDrop(source, this._value, System.Windows.DragDropEffects.Copy);
            }
        }
        #endregion
    }
}

using System.Windows;
using System.Windows.Input;

namespace Jalvador.SharedLibrary.UI
{
    /// <summary>
    /// Shows a cursor over an element between Set and Reset; nested Sets need as many Resets before the
    /// element's own cursor comes back.
    /// </summary>
    public class CursorHelper
    {
        private readonly FrameworkElement _element;
        private readonly Cursor _cursor;
        private readonly bool _forceCursor;
        private int _count;
        private Cursor _oldCursor;
        private bool _oldForceCursor;

        public CursorHelper(FrameworkElement element, Cursor cursor, bool forceCursor)
        {
            _element = element;
            _cursor = cursor;
            _forceCursor = forceCursor;
        }

        public void Set()
        {
            if (_count++ == 0)
            {
                _oldCursor = _element.Cursor;
                _oldForceCursor = _element.ForceCursor;
                _element.Cursor = _cursor;
                _element.ForceCursor = _forceCursor;
            }
        }

        public void Reset()
        {
            if (_count > 0 && --_count == 0)
            {
                _element.Cursor = _oldCursor;
                _element.ForceCursor = _oldForceCursor;
            }
        }
    }
}

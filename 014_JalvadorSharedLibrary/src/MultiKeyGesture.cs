/*
 * Matches a sequence of keys one key event at a time, keeping its position in the sequence and the
 * time of the last accepted key between calls. The modifiers are checked on the first key only. A
 * gap of more than one second between keys restarts the sequence, and any wrong key resets it.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Windows.Input;

namespace Jalvador.SharedLibrary
{
    /// <summary>
    /// A key chord sequence such as "Ctrl+K, C": the first key is pressed with the modifiers, each
    /// following key comes within a second of the previous one. Matches when the last key completes it.
    /// </summary>
    [TypeConverter(typeof(MultiKeyGestureConverter))]
    public class MultiKeyGesture : InputGesture
    {
        private static readonly TimeSpan _maximumDelayBetweenKeyPresses = TimeSpan.FromSeconds(1);

        private readonly ReadOnlyCollection<Key> _keys;
        private readonly ModifierKeys _modifiers;
        private int _currentKeyIndex;
        private DateTime _lastKeyPress;

        public MultiKeyGesture(IEnumerable<Key> keys, ModifierKeys modifiers)
        {
            _keys = new ReadOnlyCollection<Key>(new List<Key>(keys));
            _modifiers = modifiers;
        }

        public ReadOnlyCollection<Key> Keys { get { return _keys; } }

        public ModifierKeys Modifiers { get { return _modifiers; } }

        public override bool Matches(object targetElement, InputEventArgs inputEventArgs)
        {
            KeyEventArgs args = inputEventArgs as KeyEventArgs;
            if (args == null || _keys.Count == 0)
                return false;
            // When Alt is held, WPF reports Key.System and puts the real key in SystemKey.
            Key key = args.Key == Key.System ? args.SystemKey : args.Key;
            // A modifier pressed on its own leaves the position unchanged, so pressing Ctrl again
            // between the keys does not break the sequence.
            if (IsModifier(key))
                return false;

            // For example, after Ctrl+K, a C pressed 1.5 seconds later is tested as a first key
            // again.
            if (_currentKeyIndex != 0 && DateTime.Now - _lastKeyPress > _maximumDelayBetweenKeyPresses)
                _currentKeyIndex = 0;

            // The modifiers must be equal exactly, so Ctrl+Shift+K does not start a gesture that
            // needs Ctrl alone.
            bool modifiersOk = _currentKeyIndex != 0 || Keyboard.Modifiers == _modifiers;
            if (!modifiersOk || key != _keys[_currentKeyIndex])
            {
                // A wrong key resets the position but is not then tried as a new first key.
                _currentKeyIndex = 0;
                return false;
            }

            _lastKeyPress = DateTime.Now;
            if (++_currentKeyIndex < _keys.Count)
            {
                // Keys before the last are marked handled so they do not reach other handlers, yet
                // no match is reported until the last key.
                args.Handled = true;
                return false;
            }
            _currentKeyIndex = 0;
            return true;
        }

        private static bool IsModifier(Key key)
        {
            return key == Key.LeftCtrl || key == Key.RightCtrl || key == Key.LeftShift || key == Key.RightShift
                || key == Key.LeftAlt || key == Key.RightAlt || key == Key.LWin || key == Key.RWin;
        }
    }
}

/*
 * Maps EtherCAT State_t values to a localized display string and a brush for WPF bindings. The
 * mapping comes from a static dictionary that the static constructor fills once. Convert returns
 * the brush when the binding target type is Brush and the text otherwise. Any value that is not a
 * State_t, and any state missing from the dictionary, falls back to the Unknown entry. Conversion
 * back to a state is not supported.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Windows.Data;
using System.Windows.Controls;
using System.Windows.Media;
using static Jalvador.CommunicationsLibrary.ETHERCAT;
using Tuple_State_Image = System.Tuple<string, System.Windows.Media.SolidColorBrush>;

namespace Jalvador.PlugIns.ModuleEtherCAT
{
    public class EtherCATStateConverter : Jalvador.SharedLibrary.Singleton<EtherCATStateConverter>, System.Windows.Data.IValueConverter
    {
        #region Static members
        /// <summary>
        /// Keyed by state; each value pairs the localized text (Item1) with its brush (Item2). Only
        /// InitValuesMap writes to it, so after type initialization it is only read.
        /// </summary>
        private static Dictionary<Jalvador.CommunicationsLibrary.ETHERCAT.State_t, Tuple_State_Image> s_ValuesMap = new Dictionary<Jalvador.CommunicationsLibrary.ETHERCAT.State_t, Tuple_State_Image>();
        #endregion Static members

        #region Public Members
        #region Public Static Members
        /// <summary>
        /// Every value defined by State_t, including any that has no dictionary entry and would
        /// therefore display as Unknown.
        /// </summary>
        public static Array States
        {
            get
            {
                return Enum.GetValues(typeof(State_t));
            }
        }
        #endregion Public Static Members
        #region IValueConverter Implementation
        object IValueConverter.Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            State_t? state = null;
            if (value is State_t?)
            {
                state = (State_t?)value;
            }
            else if (value is State_t)
            {
                state = (State_t)value;
            }

            // This is an exact type comparison, so a target declared as a Brush subclass such as
            // SolidColorBrush gets the string instead.
            if (targetType == typeof(Brush))
            {
                return StateToBrush(state);
            }
            return StateToString(state);
        }

        object IValueConverter.ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // Binding.DoNothing tells WPF to leave the source unchanged, so a two-way binding
            // never writes a state back.
            return System.Windows.Data.Binding.DoNothing;
        }
        #endregion IValueConverter Implementation

        #region To String
        public static string StateToString(State_t? state)
        {
            // Null and unmapped states both select the Unknown key, which InitValuesMap always
            // adds, so the indexer cannot miss. For example, null yields the StrUnknown text.
            return s_ValuesMap[(state.HasValue && s_ValuesMap.ContainsKey(state.Value)) ? state.Value : State_t.Unknown].Item1;
        }
        #endregion To String
        #region To Brush
        public static Brush StateToBrush(State_t? state)
        {
            return s_ValuesMap[(state.HasValue && s_ValuesMap.ContainsKey(state.Value)) ? state.Value : State_t.Unknown].Item2;
        }
        #endregion To Brush
        #endregion Public Members

        #region Private Members
        #region Private Static Members
        /// <summary>
        /// Runs before the first access to any static member, so the map is full before
        /// StateToString, StateToBrush or Convert read it.
        /// </summary>
        static EtherCATStateConverter()
        {
            InitValuesMap();
        }
        #endregion Private Static Members
        #region Initialize
        private static void InitValuesMap()
        {
            s_ValuesMap[State_t.Unknown] = new Tuple_State_Image(Jalvador.PlugIns.ModuleEtherCAT.Properties.Localizable.StrUnknown, Brushes.LightGray);
            s_ValuesMap[State_t.Bootstrap] = new Tuple_State_Image(Jalvador.PlugIns.ModuleEtherCAT.Properties.Localizable.StrBootstrap, Brushes.Aqua);
            s_ValuesMap[State_t.Init] = new Tuple_State_Image(Jalvador.PlugIns.ModuleEtherCAT.Properties.Localizable.StrInit, Brushes.OrangeRed);
            s_ValuesMap[State_t.PreOperational] = new Tuple_State_Image(Jalvador.PlugIns.ModuleEtherCAT.Properties.Localizable.StrPreOperational, Brushes.Orange);
            s_ValuesMap[State_t.SafeOperational] = new Tuple_State_Image(Jalvador.PlugIns.ModuleEtherCAT.Properties.Localizable.StrSafeOperational, Brushes.Gold);
            s_ValuesMap[State_t.Operational] = new Tuple_State_Image(Jalvador.PlugIns.ModuleEtherCAT.Properties.Localizable.StrOperational, Brushes.LightGreen);
        }
        #endregion Initialize
        #endregion Private Members
    }
}

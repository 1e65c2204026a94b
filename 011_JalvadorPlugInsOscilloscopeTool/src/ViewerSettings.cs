using System.Drawing;
using System.Xml.Linq;
using Jalvador.SharedLibrary;

namespace Jalvador.PlugIns.OscilloscopeTool
{
    /// <summary>
    /// The scope view's display settings: one colour per trace and per cursor, and how many recently
    /// used parameter names the trace menu keeps. Stored as the ViewerSettings element of the tool's
    /// settings.
    /// </summary>
    public class ViewerSettings : NotifyPropertyChangedBase
    {
        public const string _keyViewerSettings = "ViewerSettings";
        private const string _keyTraceColors = "TraceColors";
        private const string _keyCursorColors = "CursorColors";
        private const string _keyNumRecentParamNames = "NumRecentParamNames";

        private const int _defaultNumTraceColors = 4;
        private const int _defaultNumCursorColors = 4;
        private const int _defaultNumRecentParamNames = 4;

        private static readonly Color[] _defaultTraceColors = { Color.Yellow, Color.Cyan, Color.Magenta, Color.Lime };
        private static readonly Color[] _defaultCursorColors = { Color.White, Color.Orange, Color.DeepSkyBlue, Color.Pink };

        private int _numRecentParamNames = _defaultNumRecentParamNames;

        public ColorCollection TraceColors { get; private set; }
        public ColorCollection CursorColors { get; private set; }

        public int NumRecentParamNames
        {
            get { return _numRecentParamNames; }
            set
            {
                if (_numRecentParamNames == value)
                    return;
                _numRecentParamNames = value;
                NotifyPropertyChanged(_keyNumRecentParamNames);
            }
        }

        public ViewerSettings()
        {
            TraceColors = new ColorCollection(_defaultTraceColors);
            CursorColors = new ColorCollection(_defaultCursorColors);
            Reset();
        }

        /// <summary>
        /// Back to the defaults: four trace and four cursor colours, four recent names.
        /// </summary>
        public void Reset()
        {
            TraceColors.Reset(_defaultNumTraceColors);
            CursorColors.Reset(_defaultNumCursorColors);
            NumRecentParamNames = _defaultNumRecentParamNames;
        }

        /// <summary>
        /// Copies the values of other into this instance; the collections stay the same objects.
        /// </summary>
        public void ValueAssign(ViewerSettings other)
        {
            TraceColors.Copy(other.TraceColors);
            CursorColors.Copy(other.CursorColors);
            NumRecentParamNames = other.NumRecentParamNames;
        }

        public XElement ToXML()
        {
            return new XElement(_keyViewerSettings,
                new XAttribute(_keyNumRecentParamNames, NumRecentParamNames),
                TraceColors.ToXML(_keyTraceColors),
                CursorColors.ToXML(_keyCursorColors));
        }

        /// <summary>
        /// Reads the ViewerSettings element below xeContent; what it lacks keeps its default.
        /// </summary>
        public void FromXML(XElement xeContent)
        {
            Reset();
            XElement xe = (xeContent == null) ? null : xeContent.Element(_keyViewerSettings);
            if (xe == null)
                return;

            NumRecentParamNames = xe.GetAttributeValueOrDefault(_keyNumRecentParamNames, _defaultNumRecentParamNames);
            XElement xeColors = xe.Element(_keyTraceColors);
            if (xeColors != null)
                TraceColors.FromXML(xeColors);
            xeColors = xe.Element(_keyCursorColors);
            if (xeColors != null)
                CursorColors.FromXML(xeColors);
        }
    }
}

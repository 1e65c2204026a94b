/*
 * Holds the settings of one oscilloscope trace: which parameter it shows, the optional context
 * index for that parameter, its display state, and the range and offset of its ScopeTrace.
 * Changing the parameter resets the trace scaling and may clear the index, and State drives the
 * trace's frozen, visible and auto-range flags. ToXML and FromXML store only these settings as
 * attributes. SaveTrace and LoadTrace write and read a separate file of child elements that also
 * holds the sampling settings and the captured values. ProcessData passes incoming samples to the
 * selected parameter along with the context index.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using Jalvador.CommunicationsLibrary;
using Jalvador.SharedLibrary;
using Jalvador.SharedLibrary.XSD;
using static Jalvador.PlugIns.OscilloscopeTool.ScopeView;

// linq to XML
using System.Xml.Linq;
using Jalvador.PlugIns.OscilloscopeTool.Properties;


namespace Jalvador.PlugIns.OscilloscopeTool
{
	/// <summary>
	/// Contains the current parameter name and offset 
	/// for a given trace on the ScopeView control
	/// </summary>
	public class TraceInfo : NotifyPropertyChangedBase
	{
		public const string _keyTraceInfo="TraceInfo";
		private const string _keyState      ="State";
		private const string _keyParamName  ="ParamName";
		private const string _keyContextIndex ="ContextIndex";
		private const string _keyNullableContextIndex = "NullableContextIndex"; // (string representation of) null or an int
		private const string _keyRange      ="Range";
		private const string _keyOffset     ="Offset";

		private const string _keyIsTimeBased = "IsTimeBased";
		private const string _keyAutoCentre = "AutoCentre";
		private const string _keySamplesPerBlock = "SamplesPerBlock";
		private const string _keySamplesPerSecond = "SamplesPerSecond";
		private const string _keyNumBuffered = "NumBuffered";
		private const string _keyValues="Values";
		private const string _keyValue="Value";

		public ParamsInfos ParamsInfos { get; private set; }
        public ScopeTrace Trace            { get; private set; }

        /// <summary>
		/// A trace on an oscilloscope has a type: Integer or float (includes Inline),
		/// but not a data (naming) type (Boolean or Station)
		/// </summary>
        private ParamInfoBase _paramInfo = null;
		public ParamInfoBase ParamInfo
		{
			get { return _paramInfo; }
			set
			{
				// Assigning the same parameter again leaves range, offset and index untouched.
				if (_paramInfo == value)
					return;

				// Always store the old value
				var _paramInfoOLD = _paramInfo;
				_paramInfo = value;

				// Only range, offset and auto centre are reset here; the state is kept and the
				// index is decided below.
				ResetTrace(false);

				// Better clear ConextIndex if type changes or something changes between undefined (null or automatic) and defined (not null and not automatic).
				if (value == null || _paramInfoOLD == null || _paramInfoOLD.Type != value.Type)
					ContextIndex = null;

				NotifyPropertyChanged("ParamInfo");
				NotifyPropertyChanged(_keyParamName);
			}
		}
        
		public string ParamName
		{
			get { return _paramInfo != null ? _paramInfo.Name ?? string.Empty : string.Empty; }
			set
			{
				// The lookup ignores case; an unknown name or a missing ParamsInfos sets ParamInfo
				// to null, and the getter then returns an empty string, which FromXML and
				// LoadTrace use to detect unknown names.
				ParamInfo = ParamsInfos == null
					? (ParamInfoBase)null
					: ParamsInfos.FlatList.FirstOrDefault(
						pi => string.Equals(pi.Name, value, StringComparison.InvariantCultureIgnoreCase));
			}
		}


        private int? _contextIndex = null;
        public int? ContextIndex
        {
            get { return _contextIndex; }
            set
            {
                if (_contextIndex != value)
                {
                    _contextIndex = value;
                    NotifyPropertyChanged(_keyContextIndex);
                    // IsConfigured depends on ContextIndex, so its change is announced too.
                    NotifyPropertyChanged("IsConfigured");
                }
            }
        }

        private TraceState _state;
		public TraceState State
		{
			get { return _state; }
			set
			{
				// There is no equality check, so every assignment notifies and re-applies the
				// trace flags; Trace must already be set.
				_state = value;
				NotifyPropertyChanged(_keyState);
                ScopeTrace trace = Trace;
                // Freeze stops updates, Off hides the trace and Automatic turns on auto range; any
                // other state shows a live trace with manual range.
                trace.IsFrozen = value == TraceState.Freeze;
				trace.IsVisible = value != TraceState.Off;
				trace.AutoRange = value == TraceState.Automatic;
			}
		}


        public TraceInfo(ScopeTrace scopeTrace, ParamsInfos paramsInfos)
        {
            ParamsInfos = paramsInfos;
            Trace = scopeTrace;
            // Trace must be assigned before this call, because ResetTrace and the State setter
            // write to it.
            ResetTrace(true);
        }
		public void ResetTrace(bool full)
		{
			if (full)
			{
				// Starts on the DPOS parameter if the list contains it, otherwise with no
				// parameter, and the trace is hidden.
				ParamName = "DPOS";
				ContextIndex = null; 
				State = TraceState.Off;
			}
			Trace.Range = 1.0;
			Trace.ManualOffset = 0.0;
			Trace.AutoCentre = false;
		}

		public bool IsConfigured
		{
			get
			{
				// A trace is ready when a parameter is chosen and either an index is chosen or the
				// parameter takes no index.
				return ParamInfo != null && (ContextIndex.HasValue || ParamInfo.Indices==null);
			}
		}

        public bool IsCaptureTrace
        {
            get
            {
                // TABLE is excluded, and a trace with no parameter is not a capture trace either.
                return ParamInfo != null && !String.Equals(ParamInfo.Name, "TABLE", StringComparison.InvariantCultureIgnoreCase);
            }
        }

        #region Persistence

        public XElement ToXML()
        {
			return new XElement(_keyTraceInfo, new XAttribute(_keyState, State.ToString())
				, new XAttribute(_keyParamName, ParamName)
				, new XAttribute(_keyContextIndex, ContextIndex ?? -1)
				, new XAttribute(_keyNullableContextIndex, ContextIndex.ToString())
				, new XAttribute(_keyRange, Trace.Range)
				, new XAttribute(_keyOffset, Trace.ManualOffset)
				, new XAttribute(_keyAutoCentre, Trace.AutoCentre)
				);
        }
		
		public void FromXML(XElement element)
        {
            if (element.Name == _keyTraceInfo)
            {
				// The parameter is applied first, because setting it resets scaling and may clear
				// the index, which the steps below then restore.
				ParamName = element.GetAttributeValueOrDefault<string>(_keyParamName, string.Empty);
				if (string.IsNullOrEmpty(ParamName))
				{
					ResetTrace(true);
					return;
				}

				var trace = Trace;
				var stateValue = element.GetAttributeValueOrDefault<string>(_keyState, string.Empty);
				// A missing or unknown state text leaves the current state unchanged.
				if (Enum.IsDefined(typeof(TraceState), stateValue))
					State = (TraceState)Enum.Parse(typeof(TraceState), stateValue);
				var xa = element.Attribute(_keyNullableContextIndex);
				// The nullable attribute takes priority; data with only the older ContextIndex
				// attribute treats negative values such as -1 as no index.
				if (xa != null)
				{
					int cIndex;
					ContextIndex = int.TryParse(xa.Value, out cIndex) ? cIndex : (int?) null;
				} 
				else
				{
					xa = element.Attribute(_keyContextIndex);
					if (xa != null)
					{
						int cIndex;
						ContextIndex = int.TryParse(xa.Value, out cIndex) && cIndex >= 0 ? cIndex : (int?) null;
					} 
					else
						ContextIndex = null;
				}
				// A missing attribute keeps the current value, which is passed as the default.
				trace.Range = element.GetAttributeValueOrDefault<double>(_keyRange, trace.Range);
				trace.ManualOffset = element.GetAttributeValueOrDefault<double>(_keyOffset, trace.ManualOffset);
				trace.AutoCentre = element.GetAttributeValueOrDefault<bool>(_keyAutoCentre, trace.AutoCentre);
			}
		}
		#endregion Persistence


		#region Load and Save

		public void SaveTrace(string fileName)
		{
			var xElement = new XElement(_keyTraceInfo, 
				new XElement(_keyState, State), 
				new XElement(_keyParamName, ParamName),
				new XElement(_keyContextIndex, ContextIndex),
				new XElement(_keyRange, Trace.Range),
				new XElement(_keyOffset, Trace.ManualOffset),
				new XElement(_keyAutoCentre, Trace.AutoCentre),
				new XElement(_keyIsTimeBased, Trace.IsTimeBasedTrace),
				new XElement(_keySamplesPerBlock, Trace.SamplesPerBlock),
				new XElement(_keySamplesPerSecond, Trace.SamplesPerSecond),
				new XElement(_keyNumBuffered, Trace.NumBuffered)
				);

			var dataValues = Trace.ToArray();
			xElement.Add(new XElement(_keyValues, dataValues.Select(value=>new XElement(_keyValue, value))));
			xElement.Save(fileName);
		}

		public void LoadTrace(string fileName)
		{
			var xElement = XElement.Load(fileName);
			if (xElement.Name != _keyTraceInfo)
				throw new ApplicationException(Localizable.StrUnknownContentsOfTraceInfoFile);
			var xValues = xElement.Element(_keyValues);
			if (xValues == null)
				throw new ApplicationException(Localizable.StrNoValuesFoundInTraceInfoFile);

			// Every element is read and converted before any property changes, so a missing or
			// malformed element, such as an absent Range whose cast to double throws, fails before
			// the trace is altered and is reported as a single ApplicationException.
			try
			{
				var state = (TraceState)Enum.Parse(typeof(TraceState), (string)xElement.Element(_keyState));
				var paramName = (string)xElement.Element(_keyParamName);
				var contextIndex = (string)xElement.Element(_keyContextIndex);
				var range = (double)xElement.Element(_keyRange);
				var offset = (double)xElement.Element(_keyOffset);
				var autoCentre = (bool)xElement.Element(_keyAutoCentre);
				var samplesPerBlock = (int)xElement.Element(_keySamplesPerBlock);
				var samplesPerSecond = (double)xElement.Element(_keySamplesPerSecond);
				var numBuffered = xElement.GetValueOrDefault<int>(_keyNumBuffered, Trace.NumBuffered);
				
				// Empty Value elements become null samples, which keeps gaps in the data.
				var values = xValues.Elements(_keyValue).Select(xeValue => xeValue.IsEmpty ? null : (double?)xeValue).ToArray();

				ParamName = paramName;
				if (string.IsNullOrEmpty(ParamName))
				{
					ResetTrace(true);
					return;
				}

				State = state;

				int cIndex;
				// An empty or non-numeric ContextIndex element fails to parse and gives no index.
				ContextIndex = int.TryParse(contextIndex, out cIndex) ? cIndex : (int?)null;

				Trace.Range = range;
				Trace.Offset = offset;

				Trace.AutoCentre = autoCentre;

				Trace.SamplesPerBlock = samplesPerBlock;
				Trace.SamplesPerSecond = samplesPerSecond;
				Trace.NumBuffered = numBuffered;

				// Existing samples are cleared before the saved ones are loaded.
				Trace.Clear(false);
				Trace.FromArray(values);
			}
			catch (Exception)
			{
				throw new ApplicationException(Localizable.StrInvalidOrMissingContentFoundInTraceInfoFile);
			}
		}
		#endregion Load and Save

		internal void ProcessData(double?[] data)
		{
			// With no parameter selected, incoming data is dropped.
			if (ParamInfo != null)
				ParamInfo.ProcessValues(data, ContextIndex);
		}
	}
}

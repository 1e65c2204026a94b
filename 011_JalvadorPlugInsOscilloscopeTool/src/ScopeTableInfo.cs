/*
 * Models how the scope reads its sample table. ScopeTableDataRange describes an evenly spaced run
 * of addresses by start, step and count. ScopeTableInfo combines samples per division, division
 * and trace counts and the table size into a derived sample window, and also holds a list of block
 * ranges that starts with four defaults. Setters raise change notifications for the derived
 * properties they affect, so bound views refresh. Set copies another instance member by member,
 * including fresh copies of its block ranges, and ToXML/FromXML round-trip the persisted subset
 * through LINQ to XML elements.
 */
using System.Linq;
using System.Xml.Linq;
using Jalvador.SharedLibrary;

namespace Jalvador.PlugIns.OscilloscopeTool
{
    public class ScopeTableDataRange : NotifyPropertyChangedBase
    {
        public const string _keyScopeTableDataRange = "ScopeTableDataRange";
        private const string _keyStartAddress = "StartAddress";
        private const string _keyEndAddress = "EndAddress";
        private const string _keyStep = "Step";

        int _startAddress;
        /// <summary>
        /// Only the Step setter assigns _step, and it keeps the value at 1 or more, so the division
        /// in the EndAddress setter never divides by zero.
        /// </summary>
        int _step = 1;
        int _count;

        public int StartAddress
        {
            get { return _startAddress; }
            // This setter has no equality check, so every assignment notifies for the start and
            // for EndAddress, which is derived from it.
            set { _startAddress = value;
            NotifyPropertyChanged(_keyStartAddress);
            NotifyPropertyChanged(_keyEndAddress);
            }
        }

        public int  EndAddress
        {
            // Gives the last address of the run: start 10, step 2 and count 5 give 10 + 4*2 = 18.
            // With count 0 the result is one step before the start.
            get { return _startAddress + (_count - 1) * _step; }
            // Setting the end recomputes Count with integer division, so an end that falls between
            // steps rounds toward zero: start 10, step 2, end 19 gives 9/2 + 1 = 5, and reading
            // the end back yields 18. Start and step must already hold their final values.
            set { Count = (value - _startAddress) / _step + 1; }
        }

        public int Step
        {
            get { return _step; }
            // Values below 1 are raised to 1 before the comparison.
            set { if(value < 1) value = 1;
            if(_step != value)
            {
                _step = value;
                NotifyPropertyChanged(_keyStep);
                NotifyPropertyChanged(_keyEndAddress);
            }
            }
        }

        public int Count
        {
            get { return _count; }
            set { if(_count != value) { _count = value; NotifyPropertyChanged("Count"); NotifyPropertyChanged(_keyEndAddress); } }
        }

        public void Set(ScopeTableDataRange b)
        {
            StartAddress = b.StartAddress;
            Step = b.Step;
            // Count is copied directly rather than through EndAddress, so no rounding happens.
            Count = b.Count;
        }

        public XElement ToXML()
        {
            // Saves EndAddress instead of Count, and FromXML rebuilds Count from it. A count of 0
            // is saved as end = start - step, which reads back as -step/step + 1 = 0.
            return new XElement(
                _keyScopeTableDataRange,
                new XAttribute(_keyStartAddress, StartAddress),
                new XAttribute(_keyEndAddress, EndAddress),
                new XAttribute(_keyStep, Step));
        }

        public void FromXML(XElement element)
        {
            // Elements with any other name leave the range unchanged.
            if(element.Name == _keyScopeTableDataRange)
            {
                StartAddress = element.GetAttributeValueOrDefault(_keyStartAddress, 0);
                Step = element.GetAttributeValueOrDefault(_keyStep, 1);
                // Must be last, as we want Step set first, in case assigning EndAddress causes Count to be updated
                EndAddress = element.GetAttributeValueOrDefault(_keyEndAddress, 0);
            }
        }
    }

    public class ScopeTableInfo : NotifyPropertyChangedBase
    {
        public const string _keyScopeTableInfo = "ScopeTableInfo";
        private const string _keySamplesPerDivision = "SamplesPerDivision";
        private const int _defaultSamplesPerDivision = 20;
        private const string _keyPointsPerDivision = "PointsPerDivision";
        private const int _defaultPointsPerDivision = 10;
        private const string _keyFitToDisplay = "FitToDisplay";
        private const string _keyIsAutoSamplesDataRangeStartAddress = "IsAutoSamplesDataRangeStartAddress";
        private const string _keySamplesDataRangeStartAddress = "SamplesDataRangeStartAddress";
        private const string _keyBlockDataRanges = "BlockDataRanges";

        /// <summary>
        /// When true, the sample window is pinned to the end of the table. The stored manual start
        /// address is kept but not used.
        /// </summary>
        private bool _isAutoSamplesDataRangeStartAddress = true;
        private int _samplesDataRangeStartAddress;
        private int _samplesPerDivision = _defaultSamplesPerDivision;
        private int _numDivisions = 1;
        private int _numTraces = 1;
        private int _pointsPerDivision = _defaultPointsPerDivision;
        private bool _fitToDisplay;

        /// <summary>
        /// Plain auto-property: changing it raises no notifications, even though
        /// SamplesDataRangeMaxStartAddress, and in auto mode the start and end addresses, depend on
        /// it.
        /// </summary>
        public int TableSize { get; set; }

        public bool IsAutoSamplesDataRangeStartAddress
        {
            get { return _isAutoSamplesDataRangeStartAddress; }
            set
            {
                if (_isAutoSamplesDataRangeStartAddress == value)
                    return;
                _isAutoSamplesDataRangeStartAddress = value;
                NotifyPropertyChanged(_keyIsAutoSamplesDataRangeStartAddress);
                // Switching mode changes which value the start getter returns, so the start and
                // end are announced as well.
                NotifyPropertyChanged(_keySamplesDataRangeStartAddress);
                NotifyPropertyChanged("SamplesDataRangeEndAddress");
            }
        }

        public int SamplesDataRangeStartAddress
        {
            get { return _isAutoSamplesDataRangeStartAddress ? SamplesDataRangeMaxStartAddress : _samplesDataRangeStartAddress; }
            set
            {
                // The manual value is stored even in auto mode, so it applies again once auto is
                // turned off. Notifications are raised only when this value is the one in use.
                if (_samplesDataRangeStartAddress == value)
                    return;
                _samplesDataRangeStartAddress = value;
                if (!_isAutoSamplesDataRangeStartAddress)
                {
                    NotifyPropertyChanged(_keySamplesDataRangeStartAddress);
                    NotifyPropertyChanged("SamplesDataRangeEndAddress");
                }
            }
        }

        public int SamplesDataRangeEndAddress
        {
            // The window covers every trace back to back: start 0, 20 samples per division, 10
            // divisions and 2 traces give 201 samples per trace and an end of 0 + 402 - 1 = 401.
            get { return SamplesDataRangeStartAddress + SamplesPerTrace * _numTraces - 1; }
        }

        public int SamplesDataRangeMaxStartAddress
        {
            // The latest start that still fits every trace: with TableSize 1000 and the figures
            // above, 1000 - 402 = 598, and that window ends at 999, the last table address. The
            // result is negative when the table is smaller than the window.
            get { return TableSize - SamplesPerTrace * _numTraces; }
        }

        public int SamplesPerTrace
        {
            // Adds one sample to samples per division times divisions, so both grid edges get a
            // sample: 20 per division over 1 division gives 21.
            get { return _samplesPerDivision * _numDivisions + 1; }
        }

        public int SamplesPerDivision
        {
            get { return _samplesPerDivision; }
            set
            {
                if (_samplesPerDivision == value)
                    return;
                _samplesPerDivision = value;
                NotifyPropertyChanged(_keySamplesPerDivision);
                NotifyPropertyChanged("SamplesPerTrace");
                NotifyPropertyChanged("SamplesDataRangeEndAddress");
                NotifyPropertyChanged("SamplesDataRangeMaxStartAddress");
                if (_isAutoSamplesDataRangeStartAddress)
                {
                    NotifyPropertyChanged(_keySamplesDataRangeStartAddress);
                }
            }
        }

        public int NumDivisions
        {
            get { return _numDivisions; }
            set
            {
                // This setter has no equality check, so every assignment notifies, including the
                // start address when in auto mode.
                _numDivisions = value;
                NotifyPropertyChanged("NumDivisions");
                NotifyPropertyChanged("SamplesPerTrace");
                NotifyPropertyChanged("PointsPerTrace");
                NotifyPropertyChanged("SamplesDataRangeEndAddress");
                NotifyPropertyChanged("SamplesDataRangeMaxStartAddress");
                if (_isAutoSamplesDataRangeStartAddress)
                {
                    NotifyPropertyChanged(_keySamplesDataRangeStartAddress);
                }
            }
        }

        public int NumTraces
        {
            get { return _numTraces; }
            set
            {
                // This setter also has no equality check, and it notifies every property that
                // depends on the trace count.
                _numTraces = value;
                NotifyPropertyChanged("NumTraces");
                NotifyPropertyChanged("SamplesDataRangeEndAddress");
                NotifyPropertyChanged("SamplesDataRangeMaxStartAddress");
                if (_isAutoSamplesDataRangeStartAddress)
                {
                    NotifyPropertyChanged(_keySamplesDataRangeStartAddress);
                }
            }
        }

        public ObservableCollectionEx<ScopeTableDataRange> BlockDataRanges
        {
            get;
            private set;
        }

        public int PointsPerDivision
        {
            get { return _pointsPerDivision; }
            set
            {
                _pointsPerDivision = value;
                NotifyPropertyChanged(_keyPointsPerDivision);
                NotifyPropertyChanged("PointsPerTrace");
            }
        }

        public int PointsPerTrace
        {
            // Uses the same edge-inclusive count as SamplesPerTrace: 10 points per division over 1
            // division gives 11.
            get { return _pointsPerDivision * _numDivisions + 1; }
        }

        public bool FitToDisplay
        {
            get { return _fitToDisplay; }
            set
            {
                _fitToDisplay = value;
                NotifyPropertyChanged(_keyFitToDisplay);
            }
        }

        public ScopeTableInfo()
        {
            // Starts with four default ranges (start 0, step 1, count 0).
            BlockDataRanges = new ObservableCollectionEx<ScopeTableDataRange>();
            for (int i = 0; i < 4; i++ )
            {
                BlockDataRanges.Add(new ScopeTableDataRange());
            }
        }

        public void Set(ScopeTableInfo sti)
        {
            // Raw fields are copied, so the manual start address is taken even when sti is in auto
            // mode. The auto flag is applied last.
            TableSize = sti.TableSize;
            NumDivisions = sti._numDivisions;
            NumTraces = sti._numTraces;
            SamplesDataRangeStartAddress = sti._samplesDataRangeStartAddress;
            SamplesPerDivision = sti._samplesPerDivision;
            
            // Ranges are rebuilt as new objects that take sti's values, so later edits to sti's
            // ranges do not reach this instance.
            BlockDataRanges.Clear();
            for(int i = 0; i < sti.BlockDataRanges.Count; ++i)
            {
                ScopeTableDataRange stdr = new ScopeTableDataRange();
                stdr.Set(sti.BlockDataRanges[i]);
                BlockDataRanges.Add(stdr);
            }

            PointsPerDivision = sti._pointsPerDivision;
            FitToDisplay = sti._fitToDisplay;
            IsAutoSamplesDataRangeStartAddress = sti._isAutoSamplesDataRangeStartAddress;
        }

        public XElement ToXML()
        {
            // Only these attributes and the block ranges are written; TableSize, NumDivisions and
            // NumTraces are not. The raw manual start address is saved, so it survives while auto
            // mode is on.
            return new XElement(
                _keyScopeTableInfo,
                new XAttribute(_keySamplesPerDivision, SamplesPerDivision),
                new XAttribute(_keyPointsPerDivision, PointsPerDivision),
                new XAttribute(_keyFitToDisplay, FitToDisplay),
                new XAttribute(_keyIsAutoSamplesDataRangeStartAddress, IsAutoSamplesDataRangeStartAddress),
                new XAttribute(_keySamplesDataRangeStartAddress, _samplesDataRangeStartAddress),
                new XElement(_keyBlockDataRanges, 
                    BlockDataRanges.Select(stdr => stdr.ToXML())
                    )
                );
        }

        public void FromXML(XElement element)
        {
            // A null element, or one with another name, changes nothing. Missing attributes take
            // the defaults passed here.
            if (element != null && element.Name == _keyScopeTableInfo)
            {
                SamplesPerDivision = element.GetAttributeValueOrDefault(_keySamplesPerDivision, _defaultSamplesPerDivision);
                PointsPerDivision = element.GetAttributeValueOrDefault(_keyPointsPerDivision, _defaultPointsPerDivision);
                FitToDisplay = element.GetAttributeValueOrDefault(_keyFitToDisplay, false);
                IsAutoSamplesDataRangeStartAddress = element.GetAttributeValueOrDefault(_keyIsAutoSamplesDataRangeStartAddress, true);
                SamplesDataRangeStartAddress = element.GetAttributeValueOrDefault(_keySamplesDataRangeStartAddress, 0);

                var elementBlocks = element.Element(_keyBlockDataRanges);
                if (elementBlocks != null)
                {
                    var ranges = elementBlocks.Elements(ScopeTableDataRange._keyScopeTableDataRange);
                    // Block ranges are replaced only when at least one range element is present.
                    // Otherwise the current ranges stay.
                    if (ranges != null && ranges.Count() > 0)
                    {
                        BlockDataRanges.Clear();
                        foreach (var range in ranges)
                        {
                            ScopeTableDataRange stdr = new ScopeTableDataRange();
                            stdr.FromXML(range);
                            BlockDataRanges.Add(stdr);
                        }
                    }
                }
            }
        }

    }
}

/*
 * Edits the Panasonic drive sections of a STARTUP program through a wizard page. The constructor
 * reads the existing parameter settings into per-axis DriveMetadata objects, from the V2 section
 * when present and otherwise from the two V1 sections. AssignDrivesForProcessing ties those
 * entries to the drives being processed. The wizard callbacks then step ProcessSubState through
 * reading every parameter from the drives, choosing parameters per drive type, and a summary.
 * ApplyChanges writes the selected parameters back as one V2 section, built from per-axis blocks
 * followed by a template resource, and removes both V1 sections.
 */
#region Using

using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Threading;
using Jalvador.CommunicationsLibrary;
using Jalvador.SharedLibrary;
using static Jalvador.SharedLibrary.CancelableOperation;
using Jalvador.SharedLibrary.XSD;

#endregion

namespace Jalvador.PlugIns.ModulePanasonicRTEX
{
    /// <summary>
    /// Owns the wizard state for one editing session: the list of parameter metadata per axis, the
    /// drives currently assigned, and the sub-stage of the single wizard page. Every page change
    /// goes through ProcessSubState, which swaps ActiveContext between the collect, select and
    /// summary contexts.
    /// </summary>
    class STARTUPProgramEditor : NotifyPropertyChangedBase, IStartupProgramEditor, IUIHelper
    {
        #region Consts

        /// <summary>
        /// Format pattern for the V1 section names; the drive type's integer value is substituted
        /// for {0}, so one pattern serves both drive types.
        /// </summary>
        private const string _patternSectionNameV1 = "Panasonic A{0}N Section";
        /// <summary>
        /// Name of the single section written by ApplyChanges; its presence in the program decides
        /// in the constructor whether the V1 sections are read at all.
        /// </summary>
        private const string _sectionNameV2 = "Panasonic RTEX Section";

        /// <summary>
        /// Number of remaining-time estimates averaged by AddTimeToHistory; no estimate is shown
        /// until this many samples exist.
        /// </summary>
        private const int _timeSamplesCount = 16; // pokusaj procijenit vrijeme koliko ce trajat scan
        #endregion

        #region Pages

        /// <summary>
        /// Gives read, write and remove access to named sections of the STARTUP program; every
        /// parse and update method goes through it.
        /// </summary>
        private IStartupProgramEditHelper _startupProgramEditHelper;
        private WizardDialog _dialog;
        /// <summary>
        /// Created lazily by the WizardPage getter; FetchValues and the page setup methods use it
        /// without a null check, so the getter must run before the page callbacks do.
        /// </summary>
        private PanasonicRTEXModifyStartupProgramWizardPage _wizardPage;
        private PanasonicRTEXModifyStartupProgramCollectValuesControl.MyContext _collectValuesContext;
        private PanasonicRTEXModifyStartupProgramSelectParamsControl.MyContext _selectParamsContext;
        private PanasonicRTEXModifyStartupProgramSummaryControl.MyContext _summaryContext;
        /// <summary>
        /// Persists across calls to AssignDrivesForProcessing: entries keep their parsed and
        /// fetched values even when their drive is unassigned, and are only matched again by axis
        /// index and drive type.
        /// </summary>
        private List<DriveMetadata> _driveMetadatas = new List<DriveMetadata>();
        #endregion

        #region State Variables
        /// <summary>
        /// One of the three context objects created in the constructor, or null before the first
        /// page is shown; ProcessSubState compares it by reference to learn which page is being
        /// left.
        /// </summary>
        private object _activeContext = null;
        /// <summary>
        /// Only the PanasonicRTEXDrive instances from the last AssignDrivesForProcessing call; null
        /// until that call.
        /// </summary>
        private PanasonicRTEXDrive[] _drives;
        private bool _hasChanges = false;
        /// <summary>
        /// Starts at Before (the enum's first value); its order matters because the Before case
        /// advances it with ++.
        /// </summary>
        private SubStage _subStage;
        /// <summary>
        /// True only while the background read started by FetchValues runs; forward navigation is
        /// refused during that time.
        /// </summary>
        private bool _isFetching = false;
        #endregion

        #region Data

        // Get the regexes that will parse the data from the STARTUP Program
        private static readonly Regex _regex_naxis_value = new Regex(@"^\s*naxis=(?'ai'\d+)", RegexOptions.IgnoreCase | RegexOptions.CultureInvariant | RegexOptions.Compiled);

        /// <summary>
        /// Same as the V1 naxis pattern but also accepts an optional ":class=n" suffix; in
        /// ParseDriveSectionV2 the presence of that suffix alone, not its number, marks the axis as
        /// A4N.
        /// </summary>
        private static readonly Regex _regex_naxis_value_V2 = new Regex(@"^\s*naxis=(?'ai'\d+)(?:\s*:\s*class\s*=\s*(?'class'\d+))?", RegexOptions.IgnoreCase | RegexOptions.CultureInvariant | RegexOptions.Compiled);

        /// <summary>
        /// Matches lines such as "DRIVE_WRITE($1a,-5) AXIS(2)" or "... AXIS(naxis)"; the address is
        /// hexadecimal, so "1a" parses to 26, and the an and ai groups tell a shared write from a
        /// write to one axis.
        /// </summary>
        private static readonly Regex _regex_DRIVE_WRITE = new Regex(
            @"^\s*DRIVE_WRITE\(\$(?'adrx'[\da-f]+),(?'val'-?\d+)\)\s+AXIS\((?:(?'an'naxis)|(?'ai'\d+))\)"
            , RegexOptions.IgnoreCase | RegexOptions.CultureInvariant | RegexOptions.Compiled);
        /// <summary>
        /// Matches V2 parameter lines such as "class=2:index=10:nr=1:value=-5"; the class part is
        /// optional, and nr may be true, false or a number.
        /// </summary>
        private static readonly Regex _regex_param_definition_V2 = new Regex(
            @"^(?:\s*class\s*=\s*(?'class'\d+)\s*:)?\s*index\s*=\s*(?'index'\d+)\s*:\s*nr\s*=\s*(?'nr'(true|false|\d+))\s*:\s*value\s*=\s*(?'value'-?\d+)\s*"
            , RegexOptions.IgnoreCase | RegexOptions.CultureInvariant | RegexOptions.Compiled);
        #endregion

        #region DriveMetadata Class

        /// <summary>
        /// Contains the parameter info for drive
        /// </summary>
        public class DriveMetadata : IEnumerable<KeyValuePair<uint, ParamMetadata>>
        {
            #region Variables & Properties

            /// <summary>
            /// Axis index and drive type together identify an entry; lookups across the class
            /// always compare both, except AssignDrivesForProcessing, which first finds by axis
            /// index only.
            /// </summary>
            public readonly int _axisIndex;
            public readonly PanasonicRTEXDrive.DriveType _driveType;

            /// <summary>
            /// The drive the information refers to -- can be null
            /// </summary>
            public PanasonicRTEXDrive Drive { get; set; }
            /// <summary>
            /// Keyed by parameter address; a key may map to null, which HasValueForAddress treats
            /// as absent.
            /// </summary>
            private Dictionary<uint, ParamMetadata> _values = new Dictionary<uint, ParamMetadata>();
            /// <summary>
            /// Is true if all parameters for the drive are retrieved
            /// </summary>
            // AllParamsFetched polje je istina ukoliko su svi parametri učitani
            public bool AllParamsFetched { get; set; }
            #endregion

            #region Constructors

            /// <summary>
            /// The drive is optional because entries parsed from the program exist before any drive
            /// is assigned; AssignDrivesForProcessing attaches it later.
            /// </summary>
            public DriveMetadata(int axisIndex, PanasonicRTEXDrive.DriveType driveType, PanasonicRTEXDrive drive = null)
            {
                _axisIndex = axisIndex;
                _driveType = driveType;
                Drive = drive;               
            }
            #endregion
            #region Public

            public bool HasValueForAddress(UInt32 address)
            {
                // A key that exists but maps to null counts as no value, so callers can safely
                // read the indexer only when this returns true.
                return _values.ContainsKey(address) && _values[address] != null;
            }

            /// <summary>
            /// Removes the value for address. Returns true if the value was removed.
            /// </summary>
            /// <param name="address">Param address.</param>
            public bool RemoveValueForAddress(UInt32 address)
            {
                // Returns false when the address was never stored.
                return _values.Remove(address);
            }

            /// <summary>
            /// Resets drive info
            /// </summary>
            public void Reset()
            {
                // Clears the parameter values only; AllParamsFetched and Drive keep their values.
                _values.Clear();
            }
            #endregion
            #region IEnumerable<KeyValuePair<uint,ParamMetadata>> implementation

            /// <summary>
            /// Enumerates the stored pairs directly, which lets UpdateSectionV1 use Join and Except
            /// on whole metadata objects.
            /// </summary>
            public IEnumerator<KeyValuePair<uint, ParamMetadata>> GetEnumerator()
            {
                return _values.GetEnumerator();
            }

            System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
            {
                return _values.GetEnumerator();
            }
            #endregion

            #region Indexer

            // indexer se koristi za dohvat određenog parametra:
            // DriveMetadata.this[address]
            public ParamMetadata this[uint address]
            {
                // Reads through to the dictionary, so a missing address throws
                // KeyNotFoundException; the setter inserts or replaces.
                get { return _values[address]; }
                set { _values[address] = value; }
            }
            #endregion
        }
        #endregion

        #region ParamMetadata Class

        /// <summary>
        /// One parameter value of one drive, holding the text to write, whether it is selected for
        /// storing, whether the drive must reset after it, and its optional description from the
        /// drive's parameter data.
        /// </summary>
        public class ParamMetadata
        {
            #region Variables & Properties

            // ParamMetadata.DriveMetadata - drive data to which this parameter refers
            /// <summary>
            /// Referenced <see cref="DriveMetadata"/> object
            /// </summary>
            public DriveMetadata DriveMetadata { get; private set; }
            /// <summary>
            /// Kept as text because it is copied unchanged into the generated DRIVE_WRITE or value=
            /// lines.
            /// </summary>
            public String Value { get; set; }
            // SelectionHint postavi da ukaže da li parametar treba spremit (od strane korisnika)
            /// <summary>
            /// Hints if to store this parameter to STARTUP program
            /// </summary>
            public String SelectionHint { get; set; }
            // ParamMetadata.Info - postavi da dobije informaciju o default vrijednosti koja se sprema u parametar
            // kao i opis
            /// <summary>
            /// Parameter info. Can be <c>null</c>.
            /// </summary>
            public deviceParameter_t Info { get; set; }

            /// <summary>
            /// Can be <c>null</c>. If not null, it contains default value for parameter as <see cref="string"/>
            /// </summary>
            public String DefaultValue
            {
                // Returns null both when Info is null and when its Item is not a valueInfo_i, so
                // callers must handle null.
                get
                {
                    valueInfo_i valInfo = Info == null ? null : Info.Item as valueInfo_i;
                    return valInfo != null ? valInfo.defaultAsString : null;
                }
            }
            /// <summary>
            /// Hints drive needs reset (resets takes a few seconds)
            /// </summary>
            public bool _needsReset;

            /// <summary>
            /// Once Info is set, the getter reports Info.requiresReset and the setter's value is
            /// hidden; _needsReset only matters for values parsed from the program, whose Info is
            /// null.
            /// </summary>
            public bool NeedsReset
            {
                get { return Info == null ? _needsReset : Info.requiresReset; }
                set { _needsReset = value; }
            }

            /// <summary>
            /// Is <c>true</c> if this parameter is selected for processing
            /// </summary>
            public bool IsSelected { get; set; }
            #endregion

            #region Constructors

            /// <summary>
            /// Used for values read from a drive: they start unselected and with no reset flag of
            /// their own, leaving Info to supply it.
            /// </summary>
            public ParamMetadata(DriveMetadata dm, String value, deviceParameter_t info) : this(dm, value, false,false, info)
            {
            }

            /// <summary>
            /// Used by the parsers with isSelected true, so every parameter already present in the
            /// program starts selected.
            /// </summary>
            public ParamMetadata(DriveMetadata dm, String value, bool isSelected, bool needsReset = false, deviceParameter_t info = null)
            {
                DriveMetadata = dm;
                Value = value;
                Info = info;
                IsSelected = isSelected;
                NeedsReset = needsReset;
            }

            #endregion
        }
        #endregion

        #region Constructor(s)

        /// <summary>
        /// Both arguments are required; the contexts receive this editor so their pages can reach
        /// the shared metadata list. Parsing happens here, so the metadata list already reflects
        /// the program before any drive is assigned.
        /// </summary>
        public STARTUPProgramEditor(WizardDialog dialog, IStartupProgramEditHelper startupProgramEditHelper)
        {
            if (dialog == null)
                throw new ArgumentNullException("dialog");
            _dialog = dialog;

            if (startupProgramEditHelper == null)
                throw new ArgumentNullException("startupProgramEditHelper");
            _startupProgramEditHelper = startupProgramEditHelper;

            _collectValuesContext = new PanasonicRTEXModifyStartupProgramCollectValuesControl.MyContext(this);
            _selectParamsContext = new PanasonicRTEXModifyStartupProgramSelectParamsControl.MyContext(this);
            _summaryContext = new PanasonicRTEXModifyStartupProgramSummaryControl.MyContext(this);

            // Parse drive info... use A5N and then A4N sections.
            // Later one may overwrite previously processed so it's important that A4N comes after A5N
            if (!ParseDriveSectionV2())
            {
                // Runs only when the V2 section is absent. In V1, a DRIVE_WRITE with AXIS(naxis)
                // is applied to every entry already in the list, so parsing A4N second lets its
                // shared writes also reach the A5N entries added just before.
                ParseDriveSectionsV1(PanasonicRTEXDrive.DriveType.A5N);
                ParseDriveSectionsV1(PanasonicRTEXDrive.DriveType.A4N);
            }
        }

        #endregion

        #region Active Context

        /// <summary>
        /// Setting the same object again raises no PropertyChanged, so listeners only hear real
        /// page switches.
        /// </summary>
        public object ActiveContext
        {
            get { return _activeContext; }
            set
            {
                if (_activeContext != value)
                {
                    _activeContext = value;

                    NotifyPropertyChanged("ActiveContext");
                }
            }
        }
        #endregion

        #region IStartupProgramEditor

            #region Drives

        /// <summary>
        /// Null until AssignDrivesForProcessing runs.
        /// </summary>
        public PanasonicRTEXDrive[] Drives
        {
            get { return _drives; }
        }

        public List<DriveMetadata> DriveMetadatas
        {
            get { return _driveMetadatas; }
        }
                        /// <summary>
                        /// Cache shared by all editor instances, filled on first request per drive
                        /// type; the same array is returned on every later call for that type.
                        /// </summary>
                        static Dictionary<PanasonicRTEXDrive.DriveType, ParamValue[]> _driveParams = new Dictionary<PanasonicRTEXDrive.DriveType, ParamValue[]>();
                /// <param name="driveType">Drive type. Associated with *.xsd file that defines parameters for this drive.</param>
        public static ParamValue[] GetParamValues(PanasonicRTEXDrive.DriveType driveType)
        {
            if (_driveParams.ContainsKey(driveType))
                return _driveParams[driveType];
            ParamValue[] paramValues;
            switch (driveType)
            {
                case PanasonicRTEXDrive.DriveType.A4N:
                    paramValues = GetParamValues(PanasonicRTEXDrive._A4NData.parameters);
                    break;
                case PanasonicRTEXDrive.DriveType.A5N:
                    paramValues = GetParamValues(PanasonicRTEXDrive._A5NData.parameters);
                    break;
                default:
                    paramValues = GetParamValues(PanasonicRTEXDrive._UnknownData.parameters);
                    break;
            }
            return (_driveParams[driveType] = paramValues);
        }
                            /// <summary>
                            /// Keeps only entries whose type is parameter and wraps each in a new
                            /// ParamValue, so other kinds of device entries are never read or
                            /// offered.
                            /// </summary>
                            private static ParamValue[] GetParamValues(IEnumerable<deviceParameter_t> driveParams)
        {
            return (from dp in driveParams
                    where dp.type == deviceParameterType_t.parameter
                    select new ParamValue(dp)).ToArray();
        }

        #endregion

        public int ModuleId
        {
            get { return PanasonicRTEXPlugIn.ID; }
        }

        /// <summary>
        /// Drives of other kinds are dropped. Every entry's Drive is cleared first so that only
        /// drives from this call count as assigned. Each drive is then matched to the first entry
        /// with its axis index; when that entry has another drive type, a new entry is added and
        /// the old one stays unassigned. Returns true when at least one Panasonic drive remains.
        /// </summary>
        public bool AssignDrivesForProcessing(IEnumerable<IIntelligentDrive> drives)
        {
            _drives = (from d in drives
                       select new
                                  {
                                      drive = d as PanasonicRTEXDrive
                                  }
                           into a
                           where a.drive != null
                           select a.drive).ToArray();
            // na sve axisMetadata postavim da je Drive=null
            foreach (var dm in _driveMetadatas)
            {
                dm.Drive = null;
            }

            // Associate drive metadatas with drives
            PanasonicRTEXDrive.DriveType driveType;
            foreach (var drive in _drives)
            {
                int driveAxisIndex = drive.Axis.Index;

                driveType = drive.Type;

                var driveMetadata = _driveMetadatas.FirstOrDefault(dm=>dm._axisIndex==driveAxisIndex);
                if (driveMetadata == null || driveMetadata._driveType != driveType)
                {
                    // adds drive to listview
                    _driveMetadatas.Add(new DriveMetadata(driveAxisIndex, driveType, drive));
                }
                else
                {
                    driveMetadata.Drive = drive;
                }
            }
            // An empty or non-Panasonic input returns false, and FetchValues later reports that no
            // drive is selected.
            return _drives.Length > 0;
        }

        /// <summary>
        /// Set to true whenever the select-parameters page is left in a way that keeps the
        /// selection.
        /// </summary>
        public bool HasChanges
        {
            get { return _hasChanges; }
            set
            {
                if (_hasChanges != value)
                {
                    _hasChanges = value;
                    NotifyPropertyChanged("HasChanges");
                }
            }
        }

        /// <summary>
        /// Always writes the V2 format, which also removes both V1 sections from the program.
        /// </summary>
        public void ApplyChanges()
        {
            UpdateDriveSectionV2();
        }

        /// <summary>
        /// Builds the page on first access and returns the same page afterward; this also sets the
        /// field the page callbacks rely on.
        /// </summary>
        public WizardPageBase WizardPage
        {
            get
            {
                if (_wizardPage == null)
                {
                    _wizardPage = new PanasonicRTEXModifyStartupProgramWizardPage(_dialog, this);
                }
                return _wizardPage;
            }
        }
        #endregion

        #region V1 Implementation

        #region Read

        /// <summary>
        /// Reads one V1 section in two passes over its lines: first every "naxis=n" line adds an
        /// entry for that axis and type if none exists, then every DRIVE_WRITE line stores its
        /// value, marked selected, either on all entries or on one axis.
        /// </summary>
        private void ParseDriveSectionsV1(PanasonicRTEXDrive.DriveType driveType)
        {
            // driveType cannot be Unknown
            if (driveType == PanasonicRTEXDrive.DriveType.Unknown)
                return;

            // driveSectionName is either "Panasonic A4N Section" or "Panasonic A5N Section"
            string driveSectionName = string.Format(_patternSectionNameV1, (int)driveType);

            // Get the STARTUP section content
            string[] lines;
            // A section that does not exist leaves the list unchanged.
            if ((lines = _startupProgramEditHelper.GetSectionContent(driveSectionName)) == null)
                return;

            // determine # of drives
            var matches = from a in from line in lines
                                    let match = _regex_naxis_value.Match(line)
                                    select new { line, match }
                          where a.match.Success
                          select a.match;

            foreach (var m in matches)
            {
                GroupCollection groups = m.Groups;
                if (groups["ai"].Success)
                {
                    int axisIndex;
                    if (int.TryParse(groups["ai"].Value, out axisIndex))
                    {
                        DriveMetadata prev = _driveMetadatas.FirstOrDefault(dm => dm._axisIndex == axisIndex && dm._driveType == driveType);
                        if (prev == null)
                            _driveMetadatas.Add(new DriveMetadata(axisIndex, driveType));
                    }
                }
            }

            // Second pass runs after all axis lines are known, so a shared AXIS(naxis) write
            // reaches every axis declared anywhere in the section, even below it.
            matches = from a in from line in lines
                                let match = _regex_DRIVE_WRITE.Match(line)
                                select new { line, match }
                      where a.match.Success
                      select a.match;

            foreach (var m in matches)
            {
                GroupCollection groups = m.Groups;
                if (!(groups["adrx"].Success && groups["val"].Success)) continue;
                if (!(groups["an"].Success || groups["ai"].Success)) continue;
                uint valuesAddress;
                // The address is parsed as hexadecimal; a line whose address does not fit a uint
                // is skipped.
                if (!uint.TryParse(groups["adrx"].Value, NumberStyles.HexNumber, CultureInfo.InvariantCulture,
                                   out valuesAddress))
                    continue;

                var value = groups["val"].Value;
                // A shared write goes to every entry in the list, whatever its type, replacing any
                // earlier value at that address.
                if (groups["an"].Success)
                {
                    foreach (DriveMetadata dm in _driveMetadatas)
                    {
                        dm.HasValueForAddress(valuesAddress);
                        dm[valuesAddress] = new ParamMetadata(dm, value, true);
                    }
                }
                else if (groups["ai"].Success)
                {
                    int axisIndex;
                    if (!int.TryParse(groups["ai"].Value, out axisIndex))
                        continue;

                    // A write to an axis with no "naxis=" line still gets an entry of this
                    // section's drive type.
                    DriveMetadata dm = _driveMetadatas.FirstOrDefault(dam => dam._axisIndex == axisIndex && dam._driveType == driveType);
                    if (dm == null)
                    {
                        dm = new DriveMetadata(axisIndex, driveType);
                        _driveMetadatas.Add(dm);
                    }
                    dm.HasValueForAddress(valuesAddress);
                    dm[valuesAddress] = new ParamMetadata(dm, value, true);
                }
            }
        }
        #endregion

        #region Write

        /// <summary>
        /// Writes one V1 section for the given entries, which must all share driveType. Parameters
        /// found identical on every drive go into one subroutine called once per axis; the rest are
        /// written per axis. Only selected parameters produce lines. The section is removed when
        /// nothing is produced, and the V2 section is always removed.
        /// </summary>
        private void UpdateSectionV1(PanasonicRTEXDrive.DriveType driveType, IEnumerable<DriveMetadata> driveMetadatas)
        {
            int driveTypeAsInt = (int)driveType;
            List<string> content = new List<string>();

            IEnumerable<KeyValuePair<int, IEnumerable<KeyValuePair<uint, ParamMetadata>>>> paramsWithNotSameValue = null;

            // With a single drive there is nothing to share, so all its parameters go to the
            // per-axis part.
            if (driveMetadatas.Count() > 1)
            {
                IEnumerable<KeyValuePair<uint, ParamMetadata>> paramsWithSameValue = driveMetadatas.First();
                foreach (var nextDriveMetadata in driveMetadatas.Skip(1))
                {
                    var newSameKvp = nextDriveMetadata;
                    if (paramsWithSameValue.Count() == 0 || newSameKvp.Count() == 0)
                        break;
                    // Narrows the shared set drive by drive; a pair survives only when an equal
                    // pair exists in the next drive, where equality is KeyValuePair's default,
                    // comparing the address and the ParamMetadata reference.
                    paramsWithSameValue = paramsWithSameValue.Join(newSameKvp,
                        di1 => di1,
                        di2 => di2,
                        (di1, di2) => di1);
                }
                if (paramsWithSameValue.Count() > 0)
                {
                    // Emits, for drive type N, a "naxis=x" and "GOSUB panaNnset" pair per axis, a
                    // GOTO past the subroutine, then the subroutine body with its DRIVE_WRITE
                    // lines using AXIS(naxis).
                    content.Add("' Parameters the same on all drives");
                    foreach (var dm in driveMetadatas)
                    {
                        content.Add(string.Format("naxis={0}",dm._axisIndex));
                        content.Add(string.Format("GOSUB pana{0}nset", driveTypeAsInt));
                    }
                    content.Add(string.Format("GOTO pana{0}nsetend", driveTypeAsInt));
                    content.Add(string.Format("pana{0}nset:", driveTypeAsInt));
                    foreach (var kvp in paramsWithSameValue)
                    {
                        var pm = kvp.Value;
                        if (!pm.IsSelected)
                            continue;
                        content.Add(string.Format(
                            "DRIVE_WRITE(${0:x},{1}) AXIS(naxis)"                            
                            , kvp.Key
                            , pm.Value));
                    }
                    content.Add("RETURN"); // end of pana{0}nset
                    content.Add(string.Format("pana{0}nsetend:", driveTypeAsInt));

                    // exclude those same values from drive parameters
                    paramsWithNotSameValue = from d in driveMetadatas
                                             let paramsWithNotSameValue2 = d.Except(paramsWithSameValue)
                                             select new { d , paramsWithNotSameValue2}
                                                 into a
                                                 select new KeyValuePair<int, IEnumerable<KeyValuePair<uint, ParamMetadata>>>
                                                           (a.d._axisIndex, a.paramsWithNotSameValue2);
                }
            }
            // Reached when there is one drive or no shared pair; every drive then keeps all its
            // parameters.
            if (paramsWithNotSameValue == null)
                paramsWithNotSameValue = from d in driveMetadatas
                                         select new KeyValuePair<int, IEnumerable<KeyValuePair<uint, ParamMetadata>>>
                                                    (d._axisIndex, d);



            // Counts drives, not lines, so the header is written even when none of their
            // parameters is selected.
            if (paramsWithNotSameValue.Count() > 0)
            {
                content.Add("' Parameters not the same on all drives");
                foreach (var kvpi in paramsWithNotSameValue)
                {
                    int axisIndex = kvpi.Key;
                    var kvpEnum = kvpi.Value;
                    foreach (var kvp in kvpEnum)
                    {
                        var pm = kvp.Value;
                        if (!pm.IsSelected)
                            continue;
                        // Address is formatted as lowercase hexadecimal, matching what
                        // ParseDriveSectionsV1 reads back: address 26, value -5 on axis 2 gives
                        // "DRIVE_WRITE($1a,-5) AXIS(2)".
                        content.Add(string.Format(
                            "DRIVE_WRITE(${0:x},{1}) AXIS({2})"                            
                            , kvp.Key
                            , pm.Value
                            , axisIndex));
                    }
                }
            }


            string sectionName = string.Format(_patternSectionNameV1, driveTypeAsInt);
            if (content.Count() > 0)
            {
                _startupProgramEditHelper.SetSectionContent(sectionName, content);
            }
            else
            {
                _startupProgramEditHelper.RemoveSection(sectionName);
            }
            _startupProgramEditHelper.RemoveSection(_sectionNameV2);
        }

        /// <summary>
        /// Writes one V1 section per drive type, using only entries with an assigned drive, grouped
        /// by type in descending order of the type value.
        /// </summary>
        private void UpdateDriveSectionsV1()
        {
            // grupiraj dm poredane od drive type "descending" pa dohvaćaj grupu po grupu
            var driveMetadataGroups =
                from dm in
                    (from dm in from dm in _driveMetadatas select new {dm , dm._driveType}
                     where dm.dm.Drive != null
                     orderby dm.dm._driveType descending // poredaj prvo za A5NSECTION pa onda za A4N section, tad se ne ponište parametri
                     select new {dm.dm, dm.dm._driveType})
                group dm.dm by dm.dm._driveType into g
                select g;
            foreach (var g in driveMetadataGroups)
            {
                UpdateSectionV1(g.Key, g);
            }
        }
        #endregion
        #endregion

        #region V2 Implementation

        #region Read
        /// <summary>
        /// Returns false only when the V2 section does not exist, which makes the constructor fall
        /// back to V1. Lines are read in order: each naxis line selects or creates the current
        /// entry, and following parameter lines are stored on it until the next naxis line.
        /// </summary>
        private bool ParseDriveSectionV2()
        {
            string[] driveInfo = _startupProgramEditHelper.GetSectionContent(_sectionNameV2);
            if (driveInfo == null)
                return false;

            DriveMetadata currDrive = null;
            foreach (String line in driveInfo)
            {
                Match m = _regex_naxis_value_V2.Match(line);
                if (m.Success)
                {
                    int axisIndex;
                    if (int.TryParse(m.Groups["ai"].Value, out axisIndex))
                    {
                        // The class suffix written for A4N axes by AddDriveInfoV2 is what marks an
                        // axis as A4N; its number is not used.
                        PanasonicRTEXDrive.DriveType driveType = m.Groups["class"].Success ? PanasonicRTEXDrive.DriveType.A4N : PanasonicRTEXDrive.DriveType.A5N;
                        currDrive = _driveMetadatas.FirstOrDefault(dm => dm._axisIndex == axisIndex && dm._driveType == driveType);
                        if (currDrive == null)
                        {
                            currDrive = new DriveMetadata(axisIndex, driveType);
                            _driveMetadatas.Add(currDrive);
                        }
                    }
                    else
                        currDrive = null;
                    continue;
                }

                // Parameter lines before the first naxis line are skipped.
                if (currDrive == null)
                    continue;

                m = _regex_param_definition_V2.Match(line);
                if (!m.Success)
                    continue;

                GroupCollection groups = m.Groups;
                // class is an optional group
                uint paramClass = 0;
                if (groups["class"].Success)
                    uint.TryParse(groups["class"].Value, out paramClass);
                uint index = uint.Parse(groups["index"].Value);
                // The nr text "true" or a nonzero integer marks the parameter as needing reset;
                // "false", zero or any other text leaves it false.
                bool needsReset = false; // param group may be missing, in this case false
                string nr = groups["nr"].Value;
                if (nr == "true")
                    needsReset = true;
                int nrAsInt;
                if (int.TryParse(nr, out nrAsInt))
                    needsReset = nrAsInt != 0;
                string value = groups["value"].Value;
                // INSERT OR REPLACE
                currDrive[paramClass * 256 + index] = new ParamMetadata(currDrive, value, true, needsReset);
            }
            return true;
        }
        #endregion
        #region Write
        /// <summary>
        /// Replaces both V1 sections with a single V2 section holding a fixed header line, one
        /// block per entry that has an assigned drive and at least one selected parameter, and the
        /// template text from the plug-in's resource.
        /// </summary>
        private void UpdateDriveSectionV2()
        {
            _startupProgramEditHelper.RemoveSection(string.Format(_patternSectionNameV1, (int)PanasonicRTEXDrive.DriveType.A4N));
            _startupProgramEditHelper.RemoveSection(string.Format(_patternSectionNameV1, (int)PanasonicRTEXDrive.DriveType.A5N));

            // All DriveMetadatas with drive != null and which have at least one param
            var driveMetadatas = from dm in
                                         (from dm in from dm in _driveMetadatas select new { dm, dm._axisIndex }
                                          where dm.dm.Drive != null && dm.dm.Any(pmi => pmi.Value.IsSelected)
                                          orderby dm.dm._axisIndex
                                          orderby dm.dm._driveType descending // orderby se primjenjivao dalje od onoga koji dolazi nakon pa na daje prvo A4N onda A5N, što je bitno
                                          select new { dm.dm, dm.dm._driveType })
                                 select dm.dm;

            // With nothing selected on any assigned drive, the V2 section is removed rather than
            // written empty.
            if (!driveMetadatas.Any())
            {
                _startupProgramEditHelper.RemoveSection(_sectionNameV2);
                return;
            }

            StringBuilder section = new StringBuilder();

            section.Append(
                "need_reset=FALSE:vr_var=0:err_chan=5\n" +
                "\n"
            );

            foreach (DriveMetadata dm in driveMetadatas)
            {
                AddDriveInfoV2(section, dm);
            }

            // The template is appended after all drive blocks, so the generated blocks precede its
            // text within the same section.
            using (Stream stream = Application.GetResourceStream(new Uri("pack://application:,,,/ModulePanasonicRTEX.MPV3PlugIn;component/STARTUPProgramTemplateV2.txt")).Stream)
            {
                using (StreamReader reader = new StreamReader(stream))
                {
                    section.Append(reader.ReadToEnd());
                }
                _startupProgramEditHelper.SetSectionContent(_sectionNameV2, section.ToString());
            }
        }

        /// <summary>
        /// Writes one axis block: the naxis line (with ":class=0" for A4N so ParseDriveSectionV2
        /// reads the type back), one line per selected parameter, then the closing lines with the
        /// end_axis label that the per-parameter error checks jump to.
        /// </summary>
        private void AddDriveInfoV2(StringBuilder section, DriveMetadata dm)
        {
            int axisIndex = dm._axisIndex;
            bool isA4NDrive = dm._driveType == PanasonicRTEXDrive.DriveType.A4N;

            section.AppendFormat("' Begin drive on AXIS {0}\nnaxis={0}", axisIndex);
            if (isA4NDrive)
                section.Append(":class=0");
            section.Append(":changed=FALSE:wr_err=FALSE\n'   Begin storing parameters\n");
            foreach (var kvp in dm)
            {
                ParamMetadata pm = kvp.Value;
                if (pm.IsSelected)
                {
                    uint address = kvp.Key;
                    // Splits the address stored by ParseDriveSectionV2: 522 gives class (522 &
                    // 0xff00) >> 8 = 2 and index 522 & 0xff = 10.
                    uint paramClass = (address & 0xff00) >> 8;
                    uint paramIndex = address & 0xff;
                    //class: 0 = servo, 1 = monitor, 2 = setup;
                    //index: 0 ... 255t
                    //nr:    1 = reset needed, 0 = no reset needed
                    //value: one or more digit number
                    section.AppendFormat(isA4NDrive ? "index={1}:nr={2}:value={3}" : "class={0}:index={1}:nr={2}:value={3}",
                        paramClass, paramIndex, pm.NeedsReset, pm.Value);
                    section.AppendFormat(":GOSUB do_param:IF wr_err THEN GOTO end_axis_{0}\n", axisIndex);
                }
            }
            section.AppendFormat("'   End storing parameters\nGOSUB store_to_eprom\nend_axis_{0}:\n' End drive on AXIS {0}\n\n", axisIndex);
        }
        #endregion
        #endregion

        #region State Control

        /// <summary>
        /// Steps of the single wizard page; Before and After mark the moments the wizard may leave
        /// the page backward or forward.
        /// </summary>
        private enum SubStage
        {
            Before,
            FetchingValues,
            SelectParamsA5N,
            SelectParamsA4N,
            // presents a summary of settings to the user and allows them to customize driveParams if desired
            Summary,
            // user has the option to reconfigure the drive data and return to summary or to discard changes and return to summary
            Customize,
            After
        }
        void IUIHelper.ShowUIAndContinue()
        {
        }
        /// <summary>
        /// Returns true when the sub-stage has reached After, meaning the wizard may move past this
        /// page.
        /// </summary>
        public bool OnNextPage()
        {
            ProcessSubState(true);
            return _subStage == SubStage.After;
        }

        /// <summary>
        /// Returns true when the sub-stage is back at Before, meaning the wizard may move to the
        /// previous page.
        /// </summary>
        public bool OnPrevPage()
        {
            ProcessSubState(false);
            return _subStage==SubStage.Before;
        }

        /// <summary>
        /// Each activation runs the forward step from the current sub-stage, which on first entry
        /// starts fetching values or skips straight to parameter selection.
        /// </summary>
        public void OnActivatePage()
        {
            ProcessSubState(true);
        }

        /// <summary>
        /// Set views, titles and desciptions up and begins the UI thread to collect drive parameter information
        /// </summary>
        private void FetchValues()
        {
            //////////////////////////////////////////////////////////////////
            //
            var context = _collectValuesContext;

            // Shows the collect-values context at once, with Next disabled, before any read
            // starts.
            _wizardPage.SetTitle(Properties.Localizable.StrCollectingValues);
            _wizardPage.SetDescription(Properties.Localizable.StrCollectingValuesForAllParameters___);

            _wizardPage.NextButtonText = WizardPageBase.DefaultNextButtonText;
            _wizardPage.EnableMoveToNextPage(false);
            _wizardPage.EnableMoveToPrevPage(true);
            _dialog.EnableCancelButton = true;

            context.ErrorMessage = null;
            context.RemainingTime = TimeSpan.FromTicks(-1); // hide remaining time at first

            ActiveContext = context;

            ////////////////////////////////////////////////////////////
            //
            // Filter drive metadatas to determine what should be displayed

            if (_drives == null || _drives.Length == 0)
            {
                context.ErrorMessage = Properties.Localizable.StrNoPanasonicRTEXIsDriveSelectedForProcessing;
                return;
            }

            // Deferred query: it is evaluated again by Sum, by Count and by the loop in the
            // background operation, each time seeing the current AllParamsFetched flags; drives
            // already fully read are left out.
            var driveMetadata4Processing = from a in from dm in _driveMetadatas
                                                     select new
                                                     {
                                                         dm,
                                                         drive = dm.Drive
                                                     }
                                           where a.drive != null && !a.dm.AllParamsFetched
                                           orderby a.dm._axisIndex
                                           select new
                                                      {
                                                          a.dm ,
                                                          // Parameters won't change for the drive. I'm hoping GetParamValues caches the list.
                                                          Params = GetParamValues(a.drive.Type)
                                                      };

            // number of parameters for all drives
            int allParamsCount = driveMetadata4Processing.Sum(dp => dp.Params.Length);

            if (allParamsCount == 0)
            {
                context.ErrorMessage = Properties.Localizable.StrNoParametersCanBeSelected;
                return;
            }

            //////////////////////////////////////////////////////////
            //
            //  Collect values on the UI thread

            _dialog.Dispatcher.BeginInvoke(DispatcherPriority.ContextIdle, new Action(() =>
                    {
                        bool allValuesFetched = false;
                        // Share of percent per parameter: with 200 parameters each read adds 0.5.
                        double progressDenominator = 100.0 / allParamsCount;
                        try
                        {
                            _isFetching = true;
                            _dialog.EnableCancelButton = false;

                            // During the read the Next button is relabeled to act as cancel, while
                            // Back and the dialog's own cancel are disabled.
                            _wizardPage.NextButtonText = Properties.Localizable.StrCancel;
                            _wizardPage.EnableMoveToNextPage(true);
                            _wizardPage.EnableMoveToPrevPage(false);

                            CancelableOperation.UIHelper = this;

                            CancelableOperation.ExecuteInThread<SimpleCommunicationsContext>(
                                (oc) =>
                                    {
                                            int drivesCount = driveMetadata4Processing.Count();
                                            context.NumberOfDrives = drivesCount;
                                            // Percentage of progress before the remaining time may
                                            // show: 10 divided by the drive count, for example 5
                                            // with two drives.
                                            double progressBarChangedThreshold = 10.0 / drivesCount; // make progress bar appear after 10% work
                                            int paramsDone = 0;

                                            int currentDriveIndex = 0;

                                            int timeStart = Environment.TickCount;
                                        foreach (var d in driveMetadata4Processing)
                                        {
                                            if (oc.Cancel)
                                                break;

                                            DriveMetadata driveMetadata = d.dm;
                                            PanasonicRTEXDrive drive = driveMetadata.Drive;
                                            int axisIndex = drive.Axis.Index;
                                            IController controller = drive.ModuleControl.Module.Controller;
                                            CommandQueue commandQueue = controller.CommandQueue;

                                            context.CurrentDrive = drive;
                                            context.CurrentDriveIndex = ++currentDriveIndex;

                                            // Cleared before reading so an interrupted drive is
                                            // not counted as fetched.
                                            driveMetadata.AllParamsFetched = false;

                                            foreach (var paramValue in d.Params)
                                            {
                                                if (oc.Cancel)
                                                    break;

                                                double progress;
                                                context.Progress = progress = (++paramsDone) * progressDenominator;

                                                    // procijeni vrijemedolazka
                                                    int timeDelta = Environment.TickCount - timeStart;
                                                    // Extrapolates linearly from progress so far: 25
                                                    // percent done after 4000 ms gives 75 / 25 * 4000 =
                                                    // 12000 ms left.
                                                    int time = (int)((100.0 - progress) / progress * timeDelta);

                                                    int remainingTimeMs = AddTimeToHistory(timeDelta, time);
                                                if (
                                                    timeDelta > 1000 // mora proć 1000ms od starta da se vidi progress bar za prvu orijentaciju
                                                    && remainingTimeMs >= 0 // vrijeme je pozitivna vrijednost
                                                    && progress > progressBarChangedThreshold) // batica progress bar tek nakon nekoliko procenta posla da se ubrza prikaz grafičkog sučelja
                                                {
                                                    context.RemainingTime = TimeSpan.FromSeconds((double)remainingTimeMs / 1000);
                                                }

                                                // A successful read refreshes an existing entry's
                                                // Info and Value but keeps its selection; a new
                                                // address gets an unselected entry. A failed read
                                                // ends the whole operation with the error text.
                                                if (paramValue.ReadValue(commandQueue, axisIndex, oc))
                                                {
                                                    UInt32 valuesAddress = paramValue._valueAddress;
                                                    if (driveMetadata.HasValueForAddress(valuesAddress))
                                                    {
                                                        ParamMetadata pm = driveMetadata[valuesAddress];
                                                        pm.Info = paramValue.Info;
                                                        pm.Value = paramValue.Value;
                                                    }
                                                    else
                                                        driveMetadata[valuesAddress] = new ParamMetadata(driveMetadata, paramValue.Value, paramValue.Info);
                                                }
                                                else
                                                {
                                                    throw new ApplicationException(oc.Error.ErrorString);
                                                }

                                            }
                                            // Set only after every parameter of the drive has been
                                            // read without cancellation.
                                            driveMetadata.AllParamsFetched = true;
                                        }
                                    }, new SimpleCommunicationsContext());
                        }
                        catch (CancelableOperationException)
                        {
                            // A cancelled read keeps the values already fetched; drives left
                            // incomplete are read again on the next attempt.
                            context.ErrorMessage = Properties.Localizable.StrCollectingValuesWasCancelled;
                        }
                        catch (Exception ex)
                        {
                            context.ErrorMessage = Properties.Localizable.StrCollectingValuesFailed + ": " + ex.Message;
                            Logger.LogMessage(LogMessageType.Error, ex.Message);
                        }
                        finally
                        {
                            _isFetching = false;
                            // Decides whether Next is enabled; when every assigned drive is fully
                            // read, the wizard advances on its own to parameter selection.
                            allValuesFetched = AllValuesFetched();
                            CancelableOperation.UIHelper = null;
                            _wizardPage.NextButtonText = WizardPageBase.DefaultNextButtonText;
                            _wizardPage.EnableMoveToPrevPage(true);
                            _wizardPage.EnableMoveToNextPage(allValuesFetched);
                            _dialog.EnableCancelButton = true;
                            context.RemainingTime = TimeSpan.FromTicks(-1);
                            if (allValuesFetched)
                            {
                                ProcessSubState(true);
                            }

                        }
                        
                    }));
        }

        /// <summary>
        /// Recent pairs of elapsed milliseconds and the remaining time estimated at that moment.
        /// </summary>
        private Queue<Tuple<int, int>> _timeHistory = new Queue<Tuple<int, int>>();

        /// <summary>
        /// Smooths the remaining-time estimate. Until 16 samples exist it returns -1, which hides
        /// the value. Afterward it keeps the last 16 and averages each sample's predicted finish
        /// (elapsed plus estimate) minus the current elapsed time: a sample taken at 2000 ms
        /// estimating 8000 ms contributes 7000 at 3000 ms.
        /// </summary>
        private int AddTimeToHistory(int timeDelta, int time)
        {
            _timeHistory.Enqueue(Tuple.Create(timeDelta, time));
            if (_timeHistory.Count>=_timeSamplesCount)
            {
                // Dequeue until queue contains _timeSamplesCount elements
                while (_timeHistory.Count > _timeSamplesCount)
                    _timeHistory.Dequeue();
            }
            else
            {
                return -1;
            }
            return _timeHistory.Sum(tdt => tdt.Item2 + tdt.Item1 - timeDelta) / _timeHistory.Count;
        }

        /// <summary>
        /// Returns true if all drives have themselves marked as AllParamsFetched==true or Drive == null
        /// </summary>
        /// <returns></returns>
        public bool AllValuesFetched()
        {
            // Unassigned entries count as fetched, so an empty list or a list with no assigned
            // drive also returns true.
            return _driveMetadatas.All(dm => dm.Drive == null || dm.AllParamsFetched);
        }

        /// <summary>
        /// Moves the single page one step forward or back. Leaving the select-parameters page first
        /// stores the selection and marks changes, except when backing out of Customize, which
        /// discards it. Steps with no drives of the needed type call this method again, so empty
        /// pages are passed over in either direction.
        /// </summary>
        private void ProcessSubState(bool forward)
        {
            // when leaving select parameters page, update selection
            if (ActiveContext == _selectParamsContext)
            {
                if (forward || _subStage != SubStage.Customize) // when going backward from Customize stage, don't filter
                {
                    _selectParamsContext.UpdateDriveMetadatas();
                    HasChanges = true;
                }
            }
            switch (_subStage)
            {
                case SubStage.Before: // only forward
                    // Moves to FetchingValues; when all values are already known, the recursive
                    // call goes straight on to the A5N selection.
                    _subStage++;
                        
                    if (AllValuesFetched())
                    {
                        ProcessSubState(true);
                        break;
                    }
                        
                    FetchValues();
                    break;
                case SubStage.FetchingValues: 
                    if (forward)
                    {
                        if (_isFetching)
                        {
                            CancelableOperation.DisplayMessageIfAnyOperationsInProgress(_dialog);
                            break;
                        }
                        // SetupSelectParamsControlForDriveType sets the sub-stage even when no
                        // drive of the type exists, so the recursive call continues from
                        // SelectParamsA5N toward A4N and then the summary.
                        if (!SetupSelectParamsControlForDriveType(PanasonicRTEXDrive.DriveType.A5N))
                        {
                            ProcessSubState(true);
                        }
                    }
                    else
                        _subStage = SubStage.Before;
                    break;
                case SubStage.SelectParamsA5N:
                    if (forward)
                    {
                        if (!SetupSelectParamsControlForDriveType(PanasonicRTEXDrive.DriveType.A4N))
                        {
                            ProcessSubState(true);
                        }
                    }
                    else
                        _subStage = SubStage.Before;
                    break;
                case SubStage.SelectParamsA4N:
                    if (forward)
                    {
                        SetSumaryControl();
                    }
                    else if (!SetupSelectParamsControlForDriveType(PanasonicRTEXDrive.DriveType.A5N))
                    {
                        ProcessSubState(false);
                    }
                    break;
                case SubStage.Summary:
                    if (forward)
                    {
                        _subStage = SubStage.After;
                    }
                    else if (!SetupSelectParamsControlForDriveType(PanasonicRTEXDrive.DriveType.A4N))
                    {
                        ProcessSubState(false);
                    }
                    break;
                // Leaving Customize in either direction returns to the summary.
                case SubStage.Customize:
                    SetSumaryControl();
                    break;
                // Going back from the next wizard page reopens the summary.
                case SubStage.After:
                    SetSumaryControl();
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Sets the sub-stage to Summary before switching context, so the next step is taken from
        /// the summary.
        /// </summary>
        private void SetSumaryControl()
        {
            _subStage = SubStage.Summary;
            ActiveContext = _summaryContext;
            _summaryContext.Initialize();

            _wizardPage.SetTitle(Properties.Localizable.StrParameterSelectionSummary);
            _wizardPage.SetDescription(Properties.Localizable.StrSummaryOfSelectedParametersToStore___);
        }

        /// <summary>
        /// Sets the sub-stage for the type before checking for drives, which the callers in
        /// ProcessSubState rely on when they recurse. Returns false, without changing the page,
        /// when no assigned drive of that type exists.
        /// </summary>
        private bool SetupSelectParamsControlForDriveType(PanasonicRTEXDrive.DriveType driveType)
        {
            _subStage = driveType == PanasonicRTEXDrive.DriveType.A5N ? SubStage.SelectParamsA5N : SubStage.SelectParamsA4N;
            DriveMetadata[] driveMetadatas = (from dm in _driveMetadatas
                                              where dm.Drive != null && dm._driveType == driveType
                                              select dm).ToArray();
            if (driveMetadatas.Length > 0)
            {
                SetupSelectParamsPage(driveMetadatas);
                return true;
            }
            return false;
        }

        /// <summary>
        /// Requires at least one entry with an assigned drive. A single entry gets titles naming
        /// its axis; several entries share one page titled for the whole drive type.
        /// </summary>
        private void SetupSelectParamsPage(params DriveMetadata[] driveMetadatas)
        {
            ActiveContext = _selectParamsContext;

            bool isCustom = driveMetadatas.Length == 1;
            var driveType = driveMetadatas[0]._driveType;

            if (isCustom)
            {
                var axisIndex = driveMetadatas[0].Drive.Axis.Index;
                _wizardPage.SetTitle(string.Format(Properties.Localizable.StrSelectParameters_0_Axis_1_, driveType, axisIndex));
                _wizardPage.SetDescription(string.Format(Properties.Localizable.StrSelectTheParametersToStoreForThe_0_DriveOnAxis_1____, driveType, axisIndex));
            }
            else
            {
                _wizardPage.SetTitle(string.Format(Properties.Localizable.StrSelectParametersAll_0_, driveType));
                _wizardPage.SetDescription(string.Format(Properties.Localizable.StrSelectTheParametersToStoreForAll_0___, driveType));
            }

            _selectParamsContext.Initialize(driveMetadatas);
        }
        #endregion

        #region Summary Actions

        /// <summary>
        /// Called from the summary to edit one drive; the Customize sub-stage makes the next step
        /// in either direction return to the summary, and going back discards the edits. The entry
        /// must have an assigned drive.
        /// </summary>
        internal void CustomizeDrive(DriveMetadata driveMetadata)
        {
            _subStage = SubStage.Customize;

            SetupSelectParamsPage(driveMetadata);
        }
        #endregion
    }
}

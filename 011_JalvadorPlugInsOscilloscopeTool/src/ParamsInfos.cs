/*
 * Builds the list of signals a controller's oscilloscope can capture, and a display tree over that
 * list. The constructor reads firmware features and the controller's token table, puts one
 * ParamInfoBase object per signal into a flat list, then groups that list by Type into
 * TreeParamItem nodes; the axis group is split further by the axis parameter layout groups. Leaf
 * children of the root also act as a recently used list with ages, which is trimmed and saved to
 * and loaded from XML. Each ParamInfoBase subclass turns a typed index into SCOPE command text and
 * caches the last result; the digital input entry also reduces packed input words to 0/1 samples.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using System.Xml.Linq;
using Jalvador.CommunicationsLibrary;
using Jalvador.SharedLibrary;
using Jalvador.SharedLibrary.XSD;
using TokenSystemVariable_t = Jalvador.CommunicationsLibrary.TOKENTABLE.TokenSystemVariable_t;
using TokenModifier_t = Jalvador.CommunicationsLibrary.TOKENTABLE.TokenModifier_t;

namespace Jalvador.PlugIns.OscilloscopeTool
{
   /// <summary>
   ///    Prepares lists of :
   ///      - digital inputs.
   ///      - digital outputs.
   ///      - analog inputs.
   ///      - analog outputs.
   ///      - tables.
   ///      - true tokens.
   ///      - system variables, including with modifier such as "SLOT", "AXIS", "PROC" and "PORT".
   /// </summary>
   public class ParamsInfos : IDisposable
   {
      /// <summary>
      /// Names of the fixed channel entries; for analogue channels the name is also the prefix of
      /// the generated command text, such as "AIN2".
      /// </summary>
      internal const string _pnIN         = "IN";
      internal const string _pnOUT        = "OUT";
      internal const string _pnAIN        = "AIN";
      internal const string _pnAINBI      = "AINBI";
      internal const string _pnAOUT       = "AOUT";
      internal const string _pnTABLE      = "TABLE";
      
      /// <summary>
      /// Matches names already covered by the fixed entries (AIN0–3, AINBI0–3, AOUT0–3, INPUTS0/1)
      /// so that those system variables are not listed twice. The pattern has no anchors, so a name
      /// that only contains one of these, like "XAIN2", also matches.
      /// </summary>
      private static readonly Regex _regexKnownParam = new Regex("((AIN|AINBI|AOUT)[0-3]|INPUTS[01])", RegexOptions.Compiled | RegexOptions.CultureInvariant);

      /// <summary>
      ///    All parameters in flat structure.
      /// </summary>
      public IEnumerable<ParamInfoBase> FlatList { get { return _flatList; } }

      /// <summary>
      ///    Parameters for TreeView.
      /// </summary>
      public TreeParamItem Root { get { return _root; } }


      /// <summary>
      /// Display tree node. A node whose _children is still null is a leaf; at the root, leaves are
      /// the recently used entries and nodes with children are the groups.
      /// </summary>
      public class TreeParamItem
      {
         public string Name { get; private set; }

         private ObservableCollectionEx<ParamsInfos.TreeParamItem> _children;
         public IEnumerable<ParamsInfos.TreeParamItem> Children { get { return _children; } }

         private const string _keyRecentParamNames  = "RecentParamNames";
         private const string _keyParam             = "Param";
         private const string _keyName              = "Name";
         private const string _keyAge               = "Age";

         /// <summary>
         /// Changing the limit trims the recent leaves at once, so lowering it drops the oldest
         /// entries straight away.
         /// </summary>
         public int MaxRecent { get { return _maxRecent; } set { if (_maxRecent != value) { _maxRecent = value; RemoveLeastRecent(); } } }
         private int _maxRecent = 4;
         /// <summary>
         /// Lower age means more recently used; 0 is the age given to a freshly used entry, and
         /// trimming keeps the lowest ages.
         /// </summary>
         private int _recentAge;

         public TreeParamItem(string name)
         {
            // Capitalizes each word for display; the root's null name stays null.
            Name = UppercaseWords(name);
         }

         /// <summary>
         ///    Adds child node with given childName.
         /// </summary>
         public ParamsInfos.TreeParamItem Add(string childName)
         {
            // Children are created on first add, so a node stays a leaf until something is added
            // under it.
            if (_children == null)
            {
               _children = new ObservableCollectionEx<ParamsInfos.TreeParamItem>();
            }

            var newNode = new ParamsInfos.TreeParamItem(childName);
            _children.Add(newNode);
            return newNode;
         }

         /// <summary>
         ///    Adds childname collection to current children nodes.
         /// </summary>
         public void AddRange(IEnumerable<string> childrenNames)
         {
            foreach (string childName in childrenNames)
            {
               Add(childName);
            }
         }

         /// <summary>
         ///    Adds 'name' to list of most recently used parameters.
         /// </summary>
         public void AddToRecent(string name, int age)
         {
            // With MaxRecent at 0 nothing is added, but the trim below still runs.
            if (MaxRecent > 0)
            {
               if (_children != null)
               {
                  bool notAdded = true;
                  // Group nodes are skipped; leaves are kept in case-insensitive name order by
                  // inserting before the first leaf that sorts after the new name. For example,
                  // with leaves "Apos" and "Mpos", adding "Dpos" raises both their ages by one and
                  // inserts before "Mpos". Leaves after the insertion point keep their ages.
                  for (int i = 0; i < _children.Count; i++)
                  {
                     var child = _children[i];
                     if (child._children == null)
                     {
                        child._recentAge++;
                        var compare = string.Compare(child.Name, name, StringComparison.InvariantCultureIgnoreCase);
                        // A name already present only gets its age reset, so no duplicate leaf is
                        // created.
                        if (compare == 0)
                        {
                           child._recentAge = age;
                           notAdded = false;
                           break;
                        }
                        if (compare > 0)
                        {
                           if (notAdded)
                           {
                              _children.Insert(i, new ParamsInfos.TreeParamItem(name) { _recentAge = age });
                              notAdded = false;
                              break;
                           }
                        }
                     }
                  }
                  // No leaf sorts after the name, so it goes at the end.
                  if (notAdded)
                  {
                     Add(name)._recentAge = age;
                  }
               }
               else
               {
                  Add(name)._recentAge = age;
               }
            }
            // Trims after every add so the leaf count never stays above MaxRecent.
            RemoveLeastRecent();
         }

         private void RemoveLeastRecent()
         {
            // Ascending age puts the newest first, so Skip(MaxRecent) selects the oldest. For
            // example, with MaxRecent 4 and ages 0, 1, 2, 3 and 5, only the age-5 leaf is removed.
            // The stable sort keeps earlier list entries on equal ages.
            var ordered = _children.Where(child => child._children == null).OrderBy(child => child._recentAge);
            var count = ordered.Count();
            if (count > MaxRecent)
            {
               // ToArray fixes the set before removing, because the query reads _children lazily
               // and changing the collection during enumeration would throw.
               var toRemove = ordered.Skip(MaxRecent).ToArray();
               foreach (var node in toRemove)
               {
                  _children.Remove(node);
               }
            }
         }

         /// <summary>
         /// Upper-cases the first character of each whitespace-separated word, so "axis position"
         /// becomes "Axis Position"; other characters stay as they are. The string is copied only
         /// when a character actually changes; otherwise the input instance is returned.
         /// </summary>
         private static string UppercaseWords(string input)
         {
            if (string.IsNullOrEmpty(input))
            {
               return input;
            }

            char[] buffer = null;
            bool first = true;
            for (int i = 0; i < input.Length; i++)
            {
               char current = input[i];
               if (char.IsWhiteSpace(current))
               {
                  first = true;
               }
               else
               if (first)
               {
                  first = false;
                  if (char.IsLower(current))
                  {
                     if (buffer == null)
                     {
                        buffer = input.ToCharArray();
                     }
                     buffer[i] = char.ToUpper(current);
                  }
               }
            }

            if (buffer == null)
            {
               return input;
            }

            return new string(buffer);
         }

         /// <summary>
         /// Writes the leaf children as RecentParamNames/Param elements with Name and Age
         /// attributes. Group nodes are not written, and the wrapper element is left out when there
         /// are no leaves.
         /// </summary>
         public void OnToXML(XElement xeContent)
         {
            if (_children == null)
            {
               return;
            }

            var xeRecentParams = _children.Where(child => child._children == null).Select(child => new XElement(_keyParam,
                                                                                                                 new XAttribute(_keyName, child.Name),
                                                                                                                 new XAttribute(_keyAge, child._recentAge)));
            if (xeRecentParams.Count() > 0)
            {
               xeContent.Add(new XElement(_keyRecentParamNames, xeRecentParams));
            }
         }

         /// <summary>
         /// Replaces the current recent leaves with the saved ones. Each saved entry goes through
         /// AddToRecent, so the entries are sorted, duplicates are merged, the list is trimmed to
         /// MaxRecent, and leaves passed during insertion have their ages raised.
         /// </summary>
         public void OnFromXML(XElement xeContent)
         {
            if (_children == null)
            {
               return;
            }

            // remove previous list of recent parameters
            var toRemove = _children.Where(child => child._children == null).ToArray();
            foreach (var node in toRemove)
            {
               _children.Remove(node);
            }

            var xeRecentParams = xeContent.Element(_keyRecentParamNames);
            if (xeRecentParams != null)
            {
               var xeParams = xeRecentParams.Elements(_keyParam);
               if (xeParams != null && xeParams.Count() > 0)
               {
                  foreach (var xe in xeParams)
                  {
                     string nn = xe.GetAttributeValueOrDefault(_keyName, (string)null);
                     int age = xe.GetAttributeValueOrDefault(_keyAge, -1);
                     // Entries with no name, or with a missing or negative age (read as -1), are
                     // skipped.
                     if (!string.IsNullOrEmpty(nn) && (age >= 0))
                     {
                        AddToRecent(nn, age);
                     }
                  }
               }
            }
         }
      }

      /// <summary>
      /// The root has a null name; its group nodes come from the constructor and its leaves from
      /// the recent list.
      /// </summary>
      private TreeParamItem _root = new TreeParamItem(null);

      /// <summary>
      /// _cir must exist first because every entry takes its index ranges from it. The tree is
      /// built only after the flat list is complete.
      /// </summary>
      public ParamsInfos(IController controller)
      {
         _cir = new ContextIndexRanges(controller);

         Add(new ParamInfoDigitalInput(_cir._IN_Indices));

         // Digital outputs are listed only when the firmware supports reading them through
         // READ_OP.
         if (FeaturesHelper.IsFeatureSupported("ScopeCanUseREAD_OP", controller.FirmwareVersion))
         {
            Add(new ParamInfoDigitalOutput(_cir._OUT_Indices));
         }

         bool canUseAIN = FeaturesHelper.IsFeatureSupported("ScopeCanUseAIN", controller.FirmwareVersion);

         // AIN and AINBI share the same analogue input index range and the same higher-index flag.
         Add(new ParamInfoAnalogueInputChannel(_pnAIN, canUseAIN, _cir._AIN_Indices));
         Add(new ParamInfoAnalogueInputChannel(_pnAINBI, canUseAIN, _cir._AIN_Indices));

         bool canUseAOUT = FeaturesHelper.IsFeatureSupported("ScopeCanUseAOUT", controller.FirmwareVersion);
         Add(new ParamInfoAnalogueOutputChannel(canUseAOUT, _cir._AOUT_Indices));

         Add(new ParamInfoTABLE(_cir._TABLE_Indices));

         var tt = controller.TokenTable;
         var modifierTokens = tt.FilterTokens<TokenModifier_t>();
         // Takes scope-capable system variables, leaving out those already represented by the
         // fixed channel entries.
         var systemVariableTokens = tt.FilterTokens<TokenSystemVariable_t>(sv => sv._isScopeVariable && !IsKnownParam(sv._name));
         if (FeaturesHelper.IsFeatureSupported("ScopableTokenTableFlag", controller.FirmwareVersion) && systemVariableTokens.Count() > 0)
         {
            // multiple modifiers can be applied simultaneously on a single SystemVariable
            foreach (var token in systemVariableTokens)
            {
               var tokenModifierSet = token._modifierSet;
               // A variable with no modifier bits is a plain, unindexed entry.
               if (tokenModifierSet == 0)
               {
                  Add(new ParamInfoSystemVariable(token._name));
               }
               else
               {
                  // One entry is added for each modifier bit the variable carries. A variable with
                  // both the AXIS and SLOT bits yields two entries with the same name, one under
                  // the axis type and one under the slot type. A modifier with an unhandled name
                  // is logged and skipped.
                  foreach (var modifierToken in modifierTokens)
                  {
                     if ((tokenModifierSet & modifierToken._modifierSet) != 0)
                     {
                        switch (modifierToken._name)
                        {
                           case "AXIS": Add(new ParamInfoSystemVariableWithModifier(token._name, Properties.Localizable.StrAxis, modifierToken._name, _cir._AxisIndices)); break;
                           case "SLOT": Add(new ParamInfoSystemVariableWithModifier(token._name, Properties.Localizable.StrSlot, modifierToken._name, _cir._SlotIndices)); break;
                           case "PROC": Add(new ParamInfoSystemVariableWithModifier(token._name, Properties.Localizable.StrProcess, modifierToken._name, _cir._ProcIndices)); break;
                           case "PORT": Add(new ParamInfoSystemVariableWithModifier(token._name, Properties.Localizable.StrPort, modifierToken._name, _cir._PortIndices)); break;
                           default: Logger.LogMessage(LogMessageType.Error, string.Format(Properties.Localizable.StrSystemVariable_0_SkippedForUnknownModifier_1_, token._name, modifierToken._modifierSet)); break;
                        }
                     }
                  }
               }
            }
         }
         else
         {
            // only AXIS is available
            uint modifierAxis = tt.GetModifierMask("AXIS");
            // This path lists only variables whose modifier set equals the AXIS mask exactly; it
            // does not apply the scope flag or the known-name filter used above.
            foreach (var token in tt.FilterTokens<TokenSystemVariable_t>(sv => sv._modifierSet == modifierAxis))
            {
               Add(new ParamInfoSystemVariableWithModifier(token._name, Properties.Localizable.StrAxis, "AXIS", _cir._AxisIndices));
            }
         }

         // One tree group per Type, ordered by the type text.
         foreach (var g in _flatList.GroupBy(pi => pi.Type).OrderBy(pig_ => pig_.Key))
         {
            // The axis group gets an All node holding every axis parameter, then one node per
            // visible layout group, then Other.
            if (g.Key == Properties.Localizable.StrAxis)
            {
               var axis = _root.Add(g.Key);
               var all  = axis.Add(Properties.Localizable.StrAll);
               all.AddRange(CreateSubNodes(g));
               var axisGroups = AxisParametersLayout.Instance.Groups;

               foreach (var grp in axisGroups.OrderBy(gr => gr.Name))
               {
                  if (grp.Params != null && grp.Params.Length > 0 && grp.IsVisible)
                  {
                     // The join keeps only the layout names that exist among this controller's
                     // axis parameters, sorted by name. A group with none of them gets no node.
                     var axisparams = grp.Params.Select(pg => new { param = pg, name = pg.Name }).Join(g, b => b.name, pi => pi.Name, (b, pi) => new { b = b, pi = pi }).OrderBy(b => b.b.name).Select(b => b.b.name);
                     if (axisparams.Count() > 0)
                     {
                        var node = axis.Add(grp.Name);
                        node.AddRange(axisparams);
                     }
                  }
               }
               // A parameter counts as Other only if no layout group lists it, including hidden
               // groups. A group with null Params lists nothing, as in the loop above.
               var others = g.Select(pi => new { pi = pi, name = pi.Name }).Where(b => axisGroups.All(grp => grp.Params == null || grp.Params.All(param => param.Name != b.name))).OrderBy(b => b.name).Select(b => b.name);
               // Other is added only when at least one axis parameter is listed by no layout
               // group.
               if (others.Any())
               {
                  var node = axis.Add(Properties.Localizable.StrOther);
                  node.AddRange(others);
               }
            }
            else
            {
               var node = _root.Add(g.Key);
               node.AddRange(CreateSubNodes(g));
            }
         }
      }

      /// <summary>
      /// Returns the entry names sorted; entries with the same name stay as separate names.
      /// </summary>
      private static IEnumerable<string> CreateSubNodes(IEnumerable<ParamInfoBase> pig)
      {
         return pig.Select(pi => new { pi = pi, name = pi.Name }).OrderBy(b => b.name).Select(b => b.name);
      }

      private void Add(ParamInfoBase paramInfo)
      {
         _flatList.Add(paramInfo);
      }

      /// <summary>
      /// Null or empty names never count as known.
      /// </summary>
      private static bool IsKnownParam(string name)
      {
         return !string.IsNullOrEmpty(name) && _regexKnownParam.IsMatch(name);
      }

      public void AddToRecent(string name)
      {
         // Age 0 marks the name as the most recently used.
         _root.AddToRecent(name, 0);
      }

      public void OnToXML(XElement xeContent)
      {
         _root.OnToXML(xeContent);
      }
      public void OnFromXML(XElement xeContent)
      {
         _root.OnFromXML(xeContent);
      }

      public void Dispose()
      {
         // The index ranges are owned here and released with this object.
         _cir.Dispose();
      }
      public ContextIndexRanges CIR { get { return _cir; } }
      private ContextIndexRanges _cir;

      private List<ParamInfoBase> _flatList = new List<ParamInfoBase>();
   }

   /// <summary>
   ///    Stores scope parameter name and how to format it.
   /// </summary>
   public abstract class ParamInfoBase
   {
      /// <summary>
      ///    Display name, i.e. "IN", "OUT", "AIN", "AOUT", etc .
      /// </summary>
      public string Name { get; private set; }

      /// <summary>
      ///    Parameter type, used by TreeView grouping.
      /// </summary>
      public string Type { get; private set; }

      /// <summary>
      ///    Collection of TOKEN_MODIFIER, i.e. SLOT_VALID, AXIS_VALID, PROC_VALID, PORT_VALID.
      /// </summary>
      public IEnumerable<IValueAndName> Indices { get; private set; }

      /// <summary>
      /// The cache holds only the last index and its command text. Starting at -1 with a null
      /// command forces formatting on the first call.
      /// </summary>
      private int cachedIndex = -1;
      private string cachedCommand;

      public ParamInfoBase(string name, string type, IEnumerable<IValueAndName> indices)
      {
         Name = name;
         Type = type;
         Indices = indices;
      }

      /// <summary>
      ///    Returns a string for SCOPE command with given <paramref name="index"/> typed in text box.
      ///    Caches the string for last usage.
      /// </summary>
      public virtual string FormatForSCOPE(int? index)
      {
         if (!index.HasValue)
         {
            // The index is required; a missing value throws instead of formatting.
            throw new ArgumentNullException(nameof(index));
         }

         var iVal = index.Value;
         // The text is rebuilt when the index changes or the cached text is empty, so repeated
         // calls with the same index reuse one string.
         if ((iVal != cachedIndex) || string.IsNullOrEmpty(cachedCommand))
         {
            cachedCommand = FormatForSCOPECore(iVal);
            cachedIndex = iVal;
         }
         return cachedCommand;
      }

      protected abstract string FormatForSCOPECore(int index);

      /// <summary>
      /// By default samples are left as read; subclasses can rewrite them in place.
      /// </summary>
      public virtual void ProcessValues(double?[] data, int? index) { }
   }

   public class ParamInfoAnalogueInputChannel : ParamInfoBase
   {
      private readonly bool _canUseHigherIndices;

      public ParamInfoAnalogueInputChannel(string name, bool canUseHigherIndices, IEnumerable<IValueAndName> indices)
      : base(name, Properties.Localizable.StrChannel, indices)
      {
         _canUseHigherIndices = canUseHigherIndices;
      }
      protected override string FormatForSCOPECore(int index)
      {
         // Indices 0–3, or any index when higher indices are not supported, give the name plus the
         // digit, such as "AINBI2" or "AIN7". Otherwise the function form is used; it is always
         // "AIN(5)", even for the AINBI entry.
         if (!_canUseHigherIndices || (index < 4))
         {
            return Name + index.ToString();
         }
         else
         {
            return string.Format("AIN({0})", index);
         }
      }
   }

   public class ParamInfoAnalogueOutputChannel : ParamInfoBase
   {
      private readonly bool _canUseHigherIndices;

      public ParamInfoAnalogueOutputChannel(bool canUseHigherIndices, IEnumerable<IValueAndName> indices) : base(ParamsInfos._pnAOUT, Properties.Localizable.StrChannel, indices)
      {
         _canUseHigherIndices = canUseHigherIndices;
      }
      protected override string FormatForSCOPECore(int index)
      {
         // Index 2 gives "AOUT2"; index 6 gives "AOUT(6)" when higher indices are supported, and
         // "AOUT6" when they are not.
         if (!_canUseHigherIndices || (index < 4))
         {
            return Name + index.ToString();
         }
         else
         {
            return string.Format("AOUT({0})", index);
         }
      }
   }

   public class ParamInfoDigitalOutput : ParamInfoBase
   {
      public ParamInfoDigitalOutput(IEnumerable<IValueAndName> indices)
      : base("OUT", Properties.Localizable.StrChannel, indices)
      {
      }
      protected override string FormatForSCOPECore(int index)
      {
         // Index 3 gives "READ_OP(3)".
         return string.Format("READ_OP({0})", index);
      }
   }
   public class ParamInfoDigitalInput : ParamInfoBase
   {
      public ParamInfoDigitalInput(IEnumerable<IValueAndName> indices)
      : base("IN", Properties.Localizable.StrChannel, indices)
      {
      }
      protected override string FormatForSCOPECore(int index)
      {
         // Inputs below 32 are read as packed 16-bit banks: 0–15 from INPUTS0 and 16–31 from
         // INPUTS1. Higher inputs use "IN(n)" with the index itself.
         if (index < 32)
         {
            if (index < 16)
            {
               return "INPUTS0";
            }
            else
            {
               return "INPUTS1";
            }
         }
         return string.Format("IN({0})", index);
      }
      /// <summary>
      /// For inputs below 32, each captured bank word is reduced to the chosen input's bit as 1.0
      /// or 0.0. Null samples and inputs 32 and above are left unchanged.
      /// </summary>
      public override void ProcessValues(double?[] data, int? index)
      {
         if (index.HasValue)
         {
            var x = index;
            if (index < 32 && x.HasValue)
            {
               // The bit position is the index within its bank. For example, index 18 gives bit 2
               // and mask 4, so a sample of 6 becomes 1.0 and a sample of 8 becomes 0.0. Samples
               // are truncated to int before the test.
               int mask = 1 << (index.Value & 0x0F);
               for (int i = 0; i < data.Length; i++)
               {
                  if (data[i].HasValue)
                  {
                     int v = (int)data[i].Value;
                     data[i] = (v & mask) == mask ? 1.0 : 0.0;
                  }
               }
            }
         }
      }
   }

   public class ParamInfoTABLE : ParamInfoBase
   {
      public ParamInfoTABLE(IEnumerable<IValueAndName> indices)
      : base("TABLE", Properties.Localizable.StrBlock, indices)
      {
      }
      protected override string FormatForSCOPECore(int index)
      {
         // Index 10 gives "TABLE[10]".
         return string.Format("TABLE[{0}]", index);
      }
   }

}

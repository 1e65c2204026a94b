/*
 * Keeps a fixed pool of parameter-block slots defined on a controller and hands out blocks that
 * fetch and set groups of parameter values. Initialise reads the slot and per-block item limits
 * through PRMBLK commands, sizes the slot array and reads the multi-axis fetch feature flag. Reset
 * releases every held block, deletes all blocks on the controller and clears that state.
 * AllocateBlock puts a ParamBlock into the first empty slot, or falls back to an unslotted
 * LegacyBlock that builds plain query and assignment strings. Released ParamBlocks raise
 * BlockReset, which OnBlockReset uses to empty their slot. Both block kinds share ParamBlockBase,
 * which keeps names, per-axis ParamInfo arrays and event lists.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Jalvador.SharedLibrary;
using Jalvador.CommunicationsLibrary;
using Jalvador.MotionPerfect.LocalResources;
using Jalvador.SharedLibrary.XSD;

namespace Jalvador.MotionPerfect
{

    // -------- ParamBlockHandler --------
    public class ParamBlockHandler : NotifyPropertyChangedBase, IParamBlockHandler
    {
        // The actual device on which blocks are defined
        public CommandQueue _commandQueue;

        /// <summary>
        /// Number of block slots reported by the controller during Initialise; Reset sets it back
        /// to 0.
        /// </summary>
        public int MaxBlocks { get; private set; }
        /// <summary>
        /// Most items one block may hold; every block created afterwards copies it as its own
        /// limit.
        /// </summary>
        public int MaxParams { get; private set; }
        #region Implementation
        // The actual blocks. A block could be null if empty
        private bool _supportsMultiAxesFetch = false;
        /// <summary>
        /// One entry per controller block number; a null entry is a free slot, and a null array
        /// means the handler is not initialised.
        /// </summary>
        private IParamBlock[] _blocks = null;
        #endregion

        /// <summary>
        /// Counts empty slots; for example, with MaxBlocks 4 and two allocated blocks it returns 2.
        /// It returns 0 when not initialised.
        /// </summary>
        public int FreeBlocks 
        { 
            get 
            { 
                return _blocks != null ? _blocks.Count(block => block == null) : 0; 
            }
        }
        /// <summary>
        /// AllocateBlock throws while this is true, so Initialise must succeed before any block can
        /// be handed out.
        /// </summary>
        public bool NotInitialised { get { return _blocks == null; } }
        /// <summary>
        /// Guards the slot array and the limits across Initialise, Reset and AllocateBlock.
        /// </summary>
        private readonly object _instanceLock = new object();

        /// <summary>
        /// Rebuilds the handler for a controller, first releasing anything from an earlier
        /// initialisation. When a query fails, the slot array stays null and the handler reports
        /// NotInitialised.
        /// </summary>
        internal void Initialise(Controller controller, ICommunicationsContext context)
        {
            if (controller == null)
                throw new ArgumentNullException("controller");
            if (context == null)
                throw new ArgumentNullException("context");

            // Reset takes this same lock again on the same thread, which the reentrant monitor
            // allows.
            lock (_instanceLock)
            {
                // Releases blocks from any earlier initialisation before the new limits are read.
                Reset(context);

                try
                {
                    // Stored before the queries because PRMBLK uses it and each new ParamBlock
                    // copies it.
                    _commandQueue = controller.CommandQueue;
                    // Test whether the firmware supports this
                    int maxBlocks;
                    // A failed query here is how a missing block feature shows up; the catch below
                    // then leaves the handler uninitialised.
                    if (!PRMBLK.ExecuteGetMaxDataBlocks(_commandQueue, out maxBlocks, context))
                        throw new ApplicationException(StringTable.ErrBlockGetMaxNum);

                    int maxParams;
                    if (!PRMBLK.ExecuteGetMaxItemsPerBlock(_commandQueue, out maxParams, context))
                        throw new ApplicationException(StringTable.ErrBlockGetMaxParams);

                    // The limits are only published after both queries succeed.
                    MaxBlocks = maxBlocks;
                    MaxParams = maxParams;
                    // All slots start as null, so FreeBlocks equals MaxBlocks right after
                    // initialisation.
                    _blocks = new IParamBlock[MaxBlocks];

                    // Copied into each ParamBlock at construction, so changing it later does not
                    // affect blocks that already exist.
                    _supportsMultiAxesFetch = FeaturesHelper.IsFeatureSupported("Prmblk_MultiAxisFetch", controller.FirmwareVersion);
                }
                catch (Exception)
                {
                    // Any exception, including the ApplicationExceptions thrown above, is
                    // swallowed; callers detect failure through NotInitialised.
                    _blocks = null;
                }
            }
        }
        /// <summary>
        /// Returns the handler to the uninitialised state. It only talks to the controller if
        /// initialisation had succeeded before.
        /// </summary>
        internal void Reset(ICommunicationsContext context)
        {
            // Reentrant with Initialise, which calls this while already holding the lock.
            lock (_instanceLock)
            {
                // Check whether the block handler has been initialised or not to avoid
                // calling the controller when it's not connected.
                if (!NotInitialised)
                { 
                    try
                    {
                        if (_blocks != null)
                        {
                            // Each ReleaseBlock raises BlockReset, and OnBlockReset then clears
                            // that entry of the array being iterated; array enumeration tolerates
                            // such element writes.
                            foreach (IParamBlock block in _blocks)
                            {
                                if (block != null)
                                    block.ReleaseBlock(context);
                            }
                        }

                        // Removes every block definition on the controller, including any not
                        // tracked in the slot array.
                        if (!PRMBLK.ExecuteDeleteAllBlocks(_commandQueue, context))
                            throw new ApplicationException(StringTable.ErrBlockDeleteAll);
                    }
                    catch (ApplicationException)
                    {
                        // ignore
                    }
                    finally
                    {
                        // Runs even when a release or delete throws, so the handler always ends
                        // uninitialised and holds no command queue.
                        MaxBlocks = MaxParams = 0;
                        _blocks = null;
                        _supportsMultiAxesFetch = false;
                        _commandQueue = null;
                    }
                }
            }
        }
        #region class ParamInfoInt
        /// <summary>
        /// ParamInfo subclass that lets blocks write a fetched value and the Changed flag into the
        /// objects that callers hold.
        /// </summary>
        private class ParamInfoInt : ParamInfo
		{
			internal ParamInfoInt(string alias, int axisIndex) : base(alias, axisIndex)
			{
			}

			/// <summary>
			/// Copies value and type from one response item and marks the parameter as updated in
			/// the current fetch.
			/// </summary>
			internal
            void ChangeValue(PRMBLK.ItemValue_t value)
            {
                Value = value.value;
                ValueType = value.type;
                Changed = true;
            }
            /// <summary>
            /// Called on every existing ParamInfo before a fetch, so after it Changed is true only
            /// for parameters present in the latest response.
            /// </summary>
            internal
            void ResetChangeFlag()
            {
                Changed = false;
            }
		}
        #endregion

        #region IParamBlockHandler Members

        /// <summary>
        /// Takes the first free slot and defines the block on the controller. On any failure, and
        /// unless the type is Locals, a LegacyBlock is returned instead, which uses
        /// plain get and set commands. Throws when the handler is not initialised.
        /// </summary>
        public IParamBlock AllocateBlock(PRMBLK.ItemsList_t items, ICommunicationsContext context)
        {
            // The catch below also runs under this lock, so the legacy fallback is built under it
            // as well.
            lock (_instanceLock)
            { 
                if (NotInitialised)
                    throw new ApplicationException(StringTable.ErrBlockHandlerNotInitialised);
                try
                {
                    // find index of the first free slot
                    int index = Array.FindIndex(_blocks, b => b == null);
                    // A full pool throws here, and the catch turns that into a LegacyBlock too,
                    // unless the type is Locals.
                    if (index < 0)
                        throw new ApplicationException(StringTable.ErrBlockHandlerNoAvailable);

                    // The new block takes the handler's queue, MaxParams and multi-axis flag, plus
                    // its slot number as the controller block number.
                    IParamBlock newBlock = new ParamBlock(this, index);
                    // If defining the items fails, the slot stays null because it is only stored
                    // after this call succeeds.
                    newBlock.AddBlockParams(true, items, context); // fill the block's param list
                    // Subscribing lets a later ReleaseBlock free this slot through OnBlockReset.
                    newBlock.BlockReset += OnBlockReset;
                    _blocks[index] = newBlock;
                    // Lets bound views refresh the free-slot count.
                    NotifyPropertyChanged("FreeBlocks");
                    return newBlock;
                }
                catch (Exception ex)
                {
                    // the firmware block could not be used, so fall back to legacy mode
                    if (items.blockType != PRMBLK.BlockType_t.Locals)
                    {
                        Logger.LogMessage(LogMessageType.Message, StringTable.StrAllocatingParameterBlockWorkingInLegacyMode);
                        // A LegacyBlock takes no slot and is not subscribed to BlockReset, so it
                        // never changes FreeBlocks.
                        var newBlock = new LegacyBlock(this);
                        // An exception thrown here leaves the catch block and reaches the caller
                        // instead of the original error.
                        newBlock.AddBlockParams(true, items, context); // fill the block's param list
                        return newBlock;
                    }

                    // this block type can't be handled in legacy mode
                    Logger.LogMessage(LogMessageType.Message, ex.Message);
                    // Rethrows the original exception with its stack, for example the no-free-slot
                    // error for a Locals block.
                    throw;
                }
            }
        }
        #endregion

        /// <summary>
        /// Handles BlockReset from a slotted block: it unsubscribes, then finds the block by
        /// reference and empties its slot.
        /// </summary>
        private void OnBlockReset(IParamBlock block)
        {
            if (block != null)
                block.BlockReset -= OnBlockReset;
            if (_blocks != null)
            {
                // Returns -1 when the block is not in the array, and then nothing changes.
                int index = Array.IndexOf(_blocks, block);
                if (index >= 0)
                {
                    _blocks[index] = null;
                    NotifyPropertyChanged("FreeBlocks");
                }
            }
        }

        #region class ParamBlockBase
        /// <summary>
        /// Shared state of both block kinds: the item list, a response buffer, per-axis ParamInfo
        /// arrays and three events whose handler lists are swapped without locking.
        /// </summary>
        private abstract class ParamBlockBase : IParamBlock
        {
            /// <summary>
            /// Capacity copied from the handler; it sizes the response buffer and every per-axis
            /// ParamInfo array.
            /// </summary>
            protected readonly int _maxParams;
            /// <summary>
            /// Block type plus names; NumParams and all name-to-index lookups read from here.
            /// </summary>
            protected PRMBLK.ItemsList_t _items;
            /// <summary>
            /// Set to null by ReleaseBlock, which makes a second release do nothing.
            /// </summary>
            protected CommandQueue _commandQueue;
            /// <summary>
            /// Buffer of _maxParams entries passed by ref to PRMBLK fetches; entries with a
            /// negative paramIndex count as unused.
            /// </summary>
            protected PRMBLK.ItemValue_t[] _values;
            protected readonly object _instanceLock = new object();

            protected ParamBlockBase(CommandQueue commandQueue, int maxParams)
            {
                _commandQueue = commandQueue;
                _maxParams = maxParams;
                _values = new PRMBLK.ItemValue_t[_maxParams];
            }
            /// <summary>
            /// Key -1 holds values fetched without an axis; each array has _maxParams entries, and
            /// only the first NumParams entries are filled.
            /// </summary>
            protected Dictionary<int, ParamInfoInt[]> _params = new Dictionary<int, ParamInfoInt[]>(); // [axisIndex][param]

            // Although event handling is thread-safe when adding/removing handlers,
            // it is still a good practice to invoke a copy of the event to avoid
            // race conditions with a handler in the middle of being removed.

            private ParamBlockUpdatedDelegate BlockUpdatedHandlers;
            /// <summary>
            /// Called once per fetch that changed at least one parameter, after all the
            /// per-parameter notifications.
            /// </summary>
            protected void NotifyBlockUpdated()
            {
                var eventCopy = BlockUpdatedHandlers;
                if (eventCopy != null)
                    eventCopy(this);
            }

            private ParamUpdatedDelegate ParamUpdatedHandlers;
            protected void NotifyParamUpdated(ParamInfo paramInfo)
            {
                var eventCopy = ParamUpdatedHandlers;
                if (eventCopy != null)
                    eventCopy(this, paramInfo);
            }

            private ParamBlockResetDelegate ParamBlockResetHandlers;
            protected void NotifyBlockReset()
            {
                var eventCopy = ParamBlockResetHandlers;
                if (eventCopy != null)
                    eventCopy(this);
            }

            /// <summary>
            /// Counts names as held now, so in a ParamBlock this is what the controller reported
            /// back, not what was requested.
            /// </summary>
            public int NumParams
            {
                get { return _items.names != null ? _items.names.Length : 0; }
            }
            /// <summary>
            /// May return null before any params are added.
            /// </summary>
            public IEnumerable<string> Aliases
            {
                get { return _items.names; }
            }
            /// <summary>
            /// Checks the limits and type rules, then lets the subclass store the names. removeOld
            /// false appends to the existing names instead of replacing them.
            /// </summary>
            public void AddBlockParams(bool removeOld, PRMBLK.ItemsList_t items, ICommunicationsContext context)
            {
                lock (_instanceLock)
                {
                    var paramNames = items.names;
                    // The new names are counted using the new block type.
                    var oldBlockType = _items.blockType;
                    // CalcNumParams reads the type from _items, so it is swapped in briefly to
                    // count ranges by the type being added.
                    _items.blockType = items.blockType;
                    int numNewParams;
                    try
                    {
                        numNewParams = CalcNumParams(paramNames);
                    }
                    finally
                    {
                        // Restored even if counting throws on a malformed name, so a rejected call
                        // leaves the block type unchanged.
                        _items.blockType = oldBlockType;
                    }
                    // For example, adding TABLE names {"10..19","25"} counts 11; appending them to
                    // 5 existing items needs a limit of at least 16.
                    if (paramNames == null || paramNames.Length == 0 || numNewParams+(removeOld ? 0 : NumParams) > _maxParams)
                        throw new ApplicationException(StringTable.ErrNoneOrInvalidParams);

                    var fNewBlock = NumParams == 0;
                    // Appending to a non-empty block must keep its type; an empty block, or
                    // replacing its names, may change the type.
                    if (!removeOld && !fNewBlock && items.blockType != _items.blockType)
                        throw new ApplicationException(StringTable.ErrBlockParamType);

                    // Existing ParamInfo arrays are dropped because indices may now map to other
                    // names; the next fetch rebuilds them, and until then GetParamInfo returns
                    // null.
                    this._params.Clear();
                    this.AddParamsCore(removeOld, items, context);
                }
            }

            protected abstract void AddParamsCore(bool removeOld, PRMBLK.ItemsList_t items, ICommunicationsContext context);
            
            /// <summary>
            /// Deletes the block's definition through the subclass, then announces the reset and
            /// detaches from the queue.
            /// </summary>
            public void ReleaseBlock(ICommunicationsContext context)
            {
                lock (_instanceLock)
                {
                    if (_commandQueue != null)
                    {
                        try
                        {
                            // An exception from here still reaches the caller, but only after the
                            // finally block has run.
                            this.ReleaseBlockCore(context);
                        }
                        finally
                        {
                            // Raised even when the delete failed, so the handler still frees the
                            // slot.
                            NotifyBlockReset();
                            _commandQueue = null;
                        }
                    }
                }
            }
            protected abstract void ReleaseBlockCore(ICommunicationsContext context);
            public abstract void UpdateValues(bool allValues, ICommunicationsContext context, int[] axisIndices);
            public abstract bool SetParamValue(string paramAlias, string value, LOOKUP.SymbolType_t valueType, int axisIndex, ICommunicationsContext context);
            public ParamInfo GetParamInfo(string paramAlias, int axisIndex)
            {
                lock (_instanceLock)
                {
                    // Returns null when this axis has never been fetched or the alias is not
                    // known; use -1 for values fetched without an axis.
                    return _params.ContainsKey(axisIndex) ? _params[axisIndex].FirstOrDefault(pi => pi != null && pi.Alias == paramAlias) : null;
                }
            }
            public IEnumerable<ParamInfo> GetParamInfos(int axisIndex)
            {
                lock (_instanceLock)
                {
                    // Returns the internal array itself, whose entries beyond NumParams are null.
                    return _params.ContainsKey(axisIndex) ? _params[axisIndex] : null;
                }
            }
#region Implementation
            public event ParamBlockUpdatedDelegate BlockUpdated
            {
                // Retries until no other thread replaced the handler list between the read and the
                // exchange, so a concurrent subscription is not lost.
                add
                {
                    ParamBlockUpdatedDelegate localHandlers;
                    do
                    {
                        localHandlers = this.BlockUpdatedHandlers;
                        var newHandlers = (ParamBlockUpdatedDelegate)Delegate.Combine(localHandlers, value);
                        if (localHandlers == System.Threading.Interlocked.CompareExchange(ref this.BlockUpdatedHandlers, newHandlers, localHandlers))
                            break;
                    } while (true);
                }
                // Same retry loop as add, which keeps concurrent removals from undoing each other.
                remove
                {
                    ParamBlockUpdatedDelegate localHandlers;
                    do
                    {
                        localHandlers = this.BlockUpdatedHandlers;
                        var newHandlers = (ParamBlockUpdatedDelegate)Delegate.Remove(localHandlers, value);
                        if (localHandlers == System.Threading.Interlocked.CompareExchange(ref this.BlockUpdatedHandlers, newHandlers, localHandlers))
                            break;
                    } while (true);
                }
            }

            public event ParamUpdatedDelegate ParamUpdated
            {
                // Same lock-free combine loop as BlockUpdated.
                add
                {
                    ParamUpdatedDelegate localHandlers;
                    do
                    {
                        localHandlers = this.ParamUpdatedHandlers;
                        var newHandlers = (ParamUpdatedDelegate)Delegate.Combine(localHandlers, value);
                        if (localHandlers == System.Threading.Interlocked.CompareExchange(ref this.ParamUpdatedHandlers, newHandlers, localHandlers))
                            break;
                    } while (true);
                }
                // Same lock-free remove loop as BlockUpdated.
                remove
                {
                    ParamUpdatedDelegate localHandlers;
                    do
                    {
                        localHandlers = this.ParamUpdatedHandlers;
                        var newHandlers = (ParamUpdatedDelegate)Delegate.Remove(localHandlers, value);
                        if (localHandlers == System.Threading.Interlocked.CompareExchange(ref this.ParamUpdatedHandlers, newHandlers, localHandlers))
                            break;
                    } while (true);
                }
            }

            public event ParamBlockResetDelegate BlockReset
            {
                // Same lock-free combine loop; the handler uses it to hear about released blocks.
                add
                {
                    ParamBlockResetDelegate localHandlers;
                    do
                    {
                        localHandlers = this.ParamBlockResetHandlers;
                        var newHandlers = (ParamBlockResetDelegate)Delegate.Combine(localHandlers, value);
                        if (localHandlers == System.Threading.Interlocked.CompareExchange(ref this.ParamBlockResetHandlers, newHandlers, localHandlers))
                            break;
                    } while (true);
                }
                // OnBlockReset removes itself through this accessor.
                remove
                {
                    ParamBlockResetDelegate localHandlers;
                    do
                    {
                        localHandlers = this.ParamBlockResetHandlers;
                        var newHandlers = (ParamBlockResetDelegate)Delegate.Remove(localHandlers, value);
                        if (localHandlers == System.Threading.Interlocked.CompareExchange(ref this.ParamBlockResetHandlers, newHandlers, localHandlers))
                            break;
                    } while (true);
                }
            }
#endregion // Implementation

            /// <summary>
            /// Prepares the ParamInfo array for one axis before a fetch. Objects callers already
            /// hold keep their identity and last value; only their Changed flag is cleared.
            /// </summary>
            protected ParamInfoInt[] ResetParamInfos(int axisIndex)
            {
                ParamInfoInt[] paramInfos;
                // reset existing params if any
                if (_params.ContainsKey(axisIndex))
                {
                    // An array built before names were appended is reused as is, so it has entries
                    // only for the names present when it was built.
                    paramInfos = _params[axisIndex];
                    foreach (var param in paramInfos)
                        if (param != null)
                            param.ResetChangeFlag();
                }
                else // add new axis params
                {
                    // Sized to _maxParams so later index lookups never go out of range; names are
                    // taken by position from _items.
                    paramInfos = _params[axisIndex] = new ParamInfoInt[_maxParams];
                    for (int i = 0; i < NumParams; ++i )
                        paramInfos[i] = new ParamInfoInt(_items.names[i], axisIndex);
                }
                return paramInfos;
            }

            /// <summary>
            /// Counts how many items names will use. TABLE and VR names are indices or "from..to"
            /// ranges, and other types count one item per name.
            /// </summary>
            protected int CalcNumParams(params string[] paramNames)
            {
                if (paramNames == null)
                    return 0;

                // Uses the current _items type, which AddBlockParams swaps in temporarily.
                switch (this._items.blockType)
                {
                    case PRMBLK.BlockType_t.TABLE:
                    case PRMBLK.BlockType_t.VR:
                        if (paramNames.Length == 0)
                            return 0;

                        var numParams = 0;
                        foreach (string paramName in paramNames)
                        {
                            // "100..103" splits into {"100","103"}; "5.." splits into {"5"}, which
                            // then fails the single-index parse below and throws.
                            string[] range = paramName.Split(_dotsSeparator, StringSplitOptions.RemoveEmptyEntries);
                            int fromRangeIndex, toRangeIndex, singleParamIndex;
                            if (range.Length == 2)
                            {
                                // An inclusive range: "100..103" adds 103 - 100 + 1 = 4.
                                if (int.TryParse(range[0], out fromRangeIndex) && int.TryParse(range[1], out toRangeIndex))
                                    numParams += toRangeIndex - fromRangeIndex + 1;
                                else
                                    throw new ApplicationException(String.Format(StringTable.ErrInvalidBlockParamRange, paramName, _items.blockType));
                            }
                            else if (int.TryParse(paramName, out singleParamIndex))
                            {
                                // A plain index such as "7" counts as one item.
                                numParams++;
                            }
                            else
                            {
                                throw new ApplicationException(String.Format(StringTable.ErrInvalidBlockParamIndex, paramName, _items.blockType));
                            }
                        }
                        return numParams;
                    // Axis, System, Locals and any other type count one item per name, with no
                    // parsing.
                    default:
                        return paramNames.Length;
                }
            }

            /// <summary>
            /// Shared by the count here and the range expansion in LegacyBlock, so both read range
            /// names the same way.
            /// </summary>
            protected static readonly string[] _dotsSeparator = { ".." };
        }
        #endregion
        
        #region ParamBlock
        /// <summary>
        /// Block backed by a controller block whose number is the slot index, fetching values with
        /// PRMBLK commands.
        /// </summary>
        private class ParamBlock : ParamBlockBase
        {
            private readonly int _blockIndex;
            private bool _supportsMultiAxesFetch = false;
            /// <summary>
            /// The handler's queue and multi-axis flag are read now, so Initialise must have run
            /// before this.
            /// </summary>
            public ParamBlock(ParamBlockHandler handler, int blockIndex) : base(handler._commandQueue, handler.MaxParams)
            {
                _blockIndex = blockIndex;
                _supportsMultiAxesFetch = handler._supportsMultiAxesFetch;
            }
            /// <summary>
            /// Sends the items to the controller, appending when removeOld is false, then reads the
            /// full item list back into _items.
            /// </summary>
            protected override void AddParamsCore(bool removeOld, PRMBLK.ItemsList_t items, ICommunicationsContext context)
            {
                // set params if any
                if (!PRMBLK.ExecuteSetItems(_commandQueue, _blockIndex, items, !removeOld, context))
                    throw new ApplicationException(String.Format(StringTable.ErrCreateBlockDef, _blockIndex));

                // update aliases
                if (!PRMBLK.ExecuteGetItemsList(_commandQueue, _blockIndex, out _items, context))
                    throw new ApplicationException(String.Format(StringTable.ErrFailedToUpdateAliasesBlock, _blockIndex));
            }
            /// <summary>
            /// Deletes only this block's definition on the controller; failure throws out of
            /// ReleaseBlock after the reset is announced.
            /// </summary>
            protected override void ReleaseBlockCore(ICommunicationsContext context)
            {
                if (!PRMBLK.ExecuteDeleteBlock(_commandQueue, _blockIndex, context))
                    throw new ApplicationException(String.Format(StringTable.ErrFailedToResetDefBlock, _blockIndex));
            }
            /// <summary>
            /// A null or empty list, or a single negative index, fetches without an axis and stores
            /// under -1. One index fetches that axis, and two or more go to the multi-axis path.
            /// </summary>
            public override void UpdateValues(bool allValues, ICommunicationsContext context, int[] axisIndices)
            {
                if (axisIndices == null || axisIndices.Length == 0 || (axisIndices.Length == 1 && axisIndices[0] < 0) )
                    this.UpdateValues(allValues, context);
                else if (axisIndices.Length == 1)
                    this.UpdateValuesForAxis(allValues, axisIndices[0], context);
                else
                    this.UpdateValuesForAxes(allValues, axisIndices, context);
            }

            /// <summary>
            /// Fetches values for the whole block and stores them under axis -1. Returns true when
            /// the response held at least one value.
            /// </summary>
            private bool UpdateValues(bool allValues, ICommunicationsContext context)
            {
                lock (_instanceLock)
                {
                    // An empty block returns false without sending anything to the controller.
                    if (NumParams == 0)
                        return false;

                    // allValues is passed to the controller as is; a failed command or a null
                    // buffer throws.
                    if (!PRMBLK.ExecuteGetValues(_commandQueue, _blockIndex, allValues, ref _values, context) || _values == null)
                        throw new ApplicationException(String.Format(StringTable.ErrBlockGetParamValues, _blockIndex));

                    var updated = false;
                    // Only the first numValues entries are read, so any negative index among them
                    // throws below.
                    var numValues = _values.Count(v => v.paramIndex >= 0);
                    // For example, with three params and a response holding indices 0 and 2, param
                    // 1 keeps its old value and Changed stays false.
                    var paramInfos = this.ResetParamInfos(-1);
                    for (int i = 0; i < numValues; ++i)
                    {
                        var valueInfo = _values[i];
                        var paramIndex = valueInfo.paramIndex;
                        // Parameters handled before a bad index keep their new values and their
                        // events have already fired when this throws.
                        if (paramIndex < 0 || paramIndex >= NumParams)
                            throw new ApplicationException(String.Format(StringTable.ErrBlockInvalidParamIndexInResponse, paramIndex, _blockIndex));

                        var paramInfo = paramInfos[paramIndex];
                        paramInfo.ChangeValue(valueInfo);
                        NotifyParamUpdated(paramInfo);
                        updated = true;
                    }
                    // A single block notification follows all the parameter notifications.
                    if (updated)
                        NotifyBlockUpdated();
                    return updated;
                }
            }

            /// <summary>
            /// Same flow as the whole-block fetch, but asks for one axis and rejects response items
            /// for any other axis.
            /// </summary>
            private bool UpdateValuesForAxis(bool allValues, int axisIndex, ICommunicationsContext context)
            {
                lock (_instanceLock)
                {
                    if (NumParams == 0)
                        return false;

                    if (!PRMBLK.ExecuteGetValuesForAxes(_commandQueue, _blockIndex, allValues, ref _values, context, new int[]{ axisIndex }) || _values == null)
                        throw new ApplicationException(String.Format(StringTable.ErrBlockGetParamValues, _blockIndex));

                    var updated = false;
                    var numValues = _values.Count(v => v.paramIndex >= 0);
                    var paramInfos = this.ResetParamInfos(axisIndex);
                    for (int i = 0; i < numValues; ++i)
                    {
                        var valueInfo = _values[i];
                        var paramIndex = valueInfo.paramIndex;
                        if (paramIndex < 0 || paramIndex >= NumParams)
                            throw new ApplicationException(String.Format(StringTable.ErrBlockInvalidParamIndexInResponse, paramIndex, _blockIndex));

                        // Guards against the controller answering for an axis that was not
                        // requested.
                        if (valueInfo.axisIndex != axisIndex)
                            throw new ApplicationException(String.Format(StringTable.ErrBlockInvalidAxisIndexInResponse, axisIndex, _blockIndex));

                        var paramInfo = paramInfos[paramIndex];
                        paramInfo.ChangeValue(valueInfo);
                        NotifyParamUpdated(paramInfo);
                        updated = true;
                    }
                    if (updated)
                        NotifyBlockUpdated();
                    return updated;
                }
            }

            /// <summary>
            /// Fetches several axes. It uses one multi-axis request when firmware supports it, or
            /// else one request per axis.
            /// </summary>
            private bool UpdateValuesForAxes(bool allValues, int[] axisIndices, ICommunicationsContext context)
            {
                lock (_instanceLock)
                {
                    if (NumParams == 0)
                        return false;

                    // Unreachable from the dispatcher, which only passes two or more indices, but
                    // it keeps direct calls harmless.
                    if (axisIndices == null || axisIndices.Length == 0)
                        return false;

                    var updated = false;
                    // The dispatcher only calls this with two or more axes, so the fallback branch
                    // runs exactly when the firmware flag is false.
                    if (_supportsMultiAxesFetch && axisIndices.Length > 1)
                    {
                        if (!PRMBLK.ExecuteGetValuesForAxes(_commandQueue, _blockIndex, allValues, ref _values, context, axisIndices) || _values == null)
                            throw new ApplicationException(String.Format(StringTable.ErrBlockGetParamValues, _blockIndex));

                        // Every requested axis gets a ParamInfo array before the response is read,
                        // so the lookup below always finds one.
                        foreach (var axisIndex in axisIndices)
                            this.ResetParamInfos(axisIndex);
                        
                        var numValues = _values.Count(v => v.paramIndex >= 0);
                        for (int i = 0; i < numValues; ++i)
                        {
                            var valueInfo = _values[i];
                            var paramIndex = valueInfo.paramIndex;
                            if (paramIndex < 0 || paramIndex >= NumParams)
                                throw new ApplicationException(String.Format(StringTable.ErrBlockInvalidParamIndexInResponse, paramIndex, _blockIndex));

                            // Each response item names its own axis, and that axis must be one of
                            // the requested ones.
                            var axisIndex = valueInfo.axisIndex;
                            if (!axisIndices.Contains(axisIndex))
                                throw new ApplicationException(String.Format(StringTable.ErrBlockInvalidAxisIndexInResponse, axisIndex, _blockIndex));

                            var paramInfo = _params[axisIndex][paramIndex];
                            paramInfo.ChangeValue(valueInfo);
                            NotifyParamUpdated(paramInfo);
                            updated = true;
                        }
                        if (updated)
                            NotifyBlockUpdated();
                    }
                    else
                    {
                        // Each per-axis call sends its own request and raises its own
                        // BlockUpdated; the lock it takes again is the one already held here.
                        foreach (var axisIndex in axisIndices)
                            updated |= this.UpdateValuesForAxis(allValues, axisIndex, context);
                    }
                    return updated;
                }
            }

            /// <summary>
            /// Maps the alias to its position in the current names and sends a per-axis set when
            /// axisIndex is 0 or more, or else a plain set.
            /// </summary>
            public override bool SetParamValue(string paramAlias, string newValue, LOOKUP.SymbolType_t valueType, int axisIndex, ICommunicationsContext context)
            {
                lock (_instanceLock)
                {
                    // Returns -1 for an alias not in the list, and that index is placed in the
                    // item unchanged.
                    var valueIndex = Array.IndexOf(_items.names, paramAlias);
                    var itemValue = new PRMBLK.ItemValue_t
                                        {
                                            paramIndex = valueIndex,
                                            axisIndex = axisIndex,
                                            type = valueType,
                                            value = newValue
                                        };
                    return axisIndex >= 0
                               ? PRMBLK.ExecuteSetValueForAxis(_commandQueue, _blockIndex, itemValue, context)
                               : PRMBLK.ExecuteSetValue(_commandQueue, _blockIndex, itemValue, context);
                }
            }
        }
        #endregion // ParamBlock

        #region LegacyBlock (when fw does not support data blocks)
        /// <summary>
        /// Fallback block that needs no controller block. It reads values with text queries and
        /// writes them with assignment strings built from the names.
        /// </summary>
        private class LegacyBlock : ParamBlockBase
        {
			/// <summary>
			/// The MultiGetCommand reads names, type and queue from this block, so it is created
			/// with the block.
			/// </summary>
			public LegacyBlock(ParamBlockHandler handler) : base(handler._commandQueue, handler.MaxParams)
            {
                 _mgc = new MultiGetCommand(this);
            }
            /// <summary>
            /// Stores the names locally, expanding TABLE and VR ranges so that each name is one
            /// index; nothing is sent to the controller.
            /// </summary>
            protected override void AddParamsCore(bool removeOld, PRMBLK.ItemsList_t items, ICommunicationsContext context)
            {
                var paramNames = items.names;
                // Set before the switch, so the type changes even if a later name is rejected;
                // AddBlockParams has already checked type compatibility when appending.
                _items.blockType = items.blockType;
                switch (_items.blockType)
                {
                    case PRMBLK.BlockType_t.TABLE:
                    case PRMBLK.BlockType_t.VR:
                        // convert "1..3" type names to "1, 2, 3"
                        var allNames = new List<string>();
                        foreach (string name in paramNames)
                        {
                            // Same range syntax that CalcNumParams counted, so the expanded count
                            // matches the limit already checked.
                            string[] range = name.Split(_dotsSeparator, StringSplitOptions.RemoveEmptyEntries);
                            int fromRangeIndex, toRangeIndex, singleParamIndex;
                            if (range.Length == 2)
                            {
                                if (int.TryParse(range[0], out fromRangeIndex) && int.TryParse(range[1], out toRangeIndex))
                                {
                                    // "1..3" gives the names "1", "2" and "3", each queried on its
                                    // own later.
                                    for (int i = fromRangeIndex; i <= toRangeIndex; ++i)
                                        allNames.Add(i.ToString());
                                }
                                else
                                    throw new ApplicationException(String.Format(StringTable.ErrInvalidBlockParamRange, name, _items.blockType));
                            }
                            else if (int.TryParse(name, out singleParamIndex))
                            {
                                // Reformats the parsed number, so "007" is stored as "7".
                                allNames.Add(singleParamIndex.ToString());
                            }
                            else
                            {
                                throw new ApplicationException(String.Format(StringTable.ErrInvalidBlockParamIndex, name, _items.blockType));
                            }
                        }
                        paramNames = allNames.ToArray();
                        break;
                    // Axis names are parameter names, kept as given; System names, which have no
                    // case here, pass through unchanged too.
                    case PRMBLK.BlockType_t.Axis:
                        // do nothing
                        break;
                    // Thrown after the base class has already cleared _params; AllocateBlock
                    // rethrows it for Locals.
                    case PRMBLK.BlockType_t.Locals:
                        throw new ApplicationException(StringTable.StrLocalVariablesNotSupportedInLegacyModeYet);
                }
                if (removeOld)
                {
                    _items.names = paramNames;
                }
                else
                {
                    // For example, existing {"a","b"} plus {"c"} is resized to 3 and "c" is copied
                    // into index 2.
                    Array.Resize(ref _items.names, (_items.names == null ? 0 : _items.names.Length) + paramNames.Length);
                    Array.Copy(paramNames, 0, _items.names, _items.names.Length - paramNames.Length, paramNames.Length);
                }
                // Cached query strings were built from the old names and must be rebuilt.
                _mgc.ResetCache();
            }
            /// <summary>
            /// Nothing exists on the controller to delete; the base class still raises BlockReset
            /// and drops the queue.
            /// </summary>
            protected override void ReleaseBlockCore(ICommunicationsContext context)
            {
            }
            /// <summary>
            /// allValues is not used, so every name is queried on every call. BlockUpdated is
            /// raised once at the end, even when nothing was read.
            /// </summary>
            public override void UpdateValues(bool allValues, ICommunicationsContext context, int[] axisIndices)
            {
                // Without axes, one pass runs under key -1, as ParamBlock does.
                if (axisIndices == null || axisIndices.Length == 0)
                {
                    this.UpdateValuesForAxis(context, -1);
                }
                else
                {
                    foreach (var axisIndex in axisIndices)
                        this.UpdateValuesForAxis(context, axisIndex);
                }
                NotifyBlockUpdated();
            }
            private void UpdateValuesForAxis(ICommunicationsContext context, int axisIndex)
            {
                _mgc.ExecuteGetValues(axisIndex, context);
            }
            /// <summary>
            /// Returns false without contacting the controller when the alias or block type is not
            /// handled.
            /// </summary>
            public override bool SetParamValue(string paramAlias, string value, LOOKUP.SymbolType_t valueType, int axisIndex, ICommunicationsContext context)
            {
                return _mgc.ExecuteSetValue(paramAlias, value, valueType, axisIndex, context);
            }
            private MultiGetCommand _mgc;
            /// <summary>
            /// Builds, caches and runs the query strings for a legacy block and parses the replies
            /// by position; all cache use is serialised on the cache dictionary.
            /// </summary>
            private class MultiGetCommand : Command
            {
                /// <summary>
                /// Limit on the length of one built query string; longer name lists are spread over
                /// several commands.
                /// </summary>
                private const int _maxCommandSize = 80;
                private LegacyBlock _block;

                /// <summary>
                /// Reply values are separated by line breaks; empty lines are dropped when
                /// splitting.
                /// </summary>
                private readonly char[] _resultSparators = { '\r', '\n' };

                // cached lists of command strings for each axis
                private Dictionary<int, List<string>> _cachedGetCommands = new Dictionary<int, List<string>>();

                // temporary store. Must lock _cachedGetCommands when using it
                private StringBuilder _commandBuilder = new StringBuilder(_maxCommandSize);

                /// <summary>
                /// Keeps a reference to the owning block to read its names, type, queue and
                /// ParamInfo arrays.
                /// </summary>
                public MultiGetCommand(LegacyBlock block)
                {
                    _block = block;
                }

                /// <summary>
                /// Runs the cached queries for one axis and assigns reply values to parameters in
                /// name order.
                /// </summary>
                public void ExecuteGetValues(int axisIndex, ICommunicationsContext context)
                {
                    // Also guards _commandBuilder, which the command builders below share.
                    lock (_cachedGetCommands)
                    {
                        var paramInfos = _block.ResetParamInfos(axisIndex);
                        UpdateGetCommands(axisIndex);
                        // One template item is reused for every value; text replies carry no type,
                        // so the type is INVALID.
                        var item = new PRMBLK.ItemValue_t
                                       {
                                           axisIndex = axisIndex,
                                           type = LOOKUP.SymbolType_t.INVALID
                                       };
                        // parsedParams continues across commands, so with 12 names split 7 and 5,
                        // the first reply fills params 0 to 6 and the second fills 7 to 11.
                        int parsedParams = 0, totalNumParams = _block._items.names.Length;
                        foreach (string cmdElement in _cachedGetCommands[axisIndex])
                        {
                            string result;
                            if (!Execute(_block._commandQueue, cmdElement, out result, context))
                                throw new ApplicationException(StringTable.StrLegacyParameterBlockHandlerFailedToFetchValues);
                            // Values are matched by position only: the nth non-empty reply line
                            // overall goes to the nth name.
                            string[] paramStrings = result.Split(_resultSparators, StringSplitOptions.RemoveEmptyEntries);
                            int numParamsToParse = paramStrings.Length;

                            // Extra reply lines beyond the number of names are ignored.
                            for (int i = 0; i < numParamsToParse && parsedParams < totalNumParams; ++i, ++parsedParams)
                            {
                                var paramInfo = paramInfos[parsedParams];
                                item.value = paramStrings[i];
                                paramInfo.ChangeValue(item);
                                _block.NotifyParamUpdated(paramInfo);
                            }
                        }
                    }
                }

                /// <summary>
                /// Makes sure the cache holds a query list for this axis, built from the current
                /// names and block type.
                /// </summary>
                private void UpdateGetCommands(int axisIndex)
                {
                    var paramNames = _block._items.names;
                    int numParams = paramNames == null ? 0 : paramNames.Length;
                    // With no names the axis gets an empty list, so ExecuteGetValues sends
                    // nothing.
                    if (numParams == 0)
                    {
                        if (_cachedGetCommands.ContainsKey(axisIndex))
                            _cachedGetCommands[axisIndex].Clear();
                        else
                            _cachedGetCommands[axisIndex] = new List<string>();
                        return;
                    }

                    List<string> listGetCommands = null;
                    if (_cachedGetCommands.ContainsKey(axisIndex))
                    {
                        listGetCommands = new List<string>();
                    }

                    // A list is stored in the cache only when the axis had none, so after
                    // ResetCache the next fetch stores commands built from the current names.
                    if (listGetCommands == null)
                        listGetCommands = _cachedGetCommands[axisIndex] = new List<string>();

                    if (listGetCommands.Count == 0) // create new commands
                    {
                        // Each fragment ends with ':' so fragments chain into one line; names
                        // {"SPEED","ACCEL"} on axis 2 give "?SPEED AXIS(2):?ACCEL AXIS(2):".
                        switch (_block._items.blockType)
                        {
                            // The lambdas capture axisIndex and write into the shared builder that
                            // CreateGetCommands manages.
                            case PRMBLK.BlockType_t.Axis:
                                // ?name AXIS(n):?name AXIS(n):...
                                CreateGetCommands(listGetCommands, name =>
                                {
                                    _commandBuilder.Append('?');
                                    _commandBuilder.Append(name);
                                    _commandBuilder.Append(" AXIS(");
                                    _commandBuilder.Append(axisIndex);
                                    _commandBuilder.Append("):");
                                });
                                break;
                            case PRMBLK.BlockType_t.VR:
                                // ?VR(name):?VR(name):...
                                CreateGetCommands(listGetCommands, name =>
                                {
                                    _commandBuilder.Append("?VR(");
                                    _commandBuilder.Append(name);
                                    _commandBuilder.Append("):");
                                });
                                break;
                            case PRMBLK.BlockType_t.TABLE:
                                // ?TABLE(name):?TABLE(name):...
                                CreateGetCommands(listGetCommands, name =>
                                {
                                    _commandBuilder.Append("?TABLE(");
                                    _commandBuilder.Append(name);
                                    _commandBuilder.Append("):");
                                });
                                break;
                            // System names are queried as bare names, with no axis or index.
                            case PRMBLK.BlockType_t.System:
                                // ?name:?name:...
                                CreateGetCommands(listGetCommands, name =>
                                {
                                    _commandBuilder.Append('?');
                                    _commandBuilder.Append(name);
                                    _commandBuilder.Append(':');
                                });
                                break;
                            // Locals and any other type throw here, even if names were stored.
                            default:
                                throw new ApplicationException(
                                    String.Format(StringTable.StrParameterBlockOfType_0_NotSupportedInLegacyMode,
                                                  _block._items.blockType));
                        }
                    }
                }

                /// <summary>
                /// Splits the get commands for all names so that no command exceeds _maxCommandSize.
                /// </summary>
                private void CreateGetCommands(List<string> listGetCommands, Action<string> appendCommand)
                {
                    // Fills listGetCommands in place, so the list object stored in the cache stays
                    // the same.
                    listGetCommands.Clear(); // remove all commands, we're going to adds some soon
                    // Clears anything left in the shared builder from an earlier build.
                    _commandBuilder.Length = 0; // Recreate

                    var names = _block._items.names;
                    var numParams = names == null ? 0 : names.Length;

                    for (int i = 0; i < numParams; ++i)
                    {
                        var name = names[i];

                        // remember how big the command is b4 we'll add current element to it
                        var oldCommandLength = _commandBuilder.Length;
                        
                        // add current element to the command
                        appendCommand(name);

                        // With 30-character fragments, two make 60 and a third makes 90, which is
                        // at least 80, so the third is cut off and starts the next command. A lone
                        // fragment of 80 or more stays on its own, which avoids an endless retry.
                        if (_commandBuilder.Length >= _maxCommandSize && oldCommandLength > 0) 
                        {
                            // then the current element does not fit command size buffer: (maxLen)
                            // so let's remove current element from command,
                            // assign the command with current element removed...
                            _commandBuilder.Length = oldCommandLength;
                            // Emits the command as it was before the overflowing fragment, so its
                            // length is below _maxCommandSize.
                            listGetCommands.Add(_commandBuilder.ToString());

                            // ...and start building the command again using the current element then
                            _commandBuilder.Length = 0;
                            // Makes the loop repeat this name, now starting an empty command.
                            --i;

                            // go to another iteration to add current element to another command
                        }
                    }

                    // Emits the last, partly filled command; without this the final names would
                    // never be queried.
                    if (_commandBuilder.Length > 0)
                    {
                        listGetCommands.Add(_commandBuilder.ToString());
                        _commandBuilder.Length = 0;
                    }
                }

                /// <summary>
                /// Takes the same lock as ExecuteGetValues, so a running fetch finishes with the
                /// commands it started with.
                /// </summary>
                public void ResetCache()
                {
                    lock (_cachedGetCommands)
                    {
                        _cachedGetCommands.Clear();
                    }
                }

                /// <summary>
                /// Builds an assignment string for one name and sends it through the block's queue.
                /// Returns the result of that command.
                /// </summary>
                internal
                    bool ExecuteSetValue(string paramAlias, string value, LOOKUP.SymbolType_t valueType,
                                         int axisIndex, ICommunicationsContext context)
                {
                    // Unknown aliases return false without sending anything; TABLE and VR aliases
                    // must match the expanded index names.
                    if (_block._items.names.Contains(paramAlias) == false)
                        return false;

                    // convert to a set command string
                    string setCommand;
                    switch (_block._items.blockType)
                    {
                        case PRMBLK.BlockType_t.Axis:
                            // The axis index is written as given, so a negative axis is placed in
                            // the text unchanged.
                            setCommand = String.Format("{0} AXIS({1}) = {2}", paramAlias, axisIndex, value);
                            break;
                        case PRMBLK.BlockType_t.TABLE:
                            // For TABLE, the alias and the value are passed as two arguments of
                            // TABLE(...), with no '='.
                            setCommand = String.Format("TABLE({0},{1})", paramAlias, value);
                            break;
                        case PRMBLK.BlockType_t.VR:
                            setCommand = String.Format("VR({0}) = {1}", paramAlias, value);
                            break;
                        case PRMBLK.BlockType_t.System:
                            setCommand = String.Format("{0} = {1}", paramAlias, value);
                            break;
                        // Locals and any other type return false without sending a command.
                        default:
                            return false;
                    }
                    // The queue is null after ReleaseBlock and is passed to Execute as it is.
                    return Execute(_block._commandQueue, setCommand, context);
                }
            }
        }
        #endregion
    }
}

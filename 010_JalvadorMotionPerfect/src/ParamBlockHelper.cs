/*
 * ParamBlockHelper ties one parameter block to a single lifetime. Construction allocates the block
 * for the item list from the handler and attaches whichever update delegates are non-null.
 * UpdateValues asks the block to refresh for the given axes, and GetValue reads one parameter back
 * by alias and axis. Dispose detaches the same delegates and releases the block. All calls must
 * come after construction and before Dispose, because _block is null after Dispose.
 */
using System;
using Jalvador.CommunicationsLibrary;
using Jalvador.SharedLibrary;
using static Jalvador.CommunicationsLibrary.PRMBLK;

namespace Jalvador.MotionPerfect
{
    /// <summary>
    /// A parameter block held for one read: allocated on construction, released on Dispose, with
    /// the given handlers attached to its update events meanwhile.
    /// </summary>
    internal sealed class ParamBlockHelper : IDisposable
    {
        private readonly ICommunicationsContext _context;
        private readonly ParamUpdatedDelegate _paramUpdated;
        private readonly ParamBlockUpdatedDelegate _blockUpdated;
        private IParamBlock _block;

        public ParamBlockHelper(ICommunicationsContext context, IParamBlockHandler handler, ItemsList_t items, ParamUpdatedDelegate paramUpdated, ParamBlockUpdatedDelegate blockUpdated)
        {
            _context = context;
            _paramUpdated = paramUpdated;
            _blockUpdated = blockUpdated;
            // When allocation fails, the constructor throws before any handler is attached, so
            // there is nothing left to detach.
            _block = handler.AllocateBlock(items, context);
            if (_block == null)
                throw new ApplicationException(LocalResources.StringTable.ErrParamBlockNotInitializedOrSupported);
            if (_paramUpdated != null)
                _block.ParamUpdated += _paramUpdated;
            if (_blockUpdated != null)
                _block.BlockUpdated += _blockUpdated;
        }

        public void UpdateValues(bool allValues, params int[] axisIndices)
        {
            _block.UpdateValues(allValues, _context, axisIndices);
        }

        public ParamInfo GetValue(string alias, int axisIndex)
        {
            return _block.GetParamInfo(alias, axisIndex);
        }

        public void Dispose()
        {
            // A second Dispose returns here, so the block is released only once.
            if (_block == null)
                return;
            // The stored delegate instances are the ones added in the constructor, so -= removes
            // exactly those.
            if (_paramUpdated != null)
                _block.ParamUpdated -= _paramUpdated;
            if (_blockUpdated != null)
                _block.BlockUpdated -= _blockUpdated;
            _block.ReleaseBlock(_context);
            _block = null;
        }
    }
}

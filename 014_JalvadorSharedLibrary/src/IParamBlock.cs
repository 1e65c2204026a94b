/*
 * A block of parameters addressed by alias and, optionally, an axis index, exchanged with a
 * controller through a communications context. Items are added, with or without removing the old
 * ones, and the block is released. Values are set individually or refreshed for chosen axes. Block
 * updates, single-parameter updates and resets come out as events.
 */
using System.Collections.Generic;
using Jalvador.CommunicationsLibrary;

namespace Jalvador.SharedLibrary
{
    public interface IParamBlock
    {
        int NumParams { get; }
        IEnumerable<string> Aliases { get; }

        void AddBlockParams(bool removeOld, PRMBLK.ItemsList_t items, ICommunicationsContext context);
        void ReleaseBlock(ICommunicationsContext context);

        bool SetParamValue(string paramAlias, string value, LOOKUP.SymbolType_t valueType, int axisIndex,
                           ICommunicationsContext context);

        void UpdateValues(bool allValues, ICommunicationsContext context, params int[] axisIndices);

        ParamInfo GetParamInfo(string paramAlias, int axisIndex = -1);
        IEnumerable<ParamInfo> GetParamInfos(int axisIndex = -1);

        event ParamBlockUpdatedDelegate BlockUpdated;
        event ParamUpdatedDelegate ParamUpdated;
        event ParamBlockResetDelegate BlockReset;
    }
}

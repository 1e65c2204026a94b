using System;
using System.Text;
using System.Linq;

namespace Jalvador.CommunicationsLibrary
{
    /// <summary>
    /// Handler for the PRMBLK system variable.
    /// </summary>
    public class PRMBLK : Command
    {
        #region Inner class(es)/delegate(s)/enum(s)

        /// <summary>
        /// Numeric values are sent to the controller as the block type argument, so the order of
        /// members must not change; Invalid is never sent.
        /// </summary>
        public enum BlockType_t : int
        {
            Invalid = -1,

            Axis = 0,
            System,
            VR,
            TABLE,
            Locals,
            IO,
        }

        /// <summary>
        /// Describes one block: its type and item names, plus program name and process number only
        /// for Locals blocks.
        /// </summary>
        public struct ItemsList_t
        {
            public BlockType_t blockType;
            public string[] names;
            public string programName;
            public int processNumber;

            /// <summary>
            /// Non-Locals constructor; programName stays null and processNumber -1 because they are
            /// only emitted for Locals.
            /// </summary>
            public ItemsList_t(BlockType_t blockType, params string[] names)
            {
                this.blockType = blockType;
                this.names = names;
                this.programName = null;
                this.processNumber = -1;
            }

            /// <summary>
            /// Locals constructor; each entry in variables is sent quoted, so each is expected to
            /// be one variable reference string.
            /// </summary>
            public ItemsList_t(string programName, int processNumber, params string[] variables)
            {
                this.blockType = BlockType_t.Locals;
                this.names = variables;
                this.programName = programName;
                this.processNumber = processNumber;
            }

            /// <summary>
            /// Parses a controller reply of the form "type:names", e.g. "0:POS,SRVO" gives Axis
            /// with names POS and SRVO. Returns false and leaves the list Invalid on any malformed
            /// input.
            /// </summary>
            public bool Init(string strItemsList)
            {
                // Reset first so a failed parse never leaves values from an earlier call behind.
                this = new ItemsList_t(BlockType_t.Invalid);
                // More than one colon gives more than two parts and is rejected, so names must not
                // contain ':'.
                string[] x = strItemsList.Split(new char[] { ':' });
                if (x.Length != 2 || string.IsNullOrEmpty(x[0]) || string.IsNullOrEmpty(x[1]))
                    return false;
                int blkIndex;
                // IsDefined also accepts -1, so "-1:x" parses but is then rejected by the final
                // Invalid check.
                if (!int.TryParse(x[0], out blkIndex) || !Enum.IsDefined(typeof(BlockType_t), blkIndex))
                    return false;
                this.blockType = (BlockType_t)blkIndex;
                string[] parts = x[1].Split(new char[] { ',' });
                // Locals replies carry "program,process,var1,var2,...", e.g. "MYPROG,2,a,b" gives
                // two names; at least one variable is required.
                if (this.blockType == BlockType_t.Locals)
                {
                    int len = parts.Length;
                    if (len < 3)
                        return false;

                    this.programName = parts[0];
                    if (!int.TryParse(parts[1], out this.processNumber))
                        return false;

                    this.names = new string[len - 2];
                    for (int i = 2; i < len; ++i)
                        this.names[i - 2] = parts[i];
                }
                else
                {
                    this.names = parts;
                }
                return (this.blockType != BlockType_t.Invalid);
            }

            /// <summary>
            /// Builds the opening of a PRMBLK set command without its closing parenthesis, e.g.
            /// "PRMBLK(0,3,1" for append=false, block 3, System. The caller appends ",name" entries
            /// and the ')'.
            /// </summary>
            public string GenerateCommandPrefix(int blockIndex, bool append)
            {
                if (this.blockType == BlockType_t.Locals)
                    return string.Format("PRMBLK({0},{1},{2},\"{3}\",{4}", append ? '1' : '0', blockIndex, (int)this.blockType, this.programName, this.processNumber);
                else
                    return string.Format("PRMBLK({0},{1},{2}", append ? '1' : '0', blockIndex, (int)this.blockType);
            }
        }

        /// <summary>
        /// One value read from or written to a block: paramIndex is its position in the list,
        /// axisIndex is used only by the per-axis and I/O variants, and -1 marks unused array
        /// slots.
        /// </summary>
        public struct ItemValue_t
        {
            public int paramIndex;
            public int axisIndex;
            public LOOKUP.SymbolType_t type;

            private string _value;

            /// <summary>
            /// Wire form of the value: the getter encodes, the setter decodes and also sets type
            /// from whether the text starts with a quote.
            /// </summary>
            public string controller_value
            {
                get { return encode(this._value); }
                set { this._value = decode(value); }
            }

            /// <summary>
            /// Raw value with no encoding; type must be set separately for encode to quote it.
            /// </summary>
            public string value
            {
                get { return this._value; }
                set { this._value = value; }
            }

            /// <summary>
            /// Encode 'special' characters (control characters, ampersand, comma and quote)
            /// for transmission with the controller.
            /// </summary>
            /// <param name="s">The regular string</param>
            /// <returns>The encoded string</returns>
            private string encode(string s)
            {
                // Only STRING values are quoted and escaped; scalars go out unchanged. For example
                // a,b becomes "a&2cb" with the quotes included.
                if (this.type == LOOKUP.SymbolType_t.STRING)
                {
                    StringBuilder sb = new StringBuilder();
                    sb.Append('"');
                    for (int i = 0; i < s.Length; ++i)
                    {
                        char ch = s[i];
                        if (ch < 32 || ch == '&' || ch == ',' || ch == '"')
                            sb.AppendFormat("&{0:x2}", (int)s[i]);
                        else
                            sb.Append(s[i]);
                    }
                    sb.Append('"');
                    s = sb.ToString();
                }
                return s;
            }

            /// <summary>
            /// Decode encoded characters.
            /// </summary>
            /// <param name="s">The encoded string</param>
            /// <returns>The decoded string</returns>
            private string decode(string s)
            {
                // Throws on an empty string because s[0] is read before any length check.
                if (s[0] != '"')
                {
                    this.type = LOOKUP.SymbolType_t.SCALAR;
                }
                else
                {
                    this.type = LOOKUP.SymbolType_t.STRING;
                    // Strips the surrounding quotes, so a quoted string is assumed to be at least
                    // two characters long.
                    s = s.Substring(1, s.Length - 2);

                    if (s.Contains('&'))
                    {
                        const int stEncodeInit = 0;
                        const int stEncodeFirst = 1;
                        const int stEncodeSecond = 2;

                        // Decodes in place: j never passes i, so writing at j never overwrites
                        // characters that have not been read yet.
                        var sb = new StringBuilder(s);
                        int encState = stEncodeInit;
                        int j = 0;
                        for (int i = 0; i < sb.Length; ++i)
                        {
                            char ch = sb[i];

                            switch (encState)
                            {
                                case stEncodeInit:
                                    if (ch == '&')
                                        encState = stEncodeFirst;
                                    else
                                        sb[j++] = sb[i];
                                    break;

                                case stEncodeFirst:
                                    // "&&" is also accepted as a literal ampersand, although
                                    // encode itself always writes "&26".
                                    if (ch == '&')
                                    {
                                        sb[j++] = sb[i];    // output a single ampersand
                                        encState = stEncodeInit;
                                    }
                                    else
                                    {
                                        // A non-hex digit counts as 0 rather than failing, so
                                        // "&zz" decodes to a zero character.
                                        sb[j] = (char)((ch >= '0' && ch <= '9') ? (ch - '0') :
                                                       (ch >= 'A' && ch <= 'F') ? (ch - 'A' + 10) :
                                                       (ch >= 'a' && ch <= 'f') ? (ch - 'a' + 10) : 0);
                                        sb[j] <<= 4;
                                        encState = stEncodeSecond;
                                    }
                                    break;

                                case stEncodeSecond:
                                    sb[j++] |= (char)((ch >= '0' && ch <= '9') ? (ch - '0') :
                                                      (ch >= 'A' && ch <= 'F') ? (ch - 'A' + 10) :
                                                      (ch >= 'a' && ch <= 'f') ? (ch - 'a' + 10) : 0);
                                    encState = stEncodeInit;
                                    break;
                            }
                        }
                        // Keeps only the j decoded characters; a trailing lone '&' or one hex
                        // digit is dropped.
                        s = sb.ToString(0, j);
                    }
                }
                return s;
            }
        }

        #endregion

        #region Commands
        /// <summary>
        /// Set/get the index of the block (of variables and parameters) used by
        /// <see cref="VR.this"/> for user variables/parameters.
        /// </summary>
        /// <param name="commandQueue">An instance of <see cref="Jalvador.CommunicationsLibrary.CommandQueue"/>.</param>
        /// <param name="blockIndex">The block index.</param>
        /// <param name="itemsList">The block type and the list of item names.</param>
        /// <param name="append">True to append the list to a pre-existing list (for the specified <paramref name="blockIndex"/>).</param>
        /// <param name="context">An instance of <see cref="ICommunicationsContext"/>.</param>
        /// <returns>True if executed, false otherwise.</returns>
        /// <remarks>To compose:
        /// ItemsList_t itemsList = new ItemsList_t(BlockType_t.Axis, "POS", "SRVO");
        /// ExecuteSetItems(commandQueue, 0, itemList, false);
        /// Or, for local variables, each two-byte variable reference must be passed as individual string, eg
        /// itemsList = new ItemsList_t("MYPROG", 2, "\x01\x5a", "\x02\xbe");</remarks>
        public static bool ExecuteSetItems(CommandQueue commandQueue, int blockIndex, ItemsList_t itemsList, bool append, ICommunicationsContext context)
        {
            // An empty list returns false without sending anything.
            string[] names = itemsList.names;
            if (names == null || names.Length == 0)
                return false;

            // Items are packed into commands of under about 80 characters each; an item longer
            // than the limit is never appended, so it is never sent.
            StringBuilder sb = new StringBuilder(80);
            int i = 0;
            // Runs one step past the last name, i == names.Length, to flush the final partial
            // command.
            while (i <= names.Length)
            {
                if (i < names.Length)
                {
                    if (sb.Length == 0)
                    {
                        sb.Append(itemsList.GenerateCommandPrefix(blockIndex, append));
                        // Every command after the first in this call appends, so the whole list
                        // ends up in one block.
                        append = true;
                    }

                    if (string.IsNullOrEmpty(names[i]))
                        return false;

                    // The 4 leaves room for the comma, the two quotes of a Locals name and the
                    // closing ')'.
                    if (sb.Length + names[i].Length + 4 < 80)
                    {
                        sb.Append(',');
                        sb.Append(itemsList.blockType == BlockType_t.Locals ? string.Format("\"{0}\"", names[i++]) : names[i++]);
                        continue;
                    }
                    if (sb.Length == itemsList.GenerateCommandPrefix(blockIndex, append).Length)
                        return false;
                }
                if (sb.Length > 0)
                {
                    sb.Append(')');
                    if (!Command.Execute(commandQueue, sb.ToString(), context))
                        return false;

                    // Stops once all names are sent; otherwise clears the buffer and starts a new
                    // command with a new prefix.
                    if (i >= names.Length)
                        break;

                    sb.Length = 0;
                }
            }
            return true;
        }

        /// <summary>
        /// Get the values of the parameters named by a previous call to <see cref="ExecuteSetItems" />
        /// (the initial call must specify <c>append</c>=false in the arguments).
        /// </summary>
        /// <param name="commandQueue">An instance of <see cref="Jalvador.CommunicationsLibrary.CommandQueue"/>.</param>
        /// <param name="blockIndex">The block index (<paramref name="blockIndex"/> used by <see cref="VR.this"/> for user variables/parameters).</param>
        /// <param name="allValues">True to retrieve values of all parameters in the list, false to only retrieve those active in cycles since the
        /// last call to this function.</param>
        /// <param name="itemValues">An array of <see cref="ItemValue_t"/>; reallocated larger if necessary.</param>
        /// <param name="context">An instance of <see cref="ICommunicationsContext"/>.</param>
        /// <returns>True if executed, false otherwise.</returns>
        public static bool ExecuteGetValues(CommandQueue commandQueue, int blockIndex, bool allValues, ref ItemValue_t[] itemValues, ICommunicationsContext context)
        {
            string cmd = GenerateGetCommand(blockIndex, allValues, null);
            string response;
            if (!Command.Execute(commandQueue, cmd, out response, context))
                return false;

            // An empty reply is an error only for allValues; for changed-only values it means
            // nothing changed.
            if (allValues && string.IsNullOrEmpty(response))
                return false;

            // Changed-only replies are "index:value" pairs; a full reply is plain values in list
            // order.
            string[] values = response.TrimEnd(Command.chCRorNL).Split(Command.chComma, StringSplitOptions.RemoveEmptyEntries);
            int numValues = values.Length;
            if (numValues > 0)
            {
                // The caller's array is only ever grown, never shrunk; unused trailing slots are
                // marked below.
                if (itemValues == null || itemValues.Length < numValues)
                    Array.Resize(ref itemValues, numValues);

                if (allValues)
                {
                    for (int i = 0; i < values.Length; ++i)
                    {
                        itemValues[i].paramIndex = i;
                        itemValues[i].controller_value = values[i];
                    }
                }
                else
                {
                    for (int i = 0; i < numValues; ++i)
                    {
                        string item = values[i];
                        int pos = item.IndexOf(':');
                        // If ':' is missing, pos is -1 and Substring(0, -1) throws rather than
                        // returning false.
                        string[] parts = new string[] { item.Substring(0, pos), item.Substring(pos + 1) };
                        if (parts.Length != 2)
                            return false;

                        int paramIndex;
                        if (!int.TryParse(parts[0], out paramIndex))
                            return false;

                        itemValues[i].paramIndex = paramIndex;
                        itemValues[i].controller_value = parts[1];
                    }
                }
            }

            // Slots past the values received get paramIndex -1, so the caller can find where the
            // valid entries end.
            if (itemValues != null && itemValues.Length > numValues)
            {
                for (int i = numValues; i < itemValues.Length; ++i)
                    itemValues[i].paramIndex = -1;
            }
            return true;
        }

        /// <summary>
        /// Get the values of the parameters named by a previous call to <see cref="ExecuteSetItems" />
        /// (the initial call must specify <c>append</c>=false in the arguments).
        /// </summary>
        /// <param name="commandQueue">An instance of <see cref="Jalvador.CommunicationsLibrary.CommandQueue"/>.</param>
        /// <param name="blockIndex">The block index (<paramref name="blockIndex"/> used by <see cref="VR.this"/> for user variables/parameters).</param>
        /// <param name="allValues">True to retrieve values of all parameters in the list, false to only retrieve those active in cycles since the
        /// last call to this function.</param>
        /// <param name="itemValues">An array of <see cref="ItemValue_t"/>; reallocated larger if necessary.</param>
        /// <param name="context">An instance of <see cref="ICommunicationsContext"/>.</param>
        /// <param name="axisIndices">Axis indices.</param>
        /// <returns>True if executed, false otherwise.</returns>
        public static bool ExecuteGetValuesForAxes(CommandQueue commandQueue, int blockIndex, bool allValues, ref ItemValue_t[] itemValues, ICommunicationsContext context, params int[] axisIndices)
        {
            if (axisIndices == null || axisIndices.Length == 0)
                return false;

            var cmd = GenerateGetCommand(blockIndex, allValues, axisIndices);
            string response;
            if (!Command.Execute(commandQueue, cmd, out response, context))
                return false;

            if (allValues && string.IsNullOrEmpty(response))
                return false;

            // The reply holds one line per axis, in the same order as axisIndices.
            string[] subResponses = response.Replace("\r\n", "\n").Split(Command.chCRorNL);
            int numAxes = Math.Min(subResponses.Length, axisIndices.Length);
            // For changed-only values one fewer line than axes is allowed, presumably because an
            // empty trailing line is dropped.
            if (allValues && numAxes != axisIndices.Length || !allValues && numAxes < axisIndices.Length - 1)
                return false;

            // Values from every axis are flattened into one array; each entry carries its axis and
            // item index.
            var subResponseValues = new string[numAxes][];
            for (int i = 0; i < numAxes; ++i)
                subResponseValues[i] = subResponses[i].Split(Command.chComma, StringSplitOptions.RemoveEmptyEntries);

            int totalValues = subResponseValues.Sum(sa => sa.Length);
            if (totalValues > 0)
            {
                if (itemValues == null || itemValues.Length < totalValues)
                    Array.Resize(ref itemValues, totalValues);

                int idx = 0;
                for (int i = 0; i < numAxes; ++i)
                {
                    int axis = axisIndices[i];
                    string[] values = subResponseValues[i];
                    if (allValues)
                    {
                        for (int j = 0; j < values.Length; ++j)
                        {
                            itemValues[idx].axisIndex = axis;
                            itemValues[idx].paramIndex = j;
                            itemValues[idx].controller_value = values[j];
                            ++idx;
                        }
                    }
                    else
                    {
                        for (int j = 0; j < values.Length; ++j)
                        {
                            string item = values[j];
                            int pos = item.IndexOf(':');
                            string[] parts = new string[] { item.Substring(0, pos), item.Substring(pos + 1) };
                            if (parts.Length != 2)
                                return false;

                            int paramIndex;
                            if (!int.TryParse(parts[0], out paramIndex))
                                return false;

                            itemValues[idx].axisIndex = axis;
                            itemValues[idx].paramIndex = paramIndex;
                            itemValues[idx].controller_value = parts[1];

                            ++idx;
                        }
                    }
                }
            }

            // Unused trailing slots get both indices set to -1.
            if (itemValues != null && itemValues.Length > totalValues)
            {
                for (int i = totalValues; i < itemValues.Length; ++i)
                {
                    itemValues[i].axisIndex = -1;
                    itemValues[i].paramIndex = -1;
                }
            }
            return true;
        }

        /// <summary>
        /// Get the values of the parameters named by a previous call to <see cref="ExecuteSetItems" />
        /// (the initial call must specify <c>append</c>=false in the arguments).
        /// </summary>
        /// <param name="commandQueue">An instance of <see cref="Jalvador.CommunicationsLibrary.CommandQueue"/>.</param>
        /// <param name="blockIndex">The block index (<paramref name="blockIndex"/> used by <see cref="VR.this"/> for user variables/parameters).</param>
        /// <param name="allValues">True to retrieve values of all parameters in the list, false to only retrieve those active in cycles since the
        /// last call to this function.</param>
        /// <param name="itemValues">An array of <see cref="ItemValue_t"/>; reallocated larger if necessary.</param>
        /// <param name="direction">Direction.</param>
        /// <param name="context">An instance of <see cref="ICommunicationsContext"/>.</param>
        /// <returns>True if executed, false otherwise.</returns>
        public static bool ExecuteGetValuesForIO(CommandQueue commandQueue, int blockIndex, bool allValues, ref ItemValue_t[] itemValues, IOSPACE.Direction direction, ICommunicationsContext context)
        {
            if (direction != IOSPACE.Direction.Input && direction != IOSPACE.Direction.Output)
                return false;

            string cmd = GenerateGetCommand(blockIndex, allValues, direction);
            string response;
            if (!Command.Execute(commandQueue, cmd, out response, context))
                return false;

            if (allValues && string.IsNullOrEmpty(response))
                return false;

            string[] values = response.TrimEnd(Command.chCRorNL).Split(Command.chComma, StringSplitOptions.RemoveEmptyEntries);
            int numValues = values.Length;
            // axisIndex carries the direction: 0 for input, 1 for output, matching the index sent
            // by GenerateGetCommand.
            int axisIndex = direction == IOSPACE.Direction.Input ? 0 : 1;
            if (numValues > 0)
            {
                if (itemValues == null || itemValues.Length < numValues)
                    Array.Resize(ref itemValues, numValues);

                int idx = 0;
                if (allValues)
                {
                    for (int i = 0; i < values.Length; ++i)
                    {
                        itemValues[idx].axisIndex = axisIndex;
                        itemValues[idx].paramIndex = i;
                        itemValues[idx].controller_value = values[i];
                        ++idx;
                    }
                }
                else
                {
                    for (int i = 0; i < values.Length; ++i)
                    {
                        string item = values[i];
                        int pos = item.IndexOf(':');
                        string[] parts = new string[] { item.Substring(0, pos), item.Substring(pos + 1) };
                        if (parts.Length != 2)
                            return false;

                        int paramIndex;
                        if (!int.TryParse(parts[0], out paramIndex))
                            return false;

                        itemValues[idx].axisIndex = axisIndex;
                        itemValues[idx].paramIndex = paramIndex;
                        itemValues[idx].controller_value = parts[1];
                        ++idx;
                    }
                }
            }

            if (itemValues != null && itemValues.Length > numValues)
            {
                for (int i = numValues; i < itemValues.Length; ++i)
                {
                    itemValues[i].axisIndex = -1;
                    itemValues[i].paramIndex = -1;
                }
            }
            return true;
        }

        /// <summary>
        /// Get the maximum number of data blocks for PRMBLK.
        /// </summary>
        /// <param name="commandQueue">An instance of <see cref="Jalvador.CommunicationsLibrary.CommandQueue"/>.</param>
        /// <param name="maxBlocks">Variable to receive the maximum number of data blocks.</param>
        /// <param name="context">An instance of <see cref="ICommunicationsContext"/>.</param>
        /// <returns>True if executed, false otherwise.</returns>
        public static bool ExecuteGetMaxDataBlocks(CommandQueue commandQueue, out int maxBlocks, ICommunicationsContext context)
        {
            maxBlocks = 0;
            string response;
            // Sub-function 5 reads the block limit; [0] asks for no fraction digits, so the reply
            // parses as an int.
            if (!Command.Execute(commandQueue, "?PRMBLK(5)[0];", out response, context))
                return false;

            return string.IsNullOrEmpty(response) ? false : int.TryParse(response, out maxBlocks);
        }

        /// <summary>
        /// Get the maximum number of items per block for PRMBLK.
        /// </summary>
        /// <param name="commandQueue">An instance of <see cref="Jalvador.CommunicationsLibrary.CommandQueue"/>.</param>
        /// <param name="maxItems">Variable to receive the maximum number of items per block.</param>
        /// <param name="context">An instance of <see cref="ICommunicationsContext"/>.</param>
        /// <returns>True if executed, false otherwise.</returns>
        public static bool ExecuteGetMaxItemsPerBlock(CommandQueue commandQueue, out int maxItems, ICommunicationsContext context)
        {
            maxItems = 0;
            string response;
            if (!Command.Execute(commandQueue, "?PRMBLK(6)[0];", out response, context))
                return false;

            return string.IsNullOrEmpty(response) ? false : int.TryParse(response, out maxItems);
        }

        /// <summary>
        /// Get the contents of <paramref name="blockIndex"/> as previously set by <see cref="ExecuteSetItems"/>.
        /// </summary>
        /// <param name="commandQueue">An instance of <see cref="Jalvador.CommunicationsLibrary.CommandQueue"/>.</param>
        /// <param name="blockIndex">Block index.</param>
        /// <param name="itemsList">Variable of type <see cref="ItemsList_t"/> reference.</param>
        /// <param name="context">An instance of <see cref="ICommunicationsContext"/>.</param>
        /// <returns>True if executed, false otherwise.</returns>
        public static bool ExecuteGetItemsList(CommandQueue commandQueue, int blockIndex, out ItemsList_t itemsList, ICommunicationsContext context)
        {
            itemsList = new ItemsList_t(BlockType_t.Invalid);
            string response;
            if (!Command.Execute(commandQueue, string.Format("PRMBLK(7,{0})", blockIndex), out response, context))
                return false;

            // An empty reply counts as success and leaves itemsList Invalid, meaning the block is
            // empty.
            if (string.IsNullOrEmpty(response))
                return true;

            return itemsList.Init(response.TrimEnd(Command.chCRorNL));
        }

        /// <summary>
        /// Delete the block <paramref name="blockIndex"/>.
        /// </summary>
        /// <param name="commandQueue">An instance of <see cref="Jalvador.CommunicationsLibrary.CommandQueue"/>.</param>
        /// <param name="blockIndex">Block index.</param>
        /// <param name="context">An instance of <see cref="ICommunicationsContext"/>.</param>
        /// <returns>True if executed, false otherwise.</returns>
        public static bool ExecuteDeleteBlock(CommandQueue commandQueue, int blockIndex, ICommunicationsContext context)
        {
            return Command.Execute(commandQueue, string.Format("PRMBLK(8,{0})", blockIndex), context);
        }

        /// <summary>
        /// Delete all existing blocks.
        /// </summary>
        /// <param name="commandQueue">An instance of <see cref="Jalvador.CommunicationsLibrary.CommandQueue"/>.</param>
        /// <param name="context">An instance of <see cref="ICommunicationsContext"/>.</param>
        /// <returns>True if executed, false otherwise.</returns>
        public static bool ExecuteDeleteAllBlocks(CommandQueue commandQueue, ICommunicationsContext context)
        {
            return Command.Execute(commandQueue, "PRMBLK(9)", context);
        }

        /// <summary>
        /// Set the contents of block <paramref name="blockIndex"/> at the item index held in <paramref name="value"/>.
        /// </summary>
        /// <param name="commandQueue">An instance of <see cref="Jalvador.CommunicationsLibrary.CommandQueue"/>.</param>
        /// <param name="blockIndex">Block index.</param>
        /// <param name="value">The item index and value to be set.</param>
        /// <param name="context">An instance of <see cref="ICommunicationsContext"/>.</param>
        /// <returns>True if executed, false otherwise.</returns>
        public static bool ExecuteSetValue(CommandQueue commandQueue, int blockIndex, ItemValue_t value, ICommunicationsContext context)
        {
            // value.controller_value quotes and escapes STRING values; scalars are sent as they
            // are.
            return Command.Execute(commandQueue, string.Format("PRMBLK(10,{0},{1},{2})", blockIndex, value.paramIndex, value.controller_value), context);
        }

        /// <summary>
        /// Set the contents of block <paramref name="blockIndex"/> at the item and axis indices held in <paramref name="value"/>.
        /// </summary>
        /// <param name="commandQueue">An instance of <see cref="Jalvador.CommunicationsLibrary.CommandQueue"/>.</param>
        /// <param name="blockIndex">Block index.</param>
        /// <param name="value">The item index, axis index and value to be set.</param>
        /// <param name="context">An instance of <see cref="ICommunicationsContext"/>.</param>
        /// <returns>True if executed, false otherwise.</returns>
        public static bool ExecuteSetValueForAxis(CommandQueue commandQueue, int blockIndex, ItemValue_t value, ICommunicationsContext context)
        {
            return Command.Execute(commandQueue, string.Format("PRMBLK(10,{0},{1},{2},{3})", blockIndex, value.paramIndex, value.axisIndex, value.controller_value), context);
        }
        #endregion

        #region Private functions

        /// <summary>
        /// Create the command text for 'Get' operations on PRMBLK.
        /// </summary>
        /// <param name="blockIndex">The block index.</param>
        /// <param name="allValues">True to specify all values in the block, false to specify only changed values.</param>
        /// <param name="direction">The I/O direction.</param>
        /// <returns>The composed string.</returns>
        private static string GenerateGetCommand(int blockIndex, bool allValues, IOSPACE.Direction direction)
        {
            // I/O direction is sent as one pseudo-axis index: 0 for input, 1 for output.
            return GenerateGetCommand(blockIndex, allValues,
                new int[] { direction == IOSPACE.Direction.Input ? 0 : 1 });
        }

        /// <summary>
        /// Create the command text for 'Get' operations on PRMBLK.
        /// </summary>
        /// <param name="blockIndex">The block index.</param>
        /// <param name="allValues">True to specify all values in the block, false to specify only changed values.</param>
        /// <param name="axisIndices">Table of axis_indices, or null if not required.</param>
        /// <returns>The composed string.</returns>
        private static string GenerateGetCommand(int blockIndex, bool allValues, int[] axisIndices)
        {
            int axisIndicesLength = 0;
            bool useAxisIndices = (axisIndices != null && (axisIndicesLength = axisIndices.Length) > 0);

            var sb = new StringBuilder("PRMBLK(", 12 + 3 * (useAxisIndices ? axisIndicesLength : 0));
            sb.Append(allValues ? '3' : '4');
            sb.Append(',');
            sb.Append(blockIndex);
            if (useAxisIndices)
            {
                for (int i = 0; i < axisIndicesLength; ++i)
                {
                    int idx = axisIndices[i];
                    sb.Append(',');
                    sb.Append(idx);
                    int j;
                    // Finds the run of consecutive indices that starts at i; idx ends on the last
                    // one in the run.
                    for (j = i + 1; j < axisIndicesLength && idx + 1 == axisIndices[j]; ++j, ++idx)
                        ;
                    // Runs of three or more become "a..b"; a pair is written out, e.g. "4,5", so
                    // the outer loop handles the second item itself.
                    if (j > i + 2)  // Do we have more than two consecutive?
                    {
                        i = j - 1;
                        sb.Append("..");
                        sb.Append(idx);
                    }
                }
            }
            sb.Append(')');
            return sb.ToString();
        }
        #endregion
    }
}

/*
 * Turns the controller's digital lines into banks of eight lines, kept apart by input and output.
 * InitLines builds a new bank list, carries each bank's visibility over from the old list and then
 * raises change notifications. SyncUpdate polls only visible banks and writes the returned bit
 * pattern into their lines. AlterOutputLine queues an OP command through the async helper and
 * updates the line's State only when the command succeeds.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Jalvador.CommunicationsLibrary;
using static Jalvador.CommunicationsLibrary.SystemVariable;

namespace Jalvador.SharedLibrary
{
    /// <summary>
    /// The digital IO panel's data: the controller's digital lines grouped in banks of eight, inputs and
    /// outputs apart, read in the background and switched by AlterOutputLine.
    /// </summary>
    public class DigitalIOContext : IOContext
    {
        /// <summary>
        /// Replaced as a whole by InitLines rather than changed in place; readers that copy the
        /// reference keep a stable list.
        /// </summary>
        List<DigitalIOBank> _banks = new List<DigitalIOBank>();

        public DigitalIOContext(IController controller, AsyncActionHelper asyncHelper) : base(controller, asyncHelper) { }

        public IEnumerable<DigitalIOBank> Banks
        {
            get { return _banks; }
        }

        public IEnumerable<DigitalIOBank> InputBanks
        {
            get { return _banks.Where(b => b.IsInput); }
        }

        public IEnumerable<DigitalIOBank> OutputBanks
        {
            get { return _banks.Where(b => !b.IsInput); }
        }

        public IList<DigitalIOBank> GetBanksArray()
        {
            return _banks.ToArray();
        }

        /// <summary>
        /// Rebuilds the banks from the controller's lines. A line that is both input and output appears
        /// in an input bank and in an output bank.
        /// </summary>
        public override void InitLines()
        {
            // Keyed by (isInput, first line / 8), so an input bank and an output bank may have the
            // same Index.
            var banks = new Dictionary<Tuple<bool, int>, DigitalIOBank>();
            var ioLines = GetLines();
            if (ioLines != null)
            {
                foreach (var ioLine in ioLines)
                {
                    var direction = ioLine.Bank.direction;
                    // Any direction other than Output goes to an input bank, and any other than
                    // Input goes to an output bank, so a line of a third direction appears in
                    // both.
                    if (direction != IOSPACE.Direction.Output)
                        AddLine(banks, true, ioLine);
                    if (direction != IOSPACE.Direction.Input)
                        AddLine(banks, false, ioLine);
                }
            }
            // Keys are unique here because _banks was built from a dictionary with the same keys.
            // A bank that no longer exists loses its setting, and a new one keeps its default.
            var old = _banks.ToDictionary(b => Tuple.Create(b.IsInput, b.Index));
            foreach (var bank in banks)
            {
                DigitalIOBank previous;
                if (old.TryGetValue(bank.Key, out previous))
                    bank.Value.IsVisible = previous.IsVisible;
            }
            // Input banks come first, then output banks, each group in ascending Index.
            _banks = banks.Values.OrderBy(b => b.IsInput ? 0 : 1).ThenBy(b => b.Index).ToList();
            // Each derived property changes along with the list, so each one is announced.
            NotifyPropertyChanged("Banks");
            NotifyPropertyChanged("InputBanks");
            NotifyPropertyChanged("OutputBanks");
            NotifyPropertyChanged("HasAnyLinesToDisplay");
        }

        static void AddLine(Dictionary<Tuple<bool, int>, DigitalIOBank> banks, bool isInput, IIOLine ioLine)
        {
            var key = Tuple.Create(isInput, ioLine.Index / DigitalIOBank.LinesPerBank);
            DigitalIOBank bank;
            if (!banks.TryGetValue(key, out bank))
                banks[key] = bank = new DigitalIOBank(key.Item2, isInput, ioLine.Bank);
            bank.Lines.Add(new DigitalIOLine(bank, ioLine));
        }

        protected override IEnumerable<IIOLine> GetLines()
        {
            var controller = Controller;
            return controller != null ? controller.DigitalIOLines : null;
        }

        public override bool HasAnyLinesToDisplay
        {
            get { return _banks.Any(b => b.IsVisible); }
        }

        /// <summary>
        /// Reads the states of each visible bank as a bit pattern: IN(first,last) for inputs,
        /// READ_OP(first,last) for outputs. A failed read is logged and leaves the old states.
        /// </summary>
        public override void SyncUpdate(ICommunicationsContext context)
        {
            // Copied to a local so that an InitLines running meanwhile cannot change the list this
            // loop walks.
            var banks = _banks;
            // One query object is reused, with its name and parameters set again for each bank.
            var query = new InfoWithParam_t("IN", 0, 0);
            foreach (var bank in banks)
            {
                if (context.Cancel)
                    break;
                if (!bank.IsVisible)
                    continue;
                query.name = bank.IsInput ? "IN" : "READ_OP";
                query.UpdateParameters(bank.FirstLine, bank.FirstLine + DigitalIOBank.LinesPerBank - 1);
                double pattern;
                // The value is parsed as an invariant-culture number and cast to long, so 5 sets
                // the bank's first and third lines and clears the others.
                if (SystemVariable.ExecuteGet(Controller.CommandQueue, query, null, 0, context)
                    && double.TryParse(query.value, NumberStyles.Float, CultureInfo.InvariantCulture, out pattern))
                    bank.SetStates((long)pattern);
                else
                    Logger.LogMessage(LogMessageType.Error, query.name + " " + bank.FirstLine);
            }
        }

        /// <summary>Switches an output line to the opposite of its shown state, in the background.</summary>
        public void AlterOutputLine(DigitalIOLine line)
        {
            // Lines in input banks are ignored, so a line that is both input and output is
            // switched only through its output-bank entry.
            if (line == null || !line.IsOutput)
                return;
            // The target state is fixed now, from the state on screen, and handed to the
            // background action as its state argument.
            bool newState = !line.State;
            AsyncHelper.AddAction((context, state) =>
            {
                // State changes only after OP succeeds, so the display does not show a switch that
                // failed.
                if (OP.Execute(Controller.CommandQueue, line.Index, state, context))
                    line.State = state;
                else
                    Logger.LogMessage(LogMessageType.Error, string.Format("OP({0},{1})", line.Index, state ? 1 : 0));
            }, newState, 1);
        }

        /// <summary>Sets one output: OP(line,state).</summary>
        class OP : Command
        {
            public static bool Execute(CommandQueue commandQueue, int line, bool state, ICommunicationsContext context)
            {
                string data;
                return Execute(commandQueue, string.Format(CultureInfo.InvariantCulture, "OP({0},{1})", line, state ? 1 : 0), out data, null, context);
            }
        }
    }
}

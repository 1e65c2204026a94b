/*
 * Tests CommunicationsLibrary logic that runs without a controller: token table parsing, the
 * transfer CRC, splitting an answer and checking its status, a failed TCP open, and the regexes
 * that recognise error replies. Each test passes a SimpleCommunicationsContext and then reads its
 * Error for an ErrorString or for entries in MinoLinErrorList.
 */
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Jalvador.CommunicationsLibrary;
using Xunit;

namespace Jalvador.Tests.P013
{
    public class CommunicationsLogicTests
    {
        [Fact]
        public void TokenTableIsParsedIntoTokensAndBadLinesAreReported()
        {
            var context = new SimpleCommunicationsContext();
            var tokens = new List<TOKENTABLE.TokenBase_t>();
            // Lines are separated by a bare \r. C13BROKEN has too few fields, and C14AFTER comes
            // after [EOT].
            var table = "[TOKENTABLE]\rC12PRINT,0,1,0,3,5,0<cf>\rT5PI,3.1416\rC13BROKEN,1\r[EOT]\rC14AFTER,0,1,0,3,5,0";

            // The bad line does not fail the whole table; Tokenize still returns true.
            Assert.True(TOKENTABLE.Tokenize(table, tokens, context));

            // Only PRINT and PI are kept: BROKEN is rejected and AFTER is ignored because it
            // follows [EOT].
            Assert.Equal(new[] { "PRINT", "PI" }, tokens.Select(t => t._name));
            var print = Assert.IsType<TOKENTABLE.TokenNormal_t>(tokens[0]);
            Assert.Equal(12u, print._id);
            // The 3 is the fourth numeric field after the name.
            Assert.Equal(3u, print._maxNumeric);
            // The rejected BROKEN line is reported as an entry here.
            Assert.NotEmpty(context.Error.MinoLinErrorList);
        }

        [Fact]
        public void TokenTableWithoutItsHeaderIsRefused()
        {
            var context = new SimpleCommunicationsContext();
            var tokens = new List<TOKENTABLE.TokenBase_t>();
            // Without the [TOKENTABLE] header nothing is parsed, and the failure goes to
            // ErrorString rather than to the list.
            Assert.False(TOKENTABLE.Tokenize("C12PRINT,0,1,0,3,5,0\r\r", tokens, context));
            Assert.Empty(tokens);
            Assert.False(string.IsNullOrEmpty(context.Error.ErrorString));
        }

        [Fact]
        public void ProgramTransferCrcIsCrc16Poly8005()
        {
            // CRC-16, polynomial 0x8005, initial 0, not reflected: the check value of "123456789".
            Assert.Equal(unchecked((short)0xFEE8), CRC16.Compute(Encoding.ASCII.GetBytes("123456789")));
            // The instance keeps running state between calls.
            var crc = new CRC16(0x8005);
            crc.ComputeHash("1234".ToCharArray(), 0, 4);
            // Feeding "1234" and then "56789" gives the same CRC as the one-shot check value for
            // "123456789".
            var whole = crc.ComputeHash("56789".ToCharArray(), 0, 5);
            Assert.Equal(0xFEE8, System.BitConverter.ToUInt16(whole, 0));
        }

        [Fact]
        public void ControllerStatusCodeDecidesSuccess()
        {
            string[] lines;
            var context = new SimpleCommunicationsContext();
            // The answer is split on CRLF and the last line is the status. "-1" means success, and
            // that line is dropped from the result.
            Assert.True(Command.SplitAnswerToLinesAndCheckForSuccess("A\r\nB\r\n-1\r\n", out lines, true, "T", context));
            Assert.Equal(new[] { "A", "B" }, lines);

            // A status of 5 is a failure.
            Assert.False(Command.SplitAnswerToLinesAndCheckForSuccess("A\r\n5\r\n", out lines, true, "T", context));
            // A status that isn't numeric is also a failure.
            Assert.False(Command.SplitAnswerToLinesAndCheckForSuccess("A\r\nxx\r\n", out lines, true, "T", context));
            // Each failed answer adds one entry; the successful one added none.
            Assert.Equal(2, context.Error.MinoLinErrorList.Count);
        }

        [Fact]
        public void AControllerThatIsNotListeningIsNotConnected()
        {
            // Port 0 makes the OS choose a free port. Stopping the listener leaves nothing there,
            // so a connection to it is refused.
            var listener = new System.Net.Sockets.TcpListener(System.Net.IPAddress.Loopback, 0);
            listener.Start();
            var port = (short)((System.Net.IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();

            var comm = new CommunicationsPort();
            var context = new SimpleCommunicationsContext();
            // CreateTCP only records the endpoint and returns true; the connection is first
            // attempted in Open.
            Assert.True(comm.CreateTCP("127.0.0.1", port, 0, 0, context));
            Assert.False(comm.Open(CommunicationsCapability_t.mpe, context));
            Assert.NotEmpty(context.Error.MinoLinErrorList);
        }

        [Fact]
        public void ControllerErrorRepliesAreRecognised()
        {
            // Named groups pick out the error type, line and number, and the program name from the
            // ##MAIN:7## marker.
            var run = CommandQueue.runErrorExpression.Match("%[COMPILE Line 12] (34) - Unknown command ##MAIN:7##");
            Assert.True(run.Success);
            Assert.Equal("COMPILE", run.Groups["t"].Value);
            Assert.Equal("12", run.Groups["l"].Value);
            Assert.Equal("34", run.Groups["n"].Value);
            Assert.Equal("MAIN", run.Groups["pe"].Value);

            // The full reply includes the echoed command, the error line and the ">>" prompt; n
            // and s are taken from the middle line.
            var command = CommandQueue.fullErrorExpression.Match("?VR(99999)\r\n%[COMMAND 5] Value is out of range\r\n>>");
            Assert.Equal("5", command.Groups["n"].Value);
            Assert.Equal("Value is out of range", command.Groups["s"].Value);
            // A normal value reply must not be mistaken for an error.
            Assert.DoesNotMatch(CommandQueue.fullErrorExpression, "?VR(1)\r\n12.5000\r\n>>");
        }
    }
}

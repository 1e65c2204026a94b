/*
 * Runs one oscilloscope capture against a simulator process over a CommunicationsPort opened with
 * TCP on the loopback address. Two traces are set up from Scope.Default. SCOPE is switched on with
 * their sources and a table range, triggered, and SCOPE_POS is polled until every sample is in.
 * Each trace is then read from the table in chunks through its parameter's ProcessValues, and the
 * finally block switches SCOPE off whether or not the assertions passed.
 */
using System;
using System.Linq;
using System.Threading;
using Jalvador.CommunicationsLibrary;
using Jalvador.PlugIns.OscilloscopeTool;
using Jalvador.Tests.P007;
using Xunit;
using static Jalvador.PlugIns.OscilloscopeTool.ScopeView;

namespace Jalvador.Tests.P011
{
    /// <summary>
    /// Through IClassFixture, one simulator process serves every test in the class and is disposed
    /// after the last of them.
    /// </summary>
    public sealed class ScopeSimulator : IDisposable
    {
        public readonly SimulatorProcess Simulator = new SimulatorProcess().Start(null);
        public void Dispose() { Simulator.Dispose(); }
    }

    /// <summary>
    /// One single-shot capture the way the tool's capture thread runs it (OscilloscopeControl.MyTool.CaptureProc
    /// with freerun triggering): SCOPE(ON,...) with each trace's SCOPE source, TRIGGER until SCOPE_POS reads 0,
    /// SCOPE_POS polled until a trace's samples are in, TABLEVALUES read in chunks into the traces, SCOPE(OFF).
    /// </summary>
    public class CaptureThroughSimulatorTests : IClassFixture<ScopeSimulator>, IDisposable
    {
        readonly CommunicationsPort port = new CommunicationsPort();

        public CaptureThroughSimulatorTests(ScopeSimulator running)
        {
            // Warm must run before any ScopeTrace is created in the test body.
            Scope.Warm();
            Assert.True(port.CreateTCP("127.0.0.1", running.Simulator.Port, 0, 500, Context()));
            Assert.True(port.Open(CommunicationsCapability_t.mpe, Context()));
        }

        public void Dispose()
        {
            port.Close(CommunicationsCapability_t.all);
        }

        static TimeoutCommunicationsContext Context() { return new TimeoutCommunicationsContext(30000); }

        [Fact]
        public void SingleShotCaptureFillsTheTracesFromTheTable()
        {
            var queue = port.CommandQueue;
            var context = Context();
            var infos = Scope.Default();
            // The two traces share one ParamsInfos, so both look their parameter names up in the
            // same four entries.
            var traces = new[] { new TraceInfo(new ScopeTrace(), infos), new TraceInfo(new ScopeTrace(), infos) };
            traces[0].ParamName = "MPOS";
            traces[0].ContextIndex = 0;
            traces[1].ParamName = "IN";
            traces[1].ContextIndex = 3;
            // 21 samples per trace read in chunks of 8 means each trace takes three reads, of 8, 8
            // and 5 values.
            const int samplesPerTrace = 21, startAddress = 1000, chunk = 8;

            string[] sources = traces.Select(ti => ti.ParamInfo.FormatForSCOPE(ti.ContextIndex)).ToArray();
            // Input 3 falls in the first 16-input word, so its source is INPUTS0, and
            // ProcessValues later picks bit 3 out of each word.
            Assert.Equal(new[] { "MPOS AXIS(0)", "INPUTS0" }, sources);
            Assert.True(AxisManipulate.ExecuteSet(queue, "MPOS", 0, "2.5", context));
            // The range covers both traces end to end: 1000 to 1000 + 21 * 2 - 1 = 1041.
            var config = new SCOPE.Info_t(1, startAddress, startAddress + samplesPerTrace * traces.Length - 1, sources);
            // The message is null when the context has no error.
            Assert.True(SCOPE.ExecuteOn(queue, ref config, context), context.Error == null ? null : context.Error.ErrorString);
            try
            {
                int status;
                Assert.True(TRIGGER.Execute(queue, out status, context));
                Assert.Equal(0, status);

                var scopePos = new SystemVariable.Info_t("SCOPE_POS");
                int pos = 0;
                // Polls every 50 ms for at most 20 seconds and stops as soon as SCOPE_POS reaches
                // 21; the assertion after the loop fails if the deadline came first.
                for (var until = DateTime.Now.AddSeconds(20); pos < samplesPerTrace && DateTime.Now < until; Thread.Sleep(50))
                {
                    Assert.True(SystemVariable.ExecuteGet(queue, scopePos, null, 0, context));
                    Assert.True(int.TryParse(scopePos.value, out pos), scopePos.value);
                }
                Assert.Equal(samplesPerTrace, pos);

                // The one 8-slot buffer is reused for every chunk, and only count entries are
                // passed on to SetRange.
                var buffer = new double?[chunk];
                for (int t = 0; t < traces.Length; t++)
                {
                    traces[t].Trace.SamplesPerBlock = samplesPerTrace;
                    traces[t].Trace.Clear(false);
                    for (int offset = 0; offset < samplesPerTrace; offset += chunk)
                    {
                        int count = Math.Min(chunk, samplesPerTrace - offset);
                        // Trace t starts at 1000 + 21t, so trace 1's last chunk starts at offset
                        // 16 and reads 1037 to 1041, five values.
                        int first = startAddress + t * samplesPerTrace + offset;
                        Assert.True(TABLEVALUES.Execute(queue, new TABLEVALUES.Range_t(first, first + count - 1), buffer, context));
                        // The raw table values are converted in place before they are stored, so
                        // trace 1 receives input 3's bit rather than the whole word.
                        traces[t].ParamInfo.ProcessValues(buffer, traces[t].ContextIndex);
                        traces[t].Trace.SetRange(buffer, offset, count);
                    }
                }
                // Axis 0 stays at the position set above; the inputs are off in the simulator: input 3 is 0 in every sample.
                Assert.Equal(samplesPerTrace, traces[0].Trace.ToArray().Length);
                Assert.All(traces[0].Trace.ToArray(), v => Assert.Equal(2.5, v));
                Assert.All(traces[1].Trace.ToArray(), v => Assert.Equal(0.0, v));
            }
            finally
            {
                Assert.True(SCOPE.ExecuteOff(queue, context));
            }
        }
    }
}

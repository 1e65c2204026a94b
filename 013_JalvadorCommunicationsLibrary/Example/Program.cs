// Example for the communications library: connects to a controller (the simulator on 127.0.0.1 by default),
// runs a command, writes and reads a VR and downloads a BASIC program.
// Usage: mono Example013.exe [address] [mpe port]
using System;
using System.IO;
using Jalvador.CommunicationsLibrary;

static class Example
{
    static int Main(string[] args)
    {
        string address = args.Length > 0 ? args[0] : "127.0.0.1";
        short mpePort = args.Length > 1 ? short.Parse(args[1]) : (short)23;
        var port = new CommunicationsPort();
        var context = new TimeoutCommunicationsContext(30000);

        if (!port.CreateTCP(address, mpePort, 0, 500, context) || !port.Open(CommunicationsCapability_t.mpe, context))
        {
            Console.WriteLine("Cannot connect: " + context.Error.MinoLinErrorList[0].errorText);
            return 1;
        }
        try
        {
            CommandQueue queue = port.CommandQueue;

            // a command, and the value it leaves behind
            EXECUTE.Execute(queue, "VR(100)=41", true, context);
            VR.ExecuteSet(queue, 101, 1.5, context);
            double value;
            VR.ExecuteGet(queue, 100, out value, context);
            Console.WriteLine("VR(100) = " + value);

            // download a BASIC program as the IDE does (channel mode on, fast transfer), then run it
            string file = Path.Combine(Path.GetTempPath(), "EXAMPLE.BAS");
            File.WriteAllText(file, "VR(102)=VR(100)+VR(101)\r\n");
            port.SetChannelMode(ChannelMode_t.on, false, context);
            var program = new[] { new ProgramProtocol.ProgramEntry(file, "EXAMPLE", ProgramType_t.basic) };
            bool loaded = port.ProgramFromPcToController(program, PROJECT_ENCRYPTION.KeyType_t.NoKey, null, false,
                ProgramProtocol.ProgramTransferType_t.fast, new TimeoutCommunicationsContext(30000));
            Console.WriteLine("Download " + (loaded ? "done" : "failed"));
            RUN.Execute(queue, "EXAMPLE", context);
            VR.ExecuteGet(queue, 102, out value, context);
            Console.WriteLine("VR(102) = " + value);
            port.SetChannelMode(ChannelMode_t.off, false, context);
            return loaded ? 0 : 1;
        }
        finally
        {
            port.Close(CommunicationsCapability_t.all);
        }
    }
}

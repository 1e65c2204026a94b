using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;

namespace Jalvador.Tests.P007
{
    /// <summary>
    /// MC400Simulator.exe started as the IDE starts it, on 127.0.0.1 and a free MPE port, with HOME and
    /// Mono's machine registry in a temporary folder.
    /// </summary>
    public sealed class SimulatorProcess : IDisposable
    {
        /// <summary>The program beside the tests (CodeBase: the test runner may run a shadow copy).</summary>
        public static readonly string Exe = new Uri(typeof(SimulatorForm.Main).Assembly.CodeBase).LocalPath;

        public readonly string Home = Path.Combine(Path.GetTempPath(), "p007-" + Guid.NewGuid().ToString("N"));
        public readonly short Port = FreePort();
        public Process Process { get; private set; }

        /// <summary>Starts the simulator and waits until it serves its MPE port.</summary>
        public SimulatorProcess Start(string extraArguments)
        {
            Process = Run(string.Format("mpe_port={0} hostname=localhost {1}", Port, extraArguments));
            var until = DateTime.Now.AddSeconds(60);
            while (!Accepts(Port))
            {
                if (Process.HasExited || DateTime.Now > until)
                    throw new InvalidOperationException("The simulator did not open its MPE port");
                Thread.Sleep(200);
            }
            return this;
        }

        /// <summary>Starts the simulator with its HOME and machine registry in this instance's folder.</summary>
        public Process Run(string arguments)
        {
            Directory.CreateDirectory(Path.Combine(Home, "registry"));
            var info = new ProcessStartInfo("mono", string.Format("\"{0}\" {1}", Exe, arguments)) { UseShellExecute = false };
            info.EnvironmentVariables["HOME"] = Home;
            info.EnvironmentVariables["MONO_REGISTRY_PATH"] = Path.Combine(Home, "registry");
            return Process.Start(info);
        }

        public static bool Accepts(int port)
        {
            try
            {
                using (var client = new TcpClient())
                {
                    client.Connect(IPAddress.Loopback, port);
                    return true;
                }
            }
            catch (SocketException)
            {
                return false;
            }
        }

        /// <summary>A free port below 32768: the communications library takes the port as Int16.</summary>
        public static short FreePort()
        {
            var random = new Random();
            for (;;)
            {
                var port = (short)random.Next(20000, 32000);
                try
                {
                    var listener = new TcpListener(IPAddress.Loopback, port);
                    listener.Start();
                    listener.Stop();
                    return port;
                }
                catch (SocketException)
                {
                }
            }
        }

        public void Dispose()
        {
            if (Process != null && !Process.HasExited)
            {
                Process.Kill();
                Process.WaitForExit(10000);
            }
            try { Directory.Delete(Home, true); } catch (IOException) { }
        }
    }
}

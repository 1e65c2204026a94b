// Stand-in for the motion controller's built-in HMI server (firmware, not in the repo). It answers the
// TECP calls of the panel client (001 HMIClient) on one TCP port: IN handshake, file get (FG/FH) of the
// HMI files from a folder, parameter blocks (P0/P1 define, P3/P4 read) and variable set/get (VS/VG)
// from its own memory of VR, TABLE and named variables, EX (shown, no output), and AR events (reload HMI,
// page) typed on stdin.
//   mono HMIServer.exe <hmi folder> <hmi file.tgm> [port] [address]
// stdin: "page NAME", "reload", "set NAME VALUE" (e.g. set VR(5) 12.5), "quit".
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace Jalvador.HMIServer
{
    class Server
    {
        const int AR_HMI = 1, AR_PAGE = 32;
        readonly string m_Dir, m_HMIFile;
        readonly Dictionary<string, object> m_Vars = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);
        readonly Dictionary<int, List<string>> m_Blocks = new Dictionary<int, List<string>>();
        readonly Dictionary<string, object> m_Sent = new Dictionary<string, object>();
        readonly object m_Lock = new object();
        int m_Pending;
        string m_Page = "";

        Server(string dir, string hmiFile) { m_Dir = dir; m_HMIFile = hmiFile; }

        static int Main(string[] args)
        {
            if (args.Length < 2)
            {
                Console.Error.WriteLine("usage: HMIServer.exe <hmi folder> <hmi file.tgm> [port] [address]");
                return 2;
            }
            int port = args.Length > 2 ? int.Parse(args[2]) : 4100;
            IPAddress addr = IPAddress.Parse(args.Length > 3 ? args[3] : "127.0.0.1");
            Server s = new Server(args[0], args[1]);
            TcpListener listener = new TcpListener(addr, port);
            listener.Start();
            Console.WriteLine("HMIServer on {0}:{1}, HMI {2}", addr, port, Path.Combine(args[0], args[1]));
            new Thread(() => { while (true) { TcpClient c = listener.AcceptTcpClient(); new Thread(() => s.Serve(c)) { IsBackground = true }.Start(); } }) { IsBackground = true }.Start();
            string line;
            while ((line = Console.ReadLine()) != null && line.Trim() != "quit")
                s.Command(line.Trim());
            if (line == null) Thread.Sleep(Timeout.Infinite);
            return 0;
        }

        void Command(string line)
        {
            string[] w = line.Split(new[] { ' ' }, 3, StringSplitOptions.RemoveEmptyEntries);
            if (w.Length == 0) return;
            lock (m_Lock)
            {
                switch (w[0])
                {
                    case "page": if (w.Length > 1) { m_Page = w[1]; m_Pending |= AR_PAGE; } break;
                    case "reload": m_Pending |= AR_HMI; break;
                    case "set":
                        if (w.Length > 2) { double d; m_Vars[w[1]] = double.TryParse(w[2], System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out d) ? (object)d : w[2]; }
                        break;
                    case "get": if (w.Length > 1) Console.WriteLine("{0} = {1}", w[1], Get(w[1])); break;
                }
            }
        }

        object Get(string name)
        {
            object v;
            return m_Vars.TryGetValue(name, out v) ? v : 0.0;
        }

        // ---- connection ----
        void Serve(TcpClient client)
        {
            NetworkStream ns = client.GetStream();
            int arId = -1, arMask = 0;
            FileStream file = null;
            try
            {
                while (client.Connected)
                {
                    if (!ns.DataAvailable)
                    {
                        lock (m_Lock)
                            if (arId >= 0 && (m_Pending & arMask) != 0)
                            {
                                int reasons = m_Pending & arMask;
                                m_Pending &= ~reasons;
                                Send(ns, arId, "ar", new object[] { reasons, String.Format("{0};{1};{2};;0;{3}", m_HMIFile, Size(), 1000, m_Page) });
                                arId = -1;
                            }
                        Thread.Sleep(10);
                        continue;
                    }
                    byte[] hdr = ReadAll(ns, 4);
                    if (hdr == null) break;
                    byte[] rest = ReadAll(ns, (int)BitConverter.ToUInt32(hdr, 0));
                    if (rest == null) break;
                    int id = BitConverter.ToInt32(rest, 0);
                    string cmd = new string(new[] { (char)rest[5], (char)rest[4] });
                    int n = rest[7], off = 8;
                    object[] p = new object[n];
                    for (int i = 0; i < n; i++) p[i] = Decode(rest, ref off);
                    object[] reply = new object[0];
                    switch (cmd)
                    {
                        case "IN":
                            reply = new object[] { p[0], p[1], p[2], p[3], 32, new DateTime?(DateTime.Now), m_HMIFile, Size(), 1000 };
                            break;
                        case "AR": arId = id; arMask = (int)p[0]; continue;
                        case "CS": continue;
                        case "FG":
                        case "FH":
                            reply = FileBlock(cmd == "FG", p, ref file);
                            if (reply == null) { Send(ns, id, "fa", new object[] { cmd == "FG" ? (int)p[2] : (int)p[0], 0 }); continue; }
                            break;
                        case "P0":
                        case "P1":
                            DefineBlock((int)p[0], (object[])p[1], (object[])p[2], cmd == "P0");
                            break;
                        case "P3":
                        case "P4":
                            reply = new object[] { ReadBlock((int)p[0], (int)p[1], cmd == "P3") };
                            break;
                        case "VS":
                            lock (m_Lock) m_Vars[(string)p[0]] = p[3];
                            Console.WriteLine("VS {0} = {1}", p[0], p[3]);
                            break;
                        case "EX":
                            // No controller runs the command here: it is shown, and its output is empty.
                            Console.WriteLine("EX {0}", p[0]);
                            reply = new object[] { "" };
                            break;
                        case "VG":
                            lock (m_Lock) reply = new object[] { Get((string)p[0]) };
                            break;
                    }
                    Send(ns, id, cmd.ToLowerInvariant(), reply);
                }
            }
            catch (Exception e) { Console.WriteLine("Connection: " + e.Message); }
            finally { if (file != null) file.Close(); client.Close(); }
        }

        int Size()
        {
            FileInfo fi = new FileInfo(Path.Combine(m_Dir, m_HMIFile));
            return fi.Exists ? (int)fi.Length : 0;
        }

        static byte[] ReadAll(NetworkStream ns, int count)
        {
            byte[] b = new byte[count];
            for (int got = 0; got < count; )
            {
                int r = ns.Read(b, got, count - got);
                if (r <= 0) return null;
                got += r;
            }
            return b;
        }

        // ---- files: FG answers the first block (or "same CRC"), FH the next ones ----
        const int BLOCK = 256;

        object[] FileBlock(bool first, object[] p, ref FileStream file)
        {
            int clientHandle = first ? (int)p[2] : (int)p[0];
            if (first)
            {
                if (file != null) file.Close();
                file = null;
                string name = ((string)p[3]).Split(':')[((string)p[3]).Split(':').Length - 1];
                string path = Path.Combine(m_Dir, Path.GetFileName(name.Replace('\\', '/')));
                if (!File.Exists(path)) return null;
                file = File.OpenRead(path);
                ushort crc = Crc16(file);
                file.Position = 0;
                if ((byte)p[0] != 0 && (int)p[1] == crc)
                {
                    file.Close(); file = null;
                    return new object[] { true, clientHandle };
                }
                byte[] data = Next(ref file);
                return new object[] { false, clientHandle, 1, file == null, (int)new FileInfo(path).Length, (int)crc, 1, new DateTime?(File.GetLastWriteTime(path)), data };
            }
            if (file == null) return null;
            byte[] more = Next(ref file);
            return new object[] { clientHandle, 1, file == null, more };
        }

        static byte[] Next(ref FileStream file)
        {
            byte[] b = new byte[BLOCK];
            int r = file.Read(b, 0, BLOCK);
            Array.Resize(ref b, r);
            if (r < BLOCK) { file.Close(); file = null; }
            return b;
        }

        /// CRC-16, polynomial 0x8005 (not reflected), initial 0: the check the client computes (013's CRC16).
        static ushort Crc16(Stream s)
        {
            ushort crc = 0;
            int c;
            while ((c = s.ReadByte()) >= 0)
            {
                crc ^= (ushort)(c << 8);
                for (int i = 0; i < 8; i++)
                    crc = (ushort)((crc & 0x8000) != 0 ? (crc << 1) ^ 0x8005 : crc << 1);
            }
            return crc;
        }

        // ---- parameter blocks: type 0 axis, 1 system, 2 VR, 3 TABLE, 4 program locals ----
        void DefineBlock(int block, object[] type, object[] items, bool define)
        {
            int t = (int)type[0];
            lock (m_Lock)
            {
                List<string> names;
                if (define || !m_Blocks.TryGetValue(block, out names))
                    m_Blocks[block] = names = new List<string>();
                foreach (object o in items)
                    names.Add(t == 2 ? "VR(" + o + ")" : t == 3 ? "TABLE(" + o + ")" : (string)o);
                for (int i = 0; i < names.Count; i++) m_Sent.Remove(block + ":" + i);
            }
        }

        object[,] ReadBlock(int block, int axis, bool all)
        {
            List<object[]> rows = new List<object[]>();
            lock (m_Lock)
            {
                List<string> names;
                if (m_Blocks.TryGetValue(block, out names))
                    for (int i = 0; i < names.Count; i++)
                    {
                        string name = axis >= 0 ? names[i] + " AXIS(" + axis + ")" : names[i];
                        object v = Get(name), sent;
                        string key = block + ":" + i + ":" + axis;
                        if (all || !m_Sent.TryGetValue(key, out sent) || !sent.Equals(v))
                        {
                            m_Sent[key] = v;
                            rows.Add(new object[] { i, v });
                        }
                    }
            }
            object[,] r = new object[rows.Count, 2];
            for (int i = 0; i < rows.Count; i++) { r[i, 0] = rows[i][0]; r[i, 1] = rows[i][1]; }
            return r;
        }

        // ---- encoding ----
        static object Decode(byte[] b, ref int off)
        {
            byte type = b[off++];
            int len;
            object v;
            switch (type)
            {
                case 1: v = BitConverter.ToInt32(b, off); off += 4; return v;
                case 2: v = BitConverter.ToDouble(b, off); off += 8; return v;
                case 3: len = BitConverter.ToInt32(b, off); off += 4; v = Encoding.ASCII.GetString(b, off, Math.Max(0, len - 1)); off += len; return v;
                case 4: len = BitConverter.ToInt32(b, off); off += 4; v = Encoding.Unicode.GetString(b, off, len * 2); off += len * 2; return v;
                case 5: len = BitConverter.ToInt32(b, off); off += 4; byte[] raw = new byte[len]; Array.Copy(b, off, raw, 0, len); off += len; return raw;
                case 6: return b[off++];
                case 7:
                    {
                        int d2 = BitConverter.ToInt32(b, off), d1 = BitConverter.ToInt32(b, off + 4); off += 8;
                        object[] items = new object[Math.Max(0, d1) * Math.Max(1, d2)];
                        for (int i = 0; i < items.Length; i++) items[i] = Decode(b, ref off);
                        return items;
                    }
                case 8:
                    {
                        len = BitConverter.ToInt32(b, off); off += 4;
                        object[] items = new object[len];
                        for (int i = 0; i < len; i++) items[i] = Decode(b, ref off);
                        return items;
                    }
                case 9: v = BitConverter.ToInt64(b, off); off += 8; return v;
                case 10: len = b[off++]; v = Encoding.UTF8.GetString(b, off, len); off += len + 1; return v;
                case 11: v = new[] { BitConverter.ToInt32(b, off), BitConverter.ToInt32(b, off + 4) }; off += 8; return v;
                default: throw new InvalidDataException("Unknown parameter type " + type);
            }
        }

        static void Encode(MemoryStream m, object v)
        {
            BinaryWriter w = new BinaryWriter(m);
            if (v is int) { w.Write((byte)1); w.Write((int)v); }
            else if (v is double) { w.Write((byte)2); w.Write((double)v); }
            else if (v is bool) { w.Write((byte)6); w.Write((byte)((bool)v ? 1 : 0)); }
            else if (v is DateTime?) { w.Write((byte)9); w.Write(((DateTime?)v).Value.ToFileTime()); }
            else if (v is byte[]) { byte[] b = (byte[])v; w.Write((byte)5); w.Write(b.Length); w.Write(b); w.Write((byte)0); }
            else if (v is object[,])
            {
                object[,] a = (object[,])v;
                w.Write((byte)7); w.Write(a.GetLength(0)); w.Write(a.GetLength(1));
                w.Flush();
                foreach (object o in a) Encode(m, o);
            }
            else
            {
                byte[] s = Encoding.UTF8.GetBytes(Convert.ToString(v, System.Globalization.CultureInfo.InvariantCulture));
                w.Write((byte)10); w.Write((byte)s.Length); w.Write(s); w.Write((byte)0);
            }
            w.Flush();
        }

        static void Send(NetworkStream ns, int id, string cmd, object[] p)
        {
            MemoryStream m = new MemoryStream();
            foreach (object o in p) Encode(m, o);
            byte[] body = m.ToArray();
            byte[] pkt = new byte[12 + body.Length];
            BitConverter.GetBytes(pkt.Length - 4).CopyTo(pkt, 0);
            BitConverter.GetBytes(id).CopyTo(pkt, 4);
            pkt[8] = (byte)cmd[1]; pkt[9] = (byte)cmd[0]; pkt[10] = 1; pkt[11] = (byte)p.Length;
            body.CopyTo(pkt, 12);
            lock (ns) ns.Write(pkt, 0, pkt.Length);
        }
    }
}

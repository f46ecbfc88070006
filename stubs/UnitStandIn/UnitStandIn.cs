// Stand-in for the network units (devices we don't have): each unit answers the framed protocol on
// UDP and TCP port 2603 and HTTP port 80 at its own loopback address. Run it inside stubs/lan.
// Usage: UnitStandIn.exe SERIAL=ADDRESS[=name;location;description] ...
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using DALRIVIO.LibCom;

namespace UnitStandIn
{
    public class Unit
    {
        public readonly string Serial;
        public readonly IPAddress Address;
        public readonly Dictionary<string, byte[]> Config = new Dictionary<string, byte[]>();
        public readonly Dictionary<string, byte[]> Registry = new Dictionary<string, byte[]>();
        public readonly List<byte[]> Entitlements = new List<byte[]>();
        public readonly List<byte[]> Packages = new List<byte[]>();
        public byte[] StaticIP = new byte[12];
        public byte Dhcp = 0;
        public int Frames = 0;
        public int Reboots = 0;
        public volatile bool Stopped = false;

        internal Socket udp;
        private TcpListener tcp;
        private HttpListener http;
        private List<TcpClient> connections = new List<TcpClient>();
        private DateTime started = DateTime.Now;

        public Unit(string spec)
        {
            string[] parts = spec.Split(new char[] { '=' }, 3);
            Serial = parts[0];
            Address = IPAddress.Parse(parts[1]);
            Address.GetAddressBytes().CopyTo(StaticIP, 0);
            new byte[] { 255, 0, 0, 0, 127, 0, 0, 1 }.CopyTo(StaticIP, 4);
            string[] info = parts.Length > 2 ? parts[2].Split(';') : new string[0];
            for (int i = 0; i < info.Length && i < 3; i++)
                Registry["1." + (12 + i)] = Encoding.ASCII.GetBytes(info[i]);
        }

        public void Start()
        {
            udp = new Socket(AddressFamily.InterNetwork, SocketType.Dgram, ProtocolType.Udp);
            udp.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReuseAddress, true);
            udp.Bind(new IPEndPoint(Address, 2603));
            StandIn.Background(() => StandIn.ReceiveLoop(udp, new Unit[] { this }));
            tcp = new TcpListener(Address, 2603);
            tcp.Start();
            StandIn.Background(AcceptLoop);
            http = new HttpListener();
            http.Prefixes.Add("http://" + Address + ":80/");
            http.Start();
            StandIn.Background(HttpLoop);
        }

        public void Stop()
        {
            Stopped = true;
            udp.Close();
            tcp.Stop();
            http.Close();
        }

        // the unit drops its open TCP connections, as on a restart
        public void DropConnections()
        {
            lock (connections)
                connections.ForEach(c => c.Close());
        }

        public bool Accepts(byte[] deviceId)
        {
            string id = BitConverter.ToString(deviceId).Replace("-", "");
            return !Stopped && (id == "FFFFFFFFFFFFFFFF" || id == Serial);
        }

        internal void Log(string what, string result)
        {
            Console.WriteLine(Serial + " " + Address + " " + what + " -> " + result);
        }

        // Takes one frame at offset (header, data, data CRC); returns the answer frame, or null when
        // there is not a whole frame yet. consumed tells how many bytes were taken (1 for a bad header).
        public byte[] Handle(byte[] buf, int offset, int count, out int consumed)
        {
            consumed = 0;
            if (count < 10)
                return null;
            if (CRC.CRC16(buf, offset, 10) != 0)
            {
                consumed = 1;
                return null;
            }
            int len = Endian.BE.Read16(buf, offset + 4);
            int total = 10 + (len > 0 ? len + 2 : 0);
            if (count < total)
                return null;
            consumed = total;
            if (len > 0 && CRC.CRC16(buf, offset + 10, len + 2) != 0)
                return null;

            ushort module = Endian.BE.Read16(buf, offset);
            ushort command = Endian.BE.Read16(buf, offset + 2);
            byte[] data = new byte[len];
            Array.Copy(buf, offset + 10, data, 0, len);
            Interlocked.Increment(ref Frames);
            byte[] reply;
            int status = Dispatch(module, command, data, out reply);
            Log("frame " + module + "/" + command + " (" + len + " bytes)", "status " + status + ", " + reply.Length + " bytes");

            byte[] answer = new byte[10 + reply.Length];
            Array.Copy(buf, offset, answer, 0, 4);
            Endian.BE.Write16(answer, 4, (ushort)reply.Length);
            answer[6] = (byte)status;
            answer[7] = buf[offset + 7];
            Endian.BE.Write16(answer, 8, CRC.CRC16(answer, 8));
            reply.CopyTo(answer, 10);
            return answer;
        }

        private int Dispatch(ushort module, ushort command, byte[] data, out byte[] reply)
        {
            reply = new byte[0];
            lock (this)
            {
                if (module == 1 && command == 0)
                {
                    reply = new byte[8];
                    for (int i = 0; i < 8; i++)
                        reply[i] = Convert.ToByte(Serial.Substring(i * 2, 2), 16);
                    return 0;
                }
                if (module == 10)
                    return Tree(Config, command, data, ref reply);
                if (module == 28)
                    return Tree(Registry, command, data, ref reply);
                if (module == 13)
                    return StatusValue(command, data, ref reply);
                if (module == 302 && command == 0)
                {
                    if (data.Length == 12)
                    {
                        StaticIP = data;
                        Dhcp = 0;
                    }
                    reply = (byte[])StaticIP.Clone();
                    return 0;
                }
                if (module == 302 && command == 1)
                {
                    if (data.Length == 1)
                        Dhcp = data[0];
                    reply = new byte[] { Dhcp };
                    return 0;
                }
                if (module == (ushort)Modules.Lua && command == (ushort)Commands.Lua.RcvLine)
                {
                    reply = Encoding.ASCII.GetBytes(RunLua(Encoding.ASCII.GetString(data)));
                    return 0;
                }
                if (module == (ushort)Command.WriteFile && command == (ushort)Device.DeviceManager)
                {
                    Entitlements.Add(data);
                    return 0;
                }
            }
            return 1;
        }

        private static string Key(byte[] data, out int pathLength)
        {
            int depth = data.Length > 0 ? data[0] : 0;
            pathLength = 1 + depth * 2;
            string[] ids = new string[depth];
            for (int i = 0; i < depth; i++)
                ids[i] = Endian.BE.Read16(data, 1 + i * 2).ToString();
            return string.Join(".", ids);
        }

        // config and registry: a tree of paths holding the values written to them
        private static int Tree(Dictionary<string, byte[]> tree, ushort command, byte[] data, ref byte[] reply)
        {
            int pathLength;
            string key = Key(data, out pathLength);
            string prefix = key == "" ? "" : key + ".";
            switch (command)
            {
                case 0:
                    if (!tree.ContainsKey(key))
                        return 1;
                    reply = tree[key];
                    return 0;
                case 1:
                    tree[key] = data.Skip(pathLength).ToArray();
                    return 0;
                case 2:
                    List<string> gone = tree.Keys.Where(k => k == key || k.StartsWith(prefix)).ToList();
                    gone.ForEach(k => tree.Remove(k));
                    return gone.Count > 0 ? 0 : 1;
                case 3:
                    reply = IdList(tree.Keys.Where(k => k.StartsWith(prefix) && k != key)
                        .Select(k => ushort.Parse(k.Substring(prefix.Length).Split('.')[0])));
                    return 0;
            }
            return 1;
        }

        private static byte[] IdList(IEnumerable<ushort> ids)
        {
            List<byte> list = new List<byte>();
            foreach (ushort id in ids.Distinct().OrderBy(i => i))
                list.AddRange(new byte[] { (byte)(id >> 8), (byte)id });
            return list.ToArray();
        }

        // status: 1 serial, 2 address, 3 frames taken, 4 reboots, 5 seconds since start
        private int StatusValue(ushort command, byte[] data, ref byte[] reply)
        {
            int pathLength;
            string key = Key(data, out pathLength);
            if (command == 0)
            {
                reply = key == "" ? IdList(new ushort[] { 1, 2, 3, 4, 5 }) : new byte[0];
                return 0;
            }
            if (command != 1)
                return 1;
            switch (key)
            {
                case "1": reply = Encoding.ASCII.GetBytes(Serial); return 0;
                case "2": reply = Encoding.ASCII.GetBytes(Address.ToString()); return 0;
                case "3": reply = BitConverter.GetBytes(Frames); return 0;
                case "4": reply = BitConverter.GetBytes((ushort)Reboots); return 0;
                case "5": reply = BitConverter.GetBytes((float)(DateTime.Now - started).TotalSeconds); return 0;
            }
            return 1;
        }

        private static string RunLua(string line)
        {
            ProcessStartInfo info = new ProcessStartInfo("sh", "-c \"lua5.1 - 2>&1\"");
            info.UseShellExecute = false;
            info.RedirectStandardInput = true;
            info.RedirectStandardOutput = true;
            using (Process lua = Process.Start(info))
            {
                lua.StandardInput.Write(line);
                lua.StandardInput.Close();
                string output = lua.StandardOutput.ReadToEnd();
                lua.WaitForExit();
                return output;
            }
        }

        private void AcceptLoop()
        {
            while (!Stopped)
            {
                TcpClient client = tcp.AcceptTcpClient();
                lock (connections)
                    connections.Add(client);
                StandIn.Background(() => Connection(client));
            }
        }

        private void Connection(TcpClient client)
        {
            using (client)
            {
                NetworkStream stream = client.GetStream();
                byte[] buf = new byte[70000];
                int count = 0, n, consumed;
                while (!Stopped && (n = stream.Read(buf, count, buf.Length - count)) > 0)
                {
                    count += n;
                    int offset = 0;
                    do
                    {
                        byte[] answer = Handle(buf, offset, count - offset, out consumed);
                        if (answer != null)
                            stream.Write(answer, 0, answer.Length);
                        offset += consumed;
                    } while (consumed > 0);
                    Array.Copy(buf, offset, buf, 0, count - offset);
                    count -= offset;
                }
            }
        }

        private void HttpLoop()
        {
            while (!Stopped)
            {
                HttpListenerContext context = http.GetContext();
                StandIn.Background(() => Serve(context));
            }
        }

        private void Serve(HttpListenerContext context)
        {
            string path = context.Request.Url.AbsolutePath;
            string page = "<html><body><p>Not found</p></body></html>";
            int code = 404;
            if (context.Request.HttpMethod == "POST" && path == "/upload.html")
            {
                byte[] package = FilePart(context.Request);
                bool empty = package == null || package.Length == 0;
                if (!empty)
                    lock (this)
                        Packages.Add(package);
                page = "<html xmlns=\"http://www.w3.org/1999/xhtml\"><body><p><span id=\"statuscode\">" + (empty ? "1" : "0")
                    + "</span><span id=\"description\">" + (empty ? "Empty package" : "Package stored") + "</span></p></body></html>";
                code = 200;
                Log("upload " + (package == null ? 0 : package.Length) + " bytes", empty ? "refused, empty" : "stored");
            }
            else if (path == "/reboot.html" || (path == "/info.html" && context.Request.QueryString["doreset"] == "1"))
            {
                Interlocked.Increment(ref Reboots);
                page = "";
                code = 200;
                context.Response.KeepAlive = false; // a rebooting unit drops its connections
                Log("GET " + context.Request.Url.PathAndQuery, "reboot " + Reboots);
            }
            byte[] bytes = Encoding.UTF8.GetBytes(page);
            context.Response.StatusCode = code;
            context.Response.ContentType = "application/xhtml+xml";
            context.Response.OutputStream.Write(bytes, 0, bytes.Length);
            context.Response.Close();
        }

        // the contents of the multipart field "filename"
        private static byte[] FilePart(HttpListenerRequest request)
        {
            MemoryStream body = new MemoryStream();
            request.InputStream.CopyTo(body);
            string boundary = "--" + request.ContentType.Split(new string[] { "boundary=" }, StringSplitOptions.None)[1];
            string text = Encoding.GetEncoding(28591).GetString(body.ToArray());
            int field = text.IndexOf("name=\"filename\"");
            if (field < 0)
                return null;
            int start = text.IndexOf("\r\n\r\n", field) + 4;
            int end = text.IndexOf("\r\n" + boundary, start);
            return body.ToArray().Skip(start).Take(end - start).ToArray();
        }
    }

    public class StandIn : IDisposable
    {
        public readonly List<Unit> Units = new List<Unit>();
        private Socket broadcast;

        public StandIn(params string[] specs)
        {
            broadcast = new Socket(AddressFamily.InterNetwork, SocketType.Dgram, ProtocolType.Udp);
            broadcast.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReuseAddress, true);
            // bound to the broadcast address: takes broadcasts only, unicasts go to each unit's own socket
            broadcast.Bind(new IPEndPoint(IPAddress.Broadcast, 2603));
            foreach (string spec in specs)
            {
                Unit unit = new Unit(spec);
                unit.Start();
                Units.Add(unit);
            }
            Background(() => ReceiveLoop(broadcast, Units.ToArray()));
        }

        public void Dispose()
        {
            broadcast.Close();
            Units.ForEach(u => u.Stop());
        }

        internal static void Background(ThreadStart loop)
        {
            Thread thread = new Thread(() =>
            {
                try { loop(); }
                catch (Exception e) { Console.WriteLine("ended: " + e.Message); } // a socket closed by Stop ends its loop
            });
            thread.IsBackground = true;
            thread.Start();
        }

        // UDP: device id (8 bytes) + frame; each addressed unit answers from its own address
        internal static void ReceiveLoop(Socket socket, Unit[] units)
        {
            byte[] buf = new byte[70000];
            while (true)
            {
                EndPoint remote = new IPEndPoint(IPAddress.Any, 0);
                int n = socket.ReceiveFrom(buf, ref remote);
                byte[] deviceId = buf.Take(8).ToArray();
                foreach (Unit unit in units.Where(u => n >= 18 && u.Accepts(deviceId)))
                {
                    int consumed;
                    byte[] answer = unit.Handle(buf, 8, n - 8, out consumed);
                    try
                    {
                        if (answer != null)
                            unit.udp.SendTo(answer, remote);
                    }
                    catch (SocketException e)
                    {
                        unit.Log("answer to " + remote, e.Message);
                    }
                }
            }
        }

        public static void Main(string[] args)
        {
            using (new StandIn(args))
            {
                Console.WriteLine("Units up: " + string.Join(" ", args));
                Thread.Sleep(Timeout.Infinite);
            }
        }
    }
}

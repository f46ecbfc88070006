using System.Linq;
using System.Text;
using DALRIVIO.LibCom;
using DALRIVIO.LibCom.Wrappers;
using Xunit;

namespace Tests
{
    public class LibComTests
    {
        private readonly UnitStandIn.Unit unit = Lan.B;

        /// <summary>
        /// A test stops here as soon as Init returns false, so no later assert runs on an object
        /// that is not connected.
        /// </summary>
        private ActiveX Connect(string type)
        {
            ActiveX x = new ActiveX();
            Assert.True(x.Init(type, unit.Address.ToString()));
            return x;
        }

        [Fact]
        public void ActiveXCommandsOverTcp()
        {
            ActiveX x = Connect("TCP");
            Assert.True(x.IsConnected);
            // Command 1, 0 returns 0 and leaves the unit's serial in Reply, which makes it the
            // simplest round trip used across these tests.
            Assert.Equal(0, x.Command(1, 0));
            Assert.Equal(unit.Serial, x.Reply);
            Assert.Equal(0, x.Command3(10, 1, "0100070B"));
            // The read with flag 0 of the shorter prefix gets back the last byte given to the
            // write above, and Command4 with a trailing 1 gives the same Reply.
            Assert.Equal(0, x.Command3(10, 0, "010007"));
            Assert.Equal("0B", x.Reply);
            Assert.Equal(0, x.Command4(10, 0, "010007", 1));
            Assert.Equal("0B", x.Reply);
            Assert.Equal(0, x.Command3(1, 0, ""));
            Assert.Equal(unit.Serial, x.Reply);
            // Values come out as little-endian hex: 1500 is 0x05DC, giving the bytes DC 05 00 00,
            // and the float 1.0 is 0x3F800000, giving 00 00 80 3F.
            Assert.Equal("DC050000", x.IntToString(1500));
            Assert.Equal("0000803F", x.FloatToString(1));
            // An unknown command gives a non-zero code and does not throw.
            Assert.NotEqual(0, x.Command(999, 0));

            // the unit drops the connection: the next command reconnects
            x.ReInitOnFailure = true;
            unit.DropConnections();
            // This returns 0 only because ReInitOnFailure was set before the drop.
            Assert.Equal(0, x.Command(1, 0));
            Assert.True(x.IsConnected);
            x.Close();
            Assert.False(x.IsConnected);
        }

        [Fact]
        public void ActiveXOverUdpAnswersOnlyItsDeviceId()
        {
            ActiveX x = Connect("UDP");
            // Without a DeviceId the UDP command is answered, and with B's own serial it still is.
            // Once DeviceId holds the serial of a unit other than the one at the address, the same
            // command returns -1.
            Assert.Equal(0, x.Command(1, 0));
            x.DeviceId = unit.Serial;
            Assert.Equal(unit.Serial, x.DeviceId);
            Assert.Equal(0, x.Command(1, 0));
            Assert.Equal(unit.Serial, x.Reply);
            x.DeviceId = Lan.A.Serial;
            Assert.Equal(-1, x.Command(1, 0));
            x.Close();
        }

        [Fact]
        public void ConfigTypedValuesThroughActiveX()
        {
            ActiveX x = Connect("TCP");
            // All typed writes below share path {2, 1}, so each write replaces the one before and
            // each read checks only the last write; the second argument of a typed read is what it
            // returns on failure.
            object[] p = { 2, 1 };
            Assert.True(x.ConfigWrite(p, "A1B2"));
            Assert.Equal("A1B2", x.ConfigRead(p));
            Assert.True(x.ConfigWriteByte(p, "7F"));
            Assert.Equal("7F", x.ConfigReadByte(p, "00"));
            Assert.True(x.ConfigWriteShort(p, 1500));
            Assert.Equal(1500, x.ConfigReadShort(p, 0));
            Assert.True(x.ConfigWriteLong(p, 70000));
            Assert.Equal(70000, x.ConfigReadLong(p, 0));
            Assert.True(x.ConfigWriteFloat(p, 2.5f));
            Assert.Equal(2.5f, x.ConfigReadFloat(p, 0));
            Assert.True(x.ConfigWriteString(new object[] { 2, 2 }, "hall"));
            Assert.Equal("hall", x.ConfigReadString(new object[] { 2, 2 }));

            Com com = new ComTCP(unit.Address.ToString());
            // Element 1 of each config directory entry is the last path step, so the two writes
            // under 2 give 1 and 2.
            Assert.Equal(new ushort[] { 1, 2 }, Config.Dir(com, new Config.ConfigPath(2)).Select(e => e[1]));
            Assert.True(x.ConfigDelete(new object[] { 2 }));
            Assert.Empty(Config.Dir(com, new Config.ConfigPath(2)));
            // After 2 is deleted, the old path reads as an empty string, the same result a failed
            // read gives.
            Assert.Equal("", x.ConfigRead(p));
            x.Close();
        }

        [Fact]
        public void StatusTypedValuesThroughActiveX()
        {
            ActiveX x = Connect("TCP");
            Assert.Equal(unit.Serial, x.StatusReadString(new object[] { 1 }));
            Assert.Equal(unit.Address.ToString(), x.StatusReadString(new object[] { 2 }));
            // Frames is read before the request because the status read itself adds one frame on
            // the unit.
            int frames = unit.Frames;
            Assert.Equal(frames + 1, x.StatusReadLong(new object[] { 3 }, -1));
            Assert.Equal(unit.Reboots, x.StatusReadShort(new object[] { 4 }, -1));
            Assert.InRange(x.StatusReadFloat(new object[] { 5 }, -1), 0f, 3600f);
            // Reading path 1 as a single byte gives 31, the ASCII code of the serial's first
            // character '1'.
            Assert.Equal("31", x.StatusReadByte(new object[] { 1 }, "00"));
            // Path 3 holds four bytes, shown as eight hex digits, which matches the long read
            // above.
            Assert.Equal(8, x.StatusRead(new object[] { 3 }).Length);
            // Status directory entries carry their step in element 0, unlike the config entries
            // above; the steps are the paths 1 to 5 read above.
            Assert.Equal(new ushort[] { 1, 2, 3, 4, 5 },
                Status.Dir(new ComTCP(unit.Address.ToString()), new Config.ConfigPath()).Select(e => e[0]));
            x.Close();
        }

        [Fact]
        public void RegistryReadWriteDeleteDir()
        {
            Com com = new ComTCP(unit.Address.ToString());
            Registry.RegistryPath path = new Registry.RegistryPath(7, 1, 2, 3, 4, 5);
            Assert.Equal(0, Registry.WriteString(com, path, "abc"));
            Assert.Equal("abc", Registry.ReadString(com, path));
            // The short write replaces the string at the same path.
            Assert.Equal(0, Registry.WriteShort(com, path, 513));
            Assert.Equal(513, Registry.ReadShort(com, path, 0));
            Assert.Equal(new ushort[] { 1 }, Registry.Dir(com, new Registry.RegistryPath(7)).Select(e => e[1]));
            Assert.Equal(0, Registry.Delete(com, new Registry.RegistryPath(7)));
            // With key 7 deleted, the read fails and returns its default, 7.
            Assert.Equal(7, Registry.ReadByte(com, path, 7));
        }

        [Fact]
        public void LuaLinesRunOnTheUnit()
        {
            ActiveX x = Connect("TCP");
            // Printed output comes back with a \n after each line. LuaLoadCode takes CRLF and LF
            // line ends alike, keeps x from one line to the next, and passes quotes and
            // backslashes through: the Lua source 'a\\b' prints a\b.
            Assert.Equal("3\n", x.LuaCommand("print(1 + 2)"));
            Assert.Equal("say \"hi\"\n10\n", x.LuaLoadCode("print('say \"hi\"')\r\nx = 5\nprint(x * 2)"));
            Assert.Equal("a\\b\n", x.LuaLoadCode("print('a\\\\b')"));
            x.Close();
        }

        [Fact]
        public void ErrorPathsGiveDefaults()
        {
            // a unit that does not answer
            ActiveX x = new ActiveX();
            // Init over UDP succeeds with no answer from the address, so the failure shows only on
            // the calls that follow.
            Assert.True(x.Init("UDP", "127.0.0.99"));
            Assert.Equal(-1, x.Command(1, 0));
            Assert.Equal(42, x.ConfigReadShort(new object[] { 1 }, 42));
            Assert.Equal("", x.ConfigReadString(new object[] { 1 }));
            Assert.Equal("", x.StatusReadString(new object[] { 1 }));
            Assert.Equal("", x.LuaCommand("print(1)"));

            // hex strings and paths the object refuses before sending
            x = Connect("TCP");
            // Empty and odd-length hex strings are refused, and a byte write takes exactly two hex
            // digits.
            Assert.False(x.ConfigWrite(new object[] { 1 }, ""));
            Assert.False(x.ConfigWrite(new object[] { 1 }, "ABC"));
            Assert.False(x.ConfigWriteByte(new object[] { 1 }, "ABCD"));
            // A five-element path is refused by writes, reads and deletes alike; the reads then
            // return their default or an empty string.
            object[] tooLong = { 1, 2, 3, 4, 5 };
            Assert.False(x.ConfigWriteShort(tooLong, 1));
            Assert.Equal(9, x.ConfigReadShort(tooLong, 9));
            Assert.Equal("", x.ConfigRead(tooLong));
            Assert.False(x.ConfigDelete(tooLong));
            Assert.Equal("", x.StatusRead(tooLong));
            x.Close();
        }

        [Fact]
        public void TcpTakesSplitRepliesAndNoiseAndFailsOnAGoneUnit()
        {
            // unframed log text, more than the 32768 bytes Com keeps of it, before the answer to module 2
            byte[] noise = Encoding.ASCII.GetBytes(string.Concat(Enumerable.Repeat("boot: log line\r\n", 2100)));
            // Module 2 gets the noise in one piece and then the whole frame. Every other request
            // gets its 16-byte frame in pieces of 12, 2 and 2 bytes, so the header arrives with
            // part of the data and the rest follows after pauses.
            Peer peer = new Peer("127.0.0.20", request =>
            {
                byte[] frame = Peer.Frame(request, new byte[] { 1, 2, 3, 4, 5, 6 });
                if (Endian.BE.Read16(request, 0) == 2)
                    return new[] { noise, frame };
                return new[] { frame.Take(12).ToArray(), frame.Skip(12).Take(2).ToArray(), frame.Skip(14).ToArray() };
            });

            ActiveX x = new ActiveX();
            Assert.True(x.Init("TCP", "127.0.0.20"));
            Assert.Equal(0, x.Command(1, 0));
            Assert.Equal("010203040506", x.Reply);

            Com com = new ComTCP("127.0.0.20");
            com.Timeout = 10000;
            byte[] reply;
            Assert.Equal(0, com.Command(2, 0, out reply));
            Assert.Equal(new byte[] { 1, 2, 3, 4, 5, 6 }, reply);

            // the unit is gone: the reconnect fails, the command with it
            x.ReInitOnFailure = true;
            // Dispose stops the listener and closes the accepted connection, so the command on the
            // dropped connection fails and so does the reconnect.
            peer.Dispose();
            Assert.Equal(-1, x.Command(1, 0));
            Assert.False(x.IsConnected);
        }

        [Fact]
        public void FrameCrcIsCcittWithResidueZero()
        {
            // The two trailing zero bytes leave room for the CRC. 0x29B1 is the known CRC-16/CCITT
            // check value for the digits 1 to 9, and once it is written big-endian after them, the
            // CRC over all 11 bytes is 0.
            byte[] block = Encoding.ASCII.GetBytes("123456789\0\0");
            Assert.Equal(0x29B1, CRC.CRC16(block, 9));
            Endian.BE.Write16(block, 9, CRC.CRC16(block, 9));
            Assert.Equal(0, CRC.CRC16(block, 0, 11));
            // An all-zero block does not give 0, so the CRC register does not start from zero.
            Assert.NotEqual(0, CRC.CRC16(new byte[10], 10));
        }
    }
}

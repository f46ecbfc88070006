/*
 * Exposes a COM-visible facade that turns script-style arguments (object arrays of ints as paths,
 * hex strings, floats) into calls on the Config, Status and Lua wrappers and into raw
 * module/command requests, returning hex strings, defaults or booleans. Com frames each request as
 * a 10-byte big-endian header plus optional payload and payload CRC, and hands it to a subclass's
 * Write. It then reassembles the reply in Receive by scanning a persistent receive buffer for a
 * header whose CRC checks out. ComTCP and ComUDP supply Read and Write over a TCP stream to port
 * 2603, or over UDP datagrams prefixed with an 8-byte device id. Init creates the transport used
 * by every other ActiveX member, and closes any earlier one first.
 */
using System;
using System.Collections;

using DALRIVIO.LibCom;
using DALRIVIO.LibCom.Wrappers;

namespace DALRIVIO.LibCom
{
	[System.Runtime.InteropServices.ComVisible(true)]
	public class ActiveX
	{

		/// <summary>
		/// Current transport; null before Init, after Close, or when Init fails. Command, Command3
		/// and Command4 check it, while the other members pass it on unchecked.
		/// </summary>
		private Com conn;
		/// <summary>
		/// Reply bytes of the most recent Command, Command3 or Command4 call, exposed as hex
		/// through Reply; reset to null before each request.
		/// </summary>
		private byte[] reply;
		/// <summary>
		/// Transport name from the last successful Init ("TCP", "UDP" or "RS232"), cleared by
		/// Close; IsConnected and DeviceId branch on it.
		/// </summary>
		private string type = "";
		/// <summary>
		/// Kept so the DeviceId setter can rebuild the UDP transport toward the same host.
		/// </summary>
		private string target = "";
		/// <summary>
		/// Copy of the id last applied through the DeviceId setter; the getter reports this field
		/// rather than asking the transport.
		/// </summary>
		private byte[] deviceId = new byte[8];

		#region " Status and Config "

		/// <summary>
		/// Reads raw bytes at the path and returns them as uppercase hex, e.g. {0x0A, 0xFF} gives
		/// "0AFF"; an unsupported path length or a null read both give "".
		/// </summary>
		public string ConfigRead(object[] path)
		{
			Config.ConfigPath p = ListToPath(path);
			byte[] buf = null;
			if (p != null)
				buf = Config.Read(conn, p);
            
			if (buf != null)
				return HexStr(buf);
			else
                return "";
		}

		/// <summary>
		/// Data must be a non-empty, even-length hex string; otherwise res stays -1 and false is
		/// returned without contacting the device. True only when Config.Write returns 0.
		/// </summary>
		public bool ConfigWrite(object[] path, string data)
		{
			Config.ConfigPath p = ListToPath(path);
			int res = -1;
            if (data.Length != 0 && data.Length % 2 == 0 && p != null)
				res = Config.Write(conn, p, HexStrToArr(data));
			if (res != 0)
				return false;
			return true;
		}

		/// <summary>
		/// True only when the path is valid and Config.Delete returns 0.
		/// </summary>
		public bool ConfigDelete(object[] path)
		{
			Config.ConfigPath p = ListToPath(path);
			int res = -1;
			if (p != null)
				res = Config.Delete(conn, p);
			if (res != 0)
				return false;
			return true;
		}

		/// <summary>
		/// The default must be exactly two hex digits; it is decoded as the fallback byte and the
		/// result re-encoded, so "1f" can come back as "1F". Any other default length, or a bad
		/// path, returns defval unchanged without a device call.
		/// </summary>
		public string ConfigReadByte(object[] path, string defval)
		{
			Config.ConfigPath p = ListToPath(path);
			byte[] arr = new byte[1];

			if (defval.Length == 2 && p != null)
			{
				arr[0] = Config.ReadByte(conn, p, HexStrToArr(defval)[0]);
				return HexStr(arr);
			}
			else
                return defval;
		}

		public bool ConfigWriteByte(object[] path, string data)
		{
			Config.ConfigPath p = ListToPath(path);
			int res = -1;
			if (data.Length == 2 && p != null)
				res = Config.WriteByte(conn, p, HexStrToArr(data)[0]);
			if (res != 0)
				return false;
			return true;
		}

		/// <summary>
		/// The default is narrowed to ushort for the call (70000 becomes 4464 in an unchecked
		/// context), but an invalid path returns the original int. The result is widened from
		/// ushort, so it is never negative.
		/// </summary>
		public int ConfigReadShort(object[] path, int defval)
		{
			Config.ConfigPath p = ListToPath(path);

			if (p != null)
				return (int)Config.ReadShort(conn, p, (ushort)defval);
			else
                return defval;
		}

		/// <summary>
		/// Data is narrowed to ushort, so in an unchecked context -1 is written as 0xFFFF.
		/// </summary>
		public bool ConfigWriteShort(object[] path, int data)
		{
			Config.ConfigPath p = ListToPath(path);
			int res = -1;
			if (p != null)
				res = Config.WriteShort(conn, p, (ushort)data);
			if (res != 0)
				return false;
			return true;
		}

		/// <summary>
		/// The int default is reinterpreted as uint, and the result is cast back, so a stored
		/// 0xFFFFFFFF reads as -1.
		/// </summary>
		public int ConfigReadLong(object[] path, int defval)
		{
			Config.ConfigPath p = ListToPath(path);

			if (p != null)
				return (int)Config.ReadLong(conn, p, (uint)defval);
			else
				return defval;
		}

		/// <summary>
		/// The int is reinterpreted as uint, so -1 is written as 0xFFFFFFFF.
		/// </summary>
		public bool ConfigWriteLong(object[] path, int data)
		{
			Config.ConfigPath p = ListToPath(path);
			int res = -1;
			if (p != null)
				res = Config.WriteLong(conn, p, (uint)data);
			if (res != 0)
				return false;
            return true;
		}

		public float ConfigReadFloat(object[] path, float defval)
		{
			Config.ConfigPath p = ListToPath(path);
            
			if (p != null)
				return Config.ReadFloat(conn, p, defval);
			else
				return defval;
		}

		public bool ConfigWriteFloat(object[] path, float data)
		{
            Config.ConfigPath p = ListToPath(path);
			int res = -1;
			if (p != null)
				res =Config.WriteFloat(conn, p, data);
			if (res != 0)
				return false;
			return true;
		}

		/// <summary>
		/// A null from Config.ReadString and an invalid path both map to "", so an empty string
		/// cannot be told apart from a failure.
		/// </summary>
		public string ConfigReadString(object[] path)
		{
			Config.ConfigPath p = ListToPath(path);
			string data = null;
			if (p != null)
				data = Config.ReadString(conn, p);
			if (data == null)
                return "";
			return data;
		}

		public bool ConfigWriteString(object[] path, string data)
		{
			Config.ConfigPath p = ListToPath(path);
			int res = -1;
			if (p != null)
				res = Config.WriteString(conn, p, data);
			if (res != 0)
				return false;
			return true;
		}

		/// <summary>
		/// Accepts 1 to 4 elements; each must be a boxed int, because the (int) unboxing throws
		/// InvalidCastException for other boxed types such as short or double. Each value is then
		/// narrowed to ushort. Any other length, including 0, yields null, which every caller
		/// treats as failure; a null array throws on Length.
		/// </summary>
		private Config.ConfigPath ListToPath(object[] path)
		{
			Config.ConfigPath p = null;
			if (path.Length == 1)
				p = new Config.ConfigPath((ushort)(int)path[0]);
			else if (path.Length == 2)
				p = new Config.ConfigPath((ushort)(int)path[0], (ushort)(int)path[1]);
			else if (path.Length == 3)
				p = new Config.ConfigPath((ushort)(int)path[0], (ushort)(int)path[1], (ushort)(int)path[2]);
			else if (path.Length == 4)
				p = new Config.ConfigPath((ushort)(int)path[0], (ushort)(int)path[1], (ushort)(int)path[2], (ushort)(int)path[3]);
			return p;
		}

		#endregion
		#region " Utils "

		/// <summary>
		/// Two uppercase hex digits per byte, high nibble first: nibble 12 plus 0x37 gives 'C', and
		/// nibble 3 plus 0x30 gives '3', so 0x3C gives "3C". rdx advances twice per byte, once by
		/// ++rdx and once by the loop. An empty array gives "".
		/// </summary>
		private static string HexStr(byte[] p)
		{
			char[] res = new char[p.Length * 2];
			byte hi;
			for (int idx = 0, rdx = 0; idx < p.Length; idx++, rdx++)
			{
				hi = (byte)(p[idx] >> 4);
				res[rdx] = (char)((hi > 9) ? (hi + 0x37) : (hi + 0x30));
				hi = (byte)(p[idx] & 0x0f);
				res[++rdx] = (char)((hi > 9) ? (hi + 0x37) : (hi + 0x30));
			}

			return new string(res);
		}

		/// <summary>
		/// Parses each pair of hex digits in either case; a non-hex pair throws FormatException,
		/// and an odd length throws on the last Substring. Callers check the length first.
		/// </summary>
		private static byte[] HexStrToArr(string hex)
		{
			int len = hex.Length;
			byte[] res = new byte[len / 2];

			for (int i = 0; i < len; i += 2)
				res[i / 2] = Convert.ToByte(hex.Substring(i, 2), 16);

			return res;
		}

		#endregion
		#region " Status "
		/// <summary>
		/// Same flow as ConfigRead, reading through the Status wrapper instead.
		/// </summary>
		public string StatusRead(object[] path)
		{
			Config.ConfigPath p = ListToPath(path);
             byte[] buf = null;
			if (p != null)
				buf = Status.Read(conn, p);
             if (buf != null)
				return HexStr(buf);
			else
                return "";
		}

		/// <summary>
		/// Same two-hex-digit default rule as ConfigReadByte, applied to Status.ReadByte.
		/// </summary>
		public string StatusReadByte(object[] path, string defval)
		{
			Config.ConfigPath p = ListToPath(path);
			byte[] arr = new byte[1];

			if (defval.Length == 2 && p != null)
			{
				arr[0] = Status.ReadByte(conn, p, HexStrToArr(defval)[0]);
    			return HexStr(arr);
			}
			else
                return defval;
		}

		/// <summary>
		/// The default is narrowed to ushort for the call; an invalid path returns it unnarrowed.
		/// </summary>
		public int StatusReadShort(object[] path, int defval)
		{
			Config.ConfigPath p = ListToPath(path);

			if (p != null)
				return (int)Status.ReadShort(conn, p, (ushort)defval);
			else
                return defval;
		}

		/// <summary>
		/// Same uint reinterpretation as ConfigReadLong.
		/// </summary>
		public int StatusReadLong(object[] path, int defval)
		{
			Config.ConfigPath p = ListToPath(path);

			if (p != null)
				return (int)Status.ReadLong(conn, p, (uint)defval);
			else
                return defval;
		}

		public float StatusReadFloat(object[] path, float defval)
		{
			Config.ConfigPath p = ListToPath(path);

			if (p != null)
				return Status.ReadFloat(conn, p, defval);
			else
                return defval;
		}

		/// <summary>
		/// Null data and an invalid path both yield "".
		/// </summary>
		public string StatusReadString(object[] path)
		{
			Config.ConfigPath p = ListToPath(path);
			string data = null;
			if (p != null)
				data = Status.ReadString(conn, p);
			if (data == null)
                return "";
			else
                return data;
		}


		#endregion
		#region " Lua "
		/// <summary>
		/// Forwards the line to the Lua wrapper; a failed request yields "" instead of null.
		/// </summary>
		public string LuaCommand(string command)
		{
			string res = Lua.Command(conn, command);

			if (res != null)
				return res;
			else
				return "";
		}

		/// <summary>
		/// The wrapper escapes the code into a single command line; a failure yields "".
		/// </summary>
		public string LuaLoadCode(string code)
		{
			string res = Lua.LoadCode(conn, code);

			if (res != null)
				return res;
			else
				return "";
		}

		#endregion
		#region " Com "
		/// <summary>
		/// Close runs first, so the previous transport is released and type cleared even if the new
		/// one cannot be built. Constructor exceptions, such as a refused TCP connection or an
		/// unparsable UDP address, are swallowed and reported as false. An unknown type leaves conn
		/// null and also returns false. type and target change only on success.
		/// </summary>
		public bool Init(string type, string target)
		{
			Close();

			try
			{
				if (type == "TCP")
				{
					conn = new ComTCP(target);
				}
				else if (type == "UDP")
				{
					conn = new ComUDP(target);
				}
				else if (type == "RS232")
				{
					conn = new ComRS232(target);
				}
			}
			catch (Exception)
			{
			}

			if (conn != null)
			{
				this.target = target;
				this.type = type;
				return true;
			}
			else
				return false;
		}

		public void Close()
		{
			// TCP and UDP transports are disposed before the reference is dropped; target is kept.
			if (conn != null)
			{
				if (conn is ComTCP)
					((ComTCP)conn).Dispose();
				else if (conn is ComUDP)
					((ComUDP)conn).Dispose();

				conn = null;
			}
			type = "";
		}

		/// <summary>
		/// Reports a live state only for TCP, checked through ComTCP.IsConnected; every other
		/// transport type, or no transport, reads as false.
		/// </summary>
		public bool IsConnected
		{
			get
			{
				if (type == "TCP" && ((ComTCP)conn).IsConnected)
					return true;
				return false;
			}
		}

		/// <summary>
		/// Forwards to the transport, so it needs a successful Init first; with conn null, the
		/// access throws.
		/// </summary>
		public bool ReInitOnFailure
		{
			get { return conn.ReInitOnFailure; }
			set { conn.ReInitOnFailure = value; }
		}

		/// <summary>
		/// UDP only: hex of the stored id, e.g. eight 0x01 bytes give "0101010101010101"; "" for
		/// other transports.
		/// </summary>
		public string DeviceId
		{
			get
			{
				if (type == "UDP")
					return BitConverter.ToString(deviceId).Replace("-", "");
				else
                    return "";
			}
			set
			{
				// Applies only in UDP mode with a non-empty, even-length hex string. The current
				// socket set is disposed and a new ComUDP is created toward the same target using
				// the new id. At most 8 bytes are copied into the stored id.
				if (type == "UDP")
				{
					byte[] b;
					StringToByteArray(value, out b);
					if (b != null)
					{
						((ComUDP)conn).Dispose();
						conn = new ComUDP(target, b);
						Array.Copy(b, deviceId, Math.Min(deviceId.Length, b.Length));
					}
				}
			}
		}

		/// <summary>
		/// Hex of the last reply without separators; "" before any command or after a failed one
		/// resets it.
		/// </summary>
		public string Reply
		{
			get
			{
				if (reply != null)
					return BitConverter.ToString(reply).Replace("-", "");
				else
					return "";
			}
		}

		/// <summary>
		/// Module and command arrive as floats and are truncated to ushort; the request has no
		/// payload and waits for data.
		/// </summary>
		public int Command(float module, float command)
		{
			if (conn == null)
				return -1;
			reply = null;
			return conn.Command((ushort)module, (ushort)command, null, 0, 0, out reply, true);
		}

		/// <summary>
		/// Invalid hex (empty or odd length) sends the request with no payload rather than failing;
		/// a null string throws.
		/// </summary>
		public int Command3(float module, float command, string data)
		{
			if (conn == null)
				return -1;
			reply = null;
			byte[] d;
			StringToByteArray(data, out d);
			return conn.Command((ushort)module, (ushort)command, d, 0, d == null ? 0 : d.Length, out reply, true);
		}

		/// <summary>
		/// Any nonzero WaitForData is treated as true.
		/// </summary>
		public int Command4(float module, float command, string data, float WaitForData)
		{
			if (conn == null)
				return -1;
			reply = null;
			byte[] d;
			StringToByteArray(data, out d);
			return conn.Command((ushort)module, (ushort)command, d, 0, d == null ? 0 : d.Length, out reply, (WaitForData != 0));
		}

		/// <summary>
		/// Truncates the float to int and returns its bytes in machine byte order; on a
		/// little-endian host 258 gives "02010000".
		/// </summary>
		public string IntToString(float number)
		{
			int i = (int)number;
			byte[] d = BitConverter.GetBytes(i);
			return BitConverter.ToString(d).Replace("-", "");
		}

		/// <summary>
		/// Returns the single's bytes in machine byte order; on a little-endian host 1.0 gives
		/// "0000803F".
		/// </summary>
		public string FloatToString(float number)
		{
			byte[] d = BitConverter.GetBytes(number);
			return BitConverter.ToString(d).Replace("-", "");
		}

        /// <summary>
        /// Leaves bytes null on an empty or odd-length string, and callers treat that as no
        /// payload; non-hex digits throw FormatException.
        /// </summary>
        private void StringToByteArray(string stringbytes, out byte[] bytes)
		{
			bytes = null;
            if (stringbytes.Length == 0 || stringbytes.Length % 2 != 0)
				return;
			bytes = new byte[stringbytes.Length / 2];
			for (int i = 0; i < bytes.Length; i++)
				bytes[i] = Convert.ToByte(stringbytes.Substring(i * 2, 2), 16);
		}
		#endregion

	}
}
namespace DALRIVIO.LibCom.Wrappers
{
	/// <summary>
	/// Lua module methods.
	/// </summary>
	public static class Lua
	{
		/// <summary>
		/// The line is ASCII-encoded, so non-ASCII characters become '?'. It is sent to the Lua
		/// module's RcvLine command, and the reply is decoded as ASCII; null on a nonzero result.
		/// </summary>
		public static string Command(Com com, string command)
		{
			byte[] reply, cmdBytes;
			int result;
			System.Text.ASCIIEncoding encoding = new System.Text.ASCIIEncoding();
            
			cmdBytes = encoding.GetBytes(command);
			result = com.Command((ushort)Modules.Lua, (ushort)Commands.Lua.RcvLine, cmdBytes, 0, cmdBytes.Length, out reply, true);

			if (result != 0 || reply == null)
				return null;
			else
				return encoding.GetString(reply);
		}

		/// <summary>
		/// Wraps the code in a single loadstring(...)() line so multi-line code travels as one
		/// RcvLine request, e.g. a"b plus a newline plus c becomes loadstring("a\"b\nc")().
		/// </summary>
		public static string LoadCode(Com com, string code)
		{
			byte[] reply, codeBytes;
			// Backslashes must be doubled before quotes and newlines are escaped; otherwise the
			// backslashes added for those escapes would be doubled as well. Carriage returns are
			// dropped.
			string command = "loadstring(\"" + code.Replace("\\", "\\\\").Replace("\"", "\\\"").Replace("\n", "\\n").Replace("\r", "") + "\")()";
			int result;
			System.Text.ASCIIEncoding encoding = new System.Text.ASCIIEncoding();
            
			codeBytes = encoding.GetBytes(command);
			result = com.Command((ushort)Modules.Lua, (ushort)Commands.Lua.RcvLine, codeBytes, 0, codeBytes.Length, out reply, true);
            
			if (result != 0 || reply == null)
				return null;
			else
				return encoding.GetString(reply);
		}
	}
}
namespace DALRIVIO.LibCom
{
	/// <summary>
	/// Abstract device communication transport base class.
	/// </summary>
	public abstract class Com
	{
		/// <summary>
		/// Milliseconds allowed for the Receive that waits for each reply.
		/// </summary>
		public int Timeout = 1000;
		/// <summary>
		/// Incremented per request and wrapping from 255 to 0; replies are matched to their request
		/// through header byte 7.
		/// </summary>
		private byte sequence = 0; // same sequence is used for messages

		/// <summary>
		/// Receive accumulation buffer; count holds the number of valid bytes at its front, and
		/// leftovers survive between Receive calls.
		/// </summary>
		private byte[] buffer = new byte [8192];
		/// <summary>
		/// Bytes discarded while searching for headers are appended here until it fills; extracount
		/// is the used length, and nothing here clears it.
		/// </summary>
		public byte[] extra = new byte[32768];
		public int extracount = 0;
		private int count = 0;
		private bool reInitOnFailure = false;

		/// <summary>
		/// Implementations return the number of bytes read, or 0 when nothing arrived.
		/// </summary>
		public abstract int Read(byte[] buffer, int offset, int count, int timeout);

		public abstract int Write(byte[] buffer, int offset, int count, int timeout);

		/// <summary>
		/// Base transports have nothing to reconnect.
		/// </summary>
		public virtual void ReInit()
		{
		}

		/// <summary>
		/// Base transports always report connected, so the retry in Command never fires for them.
		/// </summary>
		public virtual bool IsConnected
		{
			get { return true; }
		}

		/// <summary>
		/// Specifies if reconnection is attempted on command failure.
		/// </summary>
		public virtual bool ReInitOnFailure
		{
			get { return reInitOnFailure; }
			set { reInitOnFailure = value; }
		}

		/// <summary>
		/// These overloads all funnel into the seven-argument Command, using offset 0 and
		/// waitForData true, and discard the reply when no out parameter is given.
		/// </summary>
		public virtual int Command(ushort module, ushort command)
		{
			byte[] reply;
			return this.Command(module, command, null, 0, 0, out reply, true);
		}

		public virtual int Command(ushort module, ushort command, out byte[] reply)
		{
			return this.Command(module, command, null, 0, 0, out reply, true);
		}

		public virtual int Command(ushort module, ushort command, byte[] data, int datalen)
		{
			byte[] reply;
			return this.Command(module, command, data, 0, datalen, out reply, true);
		}

		public virtual int Command(ushort module, ushort command, byte[] data, int offset, int datalen)
		{
			byte[] reply;
			return this.Command(module, command, data, offset, datalen, out reply, true);
		}

		public virtual int Command(ushort module, ushort command, byte[] data, int datalen, out byte[] reply)
		{
			return this.Command(module, command, data, 0, datalen, out reply, true);
		}

		/// <summary>
		/// Retries exactly once, and only when enabled, when the first attempt returned -1 and the
		/// transport reports itself disconnected. The resend uses a fresh sequence number.
		/// </summary>
		public virtual int Command(ushort module, ushort command, byte[] data, int offset, int datalen, out byte[] reply, bool waitForData)
		{
			int result = this.CommandInt(module, command, data, offset, datalen, out reply, waitForData);

			if (this.reInitOnFailure && result == -1 && !this.IsConnected)
			{
				this.ReInit();
				result = this.CommandInt(module, command, data, offset, datalen, out reply, waitForData);
			}

			return result;
		}

		protected virtual int CommandInt(ushort module, ushort command, byte[] data, int offset, int datalen, out byte[] reply, bool waitForData)
		{
			int result;
			// Header layout: bytes 0-1 module, 2-3 command, 4-5 payload length and 8-9 header CRC
			// (both filled by Send), 6 flags, 7 sequence.
			byte[] header = new byte[10];
			reply = null;

			sequence++;

			Endian.BE.Write16(header, 0, module);
			Endian.BE.Write16(header, 2, command);
			header[6] = 0x00;	// No ACK, no router addressing
			header[7] = sequence;

			Send(header, data, offset, datalen);

			result = 0;
			byte[] rcvHeader, rcvData, rcvBuf;
			int idx;
			do
			{
				// if already received, IDLE timeout; no data is smaller than msg contents length
				rcvData = null;
                if (result == 0)
                    result = Receive(out rcvHeader, out rcvData, this.Timeout);
                else
                    result = Receive(out rcvHeader, out rcvData, 20000);

				// Frames carrying this sequence append their payload, so a 4-byte frame followed
				// by a 6-byte frame yields a 10-byte reply. A frame with another sequence, or a
				// timeout, discards everything gathered so far.
				if (rcvHeader != null && rcvHeader[7] == sequence)
				{
					if (rcvData != null && rcvData.Length > 0)
					{
						// support multipart replies
						idx = 0;
						if (reply == null)
						{
							rcvBuf = new byte[rcvData.Length];
						}
						else
						{
							rcvBuf = new byte[reply.Length + rcvData.Length];
							Array.Copy(reply, rcvBuf, reply.Length);
							idx = reply.Length;
						}
						Array.Copy(rcvData, 0, rcvBuf, idx, rcvData.Length);
						reply = rcvBuf;
					}
				}
				else
				{
					reply = null;
				}
			} while (
				result == 0
				&& (rcvHeader == null || rcvHeader[7] != sequence || Endian.BE.Read16(rcvHeader, 0) != module || Endian.BE.Read16(rcvHeader, 2) != command || (waitForData && result != 0))
				);

			// Callers always get a non-null array; an empty one means no data.
			if (reply == null)
				reply = new byte[0];

			return result;
		}

		/// <summary>
		/// <paramref name="header">Must be a 10-byte buffer. </paramref>
		/// </summary>
		public virtual int Send(byte[] header, byte[] data, int offset, int datalen)
		{
			Endian.BE.Write16(header, 4, (ushort)datalen);
			Endian.BE.Write16(header, 8, CRC.CRC16(header, 8));
			if (datalen > 0)
			{
				// create buffers with no offset
				byte[] sndHeader = new byte[10 + datalen + 2];
				Array.Copy(header, sndHeader, 10);
				Array.Copy(data, offset, sndHeader, 10, datalen);
				Endian.BE.Write16(sndHeader, 10 + datalen, CRC.CRC16(data, offset, datalen));

				Write(sndHeader, 0, 10 + datalen + 2, 0);
			}
			else
			{
				Write(header, 0, 10, 0);
			}
			return 0;
		}

		/// <summary>
		/// The first Read fills as much free buffer space as it can. After that, each 10-byte
		/// window whose CRC16 evaluates to zero is taken as a header. A complete message is copied
		/// out and removed from the front, and its status is the low nibble of flag byte 6. A
		/// payload that does not arrive in time or fails CheckDataCRC drops bytes through that
		/// offset and returns -1.
		/// </summary>
		public virtual int Receive(out byte[] header, out byte[] data, int timeout)
		{
			int i, l;
			TimeSpan spent = TimeSpan.Zero;
			DateTime start = DateTime.Now;

			count += this.Read(buffer, count, buffer.Length - count, timeout);

			do
			{
				// Further reads ask only for enough bytes to reach 10, within the time left.
				if (count >= 10 || (count += this.Read(buffer, count, 10 - count, Math.Max(0, timeout - (int)spent.TotalMilliseconds))) >= 10)
				{
					for (i = 0; i <= count - 10; i++)
					{
						if (CRC.CRC16(buffer, i, 10) == 0x0000)
						{
							// msg with header
							l = Endian.BE.Read16(buffer, i + 4);
							if (l > 0)
							{
								// msg has data contents
								while (count - i < this.MsgLength(l) && spent.TotalMilliseconds < timeout)
								{
									// wait for more data
									spent = DateTime.Now - start;
									count += this.Read(buffer, count, this.MsgLength(l) - (count - i), Math.Max(0, timeout - (int)spent.TotalMilliseconds));
								}
								if (count - i >= this.MsgLength(l) && CheckDataCRC(buffer, i + 10, l) == 0x0000)
								{
									// msg complete
									header = new byte[10];
	                                Array.Copy(buffer, i, header, 0, 10);
									data = new byte[l];
	                                Array.Copy(buffer, i + 10, data, 0, l);
	                                Array.Copy(buffer, i + this.MsgLength(l), buffer, 0, this.count - i - this.MsgLength(l));
	                                count -= (i + this.MsgLength(l));

	                                return (header[6] & 0x0F);
								}

								// msg corrupt, skip
								header = null;
								data = null;
								Array.Copy(buffer, i + 1, buffer, 0, count - i - 1);
								count -= i + 1;
								return -1;
							}
							else
							{
								// msg without extra contents. there might be an identical un-crc'ed msg in the front. this happens on receiving acks and some other messages like PRODINFO and C_PING
								if (i != 0)
								{
									Array.Copy(buffer, 0, extra, extracount, Math.Min(extra.Length - extracount, i));
									extracount = Math.Min(extra.Length, extracount + i);
								}

								header = new byte[10];
	                            Array.Copy(buffer, i, header, 0, 10);
								data = new byte[0];
	                            Array.Copy(buffer, i + 10, buffer, 0, count - i - 10);
	                            count -= (i + 10);
								return (header[6] & 0x0F);
							}
						}
					}
					// log at least the last 9 not checked bytes
					Array.Copy(buffer, 0, extra, extracount, Math.Min(extra.Length - extracount, count - 9));
					extracount = Math.Min(extra.Length, extracount + count - 9);
					Array.Copy(buffer, count - 9, buffer, 0, 9);
					count = 9;
				}

				spent = DateTime.Now - start;
			} while (spent.TotalMilliseconds < timeout);
			// log rest of buffer if non-blocking
			if (timeout == 1 && count > 0)
			{
				Array.Copy(buffer, 0, extra, extracount, Math.Min(extra.Length - extracount, count));
				extracount = Math.Min(extra.Length, extracount + count);
				count = 0;
			}

			// timeout
			header = null;
			data = null;
			return -1;
		}

		/// <summary>
		/// Base frame length counts the header and payload only.
		/// </summary>
		protected virtual int MsgLength(int datalen)
		{
			return (10 + datalen);
		}

		/// <summary>
		/// Base transports accept every payload; zero means valid.
		/// </summary>
		protected virtual int CheckDataCRC(byte[] buffer, int offset, int datalen)
		{
			return 0;
		}

	}
}
namespace DALRIVIO.LibCom
{
	/// <summary>
	/// Basic TCP/IP transport for modular low-bus messages.
	/// </summary>
	public class ComTCP : Com, IDisposable
	{
        #region " Variables "
		/// <summary>
		/// Default port where ICP uses TCP/IP.
		/// </summary>
		const int COM_TCPIP_PORT = 2603;
        /// <summary>
        /// Makes repeated Dispose calls no-ops.
        /// </summary>
        private bool disposed = false;
		System.Net.Sockets.TcpClient conn;
		private string hostname = "";
		/// <summary>
		/// When a read failure is detected, the client is assumed to be disconnected. When a failure occurs, read returns zero, while
		/// normal behavior is to block until timeout occurs or there is data to read. 
		/// </summary>
		private bool readFailed = false;
        #endregion " Variables "
        #region " Constructor, Destructor "
		/// <summary>
		/// Connects synchronously to port 2603; on failure the client is closed and the exception
		/// rethrown, which Init catches.
		/// </summary>
		public ComTCP(string hostname)
		{
			conn = new System.Net.Sockets.TcpClient();
			try
			{
				conn.Connect(hostname, COM_TCPIP_PORT);
			}
			catch (Exception)
			{
				conn.Close();
				throw;
			}
			this.hostname = hostname;
		}
		#endregion " Constructor, Destructor "
		#region " IDisposable "
		/// <summary>
		/// Closes the socket and client and drops the reference, so later reads and writes on this
		/// instance no longer reach a connection.
		/// </summary>
		public void Dispose()
		{
			if (!this.disposed)
			{
				this.conn.Client.Close();
				this.conn.Close();
				this.conn = null;
				this.disposed = true;
			}
			GC.SuppressFinalize(this);
		}
		#endregion " IDisposable "
		#region " Methods "
                
		#region " ReInit "

		/// <summary>
		/// Closes the connection and attempts to open it again.
		/// </summary>
		public override void ReInit()
		{
			conn.Client.Close();
			conn.Close();
			conn = null;
			GC.Collect();
			readFailed = false;
			conn = new System.Net.Sockets.TcpClient();
			try
			{
				conn.Connect(hostname, COM_TCPIP_PORT);
			}
			catch (Exception e)
			{
				System.Diagnostics.Trace.WriteLine(e.Message);
			}
		}
        #endregion " ReInit "
        #region " IsConnected "

		/// <summary>
		/// Checks if there is an active connection.
		/// </summary>
		/// <returns>Boolean value of the status.</returns>
		public override bool IsConnected
		{
			get
			{
				// False once a read has seen the stream close, or when the client itself reports
				// no connection.
				if (!readFailed && conn.Connected)
					return true;

				return false;
			}
		}
		#endregion " IsConnected "
		#region " Read "
		/// <summary>
		/// General function for reading data from TCP.
		/// </summary>
		/// <param name="buffer">Buffer where read data will be written.</param>
		/// <param name="offset">Offset in the buffer where read will begin.</param>
		/// <param name="count">Number of bytes to attempt reading.</param>
		/// <param name="timeout">Timeout in milliseconds to wait for data before returning. A value of 0 or less uses 5000.</param>
		/// <returns>Number of bytes read from the TCP connection.</returns>
		public override int Read(byte[] buffer, int offset, int count, int timeout)
		{
			DateTime start = DateTime.Now;
			int result = 0;

			try
			{
				if (timeout <= 0)
					conn.GetStream().ReadTimeout = 5000;
				else
					conn.GetStream().ReadTimeout = timeout;

				result = conn.GetStream().Read(buffer, offset, count);
				if (result == 0 && DateTime.Now - start < TimeSpan.FromMilliseconds(timeout))
				{
					readFailed = true;
				}
			}
			catch (Exception e)
			{
				System.Diagnostics.Trace.WriteLine(e.Message);
			}

			return result;
		}
        #endregion " Read "
        #region " Write "
		/// <summary>
		/// General function for writing binary data to TCP.
		/// </summary>
		/// <param name="buffer">Buffer where the data to be written resides.</param>
		/// <param name="offset">Offset in the buffer where writing begins.</param>
		/// <param name="count">Number of bytes to be written.</param>
		/// <returns>Always 0.</returns>
		public override int Write(byte[] buffer, int offset, int count, int timeout)
		{
			try
			{
				if (timeout <= 0)
					conn.GetStream().WriteTimeout = System.Threading.Timeout.Infinite;
				else
					conn.GetStream().WriteTimeout = timeout;

				conn.GetStream().Write(buffer, offset, count);
			}
			catch (Exception e)
			{
				System.Diagnostics.Trace.WriteLine(e.Message);
			}

			return 0;
		}
        #endregion " Write "
        #endregion " Methods "

	}
}
namespace DALRIVIO.LibCom
{
	/// <summary>
	/// Basic UDP broadcast transport for low-bus messages.
	/// </summary>
	public class ComUDP : Com, IDisposable
	{
        #region " Variables "
		private static int COM_TCPIP_PORT = 2603;

		private bool disposed = false;
		/// <summary>
		/// Id used by the one-argument constructor.
		/// </summary>
		public static byte[] DEVICE_ID_BROADCAST = new byte[8]
        {
			0xff, 0xff, 0xff, 0xff, 0xff, 0xff, 0xff, 0xff      
        };

		/// <summary>
		/// One socket per local IPv4 address in broadcast mode, or a single socket on an ephemeral
		/// port for a unicast IPv4 target.
		/// </summary>
		System.Collections.ArrayList sockets = new System.Collections.ArrayList();
		/// <summary>
		/// Prefixed to every outgoing datagram.
		/// </summary>
		private byte[] deviceId = new byte[8];

		System.Net.EndPoint remoteEnd;
        #endregion " Variables "
        #region " Constructor, Destructor "
		public ComUDP(string host)
			: this(host, DEVICE_ID_BROADCAST)
		{
		}

		/// <summary>
		/// Copies at most 8 id bytes. Only the exact broadcast string selects broadcast mode; other
		/// hosts go through IPAddress.Parse, which throws on host names. A non-IPv4 address creates
		/// no socket, so nothing is sent or received.
		/// </summary>
		public ComUDP(string host, byte[] deviceId)
		{
			Array.Copy(deviceId, this.deviceId, Math.Min(8, deviceId.Length));
			if (host == System.Net.IPAddress.Broadcast.ToString()) //"255.255.255.255"
			{
				this.remoteEnd = new System.Net.IPEndPoint(System.Net.IPAddress.Broadcast, COM_TCPIP_PORT);
				this.UpdateBroadcastSockets();
			}
			else
			{
				this.remoteEnd = new System.Net.IPEndPoint(System.Net.IPAddress.Parse(host), COM_TCPIP_PORT);
				if (this.remoteEnd.AddressFamily == System.Net.Sockets.AddressFamily.InterNetwork)
				{
					System.Net.Sockets.Socket s = new System.Net.Sockets.Socket(this.remoteEnd.AddressFamily, System.Net.Sockets.SocketType.Dgram, System.Net.Sockets.ProtocolType.Udp);
					s.Bind(new System.Net.IPEndPoint(System.Net.IPAddress.Any, 0));
					s.EnableBroadcast = true;
					this.sockets.Add(s);
				}
			}
		}
		#endregion " Constructor, Destructor "
		#region " IDisposable Members "

		/// <summary>
		/// Closes every socket and empties the list; repeated calls do nothing.
		/// </summary>
		public void Dispose()
		{
			if (!this.disposed)
			{
				foreach (System.Net.Sockets.Socket s in this.sockets)
				{
					s.Close();
				}
				this.sockets.Clear();
				this.disposed = true;
			}
			GC.SuppressFinalize(this);
		}
		#endregion " IDisposable Members "
		#region " Methods "
        #region " Read "
		/// <summary>
		/// Refreshes the socket set, then Select waits up to timeout milliseconds (converted to
		/// microseconds) across all sockets. Select prunes the list it is given, which is why a
		/// copy is passed. One datagram is read from the first ready socket.
		/// </summary>
		public override int Read(byte[] buffer, int offset, int count, int timeout)
		{
			this.UpdateBroadcastSockets();
			int c = 0;
			
			System.Net.EndPoint end = new System.Net.IPEndPoint(System.Net.IPAddress.Any, 0);
			ArrayList s = new ArrayList(this.sockets);
			try
			{
				System.Net.Sockets.Socket.Select(s, null, null, timeout * 1000);
				if (s.Count > 0)
				{
					c = ((System.Net.Sockets.Socket)s[0]).ReceiveFrom(buffer, offset, count, System.Net.Sockets.SocketFlags.None, ref end);
				}
			}
			catch (Exception e)
			{
				System.Diagnostics.Trace.WriteLine(e.Message);
			}

			return c;
		}

		/// <summary>
		/// Also reports the sender's address; it stays IPAddress.Any when nothing arrived.
		/// </summary>
		public int Read(byte[] buffer, int offset, int count, int timeout, out System.Net.IPAddress source)
		{
			this.UpdateBroadcastSockets();
			int c = 0;
			source = System.Net.IPAddress.Any;
			System.Net.EndPoint end = new System.Net.IPEndPoint(System.Net.IPAddress.Any, 0);
			ArrayList s = new ArrayList(this.sockets);
			try
			{
				System.Net.Sockets.Socket.Select(s, null, null, timeout * 1000);
				if (s.Count > 0)
				{
					c = ((System.Net.Sockets.Socket)s[0]).ReceiveFrom(buffer, offset, count, System.Net.Sockets.SocketFlags.None, ref end);
				}
			}
			catch (Exception e)
			{
				System.Diagnostics.Trace.WriteLine(e.Message);
			}
			source = ((System.Net.IPEndPoint)end).Address;

			return c;
		}
        #endregion " Read "
        #region " Write "
		/// <summary>
		/// Prepends the 8-byte id, so a 10-byte header becomes an 18-byte datagram, and sends that
		/// same datagram from every socket to remoteEnd. An exception stops the remaining sends, is
		/// traced, and 0 is returned.
		/// </summary>
		public override int Write(byte[] buffer, int offset, int count, int timeout)
		{
			byte[] d = new byte[8 + count];
			try
			{
				Array.Copy(this.deviceId, 0, d, 0, 8);
				Array.Copy(buffer, offset, d, 8, count);
				this.UpdateBroadcastSockets();
				foreach (System.Net.Sockets.Socket s in this.sockets)
				{
					s.SendTo(d, this.remoteEnd);
				}
			}
			catch (Exception e)
			{
				System.Diagnostics.Trace.WriteLine(e.Message);
			}
			return 0;
		}
		#endregion " Write "
		#region " Sockets "
		/// <summary>
		/// Acts only in broadcast mode, resolving the host's addresses on every Read and Write. It
		/// binds a broadcast-enabled socket to each local IPv4 address that lacks one; a failed
		/// bind is traced and retried on the next call.
		/// </summary>
		private void UpdateBroadcastSockets()
		{
			ArrayList close = new ArrayList();
			bool exists = false;
			
			if (((System.Net.IPEndPoint)this.remoteEnd).Address == System.Net.IPAddress.Broadcast)
			{
				System.Net.IPHostEntry ent = System.Net.Dns.GetHostEntry(System.Net.Dns.GetHostName());
				foreach (System.Net.IPAddress ip in ent.AddressList)
				{
					if (ip.AddressFamily == System.Net.Sockets.AddressFamily.InterNetwork)
					{
						exists = false;
						foreach (System.Net.Sockets.Socket s in this.sockets)
						{
							try
							{
								if (((System.Net.IPEndPoint)s.LocalEndPoint).Address.Equals(ip))
								{
									exists = true;
									break;
								}
							}
							catch (System.Net.Sockets.SocketException e)
							{
								close.Add(s);
								System.Diagnostics.Trace.WriteLine("Exception while accessing local end point: " + e.Message);
							}
						}
						if (!exists)
						{
							try
							{
								System.Net.Sockets.Socket s = new System.Net.Sockets.Socket(ip.AddressFamily, System.Net.Sockets.SocketType.Dgram, System.Net.Sockets.ProtocolType.Udp);
								s.Bind(new System.Net.IPEndPoint(ip, 0));
								s.EnableBroadcast = true;
								this.sockets.Add(s);

							}
							catch (Exception e)
							{
								System.Diagnostics.Trace.WriteLine("Exception while binding: " + e.Message);
							}
						}
					}
				}
				// Marks for closing every socket whose local address is no longer among the host's
				// IPv4 addresses or could not be read; sockets already marked in the first pass
				// are skipped.
				foreach (System.Net.Sockets.Socket s in this.sockets)
				{
					if (!close.Contains(s))
					{
						exists = false;
                        System.Net.IPAddress ip =null;
						try
						{
							ip = ((System.Net.IPEndPoint)s.LocalEndPoint).Address;
						}
						catch (System.Net.Sockets.SocketException e)
						{
							System.Diagnostics.Trace.WriteLine("Exception while accessing local end point while removing old sockets: " + e.Message);
						}
						if (ip != null)
						{
							foreach (System.Net.IPAddress i in ent.AddressList)
							{
								if (i.AddressFamily == System.Net.Sockets.AddressFamily.InterNetwork && ip.Equals(i))
								{
									exists = true;
									break;
								}
							}
						}
						if (!exists)
							close.Add(s);
					}
				}
				// Closes and removes the marked sockets; a close failure is traced and the socket
				// is still removed.
				foreach (System.Net.Sockets.Socket s in close)
				{
					try
					{
						s.Close();
					}
					catch (Exception e)
					{
						System.Diagnostics.Trace.WriteLine("Exception while closing: " + e.Message);
					}
					this.sockets.Remove(s);
				}
			}
		}
		#endregion " Sockets "
		#endregion " Methods "

	}
}

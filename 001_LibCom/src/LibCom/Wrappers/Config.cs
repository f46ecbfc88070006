/*
 * Builds configuration requests and sends them through Com.Command with command 10, using
 * subcommand 0 to read, 1 to write, 2 to delete and 3 to list children. A ConfigPath is a
 * length-prefixed key: byte 0 counts the ids, and each id follows as a big-endian 16-bit value.
 * Dir turns each id in a reply into a child path by appending it to the queried path. The typed
 * readers and writers put the path first and the value right after it, with integers little-endian
 * and floats in host byte order.
 */
using System;
using System.Collections.Generic;
using System.Text;

namespace DALRIVIO.LibCom.Wrappers
{
  //-----------------------------------------------------------------
  /// <summary> Config Command Wrapper </summary>
  /// <remarks>
  /// Use this class to wrap config calls 
  /// </remarks>
  //-----------------------------------------------------------------
  public static class Config
  {
    public class ConfigPath
    {
      /// <summary>
      /// Example: new ConfigPath(1, 2) encodes as {2, 0x00, 0x01, 0x00, 0x02}.
      /// </summary>
      public byte[] Path;

      /// <summary>
      /// Empty path: a zero count byte and no ids.
      /// </summary>
      public ConfigPath()
      {
        Path = new byte[1];
        Path[0] = 0;
      }

      public ushort this[int index]
      {
        // Index n maps to byte offset 2n+1, past the count byte; for example, index 1 reads bytes
        // 3 and 4.
        get { return Endian.BE.Read16(Path, (index * 2) + 1); }
        set { Endian.BE.Write16(Path, (index * 2) + 1, value); }
      }

      public int Length
      {
        // Byte length of the encoded path, count byte included, not the number of ids.
        get { return Path.Length; }
      }

      public ConfigPath(ushort id)
      {
        Path = new byte[3];
        Path[0] = (byte)1;
        Endian.BE.Write16(Path, 1, id);
      }

      public ConfigPath(ushort id1, ushort id2)
      {
        Path = new byte[5];
        Path[0] = (byte)2;
        Endian.BE.Write16(Path, 1, id1);
        Endian.BE.Write16(Path, 3, id2);
      }

      public ConfigPath(ushort id1, ushort id2, ushort id3)
      {
        Path = new byte[7];
        Path[0] = (byte)3;
        Endian.BE.Write16(Path, 1, id1);
        Endian.BE.Write16(Path, 3, id2);
        Endian.BE.Write16(Path, 5, id3);
      }

      public ConfigPath(ushort id1, ushort id2, ushort id3, ushort id4)
      {
        Path = new byte[9];
        Path[0] = (byte)4;
        Endian.BE.Write16(Path, 1, id1);
        Endian.BE.Write16(Path, 3, id2);
        Endian.BE.Write16(Path, 5, id3);
        Endian.BE.Write16(Path, 7, id4);
      }

      public ConfigPath(byte[] path, ushort id)
      {
        // Appends id to a copy of the given encoding and bumps its count: {1, 0x00, 0x05} plus 7
        // gives {2, 0x00, 0x05, 0x00, 0x07}.
        Path = new byte[path.Length + 2];
        Array.Copy(path, Path, path.Length);
        Endian.BE.Write16(Path, path.Length, id);
        Path[0]++;
      }

      public ConfigPath(ConfigPath path)
      {
        // The copy gets its own array, so indexer writes to one path don't change the other.
        Path = new byte[path.Length];
        Array.Copy(path.Path, Path, path.Path.Length);
      }
    }

    public static List<ConfigPath> Dir(Com com, ConfigPath path)
    {
      byte[] recv;
      List<ConfigPath> result = new List<ConfigPath>();
      // The reply is read as consecutive two-byte big-endian ids, one child each; a -1 result or a
      // null reply leaves the list empty.
      if (com.Command(10, 3, path.Path, path.Length, out recv) != -1)
        for (int i = 0; recv != null && i < recv.Length; i += 2)
        {
          ushort val = Endian.BE.Read16(recv, i);
          ConfigPath nextEntry = new ConfigPath(path.Path, val);
          result.Add(nextEntry);
        }
      return result;
    }

    public static byte[] Read(Com com, ConfigPath path)
    {
      byte[] recv;
      // A -1 result from Command gives null; otherwise the raw reply bytes are returned.
      if (com.Command(10, 0, path.Path, path.Length, out recv) == -1)
        return null;
      return recv;
    }

    public static byte ReadByte(Com com, ConfigPath path, byte defval)
    {
      byte[] recv;
      // A failed command, or a reply too short for the type, returns defval.
      if ((com.Command(10, 0, path.Path, path.Length, out recv) == -1) || (recv.Length < 1))
        return defval;
      return recv[0];
    }

    public static ushort ReadShort(Com com, ConfigPath path, ushort defval)
    {
      byte[] recv;
      if ((com.Command(10, 0, path.Path, path.Length, out recv) == -1) || (recv.Length < 2))
        return defval;
      // Assembled low byte first: reply {0x34, 0x12} gives 0x1234.
      return (ushort)(recv[0] + (recv[1] << 8));
    }

    public static uint ReadLong(Com com, ConfigPath path, uint defval)
    {
      byte[] recv;
      if ((com.Command(10, 0, path.Path, path.Length, out recv) == -1) || (recv.Length < 4))
        return defval;
      return (uint)(recv[0] + (recv[1] << 8) + (recv[2] << 16) + (recv[3] << 24));
    }

    public static float ReadFloat(Com com, ConfigPath path, float defval)
    {
      byte[] recv;
      if ((com.Command(10, 0, path.Path, path.Length, out recv) == -1) || (recv.Length < 4))
        return defval;
      // BitConverter uses the host byte order here and in WriteFloat, so the two agree with each
      // other.
      return BitConverter.ToSingle(recv, 0);
    }

    public static string ReadString(Com com, ConfigPath path)
    {
      byte[] recv;
      if (com.Command(10, 0, path.Path, path.Length, out recv) == -1)
        return null;
      // The whole reply is decoded as ASCII; bytes above 0x7F become '?'.
      ASCIIEncoding encoder = new ASCIIEncoding();
      return encoder.GetString(recv);
    }

    public static int Write(Com com, ConfigPath path, byte[] data)
    {
      // Null or empty data returns -1 and sends nothing.
      if ((data == null) || (data.Length <= 0))
        return -1;
      // Request body: the encoded path followed directly by the value bytes, with no length field
      // between them.
      byte[] buffer = new byte[path.Length + data.Length];
      path.Path.CopyTo(buffer, 0);
      data.CopyTo(buffer, path.Length);
      return com.Command(10, 1, buffer, buffer.Length);
    }

    public static int WriteByte(Com com, ConfigPath path, byte data)
    {
      byte[] buffer = new byte[path.Length + 1];
      path.Path.CopyTo(buffer, 0);
      buffer[path.Length] = data;
      return com.Command(10, 1, buffer, buffer.Length);
    }

    public static int WriteShort(Com com, ConfigPath path, ushort data)
    {
      byte[] buffer = new byte[path.Length + 2];
      path.Path.CopyTo(buffer, 0);
      // The value goes low byte first, unlike the big-endian path ids: 0x1234 is sent as 0x34,
      // 0x12.
      buffer[path.Length] = (byte)(data & 0x00FF);
      buffer[path.Length + 1] = (byte)(data >> 8);
      return com.Command(10, 1, buffer, buffer.Length);
    }

    public static int WriteLong(Com com, ConfigPath path, uint data)
    {
      byte[] buffer = new byte[path.Length + 4];
      path.Path.CopyTo(buffer, 0);
      buffer[path.Length] = (byte)(data & 0x000000FF);
      // Example: 0x11223344 is sent as 0x44, 0x33, 0x22, 0x11.
      buffer[path.Length + 1] = (byte)((data >> 8) & 0x000000FF);
      buffer[path.Length + 2] = (byte)((data >> 16) & 0x000000FF);
      buffer[path.Length + 3] = (byte)((data >> 24) & 0x000000FF);
      return com.Command(10, 1, buffer, buffer.Length);
    }

    public static int WriteFloat(Com com, ConfigPath path, float data)
    {
      byte[] buffer = new byte[path.Length + 4];
      path.Path.CopyTo(buffer, 0);
      byte[] tmp = BitConverter.GetBytes(data);
      Array.Copy(tmp, 0, buffer, path.Length, 4);
      return com.Command(10, 1, buffer, buffer.Length);
    }

    public static int WriteString(Com com, ConfigPath path, string data)
    {
      // ASCII gives one byte per character, so data.Length is the value size; no terminator is
      // added.
      byte[] buffer = new byte[path.Length + data.Length];
      path.Path.CopyTo(buffer, 0);
      ASCIIEncoding encoder = new ASCIIEncoding();
      encoder.GetBytes(data).CopyTo(buffer, path.Length);
      return com.Command(10, 1, buffer, buffer.Length);
    }

    public static int Delete(Com com, ConfigPath path)
    {
      return com.Command(10, 2, path.Path, path.Length);
    }

    public static int Remove(Com com, ConfigPath path)
    {
      // Sends the same subcommand 2 request as Delete.
      return Config.Delete(com, path);
    }
	}
}

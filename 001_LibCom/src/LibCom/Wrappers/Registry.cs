/*
 * Builds registry requests and sends them through Com.Command with command 28, using subcommand 0
 * to read, 1 to write, 2 to delete and 3 to list children. A RegistryPath uses the same key layout
 * as a config path: a count byte, then big-endian 16-bit ids, with fixed constructors for one to
 * eight ids. Paths nest through the append constructor, which Dir uses to turn each listed id into
 * a child of the queried path. Readers fall back to null or a caller default when Command returns
 * -1 or the reply is short. Writers send the path followed by the little-endian value.
 */
using System;
using System.Collections.Generic;
using System.Text;

namespace DALRIVIO.LibCom.Wrappers
{
  //-----------------------------------------------------------------
  /// <summary> Registry Command Wrapper </summary>
  /// <remarks>
  /// Use this class to wrap registry calls 
  /// </remarks>
  //-----------------------------------------------------------------
  public static class Registry
  {
    public class RegistryPath
    {
      /// <summary>
      /// Encoded key: new RegistryPath(3) is {1, 0x00, 0x03}.
      /// </summary>
      public byte[] Path;

      public RegistryPath()
      {
        // A path with zero ids, one byte long.
        Path = new byte[1];
        Path[0] = 0;
      }
      //-------------------------------------------------------------
      public ushort this[int index]
      {
        // The id at position index sits at offset 2*index+1. Setting an id rewrites it in place
        // and leaves the count byte unchanged.
        get { return Endian.BE.Read16(Path, (index * 2) + 1); }
        set { Endian.BE.Write16(Path, (index * 2) + 1, value); }
      }
      //-------------------------------------------------------------
      public int Length
      {
        // Counts bytes, not ids, so a three-id path reports 7.
        get { return Path.Length; }
      }
      //-------------------------------------------------------------
      public RegistryPath(ushort id)
      {
        // Each fixed-arity constructor makes an array of 1 + 2 × ids bytes and stores the id count
        // in byte 0.
        Path = new byte[3];
        Path[0] = (byte)1;
        Endian.BE.Write16(Path, 1, id);
      }
      //-------------------------------------------------------------
      public RegistryPath(ushort id1, ushort id2)
      {
        Path = new byte[5];
        Path[0] = (byte)2;
        Endian.BE.Write16(Path, 1, id1);
        Endian.BE.Write16(Path, 3, id2);
      }
      //-------------------------------------------------------------
      public RegistryPath(ushort id1, ushort id2, ushort id3)
      {
        Path = new byte[7];
        Path[0] = (byte)3;
        Endian.BE.Write16(Path, 1, id1);
        Endian.BE.Write16(Path, 3, id2);
        Endian.BE.Write16(Path, 5, id3);
      }
      //-------------------------------------------------------------
      public RegistryPath(ushort id1, ushort id2, ushort id3, ushort id4)
      {
        Path = new byte[9];
        Path[0] = (byte)4;
        Endian.BE.Write16(Path, 1, id1);
        Endian.BE.Write16(Path, 3, id2);
        Endian.BE.Write16(Path, 5, id3);
        Endian.BE.Write16(Path, 7, id4);
      }
      //-------------------------------------------------------------
      public RegistryPath(ushort id1, ushort id2, ushort id3, ushort id4, ushort id5)
      {
        // Five ids: 11 bytes, count 5, ids at offsets 1, 3, 5, 7 and 9.
        Path = new byte[11];
        Path[0] = (byte)5;
        Endian.BE.Write16(Path, 1, id1);
        Endian.BE.Write16(Path, 3, id2);
        Endian.BE.Write16(Path, 5, id3);
        Endian.BE.Write16(Path, 7, id4);
        Endian.BE.Write16(Path, 9, id5);
      }
      //-------------------------------------------------------------
      public RegistryPath(ushort id1, ushort id2, ushort id3, ushort id4, ushort id5, ushort id6)
      {
        Path = new byte[13];
        Path[0] = (byte)6;
        Endian.BE.Write16(Path, 1, id1);
        Endian.BE.Write16(Path, 3, id2);
        Endian.BE.Write16(Path, 5, id3);
        Endian.BE.Write16(Path, 7, id4);
        Endian.BE.Write16(Path, 9, id5);
        Endian.BE.Write16(Path, 11, id6);
      }
      //-------------------------------------------------------------
      public RegistryPath(ushort id1, ushort id2, ushort id3, ushort id4, ushort id5, ushort id6, ushort id7)
      {
        Path = new byte[15];
        Path[0] = (byte)7;
        Endian.BE.Write16(Path, 1, id1);
        Endian.BE.Write16(Path, 3, id2);
        Endian.BE.Write16(Path, 5, id3);
        Endian.BE.Write16(Path, 7, id4);
        Endian.BE.Write16(Path, 9, id5);
        Endian.BE.Write16(Path, 11, id6);
        Endian.BE.Write16(Path, 13, id7);
      }
      //-------------------------------------------------------------
      public RegistryPath(ushort id1, ushort id2, ushort id3, ushort id4, ushort id5, ushort id6, ushort id7, ushort id8)
      {
        // Eight ids is the largest fixed form at 17 bytes; deeper keys can be built by chaining
        // the append constructor.
        Path = new byte[17];
        Path[0] = (byte)8;
        Endian.BE.Write16(Path, 1, id1);
        Endian.BE.Write16(Path, 3, id2);
        Endian.BE.Write16(Path, 5, id3);
        Endian.BE.Write16(Path, 7, id4);
        Endian.BE.Write16(Path, 9, id5);
        Endian.BE.Write16(Path, 11, id6);
        Endian.BE.Write16(Path, 13, id7);
        Endian.BE.Write16(Path, 15, id8);
      }
      //-------------------------------------------------------------
      public RegistryPath(byte[] path, ushort id)
      {
        // Copies the source into an array two bytes longer, writes id into the last two bytes and
        // increments the count; the source array is not touched.
        Path = new byte[path.Length + 2];
        Array.Copy(path, Path, path.Length);
        Endian.BE.Write16(Path, path.Length, id);
        Path[0]++;
      }
      //-------------------------------------------------------------
      public RegistryPath(RegistryPath path)
      {
        // Deep copy, so indexer writes to one path don't alter the other.
        Path = new byte[path.Length];
        Array.Copy(path.Path, Path, path.Path.Length);
      }
    }
    //---------------------------------------------
    public static List<RegistryPath> Dir(Com com, RegistryPath path)
    {
      byte[] recv;
      List<RegistryPath> result = new List<RegistryPath>();
      // Subcommand 3 lists children, and each big-endian id pair in the reply becomes one path.
      // Example: reply {0x00, 0x01, 0x00, 0x02} under {1, 0x00, 0x05} yields 5/1 and 5/2. A
      // failure or a null reply gives an empty list.
      if (com.Command(28, 3, path.Path, path.Length, out recv) != -1)
        for (int i = 0; recv != null && i < recv.Length; i += 2)
        {
          ushort val = Endian.BE.Read16(recv, i);
          RegistryPath nextEntry = new RegistryPath(path.Path, val);
          result.Add(nextEntry);
        }
      return result;
    }

    public static byte[] Read(Com com, RegistryPath path)
    {
      byte[] recv;
      // Subcommand 0 reads the value; null means Command returned -1.
      if (com.Command(28, 0, path.Path, path.Length, out recv) == -1)
        return null;
      return recv;
    }

    public static byte ReadByte(Com com, RegistryPath path, byte defval)
    {
      byte[] recv;
      // A failed command or an empty reply returns defval.
      if ((com.Command(28, 0, path.Path, path.Length, out recv) == -1) || (recv.Length < 1))
        return defval;
      return recv[0];
    }

    public static ushort ReadShort(Com com, RegistryPath path, ushort defval)
    {
      byte[] recv;
      if ((com.Command(28, 0, path.Path, path.Length, out recv) == -1) || (recv.Length < 2))
        return defval;
      // Low byte first: {0xCD, 0xAB} gives 0xABCD.
      return (ushort)(recv[0] + (recv[1] << 8));
    }

    public static uint ReadLong(Com com, RegistryPath path, uint defval)
    {
      byte[] recv;
      if ((com.Command(28, 0, path.Path, path.Length, out recv) == -1) || (recv.Length < 4))
        return defval;
      // Four bytes, low first: {0x01, 0x00, 0x00, 0x80} gives 0x80000001 after the cast to uint.
      return (uint)(recv[0] + (recv[1] << 8) + (recv[2] << 16) + (recv[3] << 24));
    }

    public static float ReadFloat(Com com, RegistryPath path, float defval)
    {
      byte[] recv;
      if ((com.Command(28, 0, path.Path, path.Length, out recv) == -1) || (recv.Length < 4))
        return defval;
      // The first four bytes are read as a float in host byte order, matching WriteFloat.
      return BitConverter.ToSingle(recv, 0);
    }

    public static string ReadString(Com com, RegistryPath path)
    {
      byte[] recv;
      if (com.Command(28, 0, path.Path, path.Length, out recv) == -1)
        return null;
      // The whole reply is decoded as ASCII.
      ASCIIEncoding encoder = new ASCIIEncoding();
      return encoder.GetString(recv);
    }
    //---------------------------------------------
    public static int Write(Com com, RegistryPath path, byte[] data)
    {
      // Null or empty data returns -1 before any request is sent.
      if ((data == null) || (data.Length <= 0))
        return -1;
      byte[] buffer = new byte[path.Length + data.Length];
      path.Path.CopyTo(buffer, 0);
      data.CopyTo(buffer, path.Length);
      // Subcommand 1 writes; the request holds the path bytes, then the value bytes.
      return com.Command(28, 1, buffer, buffer.Length);
    }

    public static int WriteByte(Com com, RegistryPath path, byte data)
    {
      byte[] buffer = new byte[path.Length + 1];
      path.Path.CopyTo(buffer, 0);
      buffer[path.Length] = data;
      return com.Command(28, 1, buffer, buffer.Length);
    }

    public static int WriteShort(Com com, RegistryPath path, ushort data)
    {
      byte[] buffer = new byte[path.Length + 2];
      path.Path.CopyTo(buffer, 0);
      // The value goes little-endian, unlike the path ids: 0x0102 is sent as 0x02, 0x01.
      buffer[path.Length] = (byte)(data & 0x00FF);
      buffer[path.Length + 1] = (byte)(data >> 8);
      return com.Command(28, 1, buffer, buffer.Length);
    }

    public static int Writelong(Com com, RegistryPath path, uint data)
    {
      byte[] buffer = new byte[path.Length + 4];
      path.Path.CopyTo(buffer, 0);
      // Bytes are shifted out low to high: 0x11223344 is sent as 0x44, 0x33, 0x22, 0x11.
      buffer[path.Length] = (byte)(data & 0x000000FF);
      buffer[path.Length + 1] = (byte)((data >> 8) & 0x000000FF);
      buffer[path.Length + 2] = (byte)((data >> 16) & 0x000000FF);
      buffer[path.Length + 3] = (byte)((data >> 24) & 0x000000FF);
      return com.Command(28, 1, buffer, buffer.Length);
    }

    public static int WriteFloat(Com com, RegistryPath path, float data)
    {
      byte[] buffer = new byte[path.Length + 4];
      path.Path.CopyTo(buffer, 0);
      // GetBytes yields four bytes in host order, placed right after the path.
      byte[] tmp = BitConverter.GetBytes(data);
      Array.Copy(tmp, 0, buffer, path.Length, 4);
      return com.Command(28, 1, buffer, buffer.Length);
    }

    public static int WriteString(Com com, RegistryPath path, string data)
    {
      // ASCII gives one byte per character, so data.Length sizes the value; no terminator is
      // added.
      byte[] buffer = new byte[path.Length + data.Length];
      path.Path.CopyTo(buffer, 0);
      ASCIIEncoding encoder = new ASCIIEncoding();
      encoder.GetBytes(data).CopyTo(buffer, path.Length);
      return com.Command(28, 1, buffer, buffer.Length);
    }
    //---------------------------------------------
    public static int Delete(Com com, RegistryPath path)
    {
      // Subcommand 2 deletes; only the path is sent.
      return com.Command(28, 2, path.Path, path.Length);
    }

    public static int Remove(Com com, RegistryPath path)
    {
      // Sends the same request as Delete.
      return Registry.Delete(com, path);
    }
	}
}

/*
 * Wraps the device's status category: each method sends one request through Com.Command with
 * category 13 and either command 0, to list the entries under a ConfigPath, or command 1, to read
 * the value at a path. A Command result of -1 means failure. On failure Dir gives an empty list,
 * Read and ReadString give null, and the typed readers return the caller's default.
 */
using System;
using System.Collections.Generic;
using System.Text;
using static DALRIVIO.LibCom.Wrappers.Config;

namespace DALRIVIO.LibCom.Wrappers
{
	public static class Status
	{
        /// <summary>
        /// These category and command numbers are the first two arguments of every Com.Command call
        /// here.
        /// </summary>
        private const ushort CATEGORY_STATUS = 13;
        private const ushort CMD_DIR = 0;
        private const ushort CMD_READ = 1;

        // read directory
        public static List<ConfigPath> Dir(Com com, ConfigPath path)
        {
            byte[] data;

            List<ConfigPath> retval = new List<ConfigPath>();

            if (com.Command(CATEGORY_STATUS, CMD_DIR, path.Path, path.Length, out data) != -1)
            {
                // The reply is packed big-endian 16-bit child IDs, so bytes 00 05 00 07 give IDs 5
                // and 7. A null payload leaves the list empty.
                for (int i = 0; data != null && i < data.Length; i += 2)
                {
                    ushort id = (Endian.BE.Read16(data, i));
                    // put on list
                    ConfigPath item = new ConfigPath(path.Path,id);
                    retval.Add(item);
                }
            }

            return retval;
        }

        // read value
        public static byte[] Read(Com com, ConfigPath path)
        {
            byte[] data;

            if (com.Command(CATEGORY_STATUS, CMD_READ, path.Path, path.Length, out data) != -1)
            {                
                return data;
            }
            return null;
        }

        // read byte
        public static byte ReadByte(Com com, ConfigPath path, byte defval)
        {
            byte[] data;

            // Only the first byte is used, and an empty payload falls back to defval.
            if (com.Command(CATEGORY_STATUS, CMD_READ, path.Path, path.Length, out data) != -1 && data.Length>=1)
            {
                return (data[0]);
            }
            return defval;
        }

        // read short
        public static UInt16 ReadShort(Com com, ConfigPath path, UInt16 defval)
        {
            byte[] data;

            if (com.Command(CATEGORY_STATUS, CMD_READ, path.Path, path.Length, out data) != -1 && data.Length >= 2)
            {
                // Multi-byte values are little-endian, unlike the IDs in Dir, so bytes 34 12 give
                // 0x1234.
                return (UInt16)(data[0] + (data[1] << 8));
            }
            return defval;
        }

        // read long
        public static UInt32 ReadLong(Com com, ConfigPath path, UInt32 defval)
        {
            byte[] data;

            if (com.Command(CATEGORY_STATUS, CMD_READ, path.Path, path.Length, out data) != -1 && data.Length >= 4)
            {
                return (UInt32)(data[0] + ((UInt32)data[1] << 8) + ((UInt32)data[2] << 16) + ((UInt32)data[3] << 24));
            }
            return defval;
        }

        // read float
        public static float ReadFloat(Com com, ConfigPath path, float defval)
        {
            byte[] data;

            if (com.Command(CATEGORY_STATUS, CMD_READ, path.Path, path.Length, out data) != -1 && data.Length >= 4)
            {
                // BitConverter uses the host's byte order.
                return BitConverter.ToSingle(data, 0);

            }
            return defval;
        }

        // read string

        public static string ReadString(Com com, ConfigPath path)
        {
            byte[] data;
            if (com.Command(CATEGORY_STATUS, CMD_READ, path.Path, path.Length, out data) != -1)
            {
                // The whole payload becomes the string, with bytes above 127 decoded as '?'.
                ASCIIEncoding encoding = new ASCIIEncoding();
                return encoding.GetString(data);
            }
            return null;
        }        

    }
}

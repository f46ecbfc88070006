using System;

namespace DALRIVIO.LibCom
{
	/// <summary>
	/// Byte order helpers for protocol fields.
	/// </summary>
	public static class Endian
	{
		/// <summary>
		/// Big-endian (network order) access.
		/// </summary>
		public static class BE
		{
			public static ushort Read16(byte[] buffer, int offset)
			{
				return (ushort)((buffer[offset] << 8) | buffer[offset + 1]);
			}

			public static void Write16(byte[] buffer, int offset, ushort value)
			{
				buffer[offset] = (byte)(value >> 8);
				buffer[offset + 1] = (byte)(value & 0xFF);
			}
		}
	}
}

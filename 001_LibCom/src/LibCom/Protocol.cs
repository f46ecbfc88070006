using System;

namespace DALRIVIO.LibCom
{
	/// <summary>
	/// Module numbers of the unit protocol.
	/// </summary>
	public enum Modules
	{
		Lua = 40
	}

	/// <summary>
	/// Command numbers, by module.
	/// </summary>
	public static class Commands
	{
		public enum Lua
		{
			RcvLine = 1
		}
	}

	/// <summary>
	/// Numbers used by the uploaders: serial number request and file write.
	/// </summary>
	public enum Command
	{
		GetSerialNo = 1,
		WriteFile = 50
	}

	public enum Device
	{
		DeviceManager = 0
	}
}

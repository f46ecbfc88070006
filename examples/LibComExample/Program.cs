using System;
using DALRIVIO.LibCom;

namespace LibComExample
{
	/// <summary>
	/// What a script host does with the ActiveX object: connect to a unit, write and read back
	/// config values, read status, run a Lua line. Usage: LibComExample.exe ADDRESS
	/// </summary>
	class Program
	{
		static int Main(string[] args)
		{
			ActiveX unit = new ActiveX();
			if (!unit.Init("TCP", args.Length > 0 ? args[0] : "127.0.0.2"))
			{
				Console.WriteLine("Init failed");
				return 1;
			}

			object[] speed = { 1, 2 };
			object[] label = { 1, 3 };
			Console.WriteLine("ConfigWriteShort 1/2 = 1500: " + unit.ConfigWriteShort(speed, 1500));
			Console.WriteLine("ConfigReadShort 1/2: " + unit.ConfigReadShort(speed, -1));
			Console.WriteLine("ConfigWriteString 1/3 = \"hall\": " + unit.ConfigWriteString(label, "hall"));
			Console.WriteLine("ConfigReadString 1/3: " + unit.ConfigReadString(label));
			Console.WriteLine("StatusReadString 1: " + unit.StatusReadString(new object[] { 1 }));
			Console.WriteLine("Command 1 0 (serial): " + unit.Command(1, 0) + ", reply " + unit.Reply);
			Console.WriteLine("LuaCommand: " + unit.LuaCommand("print(6 * 7)").Trim());
			unit.Close();
			return 0;
		}
	}
}

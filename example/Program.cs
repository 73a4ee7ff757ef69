using System;
using System.Text;
using Tormenex.Net.Apis;

namespace Example
{
	/// <summary>
	/// Attaches one emulated key, serial bytes 1 to 16 and user PIN 1234, then runs each public call with
	/// the PIN given on the command line.
	/// </summary>
	internal static class Program
	{
		private static int Main(string[] args)
		{
			HidDeviceInterop.NativeMethods.AttachKey(new byte[] { 1, 2, 3, 4, 5, 6, 7, 8, 9, 10, 11, 12, 13, 14, 15, 16 }, "1234");
			long[] handles;
			long count = 0;
			if (Program.Report("LorvitorFind", Lorvitor2AppApis.LorvitorFind(0, out handles, ref count)) != 0)
			{
				return 1;
			}
			Console.WriteLine("  keys found: " + count);
			long key = handles[0];
			string uid = null;
			Program.Report("LorvitorGetUID", Lorvitor2AppApis.LorvitorGetUID(key, ref uid));
			Console.WriteLine("  UID: " + uid);
			Program.Report("LorvitorOpen", Lorvitor2AppApis.LorvitorOpen(key, args.Length > 0 ? args[0] : string.Empty));
			byte[] page = new byte[64];
			Encoding.ASCII.GetBytes("stored on page 2").CopyTo(page, 0);
			Program.Report("LorvitorWriteStorage", Lorvitor2AppApis.LorvitorWriteStorage(key, 2, page));
			byte[] read = new byte[64];
			if (Program.Report("LorvitorReadStorage", Lorvitor2AppApis.LorvitorReadStorage(key, 2, read)) == 0)
			{
				Console.WriteLine("  page 2: " + Encoding.ASCII.GetString(read).TrimEnd('\0'));
			}
			Program.Report("LorvitorWriteMem", Lorvitor2AppApis.LorvitorWriteMem(key, new byte[] { 8, 7, 6, 5, 4, 3, 2, 1 }));
			byte[] memory = new byte[8];
			if (Program.Report("LorvitorReadMem", Lorvitor2AppApis.LorvitorReadMem(key, memory)) == 0)
			{
				Console.WriteLine("  memory: " + BitConverter.ToString(memory));
			}
			Program.Report("LorvitorClose", Lorvitor2AppApis.LorvitorClose(key));
			return 0;
		}

		private static long Report(string call, long result)
		{
			Console.WriteLine(call + " returned " + result);
			if (result != 0)
			{
				Console.WriteLine("  LorvitorGetLastError: " + Lorvitor2AppApis.LorvitorGetLastError());
			}
			return result;
		}
	}
}

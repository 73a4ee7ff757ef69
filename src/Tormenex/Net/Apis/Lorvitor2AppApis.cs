using System;
using System.Security.Cryptography;
using System.Text;
using App.Licensing;
using ErrorTracking;

namespace Tormenex.Net.Apis
{
	public static class Lorvitor2AppApis
	{
		public static long LorvitorGetLastError()
		{
			return ErrorLog.PeekFirstError();
		}

		public static long LorvitorFind(uint appID, out long[] keyHandles, ref long keyNumber)
		{
			return client.QueryInfo(appID, out keyHandles, ref keyNumber);
		}

		public static long LorvitorGetUID(long keyHandle, ref string szUID)
		{
			return client.ReadSerialNumber(keyHandle, ref szUID);
		}

		public static long LorvitorOpen(long keyHandle, string userPin)
		{
			MD5 md = MD5.Create();
			byte[] bytes = Encoding.Default.GetBytes(userPin);
			Array.Resize<byte>(ref bytes, 32);
			byte[] key = md.ComputeHash(bytes);
			return client.SetKey(keyHandle, key);
		}

		public static long LorvitorReadStorage(long keyHandle, byte page, byte[] pBuffer)
		{
			return client.ReadBlock(keyHandle, page, pBuffer);
		}

		public static long LorvitorWriteStorage(long keyHandle, byte page, byte[] pBuffer)
		{
			return client.WriteBlock(keyHandle, page, pBuffer);
		}

		public static long LorvitorReadMem(long keyHandle, byte[] pBuffer)
		{
			return client.ReadWord(keyHandle, pBuffer);
		}

		public static long LorvitorWriteMem(long keyHandle, byte[] pBuffer)
		{
			return client.WriteWord(keyHandle, pBuffer);
		}

		public static long LorvitorClose(long keyHandle)
		{
			return client.ResetDevice(keyHandle);
		}

		private static DeviceClient client = new DeviceClient();
	}
}

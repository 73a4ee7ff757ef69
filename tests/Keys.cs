using Tormenex.Net.Apis;
using Xunit;

// The session and the emulated keys are process-wide.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Lorvitor2.Tests
{
	/// <summary>
	/// Attaches two emulated keys on first use, as a host program would plug them in.
	/// </summary>
	internal static class Keys
	{
		internal static readonly byte[] FirstSerial = { 17, 34, 51, 68, 85, 102, 119, 136, 153, 170, 187, 204, 221, 238, 255, 1 };

		internal const string FirstPin = "4711";

		static Keys()
		{
			HidDeviceInterop.NativeMethods.AttachKey(Keys.FirstSerial, Keys.FirstPin);
			HidDeviceInterop.NativeMethods.AttachKey(new byte[16], "0815");
		}

		internal static long[] Find()
		{
			long[] handles;
			long count = 0;
			Assert.Equal(0L, Lorvitor2AppApis.LorvitorFind(0, out handles, ref count));
			return handles;
		}

		internal static long OpenFirst()
		{
			long key = Keys.Find()[0];
			Assert.Equal(0L, Lorvitor2AppApis.LorvitorOpen(key, Keys.FirstPin));
			return key;
		}
	}
}

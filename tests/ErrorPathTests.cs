using ErrorTracking;
using Tormenex.Net.Apis;
using Xunit;

namespace Lorvitor2.Tests
{
	public class ErrorPathTests
	{
		[Fact]
		public void StorageAndMemoryAreRefusedBeforeOpen()
		{
			long key = Keys.Find()[0];
			Assert.Equal(2L, Lorvitor2AppApis.LorvitorWriteStorage(key, 3, new byte[64]));
			Assert.Equal(2L, Lorvitor2AppApis.LorvitorReadStorage(key, 3, new byte[64]));
			Assert.Equal(2L, Lorvitor2AppApis.LorvitorWriteMem(key, new byte[8]));
			Assert.Equal(2L, Lorvitor2AppApis.LorvitorReadMem(key, new byte[8]));
		}

		/// <summary>
		/// The key is not opened: the length is checked before the access mode.
		/// </summary>
		[Fact]
		public void OversizedBuffersAreRefusedBeforeReachingTheKey()
		{
			string uid = null;
			long key = Keys.Find()[0];
			Assert.Equal(0L, Lorvitor2AppApis.LorvitorGetUID(key, ref uid));
			Assert.Equal(1L, Lorvitor2AppApis.LorvitorWriteStorage(key, 3, new byte[65]));
			Assert.Equal(1L, Lorvitor2AppApis.LorvitorReadStorage(key, 3, new byte[65]));
			Assert.Equal(1L, Lorvitor2AppApis.LorvitorWriteMem(key, new byte[9]));
			Assert.Equal(1L, Lorvitor2AppApis.LorvitorReadMem(key, new byte[9]));
			Assert.Equal((long)StatusCode.InvalidParameter, Lorvitor2AppApis.LorvitorGetLastError());
		}

		[Fact]
		public void UnknownHandleIsNotFound()
		{
			string uid = null;
			Assert.Equal(0L, Lorvitor2AppApis.LorvitorGetUID(Keys.Find()[0], ref uid));
			Assert.NotEqual(0L, Lorvitor2AppApis.LorvitorGetUID(long.MinValue, ref uid));
			Assert.Equal((long)StatusCode.DeviceNotFound, Lorvitor2AppApis.LorvitorGetLastError());
		}
	}
}

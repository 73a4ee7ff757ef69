using System.Linq;
using ErrorTracking;
using Tormenex.Net.Apis;
using Xunit;

namespace Lorvitor2.Tests
{
	public class JobTests
	{
		[Fact]
		public void FindListsEveryAttachedKey()
		{
			long[] handles;
			long count = 0;
			// Keys attaches the two keys on first use.
			Keys.Find();
			Assert.Equal(0L, Lorvitor2AppApis.LorvitorFind(0, out handles, ref count));
			Assert.Equal(2L, count);
			Assert.Equal(2, handles.Distinct().Count());
		}

		[Fact]
		public void GetUIDReadsTheSerial()
		{
			string uid = null;
			Assert.Equal(0L, Lorvitor2AppApis.LorvitorGetUID(Keys.Find()[0], ref uid));
			Assert.Equal(string.Concat(Keys.FirstSerial.Select(value => value.ToString())), uid);
		}

		[Fact]
		public void OpenTakesOnlyTheKeysPinAndTheRefusalIsReported()
		{
			long key = Keys.Find()[0];
			Assert.NotEqual(0L, Lorvitor2AppApis.LorvitorOpen(key, "0815"));
			Assert.Equal((long)StatusCode.DeviceError85, Lorvitor2AppApis.LorvitorGetLastError());
			Assert.Equal(0L, Lorvitor2AppApis.LorvitorOpen(key, Keys.FirstPin));
			Assert.Equal(0L, Lorvitor2AppApis.LorvitorGetLastError());
		}

		[Fact]
		public void StoragePageIsReadBackAndOtherPagesAreUntouched()
		{
			long key = Keys.OpenFirst();
			byte[] page = Enumerable.Range(1, 64).Select(value => (byte)value).ToArray();
			byte[] otherBefore = new byte[64], read = new byte[64], otherAfter = new byte[64];
			Assert.Equal(0L, Lorvitor2AppApis.LorvitorReadStorage(key, 4, otherBefore));
			Assert.Equal(0L, Lorvitor2AppApis.LorvitorWriteStorage(key, 3, page));
			Assert.Equal(0L, Lorvitor2AppApis.LorvitorReadStorage(key, 3, read));
			Assert.Equal(0L, Lorvitor2AppApis.LorvitorReadStorage(key, 4, otherAfter));
			Assert.Equal(page, read);
			Assert.Equal(otherBefore, otherAfter);
		}

		[Fact]
		public void MemoryIsReadBack()
		{
			long key = Keys.OpenFirst();
			byte[] memory = { 9, 8, 7, 6, 5, 4, 3, 2 }, read = new byte[8];
			Assert.Equal(0L, Lorvitor2AppApis.LorvitorWriteMem(key, memory));
			Assert.Equal(0L, Lorvitor2AppApis.LorvitorReadMem(key, read));
			Assert.Equal(memory, read);
		}

		[Fact]
		public void CloseEndsAccessToStorageAndMemory()
		{
			long key = Keys.OpenFirst();
			Assert.Equal(0L, Lorvitor2AppApis.LorvitorClose(key));
			Assert.Equal(2L, Lorvitor2AppApis.LorvitorWriteStorage(key, 3, new byte[64]));
			Assert.Equal(2L, Lorvitor2AppApis.LorvitorReadStorage(key, 3, new byte[64]));
			Assert.Equal(2L, Lorvitor2AppApis.LorvitorWriteMem(key, new byte[8]));
			Assert.Equal(2L, Lorvitor2AppApis.LorvitorReadMem(key, new byte[8]));
		}
	}
}

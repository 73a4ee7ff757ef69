// Stand-in for the shipped build's store of hidden strings, read by offset. None is decoded or
// written out here: every offset gives an empty string.
namespace IntegrityGuard
{
	internal static class ProcessMemoryAccess
	{
		internal static string GetString(int offset)
		{
			return string.Empty;
		}

		internal static string GetDeviceString(int offset)
		{
			return string.Empty;
		}
	}
}

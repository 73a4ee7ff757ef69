namespace IntegrityCheck
{
	internal class Checksum
	{
		internal static byte ComputeXorChecksum(byte[] data, int length)
		{
			byte checksum = 0;
			for (int i = 0; i < length; i++)
			{
				checksum ^= data[i];
			}
			return (byte)~checksum;
		}
	}
}

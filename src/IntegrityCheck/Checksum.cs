namespace IntegrityCheck
{
	internal class Checksum
	{
		internal static byte ComputeXorChecksum(byte[] data, int length)
		{
			byte checksum = 0;
			int i = 0;
			for (i = 0; i < length; i++)
			{
				checksum ^= data[i];
			}
			checksum = (byte)(~(byte)checksum);
			return checksum;
		}
	}
}

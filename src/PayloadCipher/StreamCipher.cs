namespace PayloadCipher
{
	internal class StreamCipher
	{
		internal const byte ChainSeed = 182;

		internal const int KeyLength = 4;

		internal static bool EncryptInPlace(byte[] data, int offset, byte[] key)
		{
			byte keyByte = 0;
			int i = 0;
			byte previous = ChainSeed;
			if (data.Length < 2 + offset)
			{
				return false;
			}
			i = 0;
			while (i < data.Length - offset)
			{
				keyByte = key[i % KeyLength];
				data[i + offset] = (byte)(data[i + offset] ^ keyByte ^ previous);
				previous = data[i + offset];
				i++;
			}
			return true;
		}

		internal static bool DecryptInPlace(byte[] data, int offset, byte[] key)
		{
			byte current = 0;
			int i = 0;
			byte previous = ChainSeed;
			if (data.Length < 2 + offset)
			{
				return false;
			}
			i = 0;
			while (i < data.Length - offset)
			{
				current = data[i + offset];
				data[i + offset] ^= (byte)(key[i % KeyLength] ^ previous);
				previous = current;
				i++;
			}
			return true;
		}
	}
}

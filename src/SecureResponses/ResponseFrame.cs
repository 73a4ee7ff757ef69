using System;
using ErrorTracking;
using SecureMessaging;
using IntegrityCheck;
using PayloadCipher;

namespace SecureResponses
{
	internal class ResponseFrame
	{
		private byte[] Decrypt(byte[] data, byte[] key)
		{
			StreamCipher.DecryptInPlace(data, 1, key);
			return data;
		}

		private long Parse(byte[] data)
		{
			int num = 0;
			this.messageKind = data[num++];
			this.channelId = data[num++];
			this.resultCode = data[num++];
			this.sessionNonce = BitConverter.ToInt16(data, num);
			num += 2;
			this.challengeNonce = BitConverter.ToInt16(data, num);
			num += 2;
			Array.Copy(data, num, this.sessionData, 0, this.sessionData.Length);
			num += this.sessionData.Length;
			this.checksum = data[num];
			ErrorLog.RecordStatus(StatusCode.Success);
			return 0L;
		}

		internal long ValidateFrame(FrameKind kind, byte[] data, byte[] key)
		{
			byte[] array = this.Decrypt(data, key);
			if (this.Parse(array) != 0L)
			{
				return 1L;
			}
			if (this.checksum != Checksum.ComputeXorChecksum(array, array.Length - 1))
			{
				ErrorLog.RecordStatus(StatusCode.ChecksumMismatch);
				return 2L;
			}
			ErrorLog.RecordStatus(StatusCode.Success);
			return 0L;
		}

		internal FrameKind MessageKind()
		{
			return (FrameKind)this.messageKind;
		}

		internal byte ChannelId()
		{
			return this.channelId;
		}

		internal byte ResultCode()
		{
			return this.resultCode;
		}

		internal short ChallengeNonce()
		{
			return this.challengeNonce;
		}

		internal short SessionNonce()
		{
			return this.sessionNonce;
		}

		internal byte[] SessionData()
		{
			return this.sessionData;
		}

		private byte messageKind;

		private byte channelId;

		private byte resultCode;

		private short sessionNonce;

		private short challengeNonce;

		private byte[] sessionData = new byte[64];

		private byte checksum;
	}
}

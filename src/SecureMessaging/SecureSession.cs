using System;
using System.Security.Cryptography;
using ErrorTracking;
using IntegrityCheck;
using PayloadCipher;
using SecureResponses;

namespace SecureMessaging
{
	internal class SecureSession
	{
		internal byte[] BuildFrame(FrameKind kind, CommandCode command, byte counter, byte[] data, byte[] key)
		{
			this.messageKind = Convert.ToByte(kind);
			this.channelId = Convert.ToByte(command);
			this.messageCounter = counter;
			byte[] nonces = new byte[4];
			using (RandomNumberGenerator rng = RandomNumberGenerator.Create())
			{
				rng.GetBytes(nonces);
			}
			this.sessionNonce = BitConverter.ToInt16(nonces, 0);
			this.challengeNonce = BitConverter.ToInt16(nonces, 2);
			if (data != null)
			{
				Array.Copy(data, this.payload, data.Length);
			}
			byte[] array = this.Serialize();
			this.checksum = Checksum.ComputeXorChecksum(array, array.Length - 1);
			return this.Encrypt(key);
		}

		internal long VerifyResponse(ResponseFrame response)
		{
			if (response.MessageKind() != this.MessageKind())
			{
				ErrorLog.RecordStatus(StatusCode.MessageKindMismatch);
				return 1L;
			}
			if (this.ChannelId() != response.ChannelId())
			{
				ErrorLog.RecordStatus(StatusCode.ChannelMismatch);
				return 2L;
			}
			if (this.SessionNonce() != response.SessionNonce())
			{
				ErrorLog.RecordStatus(StatusCode.NonceMismatch);
				return 3L;
			}
			if (this.ChallengeNonce() != response.ChallengeNonce())
			{
				ErrorLog.RecordStatus(StatusCode.NonceMismatch);
				return 4L;
			}
			if (response.ResultCode() != 170)
			{
				this.RecordResultCode(response.ResultCode());
				return 5L;
			}
			ErrorLog.RecordStatus(StatusCode.Success);
			return 0L;
		}

		private void RecordResultCode(byte code)
		{
			switch (code)
			{
			case 128:
				ErrorLog.RecordStatus(StatusCode.DeviceError80);
				return;
			case 129:
				ErrorLog.RecordStatus(StatusCode.DeviceError81);
				return;
			case 132:
				ErrorLog.RecordStatus(StatusCode.DeviceError84);
				return;
			case 133:
				ErrorLog.RecordStatus(StatusCode.DeviceError85);
				return;
			case 144:
				ErrorLog.RecordStatus(StatusCode.DeviceError90);
				return;
			case 1:
				ErrorLog.RecordStatus(StatusCode.DeviceError01);
				return;
			case 2:
				ErrorLog.RecordStatus(StatusCode.DeviceError02);
				return;
			case 3:
				ErrorLog.RecordStatus(StatusCode.DeviceError03);
				return;
			case 4:
				ErrorLog.RecordStatus(StatusCode.DeviceError04);
				return;
			case 5:
				ErrorLog.RecordStatus(StatusCode.DeviceError05);
				return;
			case 6:
				ErrorLog.RecordStatus(StatusCode.DeviceError06);
				return;
			case 7:
				ErrorLog.RecordStatus(StatusCode.DeviceError07);
				return;
			case 8:
				ErrorLog.RecordStatus(StatusCode.DeviceError08);
				return;
			case 9:
				ErrorLog.RecordStatus(StatusCode.DeviceError09);
				return;
			case 10:
				ErrorLog.RecordStatus(StatusCode.DeviceError0A);
				return;
			case 13:
				ErrorLog.RecordStatus(StatusCode.DeviceError0D);
				return;
			default:
				ErrorLog.RecordStatus(StatusCode.DeviceErrorUnknown);
				return;
			}
		}

		private byte[] Serialize()
		{
			byte[] array = new byte[256];
			int num = 0;
			array[num++] = this.messageKind;
			array[num++] = this.channelId;
			array[num++] = this.messageCounter;
			byte[] bytes = BitConverter.GetBytes(this.sessionNonce);
			Array.Copy(bytes, 0, array, num, bytes.Length);
			num += 2;
			bytes = BitConverter.GetBytes(this.challengeNonce);
			Array.Copy(bytes, 0, array, num, bytes.Length);
			num += 2;
			Array.Copy(this.payload, 0, array, num, this.payload.Length);
			num += this.payload.Length;
			array[num] = this.checksum;
			Array.Resize<byte>(ref array, num + 1);
			return array;
		}

		private byte[] Encrypt(byte[] key)
		{
			byte[] array = this.Serialize();
			StreamCipher.EncryptInPlace(array, 1, key);
			return array;
		}

		internal FrameKind MessageKind()
		{
			return (FrameKind)this.messageKind;
		}

		internal byte ChannelId()
		{
			return this.channelId;
		}

		internal byte MessageCounter()
		{
			return this.messageCounter;
		}

		internal short ChallengeNonce()
		{
			return this.challengeNonce;
		}

		internal short SessionNonce()
		{
			return this.sessionNonce;
		}

		private byte messageKind;

		private byte channelId;

		private byte messageCounter;

		private short sessionNonce;

		private short challengeNonce;

		private byte[] payload = new byte[64];

		private byte checksum;
	}
}

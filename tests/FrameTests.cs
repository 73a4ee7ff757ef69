using System;
using ErrorTracking;
using SecureMessaging;
using IntegrityCheck;
using PayloadCipher;
using SecureResponses;
using Xunit;

namespace Lorvitor2.Tests
{
	public class FrameTests
	{
		private static readonly byte[] Key = { 1, 2, 3, 4 };

		/// <summary>
		/// Answers request as the key would, after change has altered the decrypted answer.
		/// </summary>
		private static byte[] Answer(byte[] request, Action<byte[]> change)
		{
			byte[] frame = (byte[])request.Clone();
			StreamCipher.DecryptInPlace(frame, 1, FrameTests.Key);
			frame[2] = 0xAA;
			change(frame);
			frame[frame.Length - 1] = Checksum.ComputeXorChecksum(frame, frame.Length - 1);
			StreamCipher.EncryptInPlace(frame, 1, FrameTests.Key);
			return frame;
		}

		private static ResponseFrame Validated(byte[] answer)
		{
			ResponseFrame response = new ResponseFrame();
			Assert.Equal(0L, response.ValidateFrame(FrameKind.Command, answer, FrameTests.Key));
			return response;
		}

		[Fact]
		public void VerifyResponseRefusesAnAnswerToAnotherRequest()
		{
			SecureSession session = new SecureSession();
			byte[] request = session.BuildFrame(FrameKind.Command, CommandCode.ReadWord, 0, null, FrameTests.Key);
			Assert.Equal(0L, session.VerifyResponse(FrameTests.Validated(FrameTests.Answer(request, frame => { }))));
			Assert.Equal(3L, session.VerifyResponse(FrameTests.Validated(FrameTests.Answer(request, frame => frame[3] ^= 1))));
			Assert.Equal((long)StatusCode.NonceMismatch, ErrorLog.PeekFirstError());
			Assert.Equal(2L, session.VerifyResponse(FrameTests.Validated(FrameTests.Answer(request, frame => frame[1] ^= 1))));
			Assert.Equal((long)StatusCode.ChannelMismatch, ErrorLog.PeekFirstError());
		}

		[Fact]
		public void ValidateFrameRefusesACorruptedAnswer()
		{
			byte[] answer = FrameTests.Answer(new SecureSession().BuildFrame(FrameKind.Command, CommandCode.ReadWord, 0, null, FrameTests.Key), frame => { });
			StreamCipher.DecryptInPlace(answer, 1, FrameTests.Key);
			answer[10] ^= 1;
			StreamCipher.EncryptInPlace(answer, 1, FrameTests.Key);
			Assert.Equal(2L, new ResponseFrame().ValidateFrame(FrameKind.Command, answer, FrameTests.Key));
			Assert.Equal((long)StatusCode.ChecksumMismatch, ErrorLog.PeekFirstError());
		}

		[Fact]
		public void DecryptionUndoesEncryptionAndTheChecksumSeesEveryByte()
		{
			byte[] plain = { 5, 0, 0, 255, 17, 42 }, data = (byte[])plain.Clone();
			Assert.True(StreamCipher.EncryptInPlace(data, 1, FrameTests.Key));
			Assert.NotEqual(plain, data);
			Assert.True(StreamCipher.DecryptInPlace(data, 1, FrameTests.Key));
			Assert.Equal(plain, data);
			byte checksum = Checksum.ComputeXorChecksum(data, data.Length);
			data[4] ^= 8;
			Assert.NotEqual(checksum, Checksum.ComputeXorChecksum(data, data.Length));
		}
	}
}

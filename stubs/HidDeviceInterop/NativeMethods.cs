// Stand-in for the Windows SetupAPI, HID and file-handle calls and for the Lorvitor2 USB key behind
// them: neither Windows nor a key is on these machines. Keys are emulated in memory; AttachKey
// attaches one. The emulated key answers each feature report the way SecureSession and
// ResponseFrame expect, with the project's own StreamCipher and Checksum.
using System;
using System.Collections.Generic;
using System.Security.Cryptography;
using System.Text;
using SecureMessaging;
using IntegrityCheck;
using PayloadCipher;

namespace HidDeviceInterop
{
	internal static class NativeMethods
	{
		internal static readonly IntPtr InvalidHandle = new IntPtr(-1);

		/// <summary>
		/// What GetFeature and SetFeature return when the transfer fails.
		/// </summary>
		internal const int TransferFailed = 0;

		internal struct DeviceInterfaceData
		{
			internal int Size;
		}

		internal struct DeviceInterfaceDetailData
		{
			internal int Size;

			internal string DevicePath;
		}

		internal struct HidCapabilities
		{
			internal short InputReportByteLength;

			internal short OutputReportByteLength;

			internal short FeatureReportByteLength;
		}

		internal static void AttachKey(byte[] serial, string userPin)
		{
			lock (NativeMethods.keys)
			{
				NativeMethods.keys.Add(new Key(serial, userPin, NativeMethods.keys.Count));
			}
		}

		internal static Guid HidClassGuid()
		{
			return new Guid("4d1e55b2-f16f-11cf-88cb-001111000030");
		}

		internal static IntPtr GetClassDevs(ref Guid classGuid, string enumerator, IntPtr parent, uint flags)
		{
			return new IntPtr(1);
		}

		internal static bool EnumDeviceInterfaces(IntPtr deviceInfoSet, IntPtr deviceInfoData, ref Guid classGuid, uint index, ref DeviceInterfaceData interfaceData)
		{
			lock (NativeMethods.keys)
			{
				if (index >= NativeMethods.keys.Count)
				{
					return false;
				}
				NativeMethods.enumerated = NativeMethods.keys[(int)index];
				return true;
			}
		}

		/// <summary>
		/// Without a buffer: sets the size that the path needs and returns false.
		/// </summary>
		internal static bool GetDeviceInterfaceDetail(IntPtr deviceInfoSet, ref DeviceInterfaceData interfaceData, IntPtr detail, uint detailSize, ref uint requiredSize, IntPtr deviceInfoData)
		{
			requiredSize = (uint)(4 + 2 * (NativeMethods.enumerated.Path.Length + 1));
			return false;
		}

		internal static bool GetDeviceInterfaceDetail(IntPtr deviceInfoSet, ref DeviceInterfaceData interfaceData, ref DeviceInterfaceDetailData detail, uint detailSize, ref uint requiredSize, IntPtr deviceInfoData)
		{
			detail.DevicePath = NativeMethods.enumerated.Path;
			return true;
		}

		internal static void DestroyDeviceInfoList(IntPtr deviceInfoSet)
		{
		}

		internal static IntPtr CreateFile(string path, uint access, uint share, IntPtr security, uint creation, uint flags, IntPtr template)
		{
			lock (NativeMethods.keys)
			{
				Key key = NativeMethods.keys.Find(candidate => candidate.Path == path);
				if (key == null)
				{
					return NativeMethods.InvalidHandle;
				}
				IntPtr handle = new IntPtr(++NativeMethods.lastHandle);
				NativeMethods.handles[handle] = key;
				return handle;
			}
		}

		internal static bool GetPreparsedData(IntPtr handle, out IntPtr preparsedData)
		{
			preparsedData = handle;
			return NativeMethods.handles.ContainsKey(handle);
		}

		/// <summary>
		/// A feature report is the report id byte and the 72-byte frame.
		/// </summary>
		internal static void GetCaps(IntPtr preparsedData, out HidCapabilities capabilities)
		{
			capabilities = new HidCapabilities();
			capabilities.FeatureReportByteLength = 73;
		}

		internal static void FreePreparsedData(ref IntPtr preparsedData)
		{
			preparsedData = IntPtr.Zero;
		}

		internal static void CloseHandle(IntPtr handle)
		{
			NativeMethods.handles.Remove(handle);
		}

		internal static int SetFeature(IntPtr handle, byte[] report, uint length)
		{
			Key key;
			if (!NativeMethods.handles.TryGetValue(handle, out key))
			{
				return NativeMethods.TransferFailed;
			}
			byte[] frame = new byte[length - 1];
			Array.Copy(report, 1, frame, 0, frame.Length);
			StreamCipher.DecryptInPlace(frame, 1, NativeMethods.storedKey);
			byte[] data = new byte[64];
			frame[2] = key.Execute((CommandCode)frame[1], frame[2], frame, data);
			Array.Copy(data, 0, frame, 7, data.Length);
			frame[frame.Length - 1] = Checksum.ComputeXorChecksum(frame, frame.Length - 1);
			StreamCipher.EncryptInPlace(frame, 1, NativeMethods.storedKey);
			key.Answer = frame;
			return 1;
		}

		internal static int GetFeature(IntPtr handle, byte[] report, uint length)
		{
			Key key;
			if (!NativeMethods.handles.TryGetValue(handle, out key) || key.Answer == null)
			{
				return NativeMethods.TransferFailed;
			}
			report[0] = 0;
			Array.Copy(key.Answer, 0, report, 1, length - 1);
			key.Answer = null;
			return 1;
		}

		/// <summary>
		/// An emulated key: its serial, the hash of its user PIN, 256 storage pages of 64 bytes and
		/// 8 bytes of memory.
		/// </summary>
		private class Key
		{
			internal Key(byte[] serial, string userPin, int number)
			{
				this.serial = serial;
				byte[] pin = Encoding.Default.GetBytes(userPin);
				Array.Resize<byte>(ref pin, 32);
				this.pinHash = MD5.HashData(pin);
				this.Path = "\\\\?\\hid#vid_0925&pid_7a21#" + number + "#{" + NativeMethods.HidClassGuid() + "}";
			}

			/// <summary>
			/// Carries out the command in a decrypted frame, whose payload starts at byte 7, and
			/// returns the result code; data gets what the key answers.
			/// </summary>
			internal byte Execute(CommandCode command, byte page, byte[] frame, byte[] data)
			{
				switch (command)
				{
				case CommandCode.SetKey:
					return new ReadOnlySpan<byte>(frame, 7, 16).SequenceEqual(this.pinHash) ? Done : WrongPin;
				case CommandCode.Reset:
				case CommandCode.QueryStatus:
					return Done;
				case CommandCode.ReadSerialNumber:
					Array.Copy(this.serial, data, this.serial.Length);
					return Done;
				case CommandCode.WriteBlock:
					Array.Copy(frame, 7, this.pages, page * 64, 64);
					return Done;
				case CommandCode.ReadBlock:
					Array.Copy(this.pages, page * 64, data, 0, 64);
					return Done;
				case CommandCode.WriteWord:
					Array.Copy(frame, 7, this.memory, 0, 8);
					return Done;
				case CommandCode.ReadWord:
					Array.Copy(this.memory, data, 8);
					return Done;
				default:
					return Unsupported;
				}
			}

			internal readonly string Path;

			internal byte[] Answer;

			private const byte Done = 0xAA;

			private const byte WrongPin = 0x85;

			private const byte Unsupported = 0x81;

			private readonly byte[] serial;

			private readonly byte[] pinHash;

			private readonly byte[] pages = new byte[256 * 64];

			private readonly byte[] memory = new byte[8];
		}

		/// <summary>
		/// The key that DeviceHandle stores for every handle, as nothing sets another.
		/// </summary>
		private static readonly byte[] storedKey = new byte[4];

		private static readonly List<Key> keys = new List<Key>();

		private static readonly Dictionary<IntPtr, Key> handles = new Dictionary<IntPtr, Key>();

		private static Key enumerated;

		private static long lastHandle;
	}
}

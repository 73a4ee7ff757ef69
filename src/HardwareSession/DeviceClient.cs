using System;
using DeviceEnumeration;
using DeviceAccess;
using ErrorTracking;
using SecureMessaging;
using SecureResponses;

namespace HardwareSession
{
	/// <summary>
	/// The session over the registered keys. The poll timer calls ProcessAllDevices on another
	/// thread, so every member that touches the registry holds the same lock.
	/// </summary>
	internal class DeviceClient
	{
		/// <summary>
		/// index selects nothing: every key with these ids is registered.
		/// </summary>
		internal long FindDevices(uint vendorId, uint productId, uint index, out long[] handles, ref long count)
		{
			lock (this.registry)
			{
				count = this.registry.FindDevices(vendorId, productId, out handles);
			}
			if (count == 0L)
			{
				ErrorLog.RecordStatus(StatusCode.DeviceNotFound);
				return 1L;
			}
			return 0L;
		}

		internal long SendCommandWithStoredKey(long handle, CommandCode command, byte slot, byte[] payload, byte[] response)
		{
			lock (this.registry)
			{
				byte[] key = this.registry.GetDeviceBuffer(handle);
				if (key == null)
				{
					return 1L;
				}
				SecureSession session = new SecureSession();
				byte[] request = session.BuildFrame(FrameKind.Command, command, slot, payload, key);
				byte[] answer = new byte[request.Length];
				if (this.registry.ExchangeData(handle, request, ref answer, 0) != 0L)
				{
					return 2L;
				}
				ResponseFrame frame = new ResponseFrame();
				if (frame.ValidateFrame(FrameKind.Command, answer, key) != 0L)
				{
					return 3L;
				}
				if (session.VerifyResponse(frame) != 0L)
				{
					return 4L;
				}
				if (response != null)
				{
					Array.Copy(frame.SessionData(), response, response.Length);
				}
				return 0L;
			}
		}

		/// <summary>
		/// Records mode as the handle's state.
		/// </summary>
		internal long SetAccessMode(long handle, AccessMode mode)
		{
			lock (this.registry)
			{
				return this.registry.SetDeviceState(handle, mode);
			}
		}

		/// <summary>
		/// 0 when the handle's state lets it act in mode.
		/// </summary>
		internal long CheckAccessMode(long handle, AccessMode mode)
		{
			lock (this.registry)
			{
				return this.registry.ValidateStateTransition(handle, mode);
			}
		}

		/// <summary>
		/// The poll timer's callback: a key that does not answer QueryStatus is closed, so its
		/// handle is no longer found.
		/// </summary>
		internal void ProcessAllDevices(object state)
		{
			lock (this.registry)
			{
				for (int i = this.registry.DeviceCount() - 1; i >= 0; i--)
				{
					long handle = this.registry.GetDeviceIdAt(i);
					if (this.SendCommandWithStoredKey(handle, CommandCode.QueryStatus, 0, null, null) != 0L)
					{
						this.registry.CloseDevice(handle);
					}
				}
			}
		}

		private DeviceRegistry registry = new DeviceRegistry();
	}
}

namespace App.Licensing
{
    #region Imports

    using System;
    using System.Text;
    using System.Threading;
    using System.Security.Cryptography;
    #endregion

    /// <summary>
    /// Every member shares one static session, so all instances talk to the same set of attached
    /// keys.
    /// </summary>
    class DeviceClient
    {
        static HardwareSession.DeviceClient             session;
        static TimerCallback                            pollCallback;
        static Timer                                    pollTimer;

        static DeviceClient()
        {
            session             = new HardwareSession.DeviceClient();
            pollCallback        = new TimerCallback(session.ProcessAllDevices);
            // The timer is kept in a static field so it is not garbage-collected. Attached keys
            // are processed 2 seconds after first use of this type and every 2 seconds after that.
            pollTimer           = new Timer(pollCallback, null, 2000, 2000);
        }
        internal long           SendHandshake             (long handle)
        {
            byte[]payload       = App.Utilities.TextBytes.ToBytes(IntegrityGuard.ProcessMemoryAccess.GetString(608));
            return session.SendCommandWithStoredKey(handle, SecureMessaging.CommandCode.Handshake, 0x0, payload, null);
        }
        /// <summary>
        /// Three steps run in a fixed order and stop at the first failure. It returns 1 if the raw
        /// first string fails ValidateKey, 2 if its MD5 hash fails AuthenticateFirst, 3 if the
        /// second string's hash fails AuthenticateSecond, and 0 otherwise.
        /// </summary>
        internal long           VerifyCredentials         (long handle)
        {
            string first        = IntegrityGuard.ProcessMemoryAccess.GetString(644), second = IntegrityGuard.ProcessMemoryAccess.GetString(712);
            if (0x0L != ValidateKey(handle, App.Utilities.TextBytes.ToBytes(first)))
            {
                return 0x1L;
            }
            MD5 md5             = MD5.Create();
            // MD5 yields 16 bytes. AuthenticateFirst pads them with zeros to 32. Encoding.Default
            // is the machine's ANSI code page, so non-ASCII characters hash differently from one
            // machine to another.
            byte[]firstHash     = md5.ComputeHash(Encoding.Default.GetBytes(first));
            if (0x0L != AuthenticateFirst(handle, firstHash))
            {
                return 0x2L;
            }
            byte[]secondHash    = md5.ComputeHash(Encoding.Default.GetBytes(second));
            if (0x0L != AuthenticateSecond(handle, secondHash))
            {
                return 0x3L;
            }
            return 0x0L;
        }
        internal long           QueryInfo                 (uint index, out long[]handles, ref long count)
        {
            // These fixed ids are passed on every search. Only index varies per call.
            return session.FindDevices(0x925u, 0x7A21u, index, out handles, ref count);
        }
        /// <summary>
        /// Keys shorter than 32 bytes are padded with zeros. A longer key makes Array.Copy throw
        /// before anything is sent.
        /// </summary>
        internal long           SetKey                    (long handle, byte[]key)
        {
            byte[]buffer        = new byte[32];
            Array.Copy(key, buffer, key.Length);
            if (0x0L != session.SendCommandWithStoredKey(handle, SecureMessaging.CommandCode.SetKey, 0x0, buffer, null))
            {
                // SetAccessMode records Anonymous after a failed send and Authenticated after a
                // successful one.
                session.SetAccessMode(handle, DeviceAccess.AccessMode.Anonymous);
                return 0x1L;
            }
            session.SetAccessMode(handle, DeviceAccess.AccessMode.Authenticated);
            return 0x0L;
        }
        internal long           ResetDevice               (long handle)
        {
            if (0x0L != session.SendCommandWithStoredKey(handle, SecureMessaging.CommandCode.Reset, 0x0, null, null))
            {
                return 0x1L;
            }
            // SetAccessMode records Anonymous only when the reset succeeds.
            session.SetAccessMode(handle, DeviceAccess.AccessMode.Anonymous);
            return 0x0L;
        }
        internal long           ValidateKey               (long handle, byte[]key)
        {
            byte[]buffer        = new byte[32];
            Array.Copy(key, buffer, key.Length);
            if (0x0L != session.SendCommandWithStoredKey(handle, SecureMessaging.CommandCode.ValidateKey, 0x0, buffer, null))
            {
                session.SetAccessMode(handle, DeviceAccess.AccessMode.Anonymous);
                return 0x1L;
            }
            session.SetAccessMode(handle, DeviceAccess.AccessMode.Authenticated);
            return 0x0L;
        }
        internal long           AuthenticateFirst         (long handle, byte[]hash)
        {
            byte[]buffer        = new byte[32];
            Array.Copy(hash, buffer, hash.Length);
            // CheckAccessMode must succeed before the hash is sent. Only that failure and final
            // success are recorded in ErrorLog.
            if (0x0L != session.CheckAccessMode(handle, DeviceAccess.AccessMode.Authenticated))
            {
                ErrorTracking.ErrorLog.RecordStatus(ErrorTracking.StatusCode.AccessDenied);
                return 0x1L;
            }
            if (0x0L != session.SendCommandWithStoredKey(handle, SecureMessaging.CommandCode.AuthenticateFirst, 0x0, buffer, null))
            {
                session.SetAccessMode(handle, DeviceAccess.AccessMode.Anonymous);
                return 0x2L;
            }
            ErrorTracking.ErrorLog.RecordStatus(ErrorTracking.StatusCode.Success);
            return 0x0L;
        }
        internal long           AuthenticateSecond        (long handle, byte[]hash)
        {
            byte[]buffer        = new byte[32];
            Array.Copy(hash, buffer, hash.Length);
            if (0x0L != session.CheckAccessMode(handle, DeviceAccess.AccessMode.Authenticated))
            {
                ErrorTracking.ErrorLog.RecordStatus(ErrorTracking.StatusCode.AccessDenied);
                return 0x1L;
            }
            if (0x0L != session.SendCommandWithStoredKey(handle, SecureMessaging.CommandCode.AuthenticateSecond, 0x0, buffer, null))
            {
                session.SetAccessMode(handle, DeviceAccess.AccessMode.Anonymous);
                return 0x2L;
            }
            ErrorTracking.ErrorLog.RecordStatus(ErrorTracking.StatusCode.Success);
            return 0x0L;
        }
        internal long           ReadSerialNumber          (long handle, ref string serial)
        {
            byte[]response      = new byte[16];
            // The serial is 16 response bytes, each formatted with the same format string. serial
            // is left untouched on failure.
            if (0x0L != session.SendCommandWithStoredKey(handle, SecureMessaging.CommandCode.ReadSerialNumber, 0x0, null, response))
            {
                return 0x1L;
            }
            StringBuilder text  = new StringBuilder();
            for (int index      = 0x0; index < response.Length; index += 0x1)
            {
                text.Append(response[index].ToString(IntegrityGuard.ProcessMemoryAccess.GetString(748)));
            }
            serial              = text.ToString();
            return 0x0L;
        }
        internal long           WriteData                 (long handle, byte[]data)
        {
            // The prefix and data share one 32-byte buffer, zero-padded. With an n-byte prefix,
            // data may be at most 32 − n bytes or Array.Copy throws.
            byte[]prefix        = App.Utilities.TextBytes.ToBytes(IntegrityGuard.ProcessMemoryAccess.GetString(756));
            byte[]buffer        = new byte[32];
            Array.Copy(prefix, buffer, prefix.Length);
            Array.Copy(data, 0x0, buffer, prefix.Length, data.Length);
            return session.SendCommandWithStoredKey(handle, SecureMessaging.CommandCode.WriteData, 0x0, buffer, null);
        }
        internal long           WriteWord                 (long handle, byte[]data)
        {
            // At most 8 bytes. The length is checked before the access mode, so oversized input
            // never reaches the device.
            if (data.Length                 > 0x8)
            {
                ErrorTracking.ErrorLog.RecordStatus(ErrorTracking.StatusCode.InvalidParameter);
                return 0x1L;
            }
            if (0x0L != session.CheckAccessMode(handle, DeviceAccess.AccessMode.Authenticated))
            {
                ErrorTracking.ErrorLog.RecordStatus(ErrorTracking.StatusCode.AccessDenied);
                return 0x2L;
            }
            return session.SendCommandWithStoredKey(handle, SecureMessaging.CommandCode.WriteWord, 0x0, data, null);
        }
        internal long           ReadWord                  (long handle, byte[]data)
        {
            if (data.Length                 > 0x8)
            {
                ErrorTracking.ErrorLog.RecordStatus(ErrorTracking.StatusCode.InvalidParameter);
                return 0x1L;
            }
            if (0x0L != session.CheckAccessMode(handle, DeviceAccess.AccessMode.Authenticated))
            {
                ErrorTracking.ErrorLog.RecordStatus(ErrorTracking.StatusCode.AccessDenied);
                return 0x2L;
            }
            // data is the output buffer. The device fills it up to its length.
            return session.SendCommandWithStoredKey(handle, SecureMessaging.CommandCode.ReadWord, 0x0, null, data);
        }
        internal long           WriteBlock                (long handle, byte block, byte[]data)
        {
            // Blocks take at most 64 bytes. The block number goes in the slot that other commands
            // leave at 0.
            if (data.Length                 > 0x40)
            {
                ErrorTracking.ErrorLog.RecordStatus(ErrorTracking.StatusCode.InvalidParameter);
                return 0x1L;
            }
            if (0x0L != session.CheckAccessMode(handle, DeviceAccess.AccessMode.Authenticated))
            {
                ErrorTracking.ErrorLog.RecordStatus(ErrorTracking.StatusCode.AccessDenied);
                return 0x2L;
            }
            return session.SendCommandWithStoredKey(handle, SecureMessaging.CommandCode.WriteBlock, block, data, null);
        }
        internal long           ReadBlock                 (long handle, byte block, byte[]data)
        {
            if (data.Length                 > 0x40)
            {
                ErrorTracking.ErrorLog.RecordStatus(ErrorTracking.StatusCode.InvalidParameter);
                return 0x1L;
            }
            if (0x0L != session.CheckAccessMode(handle, DeviceAccess.AccessMode.Authenticated))
            {
                ErrorTracking.ErrorLog.RecordStatus(ErrorTracking.StatusCode.AccessDenied);
                return 0x2L;
            }
            return session.SendCommandWithStoredKey(handle, SecureMessaging.CommandCode.ReadBlock, block, null, data);
        }
        /// <summary>
        /// The outputs are in a different order than the offsets: the second parameter takes offset
        /// 10.
        /// </summary>
        internal long           QueryStatus               (long handle, ref long valueAt0, ref long valueAt10, ref long valueAt2, ref long valueAt8)
        {
            byte[]response      = new byte[16];
            if (0x0L != session.SendCommandWithStoredKey(handle, SecureMessaging.CommandCode.QueryStatus, 0x0, null, response))
            {
                return 0x1L;
            }
            // Each value is a signed 16-bit field in machine byte order, sign-extended. Bytes FF
            // FF give −1. Bytes 4–7 and 12–15 are ignored.
            valueAt0            = BitConverter.ToInt16(response, 0x0);
            valueAt2            = BitConverter.ToInt16(response, 0x2);
            valueAt8            = BitConverter.ToInt16(response, 0x8);
            valueAt10           = BitConverter.ToInt16(response, 0xA);
            return 0x0L;
        }
        internal long           WriteFlags                (long handle, byte[]flags)
        {
            foreach (byte flag in flags)
            {
                // Only 0 and 1 are accepted. An empty array passes this check.
                if (flag != 0x0 && flag != 0x1)
                {
                    ErrorTracking.ErrorLog.RecordStatus(ErrorTracking.StatusCode.InvalidParameter);
                    return 0x1L;
                }
            }
            if (0x0L != session.CheckAccessMode(handle, DeviceAccess.AccessMode.Authenticated))
            {
                ErrorTracking.ErrorLog.RecordStatus(ErrorTracking.StatusCode.AccessDenied);
                return 0x2L;
            }
            if (0x0L != session.SendCommandWithStoredKey(handle, SecureMessaging.CommandCode.WriteFlags, 0x0, flags, null))
            {
                // A failed send returns 2, the same code as a refused access mode.
                return 0x2L;
            }
            return 0x0L;
        }
        /// <summary>
        /// The caller's record length alone sets how much is read.
        /// </summary>
        internal long           ReadRecord                (long handle, byte[]record)
        {
            if (0x0L != session.CheckAccessMode(handle, DeviceAccess.AccessMode.Authenticated))
            {
                ErrorTracking.ErrorLog.RecordStatus(ErrorTracking.StatusCode.AccessDenied);
                return 0x1L;
            }
            return session.SendCommandWithStoredKey(handle, SecureMessaging.CommandCode.ReadRecord, 0x0, null, record);
        }
    };
}

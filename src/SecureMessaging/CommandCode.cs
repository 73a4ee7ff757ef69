namespace SecureMessaging
{
	/// <summary>
	/// The commands sent to the key; SecureSession.BuildFrame writes each as one byte.
	/// </summary>
	internal enum CommandCode
	{
		Handshake = 1,
		SetKey,
		Reset,
		ValidateKey,
		AuthenticateFirst,
		AuthenticateSecond,
		ReadSerialNumber,
		WriteData,
		WriteWord,
		ReadWord,
		WriteBlock,
		ReadBlock,
		QueryStatus,
		WriteFlags,
		ReadRecord
	}
}

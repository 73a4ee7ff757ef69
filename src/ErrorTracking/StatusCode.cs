namespace ErrorTracking
{
	/// <summary>
	/// What ErrorLog records; LorvitorGetLastError hands the first value held to the caller, and 0
	/// when none is.
	/// </summary>
	internal enum StatusCode
	{
		Success,
		DeviceNotFound,
		OpenFailed,
		ReadOpenFailed,
		ReadFailed,
		WriteOpenFailed,
		WriteFailed,
		ExchangeWriteFailed,
		ExchangeReadFailed,
		InvalidState,
		InvalidParameter,
		AccessDenied,
		MessageKindMismatch,
		ChannelMismatch,
		NonceMismatch,
		ChecksumMismatch,
		DeviceError01,
		DeviceError02,
		DeviceError03,
		DeviceError04,
		DeviceError05,
		DeviceError06,
		DeviceError07,
		DeviceError08,
		DeviceError09,
		DeviceError0A,
		DeviceError0D,
		DeviceError80,
		DeviceError81,
		DeviceError84,
		DeviceError85,
		DeviceError90,
		DeviceErrorUnknown
	}
}

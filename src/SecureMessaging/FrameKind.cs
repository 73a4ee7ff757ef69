namespace SecureMessaging
{
	/// <summary>
	/// The first, unencrypted byte of a frame.
	/// </summary>
	internal enum FrameKind
	{
		Command = 1
	}
}

namespace euQmxlH3oTVe0HX6TZ
{
	/// <summary>
	/// The first, unencrypted byte of a frame.
	/// </summary>
	internal enum FrameKind
	{
		Command = 1
	}
}

namespace DeviceAccess
{
	/// <summary>
	/// A handle's state. DeviceRegistry.ValidateStateTransition refuses a mode lower than the
	/// current state, so Authenticated, the lowest, is granted only to a key opened with its PIN.
	/// </summary>
	internal enum AccessMode
	{
		Authenticated,
		Anonymous,
		Opened,
		Closed
	}
}

namespace NorvoRa.SerenadeControl
{
	/// <summary>
	/// for notifying users of center position changes
	/// </summary>
	public delegate void centerPositionEventHandler(int newPosition);
}

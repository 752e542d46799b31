namespace NorvoRa.SerenadeControl
{
	/// <summary>
	/// Delegate for custom event system that notifies users when mouse is moved over custom form panel
	/// </summary>
	public delegate void custompanelEventHandler();
}

namespace NorvoRa.SerenadeControl
{
	/// <summary>
	/// Delegate for custom event system that notifies users when mouse is over/left edges of custom form panel
	/// </summary>
	public delegate void custompanelEdgeHandler(bool OnEdge, bool nearSide);

}

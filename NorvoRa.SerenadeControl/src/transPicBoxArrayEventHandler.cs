namespace NorvoRa.SerenadeControl
{
	/// <summary>
	/// Delegate for custom event system for event arg sender
	/// </summary>
	public delegate void transPicBoxArrayEventHandler(object sender);
}

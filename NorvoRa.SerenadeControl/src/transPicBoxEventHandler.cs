namespace NorvoRa.SerenadeControl
{
	/// <summary>
	/// Delegate for custom event system that notifies users of mouse actions
	/// </summary>
	public delegate void transPicBoxEventHandler();
}

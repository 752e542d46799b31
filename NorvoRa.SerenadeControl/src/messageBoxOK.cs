namespace NorvoRa.SerenadeControl
{
	/// <summary>
	/// Delegate for custom event system for notifying users of message boxes being showed
	/// </summary>
	public delegate void messageBoxOKHandler(string message, System.Windows.Forms.MessageBoxIcon mboxIcon);

}

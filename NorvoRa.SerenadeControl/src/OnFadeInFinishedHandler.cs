namespace NorvoRa.SerenadeControl
{
	/// <summary>
	/// Delegate for custom event system for when the fade-in is finished, so player knows it's safe to handle clicks
	/// - NB automatically hooked into custom event system that displays the IntroForm
	/// </summary>
	public delegate void OnFadeInFinishedHandler();
}

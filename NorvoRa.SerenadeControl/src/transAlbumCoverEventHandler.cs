namespace NorvoRa.SerenadeControl
{
	/// <summary>
	/// A delegate for custom event handling for when an album cover is clicked on
	/// </summary>
	public delegate void transAlbumCoverEventHandler(int index);
}

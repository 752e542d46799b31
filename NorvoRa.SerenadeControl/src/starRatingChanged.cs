namespace NorvoRa.SerenadeControl
{
	/// <summary>
	/// Delegate for custom event system that notifies users of star rating change
	/// </summary>
	public delegate void starRatingChanged(int rating);
}

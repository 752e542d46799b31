namespace NorvoRa.SerenadeControl
{
	/// <summary>
	/// Menu Item Click Handler - returns index of Item clicked
	/// </summary>
	public delegate void OnMenuItemClickHandler(int menuItemIndex);
}

namespace NorvoRa.SerenadeControl
{
	/// <summary>
	/// Summary description for playerDatabaseEventHandler.
	/// </summary>
	public delegate void playerDatabaseEventHandler(object deletedObjectIDs, object changedObjectIDs);
}

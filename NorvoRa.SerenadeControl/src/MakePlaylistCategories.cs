/*
 * Defines the four ways a playlist can be built as numbered categories.
 */
namespace NorvoRa.SerenadeControl
{
	public enum MakePlaylistCategories : int
		{FromHistory = 0, FromSoundsLike = 1, FromGenre = 2, FromEra = 3}

}

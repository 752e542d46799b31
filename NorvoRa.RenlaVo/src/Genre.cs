/*
 * Holds a serializable genre record that pairs a numeric ID with a name; the parameterless
 * constructor leaves ID at 0 and Name null.
 */
using System;

namespace NorvoRa.RenlaVo
{
	/////////////////////////////////////////////////////////////////////////////
	//                        CLASS: Genre                                     //
	/////////////////////////////////////////////////////////////////////////////
	[Serializable]
	public class Genre
	{
		public int ID = 0;
		public string Name = null;

		public Genre()
		{
		}
		public Genre(int id, string name)
		{
			ID = id;
			Name = name;
		}
	}
}

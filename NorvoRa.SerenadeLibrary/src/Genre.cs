using System;

namespace NorvoRa.SerenadeLibrary
{
	/// <summary>
	/// Summary description for Genre.
	/// </summary>
	[Serializable]
	public class Genre
	{
		/// <summary>
		/// Public fields; the default constructor leaves ID at 0 and Name null.
		/// </summary>
		public int			ID;
		public string		Name;

		/// <summary>
		/// Default constructor for Genre object.
		/// </summary>
		public Genre ()
		{}

		/// <summary>
		/// Constructor for Genre object.
		/// </summary>
		/// <param name="id">ID of this genre.</param>
		/// <param name="name">Name of this genre.</param>
		public Genre(int id,string name)
		{
			this.ID = id;
			this.Name = name;
		}
	}
}

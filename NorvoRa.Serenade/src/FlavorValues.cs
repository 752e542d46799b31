namespace NorvoRa.Serenade
{
	/// <summary>
	/// The flavorizer's settings run from 0 to 4; the ticket flavour lies beyond them.
	/// </summary>
	public class FlavorValues
	{
		public const int fvTicketFlavorValue = 5;
	}

	/// <summary>
	/// A track's RatingType is one of the library's rating types (0 personal, 1 trusted, 2 public)
	/// or NotSet.
	/// </summary>
	public class IRatable
	{
		public class RatingTypes
		{
			public const int NotSet = -1;
		}
	}
}

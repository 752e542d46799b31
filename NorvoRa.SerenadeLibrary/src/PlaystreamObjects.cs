/*
 * Holds the items of a playback stream: track entries plus advert and concert-ticket entries, kept
 * in a list with a center index marking the current item, so entries before it are history and
 * entries after it are the future. AdvertEntry and TicketEntry extend TrackEntry with sale details
 * and deep-copy themselves, forcing the World track type. PlaystreamObjects trims history or
 * future around CenterIndex, builds detached copies of a window around the center or of a plain
 * range, and finds items by SirenID and IDType near the center. MarkCenterObject and
 * DiffBetweenCenterMarks work as a pair to measure how far the center moved between two marks.
 */
using System;
using System.IO;
using System.Xml.Serialization;
using System.Collections;
using System.Drawing;

namespace NorvoRa.SerenadeLibrary
{
	/// <summary>
	/// An entry for an advertised item, carrying a description, purchase link and item name on top
	/// of the track fields.
	/// </summary>
	[Serializable()]
	public class AdvertEntry : TrackEntry, IPlaystreamObject
	{
		private string m_desc = string.Empty;
		public string Description
		{
			get { return m_desc; }
			set { m_desc = value; }
		}
		
		private string m_purchaseUrl = string.Empty;
		public string PurchaseURL
		{
			get { return m_purchaseUrl; }
			set { m_purchaseUrl = value; }
		}

		private string m_item = string.Empty;
		public string ItemName
		{
			get { return m_item; }
			set { m_item = value; }
		}

		/// <summary>
		/// Base fields are filled through TrackEntry.Copy and the advert fields here; the copy's
		/// TrackType is set to World whatever the source held.
		/// </summary>
		public override IPlaystreamObject Copy()
		{
			// A copy of this runtime type, so TicketEntry.Copy gets a TicketEntry.
			AdvertEntry newAdvert = (AdvertEntry)Activator.CreateInstance(this.GetType());
			base.Copy((TrackEntry)newAdvert);
			newAdvert.PurchaseURL = this.PurchaseURL;
			newAdvert.Description = this.Description;
			newAdvert.AdvertType = this.AdvertType;
			newAdvert.ItemName = this.ItemName;
			newAdvert.TrackType = TrackCollection.TrackType.World;
			return newAdvert;
		}
		/// <summary>
		/// Fills an existing target instead of creating one, which lets
		/// TicketEntry.Copy(TicketEntry) and the collection copy methods chain field copying down
		/// the class hierarchy; the target's TrackType is also set to World.
		/// </summary>
		public void Copy(AdvertEntry newAdvert)
		{
			base.Copy((TrackEntry)newAdvert);
			newAdvert.PurchaseURL = this.PurchaseURL;
			newAdvert.Description = this.Description;
			newAdvert.AdvertType = this.AdvertType;
			newAdvert.ItemName = this.ItemName;
			newAdvert.TrackType = TrackCollection.TrackType.World;
		}
	}

	/// <summary>
	/// An advert for a live event; EventDate stays DateTime.MinValue until it is set.
	/// </summary>
	[Serializable()]
	public class TicketEntry : AdvertEntry, IPlaystreamObject
	{
		private DateTime m_eventdate = DateTime.MinValue;
		public DateTime EventDate
		{
			get { return m_eventdate; }
			set { m_eventdate = value; }
		}

		private string m_venue = string.Empty;
		public string Venue
		{
			get { return m_venue; }
			set { m_venue = value; }
		}

		public override IPlaystreamObject Copy()
		{
			// base.Copy() instantiates this object's runtime type, so it already returns a
			// TicketEntry and the cast holds; only the event fields are added here.
			TicketEntry newTicket = (TicketEntry)base.Copy();
			newTicket.EventDate = this.EventDate;
			newTicket.Venue = this.Venue;
			newTicket.TrackType = TrackCollection.TrackType.World;
			return newTicket;
		}
		public void Copy(TicketEntry newTicket)
		{
			base.Copy((AdvertEntry)newTicket);
			newTicket.EventDate = this.EventDate;
			newTicket.Venue = this.Venue;
			newTicket.TrackType = TrackCollection.TrackType.World;
		}

		/// <summary>
		/// Delegates to the three-argument form with returnImage true.
		/// </summary>
		public override System.Drawing.Image LoadImage(Size newSize, bool fetch)
		{
			return LoadImage(newSize, fetch, true);
		}
		public override System.Drawing.Image LoadImage(Size newSize, bool fetch, bool returnImage)
		{
			//override and load the appropriate ticket image...
			System.Drawing.Image newImg = null;
			string resource;
			// Only the requested width selects the image; height is not used. Widths 40, 50, 60,
			// 80 and 120 have their own resource, and any other width, such as 100, falls back to
			// the 80-pixel one, so the bitmap may not match the requested size.
			switch (newSize.Width)
			{
				case (40):
					{
						resource = "SerenadeLibrary.Resources.concert_tickets_40.png";
						break;
					}
				case (50):
					{
						resource = "SerenadeLibrary.Resources.concert_tickets_50.png";
						break;
					}
				case (60):
					{
						resource = "SerenadeLibrary.Resources.concert_tickets_60.png";
						break;
					}
				case (80):
					{
						resource = "SerenadeLibrary.Resources.concert_tickets_80.png";
						break;
					}
				case (120):
					{
						resource = "SerenadeLibrary.Resources.concert_tickets_120.png";
						break;
					}
				default:
					{
						resource = "SerenadeLibrary.Resources.concert_tickets_80.png";
						break;
					}
			}

			// The resource is read from the assembly of the runtime type, and a new Bitmap is
			// built on each call, so the caller owns the returned image.
			Stream imgStream = this.GetType().Assembly.GetManifestResourceStream(resource);
			newImg = new System.Drawing.Bitmap(imgStream);
			return newImg;
		}
	}

	/// <summary>
	/// A list of playstream items in which CenterIndex marks the current one.
	/// </summary>
	public class PlaystreamObjects : CollectionBase
	{
		/// <summary>
		/// -1 means there is no current item; Copy(historyCount, futureCount) treats any negative
		/// value as an empty stream.
		/// </summary>
		private int m_nCenterIndex = -1;

		public PlaystreamObjects()
		{
		}

		public int CenterIndex
		{
			get { return m_nCenterIndex; }
			set { m_nCenterIndex = value; }
		}

		private int m_nCollectionID = -1;
		public int CollectionID
		{
			get { return	m_nCollectionID; }
			set { m_nCollectionID = value; }
		}

		/// <summary>
		/// Carried over unchanged by both copy overloads that build the result themselves, along
		/// with CollectionID and ForcedFullFlavor.
		/// </summary>
		private int m_gotMoreRecs = 0;
		public int GotMoreRecs
		{
			get { return m_gotMoreRecs; }
			set { m_gotMoreRecs = value; }
		}

		private int m_received = 0;
		public int ReceivedMoreRecs
		{
			get { return m_received; }
			set { m_received = value; }
		}

		private bool m_existing = false;
		public bool Existing
		{
			get { return m_existing; }
			set { m_existing = value; }
		}
		private bool m_forced = false;
		public bool ForcedFullFlavor
		{
			get { return m_forced; }
			set { m_forced = value; }
		}
		
		public void Add(IPlaystreamObject track)
		{
			List.Add(track);
		}
		/// <summary>
		/// Sets the type on the passed object itself before appending, so the caller's item is
		/// changed.
		/// </summary>
		public void Add(IPlaystreamObject track, TrackCollection.TrackType trackType)
		{
			track.TrackType = trackType;
			Add(track);
		}
		public void Add(IPlaystreamObject track, int index)
		{
			List.Insert(index, track);
		}
		public void Add(PlaystreamObjects pObjects)
		{
			foreach (IPlaystreamObject item in pObjects)
				List.Add(item);
		}
		public void InsertAt(IPlaystreamObject track, int insertIndex)
		{
			this.Add(track, insertIndex);
		}
		/// <summary>
		/// Walking the source from last to first and inserting each item at position 0 leaves the
		/// block at the front in its original order; for source A, B, C the inserts go C, then B,
		/// then A.
		/// </summary>
		public void InsertAt(PlaystreamObjects tracks, int insertIndex)
		{
			//the assumption is that we insert the items just as we get them.
			for (int i = tracks.Count - 1; i >= 0; i--)
			{
				IPlaystreamObject track = tracks[i];
				this.InsertAt(track, 0);
			}
		}
		/// <summary>
		/// Read-only access that returns null instead of throwing for any index outside the list:
		/// an index at or past Count takes the else branch, and a negative index makes List throw,
		/// which the catch turns into null.
		/// </summary>
		public IPlaystreamObject this[int index]
		{
			get
			{
				try
				{
					if (index < this.List.Count)
						return (IPlaystreamObject)List[index];
					else
						return null;
				}
				catch { }
				return null;
			}
		}
		/// <summary>
		/// Drops items from the front until CenterIndex is below keepNumber, lowering CenterIndex
		/// with each removal so it still points at the same item. With CenterIndex 5 and keepNumber
		/// 3, three items go and CenterIndex ends at 2, leaving two history items.
		/// </summary>
		public void DeleteHistory(int keepNumber)
		{
			while (m_nCenterIndex >= keepNumber)
			{
				List.RemoveAt(0);
				m_nCenterIndex--;
			}
		}
		/// <summary>
		/// First removes every item after the center, leaving the center item last; when the flag
		/// is false it then removes the center item too and moves CenterIndex back one. For six
		/// items with CenterIndex 2, three are removed, then one more with false, leaving two items
		/// and CenterIndex 1. With CenterIndex -1 the loop empties the list.
		/// </summary>
		public void DeleteFuture(bool clearFuturedoNotClearPlayingTrack)
		{
			while (m_nCenterIndex < (List.Count - 1) && List.Count > 0)
			{
				List.RemoveAt(List.Count - 1);
			}
			if (!clearFuturedoNotClearPlayingTrack && List.Count > 0)
			{
				List.RemoveAt(List.Count - 1);
				m_nCenterIndex--;
			}
		}
		/// <summary>
		/// Resolves to Copy(0, Count), the history/future overload, so it copies the center item
		/// and everything after it with no history.
		/// </summary>
		public PlaystreamObjects Copy()
		{
			return this.Copy(this.Count);
		}
		/// <summary>
		/// Builds a detached copy of a window around the center: up to historyCount items before
		/// it, then the center item and up to futureCount items after it, because the future loop
		/// runs while futureCntr &lt;= futureCount. With CenterIndex 4, historyCount 2 and
		/// futureCount 3, source items 2 to 7 are copied and the copy's CenterIndex is 2.
		/// </summary>
		public PlaystreamObjects Copy(int historyCount, int futureCount)
		{
			int cntr;
			PlaystreamObjects newPS = new PlaystreamObjects();
			TicketEntry tEntry = null;
			TrackEntry trackEntry = null;
			int attempts = 0;
			bool isTrack = true;
			if (List.Count > 0 && m_nCenterIndex >= 0)
			{
				// Any exception while copying restarts the whole window in a fresh collection, for
				// at most ten attempts; setting attempts to 10 ends the loop on success. If all
				// ten fail, the last partly filled collection is returned.
				while (attempts < 10)
				{
					try
					{
						newPS = new PlaystreamObjects();
						//can't change this stream object, let's make a copy and return that, for playbackt to the player.
						//grab the previous history to repopulate Player list with.
						cntr = m_nCenterIndex - historyCount;
						for (; cntr < m_nCenterIndex; cntr++)
						{
							if (cntr < Count && cntr >= 0)
							{
								// World items whose AdvertType is not Song are copied as
								// TicketEntry, and everything else as a plain TrackEntry. The
								// source item is cast to match, so a source of another type throws
								// and triggers a retry.
								if (((IPlaystreamObject)List[cntr]).TrackType == TrackCollection.TrackType.World)
								{	//if it's a ticket or advert or whatever...
									if (((IPlaystreamObject)List[cntr]).AdvertType != TrackCollection.AdvertType.Song)
									{
										tEntry = new TicketEntry();
										((TicketEntry)List[cntr]).Copy(tEntry);
										isTrack = false;
									}
									else
									{	//if it's a track.
										trackEntry = new TrackEntry();
										((TrackEntry)List[cntr]).Copy(trackEntry);
										isTrack = true;
									}
								}
								else
								{	//if it's a track.
									trackEntry = new TrackEntry();
									((TrackEntry)List[cntr]).Copy(trackEntry);
									isTrack = true;
								}

								//add it now, we are done!
								if (isTrack)
									newPS.Add(trackEntry);
								else
									newPS.Add(tEntry);
							}
						}

						//this will be the new center index...
						newPS.CenterIndex = newPS.Count;

						//grab future tracks to fill up limit number in the future...
						int futureCntr = 0;
						// The center item lands at an index equal to the number of history items
						// copied, which is why CenterIndex was set to Count before this loop.
						cntr = m_nCenterIndex;
						for (; (futureCntr <= futureCount) && (cntr < Count); cntr++)
						{
							if (cntr < Count && cntr >= 0)
							{
								if (((IPlaystreamObject)List[cntr]).TrackType == TrackCollection.TrackType.World)
								{	//if it's a ticket or advert or whatever...
									if (((IPlaystreamObject)List[cntr]).AdvertType != TrackCollection.AdvertType.Song)
									{
										tEntry = new TicketEntry();
										((TicketEntry)List[cntr]).Copy(tEntry);
										isTrack = false;
									}
									else
									{	//if it's a track.
										trackEntry = new TrackEntry();
										((TrackEntry)List[cntr]).Copy(trackEntry);
										isTrack = true;
									}
								}
								else
								{	//if it's a track.
									trackEntry = new TrackEntry();
									((TrackEntry)List[cntr]).Copy(trackEntry);
									isTrack = true;
								}

								//add it now, we are done!
								if (isTrack)
									newPS.Add(trackEntry);
								else
									newPS.Add(tEntry);
								futureCntr++;
							}
						}
						attempts = 10;
					}
					catch { attempts++; }
				}		//end while loop
			}	//end if count > 0
			else
			{
				// An empty source, or one with no current item, yields a single placeholder entry
				// of type None as the center, so in this case the copy is never empty.
				trackEntry = new TrackEntry();
				trackEntry.TrackType = TrackCollection.TrackType.None;
				newPS.Add(trackEntry);
				newPS.CenterIndex = 0;
			}
			// These four settings are copied in every outcome, including after ten failed
			// attempts.
			newPS.CollectionID = this.CollectionID;
			newPS.ForcedFullFlavor = this.ForcedFullFlavor;
			newPS.GotMoreRecs = this.GotMoreRecs;
			newPS.ReceivedMoreRecs = this.ReceivedMoreRecs;

			return newPS;
		}
		/// <summary>
		/// Copies up to copyCount items starting at startIndex, which is clamped to 0. Items keep
		/// list order, or with reverseCopy come out reversed because each is inserted at the front.
		/// Entry types follow the same rule as the windowed copy, and no placeholder is added, so
		/// an empty or out-of-range request returns an empty collection.
		/// </summary>
		public PlaystreamObjects Copy(int startIndex, int copyCount, bool reverseCopy)
		{
			PlaystreamObjects newPS = null;
			TicketEntry tEntry = null;
			TrackEntry trackEntry = null;
			int attempts = 0;
			int copied = 0;
			int CopyIndex = startIndex;
			if (CopyIndex < 0)
				CopyIndex = 0;
			bool isTrack = true;
			
			// Same retry scheme as the windowed copy, with each attempt starting from a new
			// collection and a zeroed count.
			while (attempts < 10)
			{
				//new PlaystreamObjects object each time we attempt.
				newPS = new PlaystreamObjects();
				copied = 0;
				try
				{
					for (int cntr = CopyIndex; (copied < copyCount) && (cntr < Count); cntr++)
					{
						if (((IPlaystreamObject)List[cntr]).TrackType == TrackCollection.TrackType.World)
						{	//if it's a ticket or advert or whatever...
							if (((IPlaystreamObject)List[cntr]).AdvertType != TrackCollection.AdvertType.Song)
							{
								tEntry = new TicketEntry();
								((TicketEntry)List[cntr]).Copy(tEntry);
								isTrack = false;
							}
							else
							{	//if it's a track.
								trackEntry = new TrackEntry();
								((TrackEntry)List[cntr]).Copy(trackEntry);
								isTrack = true;
							}
						}
						else
						{	//if it's a track.
							trackEntry = new TrackEntry();
							((TrackEntry)List[cntr]).Copy(trackEntry);
							isTrack = true;
						}

						//add it now, we are done!
						if (isTrack)
						{
							if (reverseCopy)
								newPS.InsertAt(trackEntry, 0);
							else
								newPS.Add(trackEntry);
						}
						else
						{
							if (reverseCopy)
								newPS.InsertAt(tEntry, 0);
							else
								newPS.Add(tEntry);
						}
						copied++;
						
						// The copy's CenterIndex is set only if the source center falls inside the
						// copied range, otherwise it stays -1; in forward order, Count - 1 is the
						// center item's own position.
						if (cntr == m_nCenterIndex) 
						{
							newPS.CenterIndex = newPS.Count - 1;
						}
					}
					attempts = 10;
				}
				catch 
				{ 
					attempts++; 
				}
			}

			newPS.CollectionID = this.CollectionID;
			newPS.ForcedFullFlavor = this.ForcedFullFlavor;
			newPS.GotMoreRecs = this.GotMoreRecs;
			newPS.ReceivedMoreRecs = this.ReceivedMoreRecs;

			return newPS;
		}
		/// <summary>
		/// Calls the history/future overload with no history, so the result is the center item plus
		/// up to copyCount items after it.
		/// </summary>
		public PlaystreamObjects Copy(int copyCount)
		{
			return this.Copy(0, copyCount);
		}
		public void MarkCenterObject(int markID)
		{
			//markID 1 = current center
			//2 = this is center other place
			//clear all center markers if MarkID = 1, then set to proper flag, else just set it to the proper center index.
			if (List.Count > 0)
			{
				if (markID == 1) //meaning 1 = reset, 2 = don't
				{
					for (int cntr = 0; cntr < List.Count; cntr++)
					{
						((IPlaystreamObject)List[cntr]).CenterObject = (int)0;
					}
				}
				// The center item gets the mark only when CenterIndex is within range; other items
				// keep their marks unless markID is 1.
				if (m_nCenterIndex >= 0 && m_nCenterIndex < List.Count)
					((IPlaystreamObject)List[m_nCenterIndex]).CenterObject = markID;
			}
		}
		/// <summary>
		/// Returns the index of a mark-2 item minus that of a mark-1 item, or 0 if either mark is
		/// absent. The scan stops once both are seen, so with mark 1 at index 3 and mark 2 at index
		/// 7 the result is 4, and a mark 2 before mark 1 gives a negative value. Marking the center
		/// with 1, moving CenterIndex, then marking it with 2 measures how far the center moved.
		/// </summary>
		public int DiffBetweenCenterMarks()
		{
			int diff = 0;
			int tmpIndex1 = -1;
			int tmpIndex2 = -1;
			for (int i = 0; i < List.Count; i++)
			{
				if (((IPlaystreamObject)List[i]).CenterObject == (int)1)
				{
					tmpIndex1 = i;
				}
				else if (((IPlaystreamObject)List[i]).CenterObject == (int)2)
				{
					tmpIndex2 = i;
				}
				if (tmpIndex1 >= 0 && tmpIndex2 >= 0)
					break;
			}
			if (tmpIndex1 < 0 || tmpIndex2 < 0)
				diff = 0;
			else
				diff = (tmpIndex2 - tmpIndex1);
			return diff;
		}
		/// <summary>
		/// A linear scan in list order that returns the first item matching both SirenID and
		/// IDType, or null.
		/// </summary>
		public IPlaystreamObject findSirenID(int sirenID, TrackCollection.TrackIDType idType)
		{	//this routine is used to find a object based upon its sirenID value
			foreach (IPlaystreamObject comparePO in List)
			{
				if ((comparePO.SirenID == sirenID) &&
					(comparePO.IDType == idType))
				{
					return comparePO;
				}
			}
			return null;
		}
		/// <summary>
		/// Searches only near the center: first the center item, then up to maxLookAhead items
		/// after it, then up to maxLookAhead items before it. A later match overwrites an earlier
		/// one, so a match behind the center wins over one ahead, which wins over the center
		/// itself. With CenterIndex 10 and maxLookAhead 3 it checks 10, then 11 to 13, then 9 down
		/// to 7; -1 means no match or no current item.
		/// </summary>
		public int findSirenIDIndex(int sirenID, TrackCollection.TrackIDType idType, int maxLookAhead)
		{	//this routine is used to find an index of an object based upon its sirenID ID value located in xx place from current CenterIndex
			int retIndex = -1;
			if (List.Count > 0 && CenterIndex >= 0)
			{
				IPlaystreamObject compareObject = (IPlaystreamObject)List[CenterIndex];
				if (compareObject != null && (compareObject.SirenID == sirenID) && (compareObject.IDType == idType))
				{
					retIndex = CenterIndex;
				}

				//look ahead from CenterIndex
				for (int cntr = CenterIndex + 1; cntr < List.Count && cntr < (CenterIndex + 1 + maxLookAhead); cntr++)
				{	
					compareObject = (IPlaystreamObject)List[cntr];
					if (compareObject != null && (compareObject.SirenID == sirenID) && (compareObject.IDType == idType))
					{
						retIndex = cntr;
						break;
					}
				}

				for (int cntr = CenterIndex - 1; cntr >= 0 && cntr > (CenterIndex - 1 - maxLookAhead); cntr--)
				{	
					compareObject = (IPlaystreamObject)List[cntr];
					if (compareObject != null && (compareObject.SirenID == sirenID) && (compareObject.IDType == idType))
					{
						retIndex = cntr;
						break;
					}
				}
			}
			return retIndex;
		}
	}
}

/*
 * Converts data between the local library types (track collections, playlists, ads, stats) and the
 * web service types, in both directions, through static methods that share no state besides the
 * read-only rating table. Outbound methods flatten library collections into web arrays, often
 * swallowing per-field failures so one bad value leaves a default instead of aborting the batch.
 * Inbound methods build fresh library collections, and the track-shaped ones all route through
 * TrackWebToTrackEntry for the field-by-field copy. Recommendation scores are turned into sorted
 * library tracks by looking IDs up in the local library first and then in shared libraries.
 */
using System;
using System.Collections;
using System.Xml;
using System.Web;

namespace NorvoRa.SerenadeControl
{
  public class Convert
  {
    // constant array to get rating mapping
    private static float[] RatingMapping = new float[13]{1.0f,1.0f,0.0f,0.0f,0.87f,
                                        0.92f,0.96f,0.98f,1.0f,1.02f,
                                        1.04f,1.08f,1.13f};
    /// <summary>
    /// Same as ToTracksWithRatings but discards the ratings array.
    /// </summary>
    public static NorvoRa.RenlaVo.Track[] ToTracks(NorvoRa.SerenadeLibrary.TrackCollection tracks)
    {
      byte[] ratings;
      return ToTracksWithRatings(tracks, out ratings);
    }
    /// <summary>
    /// Returns web tracks in collection order, plus a ratings array of the same length where
    /// ratings[i] belongs to the i-th returned track. Each empty catch block leaves the field at
    /// its default instead of failing the whole conversion.
    /// </summary>
    public static NorvoRa.RenlaVo.Track[] ToTracksWithRatings(NorvoRa.SerenadeLibrary.TrackCollection tracks, out byte[] ratings)
    {
      NorvoRa.RenlaVo.Track[] tracksToReturn = new NorvoRa.RenlaVo.Track[tracks.Count];
      int trackIndex = 0;

      ratings = new byte[tracks.Count];
      foreach(NorvoRa.SerenadeLibrary.TrackEntry tempTrack in tracks)
      {
        NorvoRa.RenlaVo.Track track;
        // A Vbid entry whose SirenID is -1 has no server ID to send, so it is sent the same way as
        // an unidentified track, by its text fields.
        if (tempTrack.IDType == NorvoRa.SerenadeLibrary.TrackCollection.TrackIDType.Unidentified || (tempTrack.IDType == NorvoRa.SerenadeLibrary.TrackCollection.TrackIDType.Vbid && tempTrack.SirenID == -1))
        {
			track = new NorvoRa.RenlaVo.UnidentifiedTrack();
			try
			{
				((NorvoRa.RenlaVo.UnidentifiedTrack)track).ArtistName = tempTrack.Artist;
			}
			catch
			{}
			try
			{
				((NorvoRa.RenlaVo.UnidentifiedTrack)track).AlbumName = tempTrack.Album;
			}
			catch
			{}
			try
			{
				((NorvoRa.RenlaVo.UnidentifiedTrack)track).TrackName = tempTrack.Name;
			}
			catch
			{}
			track.IDType = NorvoRa.RenlaVo.TrackIDType.Unidentified;
		} else
        {
			track = new NorvoRa.RenlaVo.Track();
			// Maps the enum by numeric value, so the library and web TrackIDType enums must keep
			// matching numbers.
			track.IDType = (NorvoRa.RenlaVo.TrackIDType)(int)tempTrack.IDType;

		  try
		  {
			track.ID = tempTrack.SirenID;
		  }
		  catch
		  {}
        }
        try
        {
          // The byte cast truncates a fractional rating, e.g. 3.7 becomes 3; if the cast throws,
          // the slot keeps 0.
          ratings[trackIndex] = (byte)tempTrack.Rating;
        }
			catch
			{}

        tracksToReturn[trackIndex++] = track;
      }
      return tracksToReturn;
    }

    /// <summary>
    /// Builds client-side track records keyed by the local TrackID, carrying both the raw and
    /// verified names.
    /// </summary>
    public static NorvoRa.RenlaVo.ClientTrack[] ToClientTracks(NorvoRa.SerenadeLibrary.TrackCollection tracks)
    {
      NorvoRa.RenlaVo.ClientTrack[] tracksToReturn = new NorvoRa.RenlaVo.ClientTrack[tracks.Count];
      int trackIndex = 0;
      foreach(NorvoRa.SerenadeLibrary.TrackEntry track in tracks)
      {
        NorvoRa.RenlaVo.ClientTrack tempTrack = new NorvoRa.RenlaVo.ClientTrack();
        tempTrack.ClientID = track.TrackID;
        tempTrack.ArtistName = track.Artist;
        tempTrack.AlbumName = track.Album;
        tempTrack.TrackName = track.Name;
        tempTrack.VerifiedArtistName = track.VerifiedArtist;
        tempTrack.VerifiedTrackName = track.VerifiedName;
        // Integer division by 1000 truncates, e.g. 215999 becomes 215.
        tempTrack.TrackLength = track.TotalTime /1000;
        tempTrack.TrackIndex = (short)track.TrackIndex;
       
        tracksToReturn[trackIndex++] = tempTrack;
      }
      return tracksToReturn;
    }

    /// <summary>
    /// Null input yields an empty collection; each recommendation's relevancy is set before the
    /// shared copy routine fills the rest.
    /// </summary>
    public static NorvoRa.SerenadeLibrary.TrackCollection ToTrackCollection(NorvoRa.RenlaVo.Recommendation[] recommendations)
    {
      NorvoRa.SerenadeLibrary.TrackCollection tracks = new NorvoRa.SerenadeLibrary.TrackCollection();
      if(  recommendations != null )
      {
        foreach(NorvoRa.RenlaVo.Recommendation recommendation in recommendations)
        {
          NorvoRa.SerenadeLibrary.TrackEntry td  = new NorvoRa.SerenadeLibrary.TrackEntry();
          td.Relevancy = (float)recommendation.Relevancy;
          TrackWebToTrackEntry(td,recommendation.Track);
          tracks.Add(td);
        }
      }
      return tracks;
    }

    /// <summary>
    /// Keeps the client's own ID on each entry so results can be matched back to local tracks.
    /// </summary>
    public static NorvoRa.SerenadeLibrary.TrackCollection ToTrackCollection(NorvoRa.RenlaVo.ClientIdentifiedTrack[] tracks)
    {
      NorvoRa.SerenadeLibrary.TrackCollection trackCollection = new NorvoRa.SerenadeLibrary.TrackCollection();
      if(tracks != null && tracks.Length > 0)
      {
        foreach(NorvoRa.RenlaVo.ClientIdentifiedTrack track in tracks)
        {
          NorvoRa.SerenadeLibrary.TrackEntry newTrack = new NorvoRa.SerenadeLibrary.TrackEntry();
          newTrack.TrackID = track.ClientID;
          TrackWebToTrackEntry(newTrack,track.Track);
          trackCollection.Add(newTrack);
        }
      }
      return trackCollection;
    }

    /// <summary>
    /// Null or empty input returns an empty collection; otherwise each track is copied in order.
    /// </summary>
    public static NorvoRa.SerenadeLibrary.TrackCollection ToTrackCollection(NorvoRa.RenlaVo.IdentifiedTrack[] tracks)
    {
      NorvoRa.SerenadeLibrary.TrackCollection trackCollection = new NorvoRa.SerenadeLibrary.TrackCollection();
      if(tracks != null && tracks.Length > 0)
      {
        foreach(NorvoRa.RenlaVo.IdentifiedTrack track in tracks)
        {
          NorvoRa.SerenadeLibrary.TrackEntry newTrack = new NorvoRa.SerenadeLibrary.TrackEntry();
            TrackWebToTrackEntry(newTrack,track);
            trackCollection.Add(newTrack);
        }
      }
      return trackCollection;
    }
    /// <summary>
    /// Each scored ID is looked up in the user's own library first, then, if allowed, in each
    /// shared library in order, and the first match wins; IDs found nowhere are dropped. The result
    /// is sorted by relevancy.
    /// </summary>
    public static NorvoRa.SerenadeLibrary.TrackCollection ToTrackCollection(Geometry.ScoredTrack[] recs, NorvoRa.SerenadeLibrary.DocLibrary dl, bool useSharedLibrary)
    {
        NorvoRa.SerenadeLibrary.TrackCollection tracks = new NorvoRa.SerenadeLibrary.TrackCollection();
        if (recs != null)
        {
            foreach (Geometry.ScoredTrack rec in recs)
            {
                NorvoRa.SerenadeLibrary.TrackEntry tempTrack = dl.Tracks.findSirenID(rec.TrackId, NorvoRa.SerenadeLibrary.TrackCollection.TrackIDType.Vbid);
                if (tempTrack == null && useSharedLibrary)
                {
                    for (int i = 0; i < dl.SharedLibraries.Count; i++)
                    {
                        tempTrack = dl.SharedLibraries[i].Tracks.findSirenID(rec.TrackId, NorvoRa.SerenadeLibrary.TrackCollection.TrackIDType.Vbid);
                        if (tempTrack != null)
                            break;
                    }
                }
                if (tempTrack != null)
                {
                    // Works on a copy so setting Relevancy and TrackType does not change the entry
                    // stored in the library.
                    tempTrack = (NorvoRa.SerenadeLibrary.TrackEntry)tempTrack.Copy();

                    // Only rating types 0 and 1 scale the score. For example Rating 3 gives index
                    // (3+1)*2 = 8, multiplier 1.0; Rating 5 gives index 12, multiplier 1.13;
                    // Rating 0 gives index 2, multiplier 0.0, so the track ends with zero
                    // relevancy.
                    if (tempTrack.RatingType == 0 || tempTrack.RatingType == 1)
                        tempTrack.Relevancy = rec.Score * RatingMapping[(int)((tempTrack.Rating + 1) * 2)];
                    else
                        tempTrack.Relevancy = rec.Score;
                    // The copied entry's shared flag decides whether it is marked as a shared or a
                    // local track.
                    if (tempTrack.shared)
                        tempTrack.TrackType = NorvoRa.SerenadeLibrary.TrackCollection.TrackType.Shared;
                    else
                        tempTrack.TrackType = NorvoRa.SerenadeLibrary.TrackCollection.TrackType.Local;

                    tracks.Add(tempTrack);
                }
            }
        }
        // Sorting happens after all lookups, so the order of recs does not affect the final order.
        tracks.SortByRelevancy();
        return tracks;
    }

    /// <summary>
    /// Copies a web track into a library entry. SirenID and IDType are set for every track, but the
    /// detailed fields only for Identified ones. Everything runs inside one try, so an exception
    /// partway leaves d partly filled and is not reported to the caller.
    /// </summary>
    private static void TrackWebToTrackEntry(NorvoRa.SerenadeLibrary.TrackEntry d, NorvoRa.RenlaVo.Track s)
    {
      try
      {
        d.SirenID = s.ID;
        // Enum mapping is by numeric value, as in ToTracksWithRatings.
        d.IDType = (NorvoRa.SerenadeLibrary.TrackCollection.TrackIDType)s.IDType;
        if( s.IDType == NorvoRa.RenlaVo.TrackIDType.Identified )
        {
          // The IDType check is what makes this cast valid; an Identified track of another runtime
          // type would throw and be swallowed below.
          NorvoRa.RenlaVo.IdentifiedTrack it = (NorvoRa.RenlaVo.IdentifiedTrack)s;
          d.Name      = it.TrackName;
          d.Artist    = it.ArtistName;
          d.ArtistID  = it.ArtistID;
          d.Album     = it.AlbumName;
          d.AlbumID   = it.AlbumID;
          d.ClipVendorId = it.ClipVendorID.ToString();
          d.VendorID = it.VendorID;
          d.Rating    = (float)it.GlobalRating;
          // Rating type 2 marks a global rating, which the ScoredTrack overload does not rescale.
          d.RatingType = 2;
          if(it.AlbumCoverURL != null)
            d.AlbumCoverURL = it.AlbumCoverURL;
          d.Year = it.Year;
          // Each attribute set is rebuilt as a library AttributeSet with the same ID and attribute
          // bytes.
          if( it.AttributeSets != null )
          {
            d.AttributeSets = new NorvoRa.SerenadeLibrary.AttributeSet[it.AttributeSets.Length];
            for(int i=0; i<it.AttributeSets.Length; i++)
              d.AttributeSets[i] = new NorvoRa.SerenadeLibrary.AttributeSet(it.AttributeSets[i].ID, it.AttributeSets[i].Attributes);
          }
          if (it.ClipURL != null && it.ClipURL.Length > 0)
            d.ClipURL = it.ClipURL; 
          if(it.PhysicalAlbumURL != null && it.PhysicalAlbumURL.Length > 0)
            d.VendorAlbumURL = it.PhysicalAlbumURL;
          // VendorTrackURL is always assigned here, never left null, so the length check below
          // cannot hit a null.
          if(it.DigitalAlbumURL != null && it.DigitalAlbumURL.Length > 0 )
            d.VendorTrackURL = it.DigitalAlbumURL;
          else
            d.VendorTrackURL = String.Empty;
          if(it.FreeSongURL != null && it.FreeSongURL.Length > 0)
            d.FreeSongURL = it.FreeSongURL;
          if(it.LabelName != null && it.LabelName.Length > 0)
            d.LabelName = it.LabelName;
          if(it.ASIN != null && it.ASIN.Length > 0)
            d.ASIN = it.ASIN;
          // When no digital link came back but artist and name are known, a search link is built
          // from them instead, with quote and '#' characters stripped.
          if(d.Artist.Length > 0 && d.Name.Length > 0 && d.VendorTrackURL.Length == 0)
          {  
            d.VendorTrackURL = "http://click.linksynergy.com/fs-bin/stat?id=AFFILIATE_ID_PLACEHOLDER&offerid=78941&type=3&subid=0&tmpid=1826&RD_PARM1=http%253A%252F%252Fphobos.apple.com%252FWebObjects%252FMZSearch.woa%252Fwa%252FadvancedSearchResults%253FsongTerm%253D" + HttpUtility.UrlEncode(d.Name.Replace("'","").Replace("\"","").Replace("#","")) + "%2526artistTerm%253D" + HttpUtility.UrlEncode(d.Artist).Replace("'","").Replace("\"","").Replace("#","")+ "%2526originStoreFront%253D143441%26partnerId%3D30" ;
          }
        }
      }
      catch(Exception)
      {}
    }

	/// <summary>
	/// Turns ticket and generic ads into ticket entries for the play stream; every element of the
	/// input adds one item to the result.
	/// </summary>
	public static NorvoRa.SerenadeLibrary.PlaystreamObjects ToPlaystreamObjects(NorvoRa.RenlaVo.Advertisement[] advertisements) 
	{
		NorvoRa.SerenadeLibrary.PlaystreamObjects playstreamObjects = new NorvoRa.SerenadeLibrary.PlaystreamObjects();
		NorvoRa.SerenadeLibrary.TicketEntry ticket = null;
		if (advertisements != null)
		{
			foreach(NorvoRa.RenlaVo.Advertisement ad in advertisements)
			{
				switch (ad.Kind)
				{
					case NorvoRa.RenlaVo.AdvertisementKind.Ticket:
						ticket = new NorvoRa.SerenadeLibrary.TicketEntry();
						AdWebToAd(ticket, ad);
						break;
					case NorvoRa.RenlaVo.AdvertisementKind.Generic:
						ticket = new NorvoRa.SerenadeLibrary.TicketEntry();
						AdWebToAd(ticket, ad);
						break;
					default:
						break;

				}
				// Runs for every ad, including kinds that match no case.
				playstreamObjects.Add(ticket);
			}
		}
		return playstreamObjects;
	}

	/// <summary>
	/// Fills the common fields, then the kind-specific ones; only ticket ads carry artist, date,
	/// event name and venue.
	/// </summary>
	private static void AdWebToAd(NorvoRa.SerenadeLibrary.TicketEntry t, NorvoRa.RenlaVo.Advertisement d)
	{
		t.PurchaseURL = d.PurchaseUrl;
		t.Description = d.Description;
		t.TrackType = NorvoRa.SerenadeLibrary.TrackCollection.TrackType.Advert;
		switch (d.Kind)
		{
			case NorvoRa.RenlaVo.AdvertisementKind.Ticket:
				t.AdvertType = NorvoRa.SerenadeLibrary.TrackCollection.AdvertType.Ticket;
				// The Kind check is what makes this cast to TicketAdvertisement valid.
				t.Artist = ((NorvoRa.RenlaVo.TicketAdvertisement)d).ArtistName;
				t.EventDate = ((NorvoRa.RenlaVo.TicketAdvertisement)d).EventDate;
				t.ItemName = ((NorvoRa.RenlaVo.TicketAdvertisement)d).EventName;
				t.Venue = ((NorvoRa.RenlaVo.TicketAdvertisement)d).Venue;
				break;
			case NorvoRa.RenlaVo.AdvertisementKind.Generic:
				t.AdvertType = NorvoRa.SerenadeLibrary.TrackCollection.AdvertType.Img;
				break;
			default:
				break;
		}
	}

    /// <summary>
    /// Converts library playlists to web playlists. Each ID is copied in its own try, so a failing
    /// one leaves its default value.
    /// </summary>
    public static NorvoRa.RenlaVo.Playlist[] ToPlaylists(NorvoRa.SerenadeLibrary.PlaylistCollection playlists)
    {
      NorvoRa.RenlaVo.Playlist[] playlistsToReturn = new NorvoRa.RenlaVo.Playlist[playlists.Count];
      int playlistIndex = 0;
      foreach(NorvoRa.SerenadeLibrary.Playlist playlist in playlists)
      {
        NorvoRa.RenlaVo.Playlist tempPlaylist = new NorvoRa.RenlaVo.Playlist();
        try
        {
          tempPlaylist.ID = playlist.SirenPlaylistID;
        }
        catch
        {}
        try
        {
          tempPlaylist.ClientID = playlist.SerenadePlaylistID;
        }
        catch
        {}
        tempPlaylist.Name = playlist.Name;
        // Outgoing playlists are always sent with PublishAction false.
        tempPlaylist.PublishAction = false;
        // Deleted playlists are sent without tracks, so the server gets only their IDs and name.
        if(!playlist.Deleted)
          tempPlaylist.Tracks = ToTracks(playlist.Tracks);
        playlistsToReturn[playlistIndex++] = tempPlaylist;
      }
      return playlistsToReturn;
    }

    /// <summary>
    /// Builds bare playlist records holding the IDs and name, without tracks. A null array yields
    /// an empty collection, and a playlist whose conversion throws is skipped.
    /// </summary>
    public static NorvoRa.SerenadeLibrary.DocPlaylistCollection ToDocPlaylistCollection(NorvoRa.RenlaVo.Playlist[] playlists)
    {
      NorvoRa.SerenadeLibrary.DocPlaylistCollection PlaylistsToReturn = new NorvoRa.SerenadeLibrary.DocPlaylistCollection();
      if(playlists != null)
      {
        foreach( NorvoRa.RenlaVo.Playlist p in playlists)
        {
          try
          {
            NorvoRa.SerenadeLibrary.DocPlaylist TempPlaylist = new NorvoRa.SerenadeLibrary.DocPlaylist();
            try
            {
              TempPlaylist.SirenPlaylistID   = p.ID;
            }
            catch
            {}
            TempPlaylist.SerenadePlaylistId  = p.ClientID;
            // A null name leaves the DocPlaylist's default name in place.
            if(p.Name != null)
              TempPlaylist.Name                = p.Name;
            PlaylistsToReturn.Add(TempPlaylist);
          }
          catch(Exception)
          {}
        }
      }
      return PlaylistsToReturn;
    }

    /// <summary>
    /// Makes a shared local playlist record that points at a published playlist by its server ID.
    /// </summary>
    public static NorvoRa.SerenadeLibrary.DocPlaylist ToDocPlaylist(NorvoRa.SerenadeLibrary.DocPublishedPlaylist pubPlaylist)
    {
      NorvoRa.SerenadeLibrary.DocPlaylist docPlaylist  = new NorvoRa.SerenadeLibrary.DocPlaylist();
      docPlaylist.Shared = true;
      docPlaylist.Name  = pubPlaylist.Name;
      docPlaylist.SirenPlaylistID = pubPlaylist.SirenPlaylistID;
      return docPlaylist;
    }

    /// <summary>
    /// Fills two outputs from one web playlist: it returns a published record, and it also writes
    /// name, IDs and tracks into the caller's libPlaylist. Null text fields become empty strings.
    /// </summary>
    public static NorvoRa.SerenadeLibrary.DocPublishedPlaylist ToDocPublishedPlaylist (NorvoRa.RenlaVo.Playlist playlist, NorvoRa.SerenadeLibrary.Playlist libPlaylist, NorvoRa.SerenadeLibrary.TrackCollection libTracks)
    {
      NorvoRa.SerenadeLibrary.DocPublishedPlaylist pubPlaylist = new NorvoRa.SerenadeLibrary.DocPublishedPlaylist();
      pubPlaylist.SirenPlaylistID = playlist.ID;
      pubPlaylist.Name            = playlist.Name;
      pubPlaylist.Author          = playlist.UserName == null ? String.Empty : playlist.UserName;
      pubPlaylist.Dedication      = playlist.Dedication == null ? String.Empty : playlist.Dedication;	
      pubPlaylist.Description     = playlist.Description == null ? String.Empty : playlist.Description;
      pubPlaylist.UserImageURL    = playlist.UserImageUrl == null ? String.Empty : playlist.UserImageUrl;
      
      libPlaylist.Name            = playlist.Name;
      libPlaylist.SirenPlaylistID = playlist.ID;
      libPlaylist.SerenadePlaylistID = playlist.ClientID;

      // Null tracks are skipped in both outputs. Every other track adds one entry to each list, so
      // the two track lists stay the same length.
      foreach( NorvoRa.RenlaVo.Track track in playlist.Tracks)
      {   
        if(null != track)
        {
          NorvoRa.SerenadeLibrary.DocPublishedTrackEntry docTrack = new NorvoRa.SerenadeLibrary.DocPublishedTrackEntry();
          docTrack.IDType = (NorvoRa.SerenadeLibrary.TrackCollection.TrackIDType)track.IDType;
          docTrack.TrackID = track.ID;

          pubPlaylist.Tracks.Add(docTrack);
          // Identified tracks get the full copy; any other track is cast to UnidentifiedTrack and
          // keeps only its text fields.
          if(track.IDType == NorvoRa.RenlaVo.TrackIDType.Identified)
          {
            NorvoRa.SerenadeLibrary.TrackEntry tempTrack = new NorvoRa.SerenadeLibrary.TrackEntry();
            TrackWebToTrackEntry(tempTrack,track);
            libPlaylist.Tracks.Add(tempTrack);
          }
          else
          {
            NorvoRa.RenlaVo.UnidentifiedTrack ut = (NorvoRa.RenlaVo.UnidentifiedTrack)track;
            NorvoRa.SerenadeLibrary.TrackEntry td = new NorvoRa.SerenadeLibrary.TrackEntry();
            td.SirenID = ut.ID;
            td.IDType = (NorvoRa.SerenadeLibrary.TrackCollection.TrackIDType)ut.IDType;
            td.Album = ut.AlbumName;
            td.Artist = ut.ArtistName;
            td.Name = ut.TrackName;
            libPlaylist.Tracks.Add(td);
          }
        }
      }
      return  pubPlaylist;
    }

    /// <summary>
    /// Returns SirenIDs in collection order; unidentified tracks contribute whatever SirenID they
    /// hold, such as -1.
    /// </summary>
    public static int[] ToTrackIds(NorvoRa.SerenadeLibrary.TrackCollection tracks)
    {
      int[] ids = new int[tracks.Count];
      int trackIndex = 0;
      foreach(NorvoRa.SerenadeLibrary.TrackEntry track in tracks)
        ids[trackIndex++] = track.SirenID;
      return ids;
    }

    public static PromoArtist ToPromoArtist(NorvoRa.RenlaVo.PromoArtist webPromoArtist)
    {
      PromoArtist pa = new PromoArtist();
      pa.Bio = webPromoArtist.Bio;
      pa.URL = webPromoArtist.URL;
      return pa;
    }

    /// <summary>
    /// Builds three parallel arrays: ids holds every distinct track SirenID and attribute-set ID in
    /// sorted order; for a track's ID, mapIdsToTaggedIds at the same index lists its set IDs, and
    /// for a set's ID, attributes at that index holds its bytes. Slots with no such data stay null.
    /// </summary>
    public static void ToAttributesAndMappings(NorvoRa.SerenadeLibrary.TrackCollection tracks, out int[] ids, out int[][] mapIdsToTaggedIds, out byte[][] attributes)
    {
      ArrayList allIds = new ArrayList();
      ArrayList idArray = new ArrayList();
      ArrayList mapIdsToTaggedIdsList = new ArrayList();
      ArrayList attributesList = new ArrayList();

      int prevId = -1;

      for(int i=0;i<tracks.Count;i++)
      {
        NorvoRa.SerenadeLibrary.TrackEntry track = tracks[i];
        // Only identified tracks with a nonnegative SirenID and at least one attribute set take
        // part; both loops use this same filter.
        if( track.IDType != NorvoRa.SerenadeLibrary.TrackCollection.TrackIDType.Unidentified &&
          track.SirenID >= 0 &&
          track.AttributeSets != null &&
          track.AttributeSets.Length >= 1
          )
        {
          allIds.Add(track.SirenID);
          for(int j=0;j<track.AttributeSets.Length;j++)
            allIds.Add(track.AttributeSets[j].ID);
        }
      }
      // Sorting lets the next loop drop duplicates by comparing neighbours, and lets the later
      // BinarySearch calls find each ID.
      allIds.Sort();

      // Example: track 7 with sets 3 and 9, and track 3 with set 9, give sorted [3,3,7,9,9], which
      // becomes ids [3,7,9].
      for(int i=0;i<allIds.Count;i++)
      {
        int currentId = (int)allIds[i];
        if(currentId != prevId)
        {
          idArray.Add(currentId);         
          // Null placeholders keep the two side lists the same length as idArray so they can be
          // indexed by the search results below.
          attributesList.Add(null);
          mapIdsToTaggedIdsList.Add(null);
          prevId = currentId;
        }
      }
      int index;
      foreach(NorvoRa.SerenadeLibrary.TrackEntry track in tracks)
      {
        if( track.IDType != NorvoRa.SerenadeLibrary.TrackCollection.TrackIDType.Unidentified && 
          track.SirenID >= 0 &&
          track.AttributeSets != null &&
          track.AttributeSets.Length >= 1
          )
        {
          int[] attributesIdArray = new int[track.AttributeSets.Length];
          index = idArray.BinarySearch(track.SirenID);
          // In the example above, index 1 (ID 7) gets [3,9] and index 0 (ID 3) gets [9]; a set ID
          // equal to a track ID shares that slot.
          mapIdsToTaggedIdsList[index] = attributesIdArray;
  
          for(int j=0;j<track.AttributeSets.Length; j++)
          {
            NorvoRa.SerenadeLibrary.AttributeSet a = track.AttributeSets[j];
            attributesIdArray[j] = a.ID;
            index = idArray.BinarySearch(a.ID);
            // When several tracks carry the same set ID, the last one processed decides the stored
            // bytes.
            attributesList[index] = a.Attributes;
          }
        }
      }

      // ToArray with an element type produces typed arrays from the untyped lists.
      ids = (int[])idArray.ToArray(typeof(int));
      mapIdsToTaggedIds = (int[][])mapIdsToTaggedIdsList.ToArray(typeof(int[]));
      attributes = (byte[][])attributesList.ToArray(typeof(byte[]));
    }
   
    /// <summary>
    /// Parses playlist XML, filling the caller's published record and returning a new library
    /// playlist with the same name, ID and tracks. Unknown elements are ignored. Malformed XML or a
    /// non-numeric ID throws to the caller.
    /// </summary>
    public static NorvoRa.SerenadeLibrary.Playlist ConvertToDocPublishedPlaylist(string xmlPlaylist, NorvoRa.SerenadeLibrary.DocPublishedPlaylist pubPlaylist)
    {
      NorvoRa.SerenadeLibrary.Playlist playlist = new NorvoRa.SerenadeLibrary.Playlist();
      XmlDocument xmlDoc = new XmlDocument();
      // A null resolver means no external entities or DTDs are fetched while loading.
      xmlDoc.XmlResolver = null;
      xmlDoc.LoadXml(xmlPlaylist);
      XmlElement xmlPlaylistElement = (XmlElement)xmlDoc.DocumentElement;
      foreach(XmlNode node in xmlPlaylistElement.ChildNodes)
      {
        switch(node.Name)
        {
          case "Name":
            playlist.Name = node.InnerText;
            pubPlaylist.Name = node.InnerText;
            break;
          case "Author":
            pubPlaylist.Author = node.InnerText;
            break;
          case "Description":
            pubPlaylist.Description = node.InnerText;
            break;
          case "Dedication":
            pubPlaylist.Dedication = node.InnerText;
            break;
          case "SirenPlaylistID":
            playlist.SirenPlaylistID = Int32.Parse(node.InnerText);
            pubPlaylist.SirenPlaylistID = Int32.Parse(node.InnerText);
            break;
          case "Tracks":
            foreach(XmlNode trackNode in node.ChildNodes)
            {
              switch(trackNode.Name)
              {
                // Each TrackEntry element adds one track to both outputs, even if it has no child
                // fields.
                case "TrackEntry":
                  NorvoRa.SerenadeLibrary.TrackEntry track = new NorvoRa.SerenadeLibrary.TrackEntry();
                  NorvoRa.SerenadeLibrary.DocPublishedTrackEntry pubTrack = new NorvoRa.SerenadeLibrary.DocPublishedTrackEntry();
                  foreach( XmlNode trackEntryNode in trackNode.ChildNodes)
                  {
                    switch(trackEntryNode.Name)
                    {
                      case "TrackID":
                        track.SirenID = Int32.Parse(trackEntryNode.InnerText);
                        pubTrack.TrackID = Int32.Parse(trackEntryNode.InnerText);
                        break;
                      case "IDType":
                        // Only the exact text "VBTrack" yields Vbid; any other value becomes
                        // Unidentified.
                        track.IDType =  (trackEntryNode.InnerText == "VBTrack") ? NorvoRa.SerenadeLibrary.TrackCollection.TrackIDType.Vbid : NorvoRa.SerenadeLibrary.TrackCollection.TrackIDType.Unidentified;
                        pubTrack.IDType = track.IDType;
                        break;
                      case "Artist":
                        track.Artist = trackEntryNode.InnerText;
                        break;
                      case "Album":
                        track.Album = trackEntryNode.InnerText;
                        break;
                      case "Name":
                        track.Name = trackEntryNode.InnerText;
                        break;
                      default:
                        break;
                    }
                  }
                  playlist.Tracks.Add(track);
                  pubPlaylist.Tracks.Add(pubTrack);
                  break;
                default:
                  break;

              }
            }
            break;
          default:
            break;
        }
      }
      return playlist;
    }

    /// <summary>
    /// Sends only ID and type: Vbid becomes Identified, and every other ID type becomes
    /// Unidentified.
    /// </summary>
    public static NorvoRa.RenlaVo.Track[] ToWebTracks(NorvoRa.SerenadeLibrary.TrackCollection tracks)
    {
      NorvoRa.RenlaVo.Track[] webTracks = new NorvoRa.RenlaVo.Track[tracks.Count];
      for(int i=0;i<tracks.Count;i++)
      {
        NorvoRa.RenlaVo.Track track = new NorvoRa.RenlaVo.Track();
        track.ID = tracks[i].SirenID;

        track.IDType = (tracks[i].IDType == NorvoRa.SerenadeLibrary.TrackCollection.TrackIDType.Vbid)?NorvoRa.RenlaVo.TrackIDType.Identified:NorvoRa.RenlaVo.TrackIDType.Unidentified;
        webTracks[i] = track;
      }
      return webTracks;
    }

    /// <summary>
    /// Copies usage statistics, capping each counter at 32767, the largest 16-bit signed value;
    /// ElapsedTime, version, player and track-count fields are copied without a cap.
    /// </summary>
    public static NorvoRa.RenlaVo.AppStats ToWebAppStats(AppStats appStats)
    {
      NorvoRa.RenlaVo.AppStats webAppStats = new NorvoRa.RenlaVo.AppStats();
      webAppStats.BuyCDClicks = (appStats.BuyCDClicks <= 32767)?appStats.BuyCDClicks:32767;
      webAppStats.BuySongClicks = (appStats.BuySongClicks <= 32767)?appStats.BuySongClicks:32767;
      webAppStats.ElapsedTime = appStats.ElapsedTime;
      webAppStats.EraPlaylists = (appStats.EraPlaylists <= 32767)?appStats.EraPlaylists:32767;
      // Exactly five flavorizer slots are read, so the source array needs at least five elements
      // or an exception is thrown.
      webAppStats.FlavorizerTime = new int[5];
      webAppStats.FlavorizerTime[0] = (appStats.FlavorizerTime[0] <= 32767)?appStats.FlavorizerTime[0]:32767;
      webAppStats.FlavorizerTime[1] = (appStats.FlavorizerTime[1] <= 32767)?appStats.FlavorizerTime[1]:32767;
      webAppStats.FlavorizerTime[2] = (appStats.FlavorizerTime[2] <= 32767)?appStats.FlavorizerTime[2]:32767;
      webAppStats.FlavorizerTime[3] = (appStats.FlavorizerTime[3] <= 32767)?appStats.FlavorizerTime[3]:32767;
      webAppStats.FlavorizerTime[4] = (appStats.FlavorizerTime[4] <= 32767)?appStats.FlavorizerTime[4]:32767;
      webAppStats.HistoryPlaylists = (appStats.HistoryPlaylists <= 32767)?appStats.HistoryPlaylists:32767;
      webAppStats.PlayClipClicks = (appStats.PlayClipClicks <= 32767)?appStats.PlayClipClicks:32767;
      webAppStats.PlaylistsDownloaded = (appStats.PlaylistsDownloaded <= 32767)?appStats.PlaylistsDownloaded:32767;
      webAppStats.PlaylistsPicked = (appStats.PlaylistsPicked <= 32767)?appStats.PlaylistsPicked:32767;
      webAppStats.PlaylistsSaved = (appStats.PlaylistsSaved <= 32767)?appStats.PlaylistsSaved:32767;
      webAppStats.PlaylistsSavedToIPod = (appStats.PlaylistsSavedToIPod <= 32767)?appStats.PlaylistsSavedToIPod:32767;
      webAppStats.PlaylistsShared = (appStats.PlaylistsShared <= 32767)?appStats.PlaylistsShared:32767;
      webAppStats.SongDetailsClicks = (appStats.SongDetailsClicks <= 32767)?appStats.SongDetailsClicks:32767;
      webAppStats.SongsPlayed = (appStats.SongsPlayed <= 32767)?appStats.SongsPlayed:32767;
      webAppStats.SoundsLikePlaylists = (appStats.SoundsLikePlaylists <= 32767)?appStats.SoundsLikePlaylists:32767;
      webAppStats.StylePlaylists = (appStats.StylePlaylists <= 32767)?appStats.StylePlaylists:32767;
      webAppStats.TicketClicks = (appStats.TicketClicks <= 32767)?appStats.TicketClicks:32767;

      webAppStats.OSVersion = appStats.OSVersion;
      webAppStats.SFDJVersion = appStats.SFDJVersion;
      webAppStats.PlayerType = appStats.PlayerType;
      webAppStats.Tracks = appStats.Tracks;
      webAppStats.IdentifiedTracks = appStats.IdentifiedTracks;
      webAppStats.FingerprintIdentifiedTracks = appStats.FingerprintIdentifiedTracks;

      // The downloaded-ID list is unboxed element by element into an int array.
      webAppStats.DownloadedTrackIDs = new int[appStats.DownloadedTrackIDs.Count];
      for(int i=0;i<appStats.DownloadedTrackIDs.Count;i++)
        webAppStats.DownloadedTrackIDs[i] = (int)appStats.DownloadedTrackIDs[i];
        
      return webAppStats;
    }
    /// <summary>
    /// Pairs sub-genre IDs with weights by index; the result always has as many points as
    /// subGenreIDs.
    /// </summary>
    public static NorvoRa.RenlaVo.GenrePrint ToGenrePrint(short[] subGenreIDs, float[] weights)
    {
      NorvoRa.RenlaVo.GenrePoint[] genrePoints = new NorvoRa.RenlaVo.GenrePoint[subGenreIDs.Length];
      for(int i=0;i<subGenreIDs.Length;i++)
      {
        // If weights is shorter, the point is still created with its ID, but the weight stays at
        // its default and the exception is swallowed.
        try
        {
          genrePoints[i] = new NorvoRa.RenlaVo.GenrePoint();
          genrePoints[i].SubgenreID = subGenreIDs[i];
          genrePoints[i].Weight = weights[i];
        }
        catch(Exception)
        {}
      }
      NorvoRa.RenlaVo.GenrePrint genrePrint = new NorvoRa.RenlaVo.GenrePrint();
      genrePrint.GenrePoints = genrePoints;
      return genrePrint;
    }

    /// <summary>
    /// Converts recorded plays to web plays, each carrying its track and start time.
    /// </summary>
    public static NorvoRa.RenlaVo.Play[] ToAddPlay(TrackPlayCollection trackPlays)
    {
      NorvoRa.RenlaVo.Play[] plays = null;
      int playCount = 0;
      // check if last track was stopped before playlist change
      if(trackPlays[trackPlays.Count-1].PlayStopped == DateTime.MinValue)
      {
        // When the last play has no stop time it is still in progress and is left out, e.g. 5
        // recorded plays yield 4.
        plays = new NorvoRa.RenlaVo.Play[trackPlays.Count-1];
        playCount = trackPlays.Count-1;
      }
      else
      {	
        plays = new NorvoRa.RenlaVo.Play[trackPlays.Count];
        playCount = trackPlays.Count;
      }
      for(int i=0;i<playCount;i++)
      {
        try
        {
          // Wraps the single track in a collection so ToTracks applies the same
          // identified/unidentified handling as elsewhere.
          NorvoRa.SerenadeLibrary.TrackCollection tc = new NorvoRa.SerenadeLibrary.TrackCollection();
          tc.Add(trackPlays[i].Track);
          NorvoRa.RenlaVo.Track[] track = ToTracks(tc);
          plays[i] = new NorvoRa.RenlaVo.Play();
          plays[i].Track = track[0];
          plays[i].Date = trackPlays[i].PlayStarted;
        }
        catch(Exception)
        {
        }
      }
      // A play whose conversion throws leaves a null element in the returned array.
      return plays;
    }
}
}

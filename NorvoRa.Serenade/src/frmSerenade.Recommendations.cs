/*
 * Part of the main form that picks what fills each playstream slot. getBestRecTrack chooses a
 * recommendation pool from its mode: world or owned tracks, in default, single reference track or
 * forced full-flavor mode. For non-owned slots it first offers an advert or a free song. It then
 * scans the pool with repeat and same-artist limits that loosen on each pass, and returns null
 * when nothing passes. On the non-owned path it then builds seed tracks, queues recommendation
 * requests and sets getRecs so the caller knows results are pending. The AddRec methods file
 * incoming tracks by playlist collection ID and RefTracksCollectionID. The rest of the file
 * handles disposal, library-scan events, child-form placement and playing a picked playlist.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;
using System.Xml.Serialization;
using NorvoRa.SerenadeLibrary;
using NorvoRa.SerenadeControl;

namespace NorvoRa.Serenade
{
    public partial class frmSerenade : System.Windows.Forms.Form
    {
		//
		// This function gets the best track to play, out of all possible recommendations and sets it's UsedInDisplay = true.
		// If none are found, this function returns null.
		//
		public IPlaystreamObject getBestRecTrack(PlaystreamObjects currPlaystream, 
			int currIndex, TrackCollection recTracksWorld, 
			TrackCollection recTracksMine, TrackCollection recTracksFreeSongs,
            PlaystreamObjects recAdverts, bool mineTracks, TrackCollection playlistTracks, 
			out bool getRecs, ref TrackCollection.AdvertType usedAdType, ref bool waitForPlaylistTracksIdent)
		{           
            // Shared by the neighbour scans below: its value after each loop tells whether a match
            // was found (i >= 0 going back, i < Count going forward).
            int i;
			// Set only once seed tracks have been built on the non-owned path; it decides whether
			// requests are queued and getRecs is raised.
			bool gettingRecs = false;
			TrackEntry matchTrack = null;
			TrackCollection recTracks = null;
			TrackCollection thisTrack = null;
			// True on every owned-track path. It keeps the request block at the end from running,
			// and it records each returned pick in m_recIDsRecentlyUsed.
			bool doingForcedFlavor = false;

            // Reset first, so every early return, including the null ones, reports no pending
            // request and no advert unless a branch sets them.
            getRecs = false;
            usedAdType = TrackCollection.AdvertType.NONE_SELECTED;

            // Owned tracks in a slot with FlavorizerValue below 4 are seeded from the nearest real
            // tracks around the slot, not from a reference group.
            if(mineTracks && currPlaystream[currIndex].FlavorizerValue < 4)
            {
                doingForcedFlavor = true;
                thisTrack = new TrackCollection();
                // Walks back to the closest NORMAL, SEEDED or PUBLISHED_* entry; if there is none
                // the loop leaves i at -1 and no earlier seed is added.
                for(i=currIndex-1; i>=0; i--)
                {
                    if(currPlaystream[i].TrackType == TrackCollection.TrackType.NORMAL ||
                        currPlaystream[i].TrackType == TrackCollection.TrackType.SEEDED ||
                        currPlaystream[i].TrackType == TrackCollection.TrackType.PUBLISHED_CATALOG ||
                        currPlaystream[i].TrackType == TrackCollection.TrackType.PUBLISHED_LIBRARY)
                    {
                        break;
                    }
                }
                if(i >= 0)
                {
                    thisTrack.Add((TrackEntry)currPlaystream[i].Copy());
                }
                // Same search forward from the slot; when none is found i ends equal to Count and
                // no later seed is added.
                for(i=currIndex+1; i<currPlaystream.Count; i++)
                {
                    if(currPlaystream[i].TrackType == TrackCollection.TrackType.NORMAL ||
                        currPlaystream[i].TrackType == TrackCollection.TrackType.SEEDED ||
                        currPlaystream[i].TrackType == TrackCollection.TrackType.PUBLISHED_CATALOG ||
                        currPlaystream[i].TrackType == TrackCollection.TrackType.PUBLISHED_LIBRARY)
                    {
                        break;
                    }
                }
                if(i < currPlaystream.Count)
                {
                    thisTrack.Add((TrackEntry)currPlaystream[i].Copy());
                }
                // With no neighbouring real track there is nothing to seed from. The out flag
                // tells the caller whether the playlist collection for this slot is still empty,
                // so it can wait for its tracks.
                if(thisTrack.Count == 0)
                {
                    if(m_playlistTracks.FindByID(currPlaystream[currIndex].PlaylistCollectionID).Count == 0)
                    {
                        waitForPlaylistTracksIdent = true;
                    }
                    else
                    {
                        waitForPlaylistTracksIdent = false;
                    }
                    return null;
                }
                // The criteria string works as a cache key. Owned recommendations are fetched
                // again only when the seed set changes or the cached list is null or empty. Two
                // calls with the same neighbours reuse m_recsLocal.
                string thisCriteria = m_mainForm.playerControl.getCriteriaString(thisTrack);
                if(!thisCriteria.Equals(m_recsLocalCriteria) || m_recsLocal == null 
                    || (m_recsLocal != null && m_recsLocal.Count==0))
                {
                    m_recsLocalCriteria = thisCriteria;
                    // Any exception while fetching or filtering leaves an empty collection, so the
                    // scan below finds nothing instead of throwing.
                    try
                    {
                        m_recsLocal = m_mainForm.playerControl.GetOwnedRecommendations(thisTrack, m_mainForm.playerControl.UserOptions.RecSharedLibraries);
                        m_recsLocal.RemoveDisabledTracks();
                        m_recsLocal.RemoveZeroRatingTracks();
                        // The scan below walks the list from the top, so this resequencing decides
                        // which candidate wins when several pass every check.
                        m_recsLocal.reSequenceRecommendationsJiggleWithinAttributeTypes();
                    }
                    catch(Exception)
                    {
                        m_recsLocal = new TrackCollection();
                    }
                }
                // recTracks refers to the cached m_recsLocal itself, so UsedInDisplay flags set
                // during the scan stay on the cache for later calls.
                recTracks = m_recsLocal;
            }

			else if(mineTracks)
			{
				// Single-track mode uses m_singleRecTracksMine, which is fetched lazily on first
				// use.
				doingForcedFlavor = true;
				if(m_singleRefTrackIndex >= 0)
				{
					recTracks = m_singleRecTracksMine;
                    // Count 0 with GotMoreRecs 0 means the pool was never fetched. The increment
                    // below marks it fetched, so an empty result is not fetched again on every
                    // call.
                    if(recTracks.Count==0 && recTracks.GotMoreRecs==0)
                    {
                        thisTrack = new TrackCollection();
                        if(m_singleRefTrackIndex >= 0)
                        {
                            thisTrack.Add((TrackEntry)currPlaystream[m_singleRefTrackIndex].Copy());
                        }
                        string thisCriteria = m_mainForm.playerControl.getCriteriaString(thisTrack);
                        m_recsLocalCriteria = thisCriteria;
                        try
                        {
                            m_recsLocal = m_mainForm.playerControl.GetOwnedRecommendations(thisTrack, m_mainForm.playerControl.UserOptions.RecSharedLibraries);
                            m_recsLocal.RemoveDisabledTracks();
                            m_recsLocal.RemoveZeroRatingTracks();
                            m_recsLocal.reSequenceRecommendationsJiggleWithinAttributeTypes();
                        }
                        catch(Exception)
                        {
                            m_recsLocal = new TrackCollection();
                        }
                        // The single-track pool is a Copy() of the fetched list, and its
                        // GotMoreRecs is raised to record the fetch.
                        m_singleRecTracksMine = (TrackCollection)m_recsLocal.Copy();
                        recTracks = m_singleRecTracksMine;
                        recTracks.GotMoreRecs++;
                    }
				}
				else if(m_forcedToFullFlavorizer)
				{
					// In forced full-flavor mode the owned pool is m_forcedFullFlavorTracksMine,
					// which the request block below fills from m_recsLocal.
					recTracks = m_forcedFullFlavorTracksMine;
				}
			}
			
			// Non-owned slots use the recTracksWorld argument unless single-track or forced
			// full-flavor mode selects the form's own world pool.
			if(!mineTracks && !m_forcedToFullFlavorizer && m_singleRefTrackIndex < 0)
			{
				recTracks = recTracksWorld;
			}
			else if(!mineTracks)
			{
				if(m_singleRefTrackIndex >= 0)
				{
					recTracks = m_singleRecTracksWorld;
				}
				else if(m_forcedToFullFlavorizer)
				{
					recTracks = m_forcedFullFlavorTracksWorld;
				}
			}

            // insert the Viggle Advert for non-Flavorizer rows for free songs (not the ticket flavorizer)
            if(!mineTracks && 
                currPlaystream[currIndex].AdTypeAllowed[1] == TrackCollection.AdvertType.ADVERT 
                && recAdverts.GotMoreRecs > 0 && recAdverts.ReceivedMoreRecs > 0)
            {
                // The first advert not yet shown is returned, provided no playstream entry matches
                // it on description, purchase URL, artist, event date and venue. It is marked
                // UsedInDisplay so it is offered only once.
                for(i=0; i<recAdverts.Count; i++)
                {
                    if(!recAdverts[i].UsedInDisplay && !duplicateAdvert(currPlaystream, recAdverts[i]))
                    {
                        recAdverts[i].UsedInDisplay = true;
                        usedAdType = TrackCollection.AdvertType.ADVERT;
                        return recAdverts[i];
                    }
                }
                // Fallback to the first generic advert, which is not marked as used and can be
                // returned again. It applies only when the slot's AdTypeCollCount[1] equals
                // m_ticketAdRatio-1; with a ratio of 4, only when the count is 3.
                if(m_genericAdverts.Count > 0 && currPlaystream[currIndex].AdTypeCollCount[1] == m_ticketAdRatio-1)
                {
                    usedAdType = TrackCollection.AdvertType.ADVERT;
                    return m_genericAdverts[0];
                }
            }
            // insert the Free Song advert - for Flavorizer rows only for free songs
            if(!mineTracks && 
                currPlaystream[currIndex].AdTypeAllowed[2] == TrackCollection.AdvertType.FREETRACK 
                && recTracksFreeSongs.GotMoreRecs > 0 && recTracksFreeSongs.ReceivedMoreRecs > 0)
            {
                // Free songs are skipped only when their SirenID is already somewhere in the
                // playstream; UsedInDisplay is set but not checked here. Both this block and the
                // advert block need requests sent (GotMoreRecs) and answered (ReceivedMoreRecs).
                for(i=0; i<recTracksFreeSongs.Count; i++)
                {
                    if(!duplicatePlaystreamSong(currPlaystream, recTracksFreeSongs[i]))
                    {
                        recTracksFreeSongs[i].UsedInDisplay = true;
                        usedAdType = TrackCollection.AdvertType.FREETRACK;
                        recTracksFreeSongs[i].IsFreeSong = true;
                        return recTracksFreeSongs[i];
                    }
                }
            }
            // Two nested retry loops. The inner loop counts tries from 10 down to 1, and tries is
            // also the half-width of the same-artist window. At 10 a candidate is rejected if its
            // artist appears within 10 slots either side of currIndex, and by the last try only
            // within 1 slot. Each pass of the outer loop resets tries and searches again.
            int tries = 10;
            // How many pool entries the current try scans from the top.
            int trackCount = 0;
            // Size of the repeat window: a candidate is rejected if its SirenID appears in the
            // last songsBack entries of the playstream or of playlistTracks.
            int songsBack = 100;
            // Trace: pass 0 uses songsBack 100 with the recently-used list intact, pass 1 uses 100
            // with the list cleared, pass 2 uses 50, and pass 3 uses 0, which disables the repeat
            // check.
            int songsBackState = 0;
            // The outer loop runs 4 states: 0 clears m_recIDsRecentlyUsed, 1 cuts the
            // recent-repeat window songsBack from 100 to 50, and 2 sets it to 0. Every pass
            // searches again with the current songsBack.
            while(songsBackState < 4)
            {
                tries = 10;
                while(tries >= 1)
                {
                    // give the more relevant tracks more preference (those higher up in the list)
                    if(tries >=5 && recTracks.Count > 20)
                    {
                        // While tries is 10 down to 5 and the pool has more than 20 entries, only
                        // the first 80% of AttribCount(ARTIST) entries are scanned, truncated by
                        // the cast. With 25 artists that is 20 entries; tries 4 to 1 scan the
                        // whole pool.
                        trackCount = (int)((float)recTracks.AttribCount(TrackCollection.AttributesType.ARTIST) * 0.80f);
                    }
                    else
                    {
                        trackCount = recTracks.Count;
                    }
                    if(trackCount == 0)
                    {
                        // An empty pool ends this pass at once; the outer loop still runs its
                        // remaining states, each ending here too.
                        break;
                    }
                    for(i=0; i<trackCount; i++)
                    {
                        // World candidates must not have been shown yet. Owned candidates ignore
                        // UsedInDisplay and must instead be absent from m_recIDsRecentlyUsed.
                        if(mineTracks || (!mineTracks && !recTracks[i].UsedInDisplay))
                        {
                            if(!mineTracks || (mineTracks && !m_recIDsRecentlyUsed.AlreadyUsed(recTracks[i].SirenID)))
                            {
                                // World candidates also need a non-empty ClipURL; owned ones do
                                // not.
                                if(mineTracks || (!mineTracks && recTracks[i].ClipURL.Length > 0))
                                {
                                    // A candidate passes if it has any rating type set, or if its
                                    // type is NotSet but Rating is above zero.
                                    if(recTracks[i].RatingType != IRatable.RatingTypes.NotSet ||
                                        (recTracks[i].RatingType == IRatable.RatingTypes.NotSet && recTracks[i].Rating > 0))
                                    {
                                        bool foundInRecentList = false;
                                        // The scan starts at max(0, Count-songsBack). With 250
                                        // entries and songsBack 100 it checks entries 150 to 249.
                                        // With songsBack 0 it starts at Count and checks nothing.
                                        for(int j=currPlaystream.Count-songsBack<0?0:currPlaystream.Count-songsBack; j<currPlaystream.Count; j++)
                                        {
                                            if(currPlaystream[j].SirenID == recTracks[i].SirenID)
                                            {
                                                foundInRecentList = true;
                                                // A candidate found in the window is marked shown,
                                                // so later world scans skip it without repeating
                                                // this check.
                                                recTracks[i].UsedInDisplay = true;
                                                break;
                                            }
                                        }

                                        //
                                        // dont seed with songs already in the playlist, but for ticket player, they are ok because each entry in
                                        // the PlaylistTracks is different
                                        //											

                                        if(!foundInRecentList && m_flavorizer != FlavorValues.fvTicketFlavorValue)
                                        {
                                            // Same window over playlistTracks; skipped for the
                                            // ticket flavorizer value.
                                            for(int j=playlistTracks.Count-songsBack<0?0:playlistTracks.Count-songsBack; j<playlistTracks.Count; j++)
                                            {
                                                if(playlistTracks[j].SirenID == recTracks[i].SirenID)
                                                {
                                                    foundInRecentList = true;
                                                    recTracks[i].UsedInDisplay = true;
                                                    break;
                                                }
                                            }

                                        }
                                        if(!foundInRecentList)
                                        {
                                            if(matchTrack == null)
                                            {
                                                matchTrack = recTracks[i];
                                            }
                                            // The same-artist window is clamped to the playstream.
                                            // With currIndex 3, tries 10 and 8 entries, it checks
                                            // indexes 0 through 7, which includes the slot itself.
                                            int indexCheck = currIndex-tries;
                                            if(indexCheck < 0)
                                            {
                                                indexCheck = 0;
                                            }
                                            int indexCheck2 = currIndex+tries;
                                            if(indexCheck2 >= currPlaystream.Count)
                                            {
                                                indexCheck2 = currPlaystream.Count - 1;
                                            }
                                            bool foundArtist = false;
                                            for(int j=indexCheck; j<=indexCheck2; j++)
                                            {
                                                IPlaystreamObject testTrack = currPlaystream[j];
                                                if(testTrack.ArtistID == recTracks[i].ArtistID)
                                                {
                                                    foundArtist = true;
                                                    break;
                                                }
                                            }
                                            if(!foundArtist)
                                            {
                                                // Accepted: the track is marked shown, recorded as
                                                // recently used on owned paths, and returned.
                                                recTracks[i].UsedInDisplay = true;
                                                if(doingForcedFlavor)
                                                {
                                                    m_recIDsRecentlyUsed.Add(recTracks[i].SirenID);
                                                }
                                                return recTracks[i];
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                    tries--;
                }
                if(songsBackState==0)
                {
                    // After the first full pass fails, the recently-used IDs are cleared so owned
                    // tracks picked earlier become eligible again.
                    m_recIDsRecentlyUsed.Clear();
                }
                else if(songsBackState == 1)
                {
                    songsBack = 50;
                }
                else if(songsBackState == 2)
                {
                    songsBack = 0;
                }
                songsBackState++;
            }
            // if we are doing a ticket flavorizer and this is the last track in the playlist, try to look ahead one batch for additional recommendations
            if(mineTracks && currPlaystream[currIndex].FlavorizerValue == FlavorValues.fvTicketFlavorValue 
                && recTracks.AvailableTracks < rightWing.WingLookAhead && recTracks.Count > 0
                && recTracks.GotMoreRecs > 0)
            {
                TrackCollection refTracks = new TrackCollection();
                // Seeds are up to m_refGroupSize playable or clip-playable entries, taken backward
                // from the end of the playstream. In single-track mode the walk stops at the
                // reference track; otherwise it runs to index 0.
                for(int j=currPlaystream.Count-1; ((m_singleRefTrackIndex>=0 && j>=m_singleRefTrackIndex) || 
                    (m_singleRefTrackIndex < 0 && j >= 0)) && refTracks.Count < m_refGroupSize; j--)
                {
                    if(currPlaystream[j].IsPlayable || currPlaystream[j].IsClipPlayable())
                    {
                        refTracks.Add((TrackEntry)currPlaystream[j].Copy());
                    }
                }
                if(refTracks.Count > 0)
                {
                    string thisCriteria = m_mainForm.playerControl.getCriteriaString(refTracks);
                    m_recsLocalCriteria = thisCriteria;
                    try
                    {
                        TrackCollection moreRecs = m_mainForm.playerControl.GetOwnedRecommendations(refTracks, m_mainForm.playerControl.UserOptions.RecSharedLibraries);
                        moreRecs.RemoveDisabledTracks();
                        moreRecs.RemoveZeroRatingTracks();
                        moreRecs.reSequenceRecommendationsJiggleWithinAttributeTypes();
                        // If an exception occurs, the empty catch keeps m_recsLocal as it was,
                        // including any tracks already appended.
                        foreach(TrackEntry track in moreRecs)
                        {
                            m_recsLocal.Add(track);
                        }
                    }
                    catch(Exception)
                    {
                    }
                    // The mode's owned pool is replaced by a Copy() of the extended m_recsLocal,
                    // and its counter is raised to record the fetch.
                    if(m_singleRefTrackIndex >= 0)
                    {
                        m_singleRecTracksMine = (TrackCollection)m_recsLocal.Copy();
                        recTracks = m_singleRecTracksMine;
                    }
                    else
                    {
                        m_forcedFullFlavorTracksMine = (TrackCollection)m_recsLocal.Copy();
                        recTracks = m_forcedFullFlavorTracksMine;
                    }
                    recTracks.GotMoreRecs++;
                }
            }

            // Only non-owned slots queue requests. The block runs when the world pool, the adverts
            // or the free songs have never been requested.
            if(!doingForcedFlavor)
            {
                if(recTracks.GotMoreRecs == 0 || recAdverts.GotMoreRecs == 0 || recTracksFreeSongs.GotMoreRecs == 0)
                {
                    thisTrack = new TrackCollection();
                    if(!m_forcedToFullFlavorizer && m_singleRefTrackIndex < 0)
                    {
                        // Default mode seeds from playlistTracks: find the first entry with this
                        // slot's RefTracksCollectionID, then take consecutive matching entries up
                        // to m_refGroupSize. With a group size of 5 and matches at 3 to 9, entries
                        // 3 to 7 are used.
                        int refID = currPlaystream[currIndex].RefTracksCollectionID;
                        for(i=0; i<playlistTracks.Count; i++)
                        {
                            if(playlistTracks[i].RefTracksCollectionID == refID)
                            {
                                break;
                            }
                        }
                        if(i < playlistTracks.Count && playlistTracks[i].RefTracksCollectionID == refID)
                        {
                            for(; i<playlistTracks.Count && thisTrack.Count < m_refGroupSize && playlistTracks[i].RefTracksCollectionID == refID; i++)
                            {
                                TrackEntry seedTrack = (TrackEntry)playlistTracks[i].Copy();
                                thisTrack.Add(seedTrack);
                            }
                        }
                    }
                    else if(m_forcedToFullFlavorizer)
                    {
                        // Forced full flavor first steps back over INTRO_OUTRO entries from the
                        // slot and stores that index for the owned fetch below.
                        for(i=currIndex; i>=0 && currPlaystream[i].TrackType == TrackCollection.TrackType.INTRO_OUTRO; i--)
                        {
                        }
                        m_forcedFullFlavorRefTrackIndex = i;
                        // Then it walks backward while entries belong to this playlist collection,
                        // taking playable or clip-playable ones up to m_refGroupSize. Each seed is
                        // retagged to the collection, with RefTracksCollectionID 0 and
                        // DoingFullFlavor set.
                        for(; i>=0 && thisTrack.Count < m_refGroupSize && 
                            ((TrackEntry)currPlaystream[i]).PlaylistCollectionID == playlistTracks.CollectionID; i--)
                        {
                            if(((TrackEntry)currPlaystream[i]).IsPlayable || ((TrackEntry)currPlaystream[i]).IsClipPlayable())
                            {
                                TrackEntry seedTrack = (TrackEntry)currPlaystream[i].Copy();
                                seedTrack.PlaylistCollectionID = playlistTracks.CollectionID;
                                seedTrack.RefTracksCollectionID = 0;
                                seedTrack.DoingFullFlavor = true;
                                thisTrack.Add(seedTrack);
                            }
                        }
                    }
                    else // doing single track recs
                    {
                        // Single-track mode seeds only from the reference track, tagged the same
                        // way but with DoingSingleRec.
                        TrackEntry seedTrack = (TrackEntry)currPlaystream[m_singleRefTrackIndex].Copy();
                        seedTrack.PlaylistCollectionID = playlistTracks.CollectionID;
                        seedTrack.RefTracksCollectionID = 0;
                        seedTrack.DoingSingleRec = true;
                        thisTrack.Add(seedTrack);
                    }
                    // No seeds: same wait signal as the owned path, and no request is queued.
                    if(thisTrack.Count == 0)
                    {
                        if(m_playlistTracks.FindByID(currPlaystream[currIndex].PlaylistCollectionID).Count == 0)
                        {
                            waitForPlaylistTracksIdent = true;
                        }
                        else
                        {
                            waitForPlaylistTracksIdent = false;
                        }
                        return null;
                    }
 
                    gettingRecs = true;

                    // The non-owned path also fills the owned pool for forced full-flavor or
                    // single-track mode when that pool is empty and was never fetched. It reuses
                    // the stored full-flavor index or the reference track as seeds.
                    if (((m_forcedToFullFlavorizer && m_forcedFullFlavorTracksMine.Count == 0 &&
                        m_forcedFullFlavorTracksMine.GotMoreRecs == 0) ||
                        (m_singleRefTrackIndex >= 0 && m_singleRecTracksMine.Count == 0 && m_singleRecTracksMine.GotMoreRecs == 0)))
                    {
                        TrackCollection refTracks = new TrackCollection();
                        if (m_singleRefTrackIndex >= 0)
                        {
                            refTracks.Add((TrackEntry)currPlaystream[m_singleRefTrackIndex].Copy());
                        }
                        else
                        {
                            for (i = m_forcedFullFlavorRefTrackIndex;
                                (i >= 0 && refTracks.Count < m_refGroupSize &&
                                ((TrackEntry)currPlaystream[i]).PlaylistCollectionID == playlistTracks.CollectionID); i--)
                            {
                                if (((TrackEntry)currPlaystream[i]).IsPlayable || ((TrackEntry)currPlaystream[i]).IsClipPlayable())
                                {
                                    TrackEntry seedTrack = (TrackEntry)currPlaystream[i].Copy();
                                    seedTrack.PlaylistCollectionID = playlistTracks.CollectionID;
                                    seedTrack.RefTracksCollectionID = 0;
                                    seedTrack.DoingFullFlavor = true;
                                    refTracks.Add(seedTrack);
                                }
                            }
                        }
                        string thisCriteria = m_mainForm.playerControl.getCriteriaString(refTracks);
                        m_recsLocalCriteria = thisCriteria;
                        try
                        {
                            m_recsLocal = m_mainForm.playerControl.GetOwnedRecommendations(refTracks, m_mainForm.playerControl.UserOptions.RecSharedLibraries);
                            m_recsLocal.RemoveDisabledTracks();
                            m_recsLocal.RemoveZeroRatingTracks();
                            m_recsLocal.reSequenceRecommendationsJiggleWithinAttributeTypes();
                        }
                        catch(Exception)
                        {
                            m_recsLocal = new TrackCollection();
                        }
                    }

                    // The mode's owned pool is set to a Copy() of m_recsLocal even when the fetch
                    // above was skipped, so it takes whatever m_recsLocal holds at this point.
                    if(m_forcedToFullFlavorizer)
                    {
                        m_forcedFullFlavorTracksMine = (TrackCollection)m_recsLocal.Copy();
                    }
                    else if(m_singleRefTrackIndex >= 0)
                    {
                        m_singleRecTracksMine = (TrackCollection)m_recsLocal.Copy();
                    }
                }
                // Generic adverts are requested once, with an empty seed collection. GotMoreRecs
                // is raised before queuing, so the request is not queued again while it is
                // pending.
                if(m_genericAdverts.Count == 0 && m_genericAdverts.GotMoreRecs == 0)
                {
                    m_genericAdverts.GotMoreRecs++;
                    TrackCollection seedTrack = new TrackCollection();
                    m_mainForm.playerControl.queueRecRequest(seedTrack, true, true, 0, true, false);
                }
                if(gettingRecs)
                {
                    // Adverts (true, false in the last two arguments) and free songs (false, true)
                    // are requested first. World tracks (false, false) are queued only on a later
                    // call, once both of those have been requested. Each counter is raised so the
                    // request is queued once.
                    if(recAdverts.GotMoreRecs == 0 || recTracksFreeSongs.GotMoreRecs == 0)
                    {
                        if(recAdverts.GotMoreRecs == 0)
                        {
                            m_mainForm.playerControl.queueRecRequest(thisTrack, true, true, currPlaystream[currIndex].FlavorizerValue, true, false);
                            recAdverts.GotMoreRecs++;
                        }
                        if(recTracksFreeSongs.GotMoreRecs == 0)
                        {
                            m_mainForm.playerControl.queueRecRequest(thisTrack, true, true, currPlaystream[currIndex].FlavorizerValue, false, true);
                            recTracksFreeSongs.GotMoreRecs++;
                        }
                    }
                    else if(recTracks.GotMoreRecs == 0)
                    {
                        m_mainForm.playerControl.queueRecRequest(thisTrack, true, true, currPlaystream[currIndex].FlavorizerValue, false, false);
                        recTracks.GotMoreRecs++;
                    }
                    // Tells the caller that requests are in flight, so the null return means
                    // "wait" rather than "nothing left".
                    getRecs = true;
                }
                else if(!mineTracks && recTracks.GotMoreRecs > recTracks.ReceivedMoreRecs)
                {
                    getRecs = true;
                }
                else if(!mineTracks && recAdverts.GotMoreRecs > recAdverts.ReceivedMoreRecs)
                {
                    getRecs = true;
                }
                else if(!mineTracks && recTracksFreeSongs.GotMoreRecs > recTracksFreeSongs.ReceivedMoreRecs)
                {
                    getRecs = true;
                }
            }
            // Every path that finds no pick ends here. The caller tells the cases apart with
            // getRecs and waitForPlaylistTracksIdent.
            return null;
        }

        /// <summary>
        /// Linear scan of the whole playstream. An advert counts as a duplicate only when all five
        /// fields compare equal with ==.
        /// </summary>
        public bool duplicateAdvert(PlaystreamObjects currPlaystream, IPlaystreamObject recAdvert)
        {
            for(int i=0; i<currPlaystream.Count; i++)
            {
                if(currPlaystream[i].Description == recAdvert.Description
                    && currPlaystream[i].PurchaseURL == recAdvert.PurchaseURL
                    && currPlaystream[i].Artist == recAdvert.Artist
                    && currPlaystream[i].EventDate == recAdvert.EventDate
                    && currPlaystream[i].Venue == recAdvert.Venue)
                {
                    return true;
                }
            }
            return false;
        }
        /// <summary>
        /// True when any playstream entry has the same SirenID; used for free songs, whose
        /// UsedInDisplay flag is not consulted.
        /// </summary>
        public bool duplicatePlaystreamSong(PlaystreamObjects currPlaystream, IPlaystreamObject recSong)
        {
            for(int i=0; i<currPlaystream.Count; i++)
            {
                if(currPlaystream[i].SirenID == recSong.SirenID)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Sorts a Copy() by rating and relevancy and returns its first five entries, or fewer when
        /// the input is shorter; empty input gives an empty collection.
        /// </summary>
        public TrackCollection getBestSeedTracks(TrackCollection tracks)
        {
            TrackCollection top5Tracks = new TrackCollection();
            TrackCollection thisTrack = (TrackCollection)tracks.Copy();
            thisTrack.SortByRatingAndRelevancy();
            for(int i=0; i<thisTrack.Count && top5Tracks.Count < 5; i++)
            {
                top5Tracks.Add(thisTrack[i]);
            }
            return top5Tracks;
        }

		/// <summary>
		/// Files the track under the playlist collection named by its own PlaylistCollectionID.
		/// </summary>
		public void AddPlaylistSong(TrackEntry track)
		{
			m_playlistTracks.FindByID(track.PlaylistCollectionID).Add(track);
		}

        /// <summary>
        /// Two-level lookup: the playlist collection from the argument, then the reference group
        /// from the track's RefTracksCollectionID.
        /// </summary>
        public void AddRecSongMine(TrackEntry track, int playlistCollectionID)
        {
            m_recTracksMine.FindByID(playlistCollectionID).FindByID(track.RefTracksCollectionID).Add(track);
        }
        public void AddRecSongWorld(TrackEntry track, int playlistCollectionID)
        {
            m_recTracksWorld.FindByID(playlistCollectionID).FindByID(track.RefTracksCollectionID).Add(track);
        }
        public void AddRecSongFreeSongs(TrackEntry track, int playlistCollectionID)
        {
            m_recTracksFreeSongs.FindByID(playlistCollectionID).FindByID(track.RefTracksCollectionID).Add(track);
        }
        public void AddRecAdvert(IPlaystreamObject track, int playlistCollectionID)
        {
            m_recAdverts.FindByID(playlistCollectionID).FindByID(track.RefTracksCollectionID).Add(track);
        }

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
            // m_timesDisposed lets the owned resources be released only on the first disposing
            // call. The empty catch keeps exceptions from thread aborts or child disposal from
            // escaping. base.Dispose runs on every call that gets that far.
            try
            {
                if(disposing && m_timesDisposed == 0)
                {
                    m_timesDisposed++;
                    if(components != null) 
                    {
                        components.Dispose();
                    }
                    if(m_slideRightThread != null)
                    {
                        m_slideRightThread.Abort();
                    }
                    if(m_slideLeftThread != null)
                    {
                        m_slideLeftThread.Abort();
                    }
                    if(m_flipThread != null)
                    {
                        m_flipThread.Abort();
                    }
                    if(tmrTrackPosition != null)
                    {
                        // Change(-1, -1) sets both the due time and the period to infinite, so the
                        // track-position timer stops firing.
                        tmrTrackPosition.Change(-1, -1);
                    }
                    if(centerBall != null)
                    {
                        centerBall.Dispose();
                    }
                    if(m_trackDetailsForm != null)
                    {
                        m_trackDetailsForm.Dispose();
                    }
                    if(managePlaylistsDlg != null)
                    {
                        managePlaylistsDlg.Dispose();
                    }
                }
                base.Dispose( disposing );
            }
            catch
            {
            }
		}

		#region Windows Form Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			System.Resources.ResourceManager resources = new System.Resources.ResourceManager(typeof(frmSerenade));
			this.AutoScale = false;
            this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.BackColor = System.Drawing.Color.Lime;
			this.ClientSize = new System.Drawing.Size(243, 230);
			this.ControlBox = false;
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.None;
			this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
			this.KeyPreview = true;
			this.MaximizeBox = false;
			this.Name = "frmSerenade";
			this.ShowInTaskbar = false;
			this.StartPosition = System.Windows.Forms.FormStartPosition.Manual;
			this.Text = "Soundflavor DJ";
			this.TransparencyKey = System.Drawing.Color.Lime;
			this.KeyDown += new System.Windows.Forms.KeyEventHandler(this.frmSerenade_KeyDown);

		}
        #endregion

        #region PlayerControl event handlers
        /// <summary>
        /// A fast scan starting reports 2 to the main form's library-ready handler, and a slow scan
        /// reports 1.
        /// </summary>
        private void playerControl_OnLibraryFastScanStarting( int TotalTracks )
        {
            m_mainForm.player_OnLibraryReady(2);
        }

        private void playerControl_OnLibrarySlowScanStarting(int TracksMatched, int TotalTracks)
        {
            m_mainForm.player_OnLibraryReady(1);
        }
        #endregion

        #region Locate New Child Form
        /// <summary>
        /// Places a child form to the right of the center ball and below the right wing, 5 pixels
        /// off, within the total working area. If it would cross the right edge it moves left of
        /// the ball; if it would cross the bottom it moves above the wing. Then it is clamped to
        /// the area's top-left corner.
        /// </summary>
        public Point LocationForNewChildForm(Size NewChildFormSize)
        {
            Point desktopOrigin;

            Rectangle r = getTotalWorkingArea(out desktopOrigin);

            Point pt = pnlSerenade.PointToScreen(new Point(centerBall.Right + 5, rightWing.Bottom + 5));

            // Example: area from X 0 to 1920, pt.X 1800 and width 300 gives 2100, which is past
            // 1920, so the form is placed left of the center ball.
            if (pt.X + NewChildFormSize.Width > r.X + r.Width)
            {
                pt.X = pnlSerenade.PointToScreen(new Point(centerBall.Left, 0)).X - NewChildFormSize.Width - 5;
            }
            if (pt.Y + NewChildFormSize.Height > r.Y + r.Height)
            {
                pt.Y = pnlSerenade.PointToScreen(new Point(0, rightWing.Top)).Y - NewChildFormSize.Height - 5;
            }
            if(pt.X < r.X)
            {
                pt.X = r.X;
            }
            if(pt.Y < r.Y)
            {
                pt.Y = r.Y;
            }

            return pt;
        }
        #endregion

        #region Main Menu Event Handlers
        /// <summary>
        /// Non-shared playlists go to the player directly. Shared ones are looked up as published
        /// playlists, and only their first track is resolved and started here, after which a play
        /// event is scheduled.
        /// </summary>
        public void cmuActions_OnPickPlaylistActivated(DocPlaylist playlist)
        {
            TrackEntry firstTrack = null;
            StopClipPlaying();
            m_mainForm.appStats.PlaylistsPicked += 1;
			if (playlist.Shared == false)
			{
				m_mainForm.playerControl.PlayPlaylist(playlist);
			}
			else
			{
				DocPublishedPlaylist pubPlaylist = m_mainForm.playerControl.Library.library.PublishedPlaylists.FindByID(playlist.SirenPlaylistID);
				if (pubPlaylist != null && pubPlaylist.Tracks.Count > 0)
				{
                    if (pubPlaylist.UserImageURL.Length > 0)
                    {
                        string diffPart = pubPlaylist.UserImageURL.Substring(pubPlaylist.UserImageURL.IndexOf("http://"), pubPlaylist.UserImageURL.IndexOf("/", 7) + 1);
                        pubPlaylist.UserImageURL = pubPlaylist.UserImageURL.Replace(diffPart, "http://" + m_mainForm.playerControl.UserOptions.Website + "/");
                    }
                    // A SERENADE ID is looked up in the local library first; a hit is typed
                    // PUBLISHED_LIBRARY. Otherwise the published tracks are searched, a hit is
                    // typed PUBLISHED_CATALOG, and it is marked free when it has a FreeSongURL.
                    if(pubPlaylist.Tracks[0].IDType == TrackCollection.TrackIDType.SERENADE)
                    {
                        firstTrack = m_mainForm.playerControl.Library.library.Tracks.findSirenID(pubPlaylist.Tracks[0].TrackID,
                            TrackCollection.TrackIDType.SERENADE);
                        if(firstTrack != null)
                        {
                            firstTrack.TrackType = TrackCollection.TrackType.PUBLISHED_LIBRARY;
                        }
                    }
                    if(firstTrack == null)
                    {
                        firstTrack = m_mainForm.playerControl.Library.library.PublishedTracks.findSirenID(pubPlaylist.Tracks[0].TrackID,
                            pubPlaylist.Tracks[0].IDType);
                        if(firstTrack != null)
                        {
                            if(firstTrack.FreeSongURL != null && firstTrack.FreeSongURL.Length > 0)
                            {
                                firstTrack.IsFreeSong = true;
                            }
                            firstTrack.TrackType = TrackCollection.TrackType.PUBLISHED_CATALOG;
                        }
                    }
                    if(firstTrack != null)
                    {
                        firstTrack.PlayOrderIndex = 1;
                        firstTrack.PlaylistID = pubPlaylist.SirenPlaylistID;
                        firstTrack.userImageURL = pubPlaylist.UserImageURL;
                        m_mainForm.serenadeDlg.clearForcedFullFlavor();
                        if(firstTrack.TrackType == TrackCollection.TrackType.PUBLISHED_LIBRARY)  // library track with siren ID
                        {
                            // The ignore flags are set before repositioning and PlayFile. A
                            // failure while resetting PlayerPosition is swallowed, so the file is
                            // still played.
                            m_mainForm.playerControl.IgnorePlay = true;
                            m_mainForm.playerControl.IgnorePlayCount = 1;
                            m_mainForm.playerControl.IgnoreStop = true;
                            SetupTrackPosition(firstTrack.TotalTime);
                            try
                            {
                                if(m_mainForm.playerControl.PlayerPosition != 0)
                                {
                                    m_mainForm.playerControl.PlayerPosition = 0;                            
                                }
                            }
                            catch {}
                            m_mainForm.playerControl.PlayFile(firstTrack);
                        }
                        else if(firstTrack.IDType == TrackCollection.TrackIDType.SERENADE) // catalog track with siren ID and clip
                        {
                            if(m_mainForm.playerControl.IsPlayerPlaying)
                            {
                                m_mainForm.playerControl.IgnoreStop = true;
                                m_mainForm.playerControl.StopPlayer();
                            }
                            if(firstTrack.IsClipPlayable(m_mainForm.playerControl.UserOptions.PlayClipsInPlaystream, 
                                m_mainForm.playerControl.UserOptions.PlayClipsInPlaylist, false))
                            {
                                StopClipPlaying();
                                // TotalTime is set to 30000 before SetupTrackPosition reads it.
                                firstTrack.TotalTime = 30000;
                                if(firstTrack.ClipURL.Length > 0)
                                {
                                    SetupTrackPosition(firstTrack.TotalTime);
                                    m_mainForm.playClip(firstTrack.ClipURL, frmMain.ClipOwner.PublishedPlaylist, firstTrack.SirenID, firstTrack);
                                }
                            }
                        }
                        // The event gets its own TrackEntry filled by Copy, and the one-shot timer
                        // runs the send 100 ms later with no repeat.
                        TrackEntry eventTrack = new TrackEntry();
                        firstTrack.Copy(eventTrack);
                        m_mainForm.sendPlayEventTrack = eventTrack;
                        m_mainForm.tmrSendPlayEvent.Change(100, -1);
                    }
                }
            }
        }
        #endregion
	}
}

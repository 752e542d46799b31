/*
 * Builds and maintains the playstream, an indexed list of entries around a center index that holds
 * the playing track. Placeholder slots for tracks, full-flavor recommendations and adverts are
 * laid out by two repeating counters driven by user ratio options, and advert slots are also
 * stamped with per-type advert counters. The playing track is inserted just right of the old
 * center and copied into its playlist collection. Cleanup methods reset the single-recommendation
 * and forced-full-flavor caches, trim history and future entries, and then prune the cached
 * recommendation, advert and playlist collections that no remaining entry references. Other
 * methods handle published-playlist download, free-song downloading and removal, F1 help and the
 * window's creation style.
 */
namespace NorvoRa.Serenade
{
    using AxShockwaveFlashObjects;
    using Microsoft.Win32;
    using NorvoRa.Serenade;
    using NorvoRa.SerenadeControl;
    using NorvoRa.SerenadeLibrary;
    using System;
    using System.Collections.Generic;
    using System.Diagnostics.CodeAnalysis;
    using System.Net.Sockets;
    using System.Runtime.CompilerServices;
    using System.Security.Cryptography;
    using System.Windows.Forms;
    using System.Xml.Serialization;

    public partial class frmSerenade : Form
    {
        /// <summary>
        /// Writes placeholder entries into slots startIndex through stopIndex inclusive, never
        /// touching the center slot. Each slot advances adCycle. When adCycle reaches
        /// TracksAdRatio+AdsAdRatio the slot is an advert; otherwise recCycle picks a track
        /// placeholder for its first FlavTracksRecRatio positions and a full-flavor one for the
        /// next FlavRecsRecRatio. Example: ad ratios 3 and 1 with rec ratios 2 and 1 give track,
        /// track, full-flavor, advert, track, and so on. The ref parameters carry the counters back
        /// to the caller.
        /// </summary>
        public void putInPlaceHolders(int startIndex, int stopIndex, int flavorizer, int startDisplayCount, ref int playlistCollectionID, ref int refTracksCollectionID, ref int refTracksCount, ref int playOrderIndex, bool forcedFullFlavor, TrackCollection.AdvertType[] adTypeAllowed, int[] adCollID, int[] adCollCount, ref int lastAdIndex)
        {
            int displayCount = startDisplayCount;
            int adCycle = 0;
            int recCycle = 0;
            // Replays both cycles for display positions 1 through startDisplayCount-1 so the
            // pattern continues where an earlier run left off. recCycle only counts positions that
            // were not adverts. Example: with an ad total of 4 and startDisplayCount 3, positions
            // 1 and 2 leave adCycle at 2 and recCycle at 2.
            for (int i = 1; i < startDisplayCount; i++)
            {
                adCycle++;
                if (adCycle > (this.m_mainForm.playerControl.UserOptions.TracksAdRatio + this.m_mainForm.playerControl.UserOptions.AdsAdRatio))
                {
                    adCycle = 1;
                }
                if (recCycle > (this.m_mainForm.playerControl.UserOptions.FlavTracksRecRatio[flavorizer] + this.m_mainForm.playerControl.UserOptions.FlavRecsRecRatio[flavorizer]))
                {
                    recCycle = 1;
                }
                if ((this.m_mainForm.playerControl.UserOptions.TracksAdRatio + this.m_mainForm.playerControl.UserOptions.AdsAdRatio) > adCycle)
                {
                    recCycle++;
                }
            }
            // Wraps, then counts one step more. With startDisplayCount 1 the loop is skipped and
            // recCycle goes from 0 to 1, so the first non-advert slot is a track placeholder. In
            // the example above it goes from 2 to 3, matching position 3.
            if (recCycle > (this.m_mainForm.playerControl.UserOptions.FlavTracksRecRatio[flavorizer] + this.m_mainForm.playerControl.UserOptions.FlavRecsRecRatio[flavorizer]))
            {
                recCycle = 1;
            }
            recCycle++;
            if (recCycle > (this.m_mainForm.playerControl.UserOptions.FlavTracksRecRatio[flavorizer] + this.m_mainForm.playerControl.UserOptions.FlavRecsRecRatio[flavorizer]))
            {
                recCycle = 1;
            }
            // Pre-decremented because each slot increments it first, so the first slot receives
            // startDisplayCount.
            displayCount--;
            for (int j = startIndex; j <= stopIndex; j++)
            {
                PlaystreamObjects playstreamLock;
                adCycle++;
                displayCount++;
                // Wrapping to 1 after passing the ad total means the advert branch fires once per
                // TracksAdRatio+AdsAdRatio slots, on the last position of each cycle.
                if (adCycle > (this.m_mainForm.playerControl.UserOptions.TracksAdRatio + this.m_mainForm.playerControl.UserOptions.AdsAdRatio))
                {
                    adCycle = 1;
                }
                // recCycle is wrapped here rather than right after its increment, so between slots
                // it can sit one past the rec total.
                if (recCycle > (this.m_mainForm.playerControl.UserOptions.FlavTracksRecRatio[flavorizer] + this.m_mainForm.playerControl.UserOptions.FlavRecsRecRatio[flavorizer]))
                {
                    recCycle = 1;
                }
                // Advert slot. recCycle is not advanced, so track and full-flavor positions are
                // counted over non-advert slots only. At the center index nothing is written, but
                // the slot still counts in adCycle.
                if ((this.m_mainForm.playerControl.UserOptions.TracksAdRatio + this.m_mainForm.playerControl.UserOptions.AdsAdRatio) <= adCycle)
                {
                    if (j != this.m_playstreamCollection.CenterIndex)
                    {
                        TrackEntry advertPlaceHolder = new TrackEntry {
                            TrackType = TrackCollection.TrackType.PlaceHolderAdvert,
                            DisplayCount = displayCount,
                            FlavorizerValue = flavorizer,
                            PlaylistCollectionID = playlistCollectionID,
                            RefTracksCollectionID = refTracksCollectionID,
                            RefTracksCount = refTracksCount
                        };
                        // Called before lastAdIndex is updated, so it sees the previous advert's
                        // index, which is negative when no advert has been placed yet.
                        this.determineAdvertInfo(advertPlaceHolder, j, ref adTypeAllowed, ref adCollID, ref adCollCount, lastAdIndex);
                        lastAdIndex = j;
                        // Overwrites the slot in place: the old entry is removed only if index j
                        // exists, then the placeholder is inserted at j, which appends when j
                        // equals Count.
                        lock (playstreamLock = this.m_playstreamCollection)
                        {
                            if (j < this.m_playstreamCollection.Count)
                            {
                                this.m_playstreamCollection.RemoveAt(j);
                            }
                            this.m_playstreamCollection.Add(advertPlaceHolder, j);
                        }
                    }
                    continue;
                }
                // Track slot. playOrderIndex is incremented before use so numbering continues from
                // the caller's value. RefTracksCount takes the current count and then advances the
                // shared counter.
                if (recCycle <= this.m_mainForm.playerControl.UserOptions.FlavTracksRecRatio[flavorizer])
                {
                    if (j != this.m_playstreamCollection.CenterIndex)
                    {
                        playOrderIndex++;
                        TrackEntry trackPlaceHolder = new TrackEntry {
                            TrackType = TrackCollection.TrackType.PlaceHolder,
                            DisplayCount = displayCount,
                            FlavorizerValue = flavorizer,
                            PlaylistCollectionID = playlistCollectionID,
                            RefTracksCollectionID = refTracksCollectionID,
                            RefTracksCount = refTracksCount++,
                            PlayOrderIndex = playOrderIndex
                        };
                        lock (playstreamLock = this.m_playstreamCollection)
                        {
                            if (j < this.m_playstreamCollection.Count)
                            {
                                this.m_playstreamCollection.RemoveAt(j);
                            }
                            this.m_playstreamCollection.Add(trackPlaceHolder, j);
                        }
                        // Groups track placeholders. After m_refGroupSize of them, the next ones
                        // get a new RefTracksCollectionID and count again from 0. Example: with
                        // group size 5 and count 4 on entry, this entry gets count 4, the counter
                        // reaches 5, the ID advances and the count resets.
                        if (refTracksCount >= this.m_refGroupSize)
                        {
                            refTracksCollectionID++;
                            refTracksCount = 0;
                        }
                    }
                    // Advanced even at the center index, so the pattern stays aligned with display
                    // positions.
                    recCycle++;
                    continue;
                }
                // Full-flavor slot for positions past FlavTracksRecRatio up to the rec total. If
                // both rec ratios are zero, recCycle wraps to 1 and neither branch matches, so
                // such slots are left unchanged.
                if (recCycle <= (this.m_mainForm.playerControl.UserOptions.FlavTracksRecRatio[flavorizer] + this.m_mainForm.playerControl.UserOptions.FlavRecsRecRatio[flavorizer]))
                {
                    if (j != this.m_playstreamCollection.CenterIndex)
                    {
                        // Unlike track placeholders, these take the current RefTracksCount without
                        // advancing it.
                        TrackEntry fullFlavorPlaceHolder = new TrackEntry {
                            TrackType = TrackCollection.TrackType.PlaceHolderFullFlav,
                            DisplayCount = displayCount,
                            FlavorizerValue = flavorizer,
                            PlaylistCollectionID = playlistCollectionID,
                            RefTracksCollectionID = refTracksCollectionID,
                            RefTracksCount = refTracksCount
                        };
                        lock (playstreamLock = this.m_playstreamCollection)
                        {
                            if (j < this.m_playstreamCollection.Count)
                            {
                                this.m_playstreamCollection.RemoveAt(j);
                            }
                            this.m_playstreamCollection.Add(fullFlavorPlaceHolder, j);
                        }
                    }
                    recCycle++;
                }
            }
        }

        /// <summary>
        /// Updates three parallel advert counters, indexes 0, 1 and 2, and copies their state into
        /// newTrack. The arrays are changed in place, so the caller sees the new values. Each array
        /// must hold at least three elements, as must newTrack's AdType arrays.
        /// </summary>
        public void determineAdvertInfo(TrackEntry newTrack, int index, ref TrackCollection.AdvertType[] adTypeAllowed, ref int[] adCollID, ref int[] adCollCount, int lastAdIndex)
        {
            // Snapshot of the allowed types. The else branches write these back, so a slot's type
            // only changes to that slot's own type, and only when its counter resets.
            TrackCollection.AdvertType[] previousAllowed;
            (previousAllowed = new TrackCollection.AdvertType[3])[0] = adTypeAllowed[0];
            previousAllowed[1] = adTypeAllowed[1];
            previousAllowed[2] = adTypeAllowed[2];
            // The counters advance only when a previous advert exists. The first advert, with a
            // negative lastAdIndex, keeps the incoming counts.
            if (lastAdIndex >= 0)
            {
                adCollCount[0]++;
                adCollCount[1]++;
                adCollCount[2]++;
            }
            // Example with m_ticketAdRatio 3 and counts starting at 0: the first advert stays at
            // 0, and later ones reach 1, 2, then 3. Count 3 moves to the next collection ID,
            // resets the count to 0 and allows Ticket.
            if (adCollCount[0] >= this.m_ticketAdRatio)
            {
                adCollID[0]++;
                adCollCount[0] = 0;
                adTypeAllowed[0] = TrackCollection.AdvertType.Ticket;
            }
            else
            {
                adTypeAllowed[0] = previousAllowed[0];
            }
            // Slot 1 compares against m_ticketAdRatio too, so it resets in step with slot 0 when
            // both start from the same count.
            if (adCollCount[1] >= this.m_ticketAdRatio)
            {
                adCollID[1]++;
                adCollCount[1] = 0;
                adTypeAllowed[1] = TrackCollection.AdvertType.WebLink;
            }
            else
            {
                adTypeAllowed[1] = previousAllowed[1];
            }
            // The free-song slot uses its own ratio, m_freeSongAdRatio.
            if (adCollCount[2] >= this.m_freeSongAdRatio)
            {
                adCollID[2]++;
                adCollCount[2] = 0;
                adTypeAllowed[2] = TrackCollection.AdvertType.WebLinkForFreeSong;
            }
            else
            {
                adTypeAllowed[2] = previousAllowed[2];
            }
            // Stamps each slot's collection ID, count and allowed type onto the placeholder, as
            // they stand after this advert.
            newTrack.AdTypeCollID[0] = adCollID[0];
            newTrack.AdTypeCollCount[0] = adCollCount[0];
            newTrack.AdTypeAllowed[0] = adTypeAllowed[0];
            newTrack.AdTypeCollID[1] = adCollID[1];
            newTrack.AdTypeCollCount[1] = adCollCount[1];
            newTrack.AdTypeAllowed[1] = adTypeAllowed[1];
            newTrack.AdTypeCollID[2] = adCollID[2];
            newTrack.AdTypeCollCount[2] = adCollCount[2];
            newTrack.AdTypeAllowed[2] = adTypeAllowed[2];
        }

        /// <summary>
        /// Inserts playingTrack immediately right of the current center and moves the center onto
        /// it, then records a copy in its playlist collection. doScrollLeft is only ever set to
        /// true, when the playstream already has a center or any entries; otherwise the caller's
        /// value is kept. Example: an empty playstream with CenterIndex -1 gets the track at index
        /// 0, and CenterIndex becomes 0.
        /// </summary>
        public void displayTracksAddPlayingTrack(IPlaystreamObject playingTrack, ref bool doScrollLeft)
        {
            TrackCollection tracks;
            PlaystreamObjects playstreamLock;
            if (this.m_playstreamCollection.CenterIndex > -1 || this.m_playstreamCollection.Count > 0)
            {
                doScrollLeft = true;
            }
            // Stamps the track as display position 1 in ref group 0, with the current flavorizer.
            playingTrack.FlavorizerValue = this.m_flavorizer;
            playingTrack.DisplayCount = 1;
            playingTrack.RefTracksCollectionID = 0;
            playingTrack.RefTracksCount = 0;
            // Insertion and the center increment share one lock, so no other holder of the lock
            // sees the new entry with the old center.
            lock (playstreamLock = this.m_playstreamCollection)
            {
                this.m_playstreamCollection.Add(playingTrack, this.m_playstreamCollection.CenterIndex + 1);
                this.m_playstreamCollection.CenterIndex++;
            }
            // For flavorizer value 4, the new center becomes m_singleRefTrackIndex, which
            // clearSingleRec(true) resets to -1.
            if (this.m_flavorizer == 4)
            {
                this.m_singleRefTrackIndex = this.m_playstreamCollection.CenterIndex;
            }
            // The collection receives playingTrack.Copy() rather than playingTrack. When the
            // collection returned by FindByID is not marked Existing, it is marked, added to
            // m_playlistTracks, and FinishedPlaylistIdent is cleared.
            tracks = this.m_playlistTracks.FindByID(playingTrack.PlaylistCollectionID);
            tracks.Add((TrackEntry) playingTrack.Copy());
            if (!tracks.Existing)
            {
                tracks.Existing = true;
                this.m_playlistTracks.Add(tracks);
                this.m_mainForm.playerControl.FinishedPlaylistIdent = false;
            }
        }

        /// <summary>
        /// With clearFuture, the single-recommendation and forced-full-flavor caches are reset and
        /// dequeueRecRequest is called with -1 before the playstream is trimmed. Without
        /// clearFuture, only the trimming runs.
        /// </summary>
        public void displayTracksCleanUp(bool clearFuture, bool clearFuturedoNotClearPlayingTrack)
        {
            if (clearFuture)
            {
                // Passing false keeps m_singleRefTrackIndex unchanged.
                this.clearSingleRec(false);
                this.clearForcedFullFlavor();
                this.m_mainForm.playerControl.dequeueRecRequest(-1);
            }
            this.clearPlaystreamCollections(clearFuture, clearFuturedoNotClearPlayingTrack);
        }

        /// <summary>
        /// Empties the three single-recommendation track collections and the advert collection and
        /// zeroes their GotMoreRecs and ReceivedMoreRecs counters. resetRefTrackIndex also sets
        /// m_singleRefTrackIndex to -1. An exception in any step ends the remaining steps without
        /// reaching the caller.
        /// </summary>
        public void clearSingleRec(bool resetRefTrackIndex)
        {
            if (resetRefTrackIndex)
            {
                this.m_singleRefTrackIndex = -1;
            }
            try
            {
                this.m_singleRecTracksMine.Clear();
                this.m_singleRecTracksWorld.Clear();
                this.m_singleRecTracksFreeSongs.Clear();
                this.m_singleRecTracksMine.GotMoreRecs = 0;
                this.m_singleRecTracksWorld.GotMoreRecs = 0;
                this.m_singleRecTracksFreeSongs.GotMoreRecs = 0;
                this.m_singleRecTracksMine.ReceivedMoreRecs = 0;
                this.m_singleRecTracksWorld.ReceivedMoreRecs = 0;
                this.m_singleRecTracksFreeSongs.ReceivedMoreRecs = 0;
                this.m_singleRecAdverts.Clear();
                this.m_singleRecAdverts.GotMoreRecs = 0;
                this.m_singleRecAdverts.ReceivedMoreRecs = 0;
            }
            catch
            {
            }
        }

        /// <summary>
        /// If the flavorizer was forced, restores the user's previous value and redraws the center
        /// ball. Then, in every case, it sets the forced-full-flavor ref index to -1, empties the
        /// track and advert collections, zeroes their counters and clears
        /// m_fullFlavorizerRecsNeeded.
        /// </summary>
        public void clearForcedFullFlavor()
        {
            if (this.m_forcedToFullFlavorizer)
            {
                this.m_flavorizer = this.m_userPreviousFlavorizer;
                this.centerBall.SetFlavorizerForced(false);
                this.m_forcedToFullFlavorizer = false;
                this.centerBall.SetFlavorizer(this.m_flavorizer);
                // Invalidate followed by Refresh repaints the control immediately rather than at
                // the next paint cycle.
                this.centerBall.Invalidate();
                this.centerBall.Refresh();
            }
            try
            {
                this.m_forcedFullFlavorRefTrackIndex = -1;
                this.m_forcedFullFlavorTracksMine.Clear();
                this.m_forcedFullFlavorTracksWorld.Clear();
                this.m_forcedFullFlavorTracksFreeSongs.Clear();
                this.m_forcedFullFlavorTracksMine.GotMoreRecs = 0;
                this.m_forcedFullFlavorTracksWorld.GotMoreRecs = 0;
                this.m_forcedFullFlavorTracksFreeSongs.GotMoreRecs = 0;
                this.m_forcedFullFlavorTracksMine.ReceivedMoreRecs = 0;
                this.m_forcedFullFlavorTracksWorld.ReceivedMoreRecs = 0;
                this.m_forcedFullFlavorTracksFreeSongs.ReceivedMoreRecs = 0;
                this.m_forcedFullFlavorAdverts.Clear();
                this.m_forcedFullFlavorAdverts.GotMoreRecs = 0;
                this.m_forcedFullFlavorAdverts.ReceivedMoreRecs = 0;
                this.m_fullFlavorizerRecsNeeded = false;
            }
            catch
            {
            }
        }

        /// <summary>
        /// Trims history to MAX_HISTORY_TRACKS and optionally deletes future entries. Then, only if
        /// any entries remain, it drops each cached world, free-song, mine, advert and playlist
        /// collection whose CollectionID matches no entry's PlaylistCollectionID. An empty
        /// playstream leaves those caches untouched.
        /// </summary>
        public void clearPlaystreamCollections(bool deleteFuture, bool clearFuturedoNotClearPlayingTrack)
        {
            PlaystreamObjects playstreamLock;
            lock (playstreamLock = this.m_playstreamCollection)
            {
                this.m_playstreamCollection.DeleteHistory(MAX_HISTORY_TRACKS);
            }
            // Either flag triggers deletion. The second flag is also passed through, so
            // clearFuturedoNotClearPlayingTrack alone still deletes the future.
            if (deleteFuture || clearFuturedoNotClearPlayingTrack)
            {
                lock (playstreamLock = this.m_playstreamCollection)
                {
                    this.m_playstreamCollection.DeleteFuture(clearFuturedoNotClearPlayingTrack);
                }
            }
            if (this.m_playstreamCollection.Count > 0)
            {
                // Each cache is scanned backwards so RemoveAt does not shift indexes still to be
                // visited. Each collection costs a linear search over the playstream.
                for (int i = this.m_recTracksWorld.Count - 1; i >= 0; i--)
                {
                    bool found = false;
                    foreach (IPlaystreamObject entry in this.m_playstreamCollection)
                    {
                        if (this.m_recTracksWorld[i].CollectionID == entry.PlaylistCollectionID)
                        {
                            found = true;
                            break;
                        }
                    }
                    if (!found)
                    {
                        this.m_recTracksWorld.RemoveAt(i);
                    }
                }
                for (int j = this.m_recTracksFreeSongs.Count - 1; j >= 0; j--)
                {
                    bool found2 = false;
                    foreach (IPlaystreamObject entry2 in this.m_playstreamCollection)
                    {
                        if (this.m_recTracksFreeSongs[j].CollectionID == entry2.PlaylistCollectionID)
                        {
                            found2 = true;
                            break;
                        }
                    }
                    if (!found2)
                    {
                        this.m_recTracksFreeSongs.RemoveAt(j);
                    }
                }
                for (int k = this.m_recTracksMine.Count - 1; k >= 0; k--)
                {
                    bool found3 = false;
                    foreach (IPlaystreamObject entry3 in this.m_playstreamCollection)
                    {
                        if (this.m_recTracksMine[k].CollectionID == entry3.PlaylistCollectionID)
                        {
                            found3 = true;
                            break;
                        }
                    }
                    if (!found3)
                    {
                        this.m_recTracksMine.RemoveAt(k);
                    }
                }
                for (int m = this.m_recAdverts.Count - 1; m >= 0; m--)
                {
                    bool found4 = false;
                    foreach (IPlaystreamObject entry4 in this.m_playstreamCollection)
                    {
                        if (this.m_recAdverts[m].CollectionID == entry4.PlaylistCollectionID)
                        {
                            found4 = true;
                            break;
                        }
                    }
                    if (!found4)
                    {
                        this.m_recAdverts.RemoveAt(m);
                    }
                }
                // Playlist collections follow the same rule; displayTracksAddPlayingTrack adds one
                // back when a new playing track needs it.
                for (int n = this.m_playlistTracks.Count - 1; n >= 0; n--)
                {
                    bool found5 = false;
                    foreach (IPlaystreamObject entry5 in this.m_playstreamCollection)
                    {
                        if (this.m_playlistTracks[n].CollectionID == entry5.PlaylistCollectionID)
                        {
                            found5 = true;
                            break;
                        }
                    }
                    if (!found5)
                    {
                        this.m_playlistTracks.RemoveAt(n);
                    }
                }
            }
        }

        /// <summary>
        /// F1 calls cmuActions_OnMenuHelp; other keys are ignored here.
        /// </summary>
        private void frmSerenade_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.KeyCode == Keys.F1)
            {
                this.cmuActions_OnMenuHelp();
            }
        }

        /// <summary>
        /// Adds extended style bit 0x80 to the window created for the form, only at run time, so
        /// the designer keeps the base parameters.
        /// </summary>
        protected override CreateParams CreateParams
        {
            get
            {
                CreateParams createParams = base.CreateParams;
                if (!base.DesignMode)
                {
                    createParams.ExStyle |= 0x80;
                }
                return createParams;
            }
        }

        /// <summary>
        /// Downloads the published playlist with the given numeric ID and adds a copy to the
        /// library when none with its SirenPlaylistID is stored. It then drops any forced full
        /// flavor, sets Flavorizer to 0 and activates the playlist as a regular one. The download
        /// counter is bumped first, so it also counts attempts where int.Parse or the download
        /// throws. Any exception ends the method silently.
        /// </summary>
        public void GetPublishedPlaylist(string playlistID)
        {
            try
            {
                this.m_mainForm.appStats.PlaylistsDownloaded++;
                DocPublishedPlaylist docPublishedPlaylist = this.m_mainForm.playerControl.GetPublishedPlaylist(int.Parse(playlistID));
                if (this.m_mainForm.playerControl.TrackLibrary.PublishedPlaylists.FindByID(docPublishedPlaylist.SirenPlaylistID) == null)
                {
                    this.m_mainForm.playerControl.TrackLibrary.PublishedPlaylists.Add(docPublishedPlaylist.Copy());
                }
                // The library is marked dirty even when the playlist was already present.
                this.m_mainForm.playerControl.LibraryIsDirty = true;
                this.clearForcedFullFlavor();
                this.Flavorizer = 0;
                this.cmuActions_OnPickPlaylistActivated(NorvoRa.SerenadeControl.Convert.ToDocPlaylist(docPublishedPlaylist));
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Does nothing unless the DownloadSongs option is on. With no download thread, it scans
        /// from the center through WingCount entries to its right, clipped to Count, and starts the
        /// first free song whose DownloadPercent is 0; if startFreeSongDownload returns false, the
        /// scan moves on. With a thread running, stopDownloadIfNotNeeded is called instead.
        /// Example: center 5, WingCount 3 and Count 7 check indexes 5 and 6.
        /// </summary>
        public void handleFreeSongDownload()
        {
            if (this.m_mainForm.playerControl.UserOptions.DownloadSongs)
            {
                try
                {
                    if (this.m_mainForm.m_freeSongDLThread == null)
                    {
                        // A CenterIndex of -1 stops the loop before any index is read.
                        for (int i = 0; (i <= this.rightWing.WingCount) && ((this.m_playstreamCollection.CenterIndex >= 0) && ((this.m_playstreamCollection.CenterIndex + i) < this.m_playstreamCollection.Count)); i++)
                        {
                            if (this.m_playstreamCollection[this.m_playstreamCollection.CenterIndex + i].IsFreeSong && (this.m_playstreamCollection[this.m_playstreamCollection.CenterIndex + i].DownloadPercent == 0) && this.m_mainForm.startFreeSongDownload((TrackEntry) this.m_playstreamCollection[this.m_playstreamCollection.CenterIndex + i], false))
                            {
                                break;
                            }
                        }
                    }
                    else
                    {
                        this.m_mainForm.stopDownloadIfNotNeeded();
                    }
                }
                catch (Exception)
                {
                }
            }
        }

        /// <summary>
        /// Removes the track with this Siren ID from the single-recommendation and
        /// forced-full-flavor free-song collections, and from each nested collection in
        /// m_recTracksFreeSongs. Only the entry findSirenID returns is removed from each
        /// collection. A failed Remove is ignored, so the other collections are still tried.
        /// </summary>
        public void deleteFreeSong(int sirenID)
        {
            TrackEntry track = this.m_singleRecTracksFreeSongs.findSirenID(sirenID, TrackCollection.TrackIDType.Siren);
            if (track != null)
            {
                try
                {
                    this.m_singleRecTracksFreeSongs.Remove(track);
                }
                catch
                {
                }
            }
            track = this.m_forcedFullFlavorTracksFreeSongs.findSirenID(sirenID, TrackCollection.TrackIDType.Siren);
            if (track != null)
            {
                try
                {
                    this.m_forcedFullFlavorTracksFreeSongs.Remove(track);
                }
                catch
                {
                }
            }
            // m_recTracksFreeSongs holds groups of collections, so both levels are walked.
            for (int i = 0; i < this.m_recTracksFreeSongs.Count; i++)
            {
                for (int j = 0; j < this.m_recTracksFreeSongs[i].Count; j++)
                {
                    track = this.m_recTracksFreeSongs[i][j].findSirenID(sirenID, TrackCollection.TrackIDType.Siren);
                    if (track != null)
                    {
                        try
                        {
                            this.m_recTracksFreeSongs[i][j].Remove(track);
                        }
                        catch
                        {
                        }
                    }
                }
            }
        }

        public delegate void CallFormThread_SetupTrackPosition(int totalTime);

        public delegate void CallThread_centerBall_OnFlavorizerClick(int index);

        public enum CollapsedModes
        {
            Collapsed,
            Original,
            Maximized
        }

        public enum DisplayWing
        {
            Left,
            Center,
            Right
        }

        private delegate void DoRefreshHandler(bool leftWingRefresh, bool rightWingRefresh);

        /// <summary>
        /// Matches the Win32 EnumWindows callback: it receives a window handle and the caller's
        /// value, and returns true to keep enumerating.
        /// </summary>
        private delegate bool EnumWindowsProc(IntPtr hWnd, IntPtr lParam);

        private delegate void UIThread_NextTrackPlaying(int trackIndex, bool forcePlay, bool passiveFinish, bool overrideClipPlay);

        private delegate void UIThread_PreviousTrackPlaying(int trackIndex, bool forcePlay, bool overrideClipPlay);

        public delegate void UIThread_newTrackAdded(TrackEntry newTrack);

        public delegate void UIThread_playMediaPlayerTrack(TrackEntry track, bool ignorePlay);

        /// <summary>
        /// NEVER_PLAYED is -1, so the two played states start at 0.
        /// </summary>
        public enum WMPPlayerStatus
        {
            NEVER_PLAYED = -1,
            PLAYING = 0,
            PAUSED = 1
        }
    }
}

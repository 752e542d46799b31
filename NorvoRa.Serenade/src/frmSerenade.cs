/*
 * Moves the playstream's center track forward, tries to play the newly centered entry, and then
 * redraws the album wings from before-and-after copies of the collection. When the look-ahead hits
 * a sign-off entry, it either appends an automatic DJ entry and arms a staged slide-out animation,
 * or stops the player outright. The timer callback walks that animation one step per tick and ends
 * by calling back into the track-advance path with controls re-enabled. m_playstreamCollection is
 * shared with other threads: reads of CenterIndex are interleaved with edits made under
 * lock(m_playstreamCollection), nested inside lock(m_lockingTrack). m_displayPlaystreamTracks is
 * raised around each showDisplay call so that re-entrant advances return at once.
 */
using System;
using System.Threading;
using System.Windows.Forms;
using NorvoRa.SerenadeControl;
using NorvoRa.SerenadeLibrary;

namespace NorvoRa.Serenade
{
    public partial class frmSerenade : System.Windows.Forms.Form
    {
		/// <summary>
		/// trackIndex sets where in the playing order a track is to be set to Current track.
		/// forcePlay - indicates the player is to play its Current track
        /// passiveFinish - means that the next expected track is NOT expected to actually play as a current track
        /// </summary>
        private void NextTrackPlaying(int trackIndex, bool forcePlay, bool passiveFinish, bool overrideClipPlay  )
        {
            // wait stays true while the entry just reached is holding the center (it played, or
            // COM calls are off). It drops to false when an attempt failed, which is what lets the
            // loop below keep stepping past trackIndex.
            bool wait = true;
            // Counts the loop passes. It later sizes the display copies and is handed to
            // showDisplay as moveCnt + 1.
            int moveCnt = 0;
            bool nowAlsoPlaying;
            bool needToFlipExtraSide = false;
            // Set by the first scan when a sign-off entry is the first eligible one ahead. The
            // main loop also reuses it to mark that it stopped on purpose.
            bool rightEndOfTrack = false;
            bool needToRedisplay = false;
            bool needsExtraFlip = false;
            // Each branch that actually starts or hands off playback clears this. If it stays
            // true, the player or clip is stopped below before redisplay.
            bool animate = true;

            int sinIndex = 0;
            // m_displayPlaystreamTracks is true only while showDisplay runs from this method, so
            // this blocks re-entry during a redraw.
            if (m_sliding || m_displayPlaystreamTracks)
                return;
            // With trackIndex -1 the loop reads CenterIndex itself instead of the next entry, and
            // it never increments the center, so the current entry is re-evaluated.
            if (trackIndex == -1)
                sinIndex = -1;

            PlaystreamObjects tempPlaystreams = null;

            PartyShuffleCheckForMorePlaylist = true;
            //clear any indicator image from the flash player
            m_mainForm.flashPlayerURL = string.Empty;

            try
            {
                // Run this set to see if the next tracks can be played...
                // if not, we don't wanna be having to anticipate any track timeouts and such
                bool tempWait = true;
                // Looks at no more than rightWing.WingCount entries after the center and stops at
                // the first eligible one. Clips count only when playstream clips are enabled, and
                // normal-ID local entries only if IsClipPlayable says so.
                for (int i = m_playstreamCollection.CenterIndex + 1; i < m_playstreamCollection.Count && i < m_playstreamCollection.CenterIndex + 1 + rightWing.WingCount; i++)
                {
                    if (m_playstreamCollection[i].TrackType != TrackCollection.TrackType.Clip || (m_mainForm.playerControl.UserOptions.PlayClipsInPlaystream && m_playstreamCollection[i].TrackType == TrackCollection.TrackType.Clip))
                    {
                        if (m_playstreamCollection[i].TrackType != TrackCollection.TrackType.Local || m_playstreamCollection[i].IDType != TrackCollection.TrackIDType.Normal || m_playstreamCollection[i].IsClipPlayable(m_mainForm.playerControl.UserOptions.PlayClipsInPlaystream, m_mainForm.playerControl.UserOptions.PlayClipsInPlaylist,overrideClipPlay ))
                        {
                            if (m_playstreamCollection[i].TrackType == TrackCollection.TrackType.SerenitySignOff)
                            {
                                rightEndOfTrack = true;
                                break;
                            }
                            else
                            {
                                tempWait = false;
                                break;
                            }
                        }
                    }
                }
                // tempWait still true means nothing ahead in the wing was eligible, or the first
                // eligible entry was the sign-off.
                if (tempWait)
                {
                    // && binds tighter than ||, so the player stops when there was no sign-off at
                    // all, or when the sign-off sits directly after the center.
                    if (!rightEndOfTrack || m_playstreamCollection.CenterIndex + 1 < m_playstreamCollection.Count && m_playstreamCollection[m_playstreamCollection.CenterIndex + 1].TrackType == TrackCollection.TrackType.SerenitySignOff)
                    {
                        m_mainForm.playerControl.IgnoreStop = true;
                        m_mainForm.playerControl.StopPlayer();
                        needToRedisplay = true;
                    }
                }

                if( !rightEndOfTrack ) 
                {
                    // Lock order is m_lockingTrack and then m_playstreamCollection; the FFZ branch
                    // below nests them the same way.
                    lock(m_lockingTrack) 
                    {
                        lock(m_playstreamCollection) 
                        {
                            // Get the center to match the currently playing track
                            m_playstreamCollection.MarkCenterObject(1);
                        }

                        // And we want a copy of the playstreams to keep as a display list of the present arrangement
                        // although the "current" playstreams is different because the center has been advanced
                        tempPlaystreams = m_playstreamCollection.Copy( leftWing.WingCount, rightWing.WingLookAhead );

                        m_multipleSlides = true;
                        // Get rid of any of the previous tracks flips....make sure they aren't there
                        if( m_playstreamCollection[m_playstreamCollection.CenterIndex].TrackType != TrackCollection.TrackType.AutomaticDJMessage ) 
                        {
                            // Queues two null entries and signals m_flipEvent so the flip consumer
                            // receives them, the same sequence stopFlipping uses.
                            m_flipQueue.Enqueue(null);
                            m_flipQueue.Enqueue(null);
                            m_flipEvent.Set();

                            for(int qq = 0; qq < rightWing.picAlbums.Length; qq++) 
                            {
                                //restart flipping correctly...can't be done earlier because the change is asynchronous in
                                // this method...the previous is done through flip thread queues
                                rightWing.picAlbums[qq].RestartFlip = true;
                                // Blanks every right-wing picture and flags it to restart flipping
                                // once the new arrangement is shown.
                                rightWing.picAlbums[qq].Image = null;
                                rightWing.picAlbums[qq].JustReplaced = false;
                            }
                        }
                        else
                            needToFlipExtraSide = true;

                        // Playback continues onto the new center whenever something was already
                        // playing, even if the caller did not force it.
                        forcePlay = forcePlay || (m_mainForm.playerControl.IsPlayerPlaying || m_mainForm.IsClipPlaying());

                        // The first pass runs whenever the next entry exists and is not a
                        // sign-off. Later passes run while moveCnt <= trackIndex, and past that
                        // only while wait is false after a failed attempt. All passes are capped
                        // by rightWing.WingCount. Example: trackIndex 2, WingCount 5 gives passes
                        // 0 to 2 unconditionally, then passes 3 and 4 only if the previous attempt
                        // failed.
                        while ((m_playstreamCollection.CenterIndex + 1 + sinIndex < m_playstreamCollection.Count && moveCnt < rightWing.WingCount && (moveCnt == 0 || moveCnt <= trackIndex) || m_playstreamCollection.CenterIndex + 1 + sinIndex < m_playstreamCollection.Count && moveCnt < rightWing.WingCount && moveCnt > trackIndex && !wait) && m_playstreamCollection[m_playstreamCollection.CenterIndex + 1 + sinIndex].TrackType != TrackCollection.TrackType.SerenitySignOff)
                        {
                            // Automatic DJ messages are not stepped onto; in that case the center
                            // stays and the same center entry is checked again.
                            if( trackIndex >= 0 && m_playstreamCollection[m_playstreamCollection.CenterIndex + 1 + sinIndex].TrackType != TrackCollection.TrackType.AutomaticDJMessage ) 
                            {
                                lock(m_playstreamCollection) 
                                {
                                    m_playstreamCollection.CenterIndex++;
                                }
                            }

                            // Only a playable entry updates the current play-order index and
                            // playlist ID.
                            if( m_playstreamCollection[m_playstreamCollection.CenterIndex].IsPlayable || m_playstreamCollection[m_playstreamCollection.CenterIndex].IsClipPlayable(m_mainForm.playerControl.UserOptions.PlayClipsInPlaystream,m_mainForm.playerControl.UserOptions.PlayClipsInPlaylist,overrideClipPlay ) ) 
                            {

                                CurrPlayOrderIndex = m_playstreamCollection[m_playstreamCollection.CenterIndex].PlayOrderIndex;
                                CurrPlaylistID = m_playstreamCollection[m_playstreamCollection.CenterIndex].PlaylistID;

                                wait = true;
                            }
                            else
                                wait = false;

                            // Entries passed before the target index are only skipped over.
                            // Playback is attempted once moveCnt reaches trackIndex; with
                            // trackIndex 0 or -1 that is the first pass.
                            if (moveCnt >= trackIndex)
                            {
                                if (m_playstreamCollection[m_playstreamCollection.CenterIndex].IsPlayable || m_playstreamCollection[m_playstreamCollection.CenterIndex].IsClipPlayable(m_mainForm.playerControl.UserOptions.PlayClipsInPlaystream, m_mainForm.playerControl.UserOptions.PlayClipsInPlaylist, overrideClipPlay))
                                {
                                    SetupTrackPosition(m_playstreamCollection[m_playstreamCollection.CenterIndex].TotalTime);

                                    
                                    if (m_mainForm.playerControl.IsPlayerPlaying || forcePlay || m_mainForm.IsClipPlaying())
                                    {
                                        try
                                        {
                                            // passiveFinish sets the player's IgnorePlayCount to 2
                                            // instead of 1; both failure paths below put it back
                                            // to 0.
                                            if (passiveFinish)
                                                m_mainForm.playerControl.IgnorePlayCount = 2;
                                            else
                                                m_mainForm.playerControl.IgnorePlayCount = 1;

                                            // Any clip that is playing or paused is unloaded
                                            // first, and the details form is told, so it does not
                                            // overlap the new center.
                                            if (m_mainForm.IsClipPlaying() || m_mainForm.IsClipPaused())
                                            {
                                                if (m_trackDetailsForm != null && m_trackDetailsForm.CurrentTrack != null)
                                                    m_trackDetailsForm.clipStoppedPlaying();
                                                UnloadClip();
                                            }

                                            // Gap messages go through the media player with
                                            // IgnorePlay and IgnoreStop raised around the call,
                                            // and they count as a played song.
                                            if (((TrackEntry)m_playstreamCollection[m_playstreamCollection.CenterIndex]).TrackType == TrackCollection.TrackType.GapMessage)
                                            {
                                                m_mainForm.playerControl.IgnorePlay = true;
                                                if ( m_mainForm.playerControl.IgnorePlayCount == 0 )
                                                    m_mainForm.playerControl.IgnorePlayCount = 1;
                                                m_mainForm.playerControl.IgnoreStop = true;
                                                nowAlsoPlaying = playMediaPlayerTrack((TrackEntry)m_playstreamCollection[m_playstreamCollection.CenterIndex], true, false, m_mainForm.ForceStopEvents);
                                                animate = false;
                                                m_mainForm.appStats.SongsPlayed++;
                                            }
                                            else if ((((TrackEntry)m_playstreamCollection[m_playstreamCollection.CenterIndex]).TrackType == TrackCollection.TrackType.Local || ((TrackEntry)m_playstreamCollection[m_playstreamCollection.CenterIndex]).TrackType == TrackCollection.TrackType.Clip)
                                                && ((TrackEntry)m_playstreamCollection[m_playstreamCollection.CenterIndex]).IDType == TrackCollection.TrackIDType.Streaming)
                                            {
                                                ((TrackEntry)m_playstreamCollection[m_playstreamCollection.CenterIndex]).TotalTime = 30000;
                                                // Streaming local or clip entries get a fixed 30000
                                                // ms (30 s) length and play through the clip player.
                                                // An empty ClipURL counts as a failed attempt.
                                                if (((TrackEntry)m_playstreamCollection[m_playstreamCollection.CenterIndex]).ClipURL.Length > 0)
                                                {
                                                    centerBall.SetPlayerPosition(0);
                                                    SetupTrackPosition(30000);
                                                    nowAlsoPlaying = m_mainForm.playClip(((TrackEntry)m_playstreamCollection[m_playstreamCollection.CenterIndex]).ClipURL, frmMain.ClipOwner.PublishedPlaylist, m_playstreamCollection[m_playstreamCollection.CenterIndex].SirenID,
                                                        (TrackEntry)m_playstreamCollection[m_playstreamCollection.CenterIndex]);
                                                }
                                                else
                                                {
                                                    nowAlsoPlaying = false;
                                                }

                                                animate = false;
                                            }
                                            else if (((TrackEntry)m_playstreamCollection[m_playstreamCollection.CenterIndex]).TrackType == TrackCollection.TrackType.Local)
                                            {
                                                // Non-streaming local entries are treated as not
                                                // started, and animate is left true, so the player
                                                // gets stopped further down.
                                                nowAlsoPlaying = false;
                                            }
                                            else
                                            {
                                                nowAlsoPlaying = playMediaPlayerTrack((TrackEntry)m_playstreamCollection[m_playstreamCollection.CenterIndex], true, false, m_mainForm.ForceStopEvents);
                                                m_mainForm.appStats.SongsPlayed++;
                                                animate = false;
                                            }

                                            // Couldn't play a track...time to flip the center back and quit quit quit
                                            if( nowAlsoPlaying || !m_mainForm.playerControl.COMCallsEnabled ) 
                                            {
                                                // The track can be played..everything hold up on it
                                                wait = true;
                                            }
                                            else  
                                            {
                                                // On failure the loop may keep moving. The
                                                // play-ignore count is reset so that later player
                                                // events are not swallowed.
                                                wait = false;
                                                needsExtraFlip = true;
                                                m_mainForm.playerControl.IgnorePlayCount = 0;
                                            }
                                        }
                                        catch( System.Runtime.InteropServices.COMException ) 
                                        {
                                            // A COM failure is handled like a failed play, except
                                            // that needsExtraFlip is not set.
                                            wait = false;
                                            m_mainForm.playerControl.IgnorePlayCount = 0;
                                        }
                                    }
                                    else 
                                    {
                                        // Nothing was playing, so the ball position is zeroed and
                                        // the track-position timer is disabled (Change(-1, -1)).
                                        centerBall.SetPlayerPosition(0);
                                        tmrTrackPosition.Change(-1,-1);
                                    }
                                }
                            }

                            if( moveCnt >= trackIndex) 
                            {
                                // The loop stops on the target entry when it settled (wait), when
                                // a redisplay is already pending, or when a positive trackIndex
                                // was reached without a failed play.
                                if ( wait || needToRedisplay || trackIndex > 0 && needsExtraFlip == false ) 
                                {
                                    rightEndOfTrack = true;
                                    break;
                                }
                            }
                            // Reset for each pass, so only a failure on the last pass can still
                            // reach the checks after the loop.
                            needsExtraFlip = false;
                            moveCnt++;
                        }

                        // couldn't load any tracks...anticipating or really 
                        if( moveCnt == rightWing.WingCount && wait == false ) 
                        {
                            // If every allowed pass failed, the center is pulled back by all but
                            // one step. Example: with WingCount 5 and five advancing passes, the
                            // center moved +5 and goes back 4, a net +1 from where the loop began.
                            lock(m_playstreamCollection) 
                            {
                                m_playstreamCollection.CenterIndex -= moveCnt - 1;
                            }
                            moveCnt = 0;
                            needToRedisplay = true;
                        }

                        // And reverse it back to what it was for display
                        lock(m_playstreamCollection) 
                        {
                            m_playstreamCollection.MarkCenterObject(2);
                        }

                        // Restore visuals to useable state.
                        PlaystreamObjects tempPlaylistCollection = m_playstreamCollection.Copy( moveCnt > leftWing.WingCount ? moveCnt : leftWing.WingCount, moveCnt > rightWing.WingCount ? moveCnt : rightWing.WingCount );

                        if( needToFlipExtraSide ) 
                        {
                            // The center started on an automatic DJ message, so the last such
                            // message in the collection is searched from the end and removed.
                            int isMessageIndex = m_playstreamCollection.Count - 1;
                            while (isMessageIndex >= 0 && m_playstreamCollection[isMessageIndex].TrackType != TrackCollection.TrackType.AutomaticDJMessage )
                                isMessageIndex--;

                            if( isMessageIndex >= 0 ) 
                            {
                                lock(m_playstreamCollection) 
                                {
                                    m_playstreamCollection.RemoveAt(isMessageIndex);
                                    // Decrementing with the removal keeps CenterIndex on the same
                                    // entry when the removed message lies before it.
                                    m_playstreamCollection.CenterIndex--;
                                }
                            }
                        }

                        if( !rightEndOfTrack && m_playstreamCollection.CenterIndex + 1 < m_playstreamCollection.Count && moveCnt == 0 && m_playstreamCollection[m_playstreamCollection.CenterIndex+1].TrackType == TrackCollection.TrackType.SerenitySignOff) 
                        {
                            // With no movement and a sign-off right after the center, this makes
                            // the showDisplay step count moveCnt + 1 equal 0.
                            moveCnt--;
                        }

                        // animate is still true only if no play attempt was made, or a
                        // non-streaming local entry was reached, so leftover playback is stopped
                        // before the slide.
                        if( animate ) 
                        {
                            if(m_mainForm.playerControl.IsPlayerPlaying) 
                            {
                                m_mainForm.playerControl.IgnoreStop = true;
                                m_mainForm.playerControl.StopPlayer();
                            }
                            else if( m_mainForm.IsClipPlaying() ) 
                            {
                                StopClipPlaying();
                                centerBall.SetPlayerPosition(0);
                            }
                            
                        }

                        // This uses the same test as the loop's stop check, now also after a loop
                        // that ran out. The redraw uses the pre-advance copy and the post-advance
                        // copy.
                        if (wait || needToRedisplay || trackIndex > 0 && !needsExtraFlip)
                        {
                            // Kill any attempt this player had at a previous track to animate and move the next track up prematurely
                            if (trackIndex > 0 && !needsExtraFlip && !wait && m_mainForm.playerControl.IsPlayerPlaying)
                            {
                                m_mainForm.playerControl.IgnoreStop = true;
                                m_mainForm.playerControl.StopPlayer();
                            }
                            
                            // Raised only for the length of showDisplay, so a nested call to
                            // NextTrackPlaying returns immediately.
                            m_displayPlaystreamTracks = true;
                            showDisplay(tempPlaystreams, tempPlaylistCollection, null, moveCnt + 1, false, true, needToFlipExtraSide, true);
                            m_displayPlaystreamTracks = false;
                        }
                    }

                    // Returning here skips the next-expected-track update, but the finally block
                    // still runs.
                    if( !wait )	
                        return;

                    // Do we have more coming?  can't tell the Center ball not to update until the next is loaded
                    // already into the queue...and then the next track will do NextTrackPlaying twice so that 
                    // the next track's animation can be completed properly
                    if( m_playstreamCollection.CenterIndex + 1 < m_playstreamCollection.Count &&
                        m_playstreamCollection[m_playstreamCollection.CenterIndex+1].TrackType == TrackCollection.TrackType.SerenitySignOff &&
                        !(m_playstreamCollection[m_playstreamCollection.CenterIndex].IsPlayable || m_playstreamCollection[m_playstreamCollection.CenterIndex].IsClipPlayable(m_mainForm.playerControl.UserOptions.PlayClipsInPlaystream,m_mainForm.playerControl.UserOptions.PlayClipsInPlaylist,overrideClipPlay )) )	
                    {
                        // If the center cannot play and the sign-off is next, a copy of the center
                        // entry is reported as finished.
                        m_mainForm.player_OnTrackFinishedPlaying( (TrackEntry)m_playstreamCollection[m_playstreamCollection.CenterIndex].Copy() );
                    }
                }
                else // Post the End of track and go to 100% icons just like normal...
                {
					// Reached when the first scan found the sign-off as the first eligible entry
					// ahead.
					TrackCollection tracksLeft = m_forcedFullFlavorTracksMine;
					// The forced full-flavorizer path runs only when such tracks exist and the
					// first is not a group message for a user playlist.
					if (tracksLeft.Count > 0  && tracksLeft[0].TrackType != TrackCollection.TrackType.GroupMessageForUserPlaylist)	//To Enter FFZ
                    {
                        lock(m_lockingTrack) 
                        {
                            // A synthetic automatic-DJ entry with the rotating cherry image. It
                            // takes the current center's playlist collection ID.
                            TrackEntry gapSong = new TrackEntry();

                            gapSong.Name = "Automatic DJ";
                            gapSong.Artist = string.Empty;

							gapSong.AlbumImage = (System.Drawing.Image)this.bmRotatingCherryBase;
                            gapSong.PlaylistCollectionID = m_playstreamCollection[m_playstreamCollection.CenterIndex].PlaylistCollectionID;
                            gapSong.TrackType = TrackCollection.TrackType.AutomaticDJMessage;

                            int tempIndexCorrection;
                            lock(m_playstreamCollection) 
                            {
                                // Remove the Jump to playlist track
                                m_playstreamCollection.RemoveAt(m_playstreamCollection.Count - 1);

                                // The DJ entry takes the place of the last entry, so Count is
                                // unchanged.
                                m_playstreamCollection.Add(gapSong);

                                m_playstreamCollection.MarkCenterObject(1);
                                tempPlaystreams = m_playstreamCollection.Copy( leftWing.WingCount, rightWing.WingCount );
                                
                                // This is the number of entries after the center, used as the
                                // slide distance. Example: Count 10 and CenterIndex 6 give 3.
                                tempIndexCorrection = m_playstreamCollection.Count - m_playstreamCollection.CenterIndex - 1;

                                // Move the flip track to the end of the list
                                m_playstreamCollection.CenterIndex = m_playstreamCollection.Count - 1;
                                m_playstreamCollection.MarkCenterObject(2);
                            }

                            PlaystreamObjects tempPlaylistCollection = m_playstreamCollection.Copy( leftWing.WingCount, rightWing.WingCount );

                            int markTrack = m_playstreamCollection.Count - 1;
                            // Searches backwards for the last full-flavorizer, gap, local or
                            // media-player-error entry. The result is -1 if none exists.
                            while( markTrack >= 0 && m_playstreamCollection[markTrack].TrackType != TrackCollection.TrackType.FullFlavorizer &&
                                m_playstreamCollection[markTrack].TrackType != TrackCollection.TrackType.GapMessage &&
                                m_playstreamCollection[markTrack].TrackType != TrackCollection.TrackType.Local &&
                                m_playstreamCollection[markTrack].TrackType != TrackCollection.TrackType.MediaPlayerError)
                                markTrack--;
                            m_forcedFullFlavorRefTrackIndex = markTrack;

                            // No interaction allowed now forget it
                            centerBall.DisableControls();
                            // The child dialogs and both wings' album pictures stay disabled until
                            // step 4 of the slide-out timer re-enables them.
                            DisableControls();

                            for( int qq = 0; qq < rightWing.picAlbums.Length; qq++ ) 
                            {
                                rightWing.picAlbums[qq].Enabled = false;
                            }
                            for( int qq = 0; qq < leftWing.picAlbums.Length; qq++ ) 
                            {
                                leftWing.picAlbums[qq].Enabled = false;
                            }

                            // Kill any attempt this player had at a previous track to animate and move the next track up prematurely
                            m_mainForm.playerControl.IgnoreStop = true;
                            m_mainForm.playerControl.StopPlayer();
                            m_displayPlaystreamTracks = true;
                            // tempIndexCorrection is passed where the normal path passes moveCnt +
                            // 1.
                            showDisplay(tempPlaystreams, tempPlaylistCollection, null, tempIndexCorrection, false, true, false, true);
                            m_displayPlaystreamTracks = false;
                        }

                        // Resets the slide-out sequence so that the next tick of
                        // tmrSlideOutAnimation starts at step 0.
                        stepToDoInAnimation = 0;
                    }
                    else
                    {
                        // The Track is going away, and the player with it
                        m_mainForm.playerControl.IgnoreStop = true;
                        // No full-flavorizer tracks: the player is stopped with both stop and play
                        // events flagged to be ignored, and the play button is reset.
                        m_mainForm.playerControl.IgnorePlay = true;
                        m_mainForm.playerControl.StopPlayer();
                        loadPlayButtonImage(false);
                        // A SavedVolume of -1 or less is taken as nothing saved, and the volume is
                        // left alone.
                        if ( m_mainForm.playerControl.SavedVolume > -1 )
                            m_mainForm.playerControl.Volume = m_mainForm.playerControl.SavedVolume;
                    }
                }
                // The player is told which entry follows the center. For non-clip centers it also
                // gets the next play-order library track, and any failure in that lookup is
                // swallowed.
                if (m_playstreamCollection.CenterIndex + 1 < m_playstreamCollection.Count)
                {
                    m_mainForm.playerControl.NextExpectedTrack = (TrackEntry)m_playstreamCollection[m_playstreamCollection.CenterIndex + 1];
                    try
                    {
                        if (!((TrackEntry)m_playstreamCollection[m_playstreamCollection.CenterIndex]).IsClip)
                            m_mainForm.playerControl.NextExpectedLibraryTrackToIgnore = m_mainForm.playerControl.GetNextPlayOrderIndexTrack((TrackEntry)m_playstreamCollection[m_playstreamCollection.CenterIndex]);
                    }
                    catch { }
                }
                else
                {
                    // At the end of the collection both expectations are cleared.
                    m_mainForm.playerControl.NextExpectedTrack = null;
                    m_mainForm.playerControl.NextExpectedLibraryTrackToIgnore = null;
                }
            }
            catch ( Exception )
            {
            }
            finally
            {
                // Runs on every exit, including the early return and swallowed exceptions.
                checkInfoFormTrackPlaystreamPosition();
            }
        }

        /// <summary>
        /// Timer callback that walks stepToDoInAnimation through states 0 to 4. Each state re-arms
        /// a one-shot delay: 500, 3000, 3000 and then 5000 ms, which is 11.5 s from step 0 to step
        /// 4. Step 4 does not re-arm, so the sequence ends there, and any other state value does
        /// nothing.
        /// </summary>
        public void tmrSlideOutAnimation_Tick(Object state)
        {
            // Disarms the timer first, so a tick cannot fire again until a case explicitly
            // schedules the next one.
            tmrSlideOutAnimation.Change(Timeout.Infinite, Timeout.Infinite);

            switch (stepToDoInAnimation)
            {
                case 0:
                    centerBall.cherryToFullFlavorizer();
                    stepToDoInAnimation = 1;
                    tmrSlideOutAnimation.Change(500, Timeout.Infinite);
                    break;
                case 1:
                    centerBall.sliderToFullFlavorizer();
                    stepToDoInAnimation = 2;
                    tmrSlideOutAnimation.Change(3000, Timeout.Infinite);
                    break;
                case 2:
                    centerBall.redToFullFlavorizer();
                    stepToDoInAnimation = 3;
                    tmrSlideOutAnimation.Change(3000, Timeout.Infinite);
                    break;
                case 3:
                    // Keeps the user's flavorizer in m_userPreviousFlavorizer before forcing level
                    // 4 and redisplaying the tracks.
                    m_userPreviousFlavorizer = m_flavorizer;
                    m_flavorizer = 4;
                    m_forcedToFullFlavorizer = true;
                    DisplayPlaystreamTracks(null, 1, false, -1);
                    stepToDoInAnimation = 4;
                    tmrSlideOutAnimation.Change(5000, Timeout.Infinite);
                    break;
                case 4:
                    // Ends the center ball's full-flavorizer thread, then advances to the next
                    // track with forcePlay set.
                    centerBall.m_toFullFlavThread.Abort();
                    CallThread_NextTrackPlaying(0, true, false, false);
                    // Per the existing note, the ignore flag is set before the controls and
                    // flavorizer are set up, so the order matters.
                    centerBall.csFlavorizerIgnoreValue(true); // Sequencing of flavorizer controls
                    centerBall.SetupControlsForUse();
                    EnableControls();
                    for(int qqq = 0; qqq < rightWing.picAlbums.Length; qqq++)
                    {
                        rightWing.picAlbums[qqq].Enabled = true;
                    }
                    for(int qqq = 0; qqq < leftWing.picAlbums.Length; qqq++)
                    {
                        leftWing.picAlbums[qqq].Enabled = true;
                    }
                    // The ball's flavorizer is set to 4 and marked as forced, matching the values
                    // stored in step 3.
                    centerBall.SetFlavorizer(4);
                    centerBall.SetFlavorizerForced(true);
                    centerBall.Refresh(); // In case the slider disappears when this ends

                    break;
            }
        }

        /// <summary>
        /// Forwards to each child dialog that exists and is not closed. Null or closed dialogs are
        /// skipped.
        /// </summary>
        public void DisableControls()
        {
            if (m_searchDlg != null && m_searchDlg.FormClosed == false)
            {
                m_searchDlg.DisableControls();
            }
            if (playlistDlg != null && playlistDlg.FormClosed == false)
            {
                playlistDlg.DisableControls();
            }
            if (m_trackDetailsForm != null && m_trackDetailsForm.FormClosed == false)
            {
                m_trackDetailsForm.DisableControls();
            }
        }

        /// <summary>
        /// Mirror of DisableControls; called at the end of the slide-out sequence.
        /// </summary>
        public void EnableControls()
        {
            if (m_searchDlg != null && m_searchDlg.FormClosed == false)
            {
                m_searchDlg.EnableControls();
            }
            if (playlistDlg != null && playlistDlg.FormClosed == false)
            {
                playlistDlg.EnableControls();
            }
            if (m_trackDetailsForm != null && m_trackDetailsForm.FormClosed == false)
            {
                m_trackDetailsForm.EnableControls();
            }
        }

        /// <summary>
        /// Sends the same two null entries and signal that NextTrackPlaying uses to clear pending
        /// flips.
        /// </summary>
        public void stopFlipping()
        {
            m_flipQueue.Enqueue(null);
            m_flipQueue.Enqueue(null);
            m_flipEvent.Set();
        }

        // Gets rid of flashing direction that a track...usually just one
        // happens to be stopped in.
        public bool anyMoveValueLessThan11( int[] moveValue, int[] moveInc ) 
        {
            // Returns true at the first index where moveInc is above -20 and moveValue is below
            // 11. Empty arrays return false, and moveInc must be at least as long as moveValue.
            // Example: values {15, 8} with increments {-5, -25} give false, while increments {-5,
            // 0} give true.
            bool lessThan11 = false;

            for( int qu = 0; qu < moveValue.Length; qu++ ) 
            {
                if( moveInc[qu] > -20 && moveValue[qu] < 11 ) 
                {
                    lessThan11 = true;
                    break;
                }
            }
            return lessThan11;
        }
    }
}

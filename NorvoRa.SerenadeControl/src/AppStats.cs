using System;
using System.Collections;
using System.Xml.Serialization;

namespace NorvoRa.SerenadeControl
{
	/// <summary>
	/// wrapper class for storing information about application usage
	/// </summary>
	public class AppStats
	{
		/// <summary>
		/// private member vars
		/// </summary>
		private int m_userID;
		/// <summary>
		/// Counters start at zero and change only through the setters and ResetStats. Nothing in
		/// this class increments them.
		/// </summary>
		private int m_songsPlayed = 0;
		private int m_soundsLikePlaylists = 0;
		private int m_historyPlaylists = 0;
		private int m_eraPlaylists = 0;
		private int m_stylePlaylists = 0;
		private int m_playlistsSavedToIPod = 0;
		private int m_playlistsSaved = 0;
		private int m_playlistsPicked = 0;
		private int m_playlistsShared = 0;
		private int m_playlistsDownloaded = 0;
		/// <summary>
		/// There are five Flavorizer slots. ResetStats and ToString index 0 to 4 directly, so any
		/// array assigned through FlavorizerTime needs at least five elements or those methods
		/// throw.
		/// </summary>
		private int[] m_flavorizerTimes = new int[5];
		private int m_songDetailsClicks = 0;
		private int m_playClipClicks = 0;
		private int m_buySongClicks = 0;
		private int m_buyCDClicks = 0;
        private int m_ticketClicks = 0;
        private string m_osVersion = string.Empty;
        private string m_newVersion = string.Empty;
        private int m_playerType = 0;
        /// <summary>
        /// StartTime is the local time of construction or of the last ResetStats. EndTime stays
        /// DateTime.MinValue until a caller sets it.
        /// </summary>
        private DateTime m_start = DateTime.Now;
        private DateTime m_end = DateTime.MinValue;
        private ArrayList m_downloaded = new ArrayList();
        private int m_elapsed = 0;
        private int m_flavorizerSetting = -1;
        private int m_tracks = 0;
        private int m_identifiedTracks = 0;
        private int m_fingerprintIdentifiedTracks = 0;
        private DateTime m_beginDownload;

		public AppStats()
		{
		}

        /// <summary>
        /// get/set the user id for the stats info
        /// </summary>
        public int UserID
        {
            get { return m_userID; }
            set { m_userID = value; }
        }
        /// <summary>
        /// get/set number songs played for the current user
        /// </summary>
        public int SongsPlayed
        {
            get { return m_songsPlayed; }
            set { m_songsPlayed = value; }
        }
        /// <summary>
        /// get/set the number of 'sounds like' playlists created
        /// </summary>
        public int SoundsLikePlaylists
        {
            get { return m_soundsLikePlaylists; }
            set { m_soundsLikePlaylists = value; }
        }
        /// <summary>
        /// get/set the number of 'history' playlists created
        /// </summary>
        public int HistoryPlaylists
        {
            get { return m_historyPlaylists; }
            set { m_historyPlaylists = value; }
        }
        /// <summary>
        /// get/set the number of 'era' playlists created
        /// </summary>
        public int EraPlaylists
        {
            get { return m_eraPlaylists; }
            set { m_eraPlaylists = value; }
        }
        /// <summary>
        /// get/set the number of 'style' playlists created
        /// </summary>
        public int StylePlaylists
        {
            get { return m_stylePlaylists; }
            set { m_stylePlaylists = value; }
        }
        /// <summary>
        /// get/set the number of playlists saved to iPod
        /// </summary>
        public int PlaylistsSavedToIPod
        {
            get { return m_playlistsSavedToIPod; }
            set { m_playlistsSavedToIPod = value; }
        }
        /// <summary>
        /// get/set the number of playlists saved
        /// </summary>
        public int PlaylistsSaved
        {
            get { return m_playlistsSaved; }
            set { m_playlistsSaved = value; }
        }
        /// <summary>
        /// get/set the number of playlists picked
        /// </summary>
        public int PlaylistsPicked
        {
            get { return m_playlistsPicked; }
            set { m_playlistsPicked = value; }
        }
        /// <summary>
        /// get/set the number of plyalists shared
        /// </summary>
        public int PlaylistsShared
        {
            get { return m_playlistsShared; }
            set { m_playlistsShared = value; }
        }
        /// <summary>
        /// get/set the number of playlists downloaded
        /// </summary>
        public int PlaylistsDownloaded
        {
            get { return m_playlistsDownloaded; }
            set { m_playlistsDownloaded = value; }
        }
        /// <summary>
        /// get/set the number of times a Flavorizer setting is used, indexed starting at
        /// less risky and ending at the riskiest
        /// </summary>
        public int[] FlavorizerTime
        {
            // The getter returns the live array, so a caller can bump a slot in place, for example
            // FlavorizerTime[2]++, without calling the setter.
            get { return m_flavorizerTimes; }
            set { m_flavorizerTimes = value; }
        }
        /// <summary>
        /// get/set the number of song details option clicked
        /// </summary>
        public int SongDetailsClicks
        {
            get { return m_songDetailsClicks; }
            set { m_songDetailsClicks = value; }
        }
        /// <summary>
        /// get/set the number of play clip options clicked
        /// </summary>
        public int PlayClipClicks
        {
            get { return m_playClipClicks; }
            set { m_playClipClicks = value; }
        }
        /// <summary>
        /// get/set the number of buy song option clicks
        /// </summary>
        public int BuySongClicks
        {
            get { return m_buySongClicks; }
            set { m_buySongClicks = value; }
        }
        /// <summary>
        /// get/set number of buy cd option clicks
        /// </summary>
        public int BuyCDClicks
        {
            get { return m_buyCDClicks; }
            set { m_buyCDClicks = value; }
        }
        /// <summary>
        /// get/set the number of get ticket option clicks
        /// </summary>
        public int TicketClicks
        {
            get { return m_ticketClicks; }
            set { m_ticketClicks = value; }
        }
        /// <summary>
        /// get/set the start time of the stat object
        /// </summary>
        [XmlIgnore]
        public DateTime StartTime
        {
            // XmlIgnore keeps StartTime and EndTime out of XmlSerializer output, so an XML round
            // trip does not restore them.
            get { return m_start; }
            set { m_start = value; }
        }
        /// <summary>
        /// get/set the end time of the stat object
        /// </summary>
        [XmlIgnore]
        public DateTime EndTime
        {
            get { return m_end; }
            set { m_end = value; }
        }
        /// <summary>
        /// get/set the time elapsed while using the app
        /// </summary>
        public int ElapsedTime
        {
            get { return m_elapsed; }
            set { m_elapsed = value; }
        }
        /// <summary>
        /// get/set the OS the app is ru on
        /// </summary>
        public string OSVersion
        {
            get { return m_osVersion; }
            set { m_osVersion = value; }
        }
        /// <summary>
        /// get/set the application software version
        /// </summary>
        public string SFDJVersion
        {
            get { return m_newVersion; }
            set { m_newVersion = value; }
        }

        /// <summary>
        /// get/set the player version
        /// </summary>
        public int PlayerType
        {
            get { return m_playerType; }
            set { m_playerType = value; }
        }

        /// <summary>
        /// get/set the number of tracks played
        /// </summary>
        public int Tracks
        {
            get { return m_tracks; }
            set { m_tracks = value; }
        }

        /// <summary>
        /// get/set the number of tracks identified from the player
        /// </summary>
        public int IdentifiedTracks
        {
            get { return m_identifiedTracks; }
            set { m_identifiedTracks = value; }
        }

        /// <summary>
        /// get/set the number of fingerprinted tracks
        /// </summary>
        public int FingerprintIdentifiedTracks
        {
            get { return m_fingerprintIdentifiedTracks; }
            set { m_fingerprintIdentifiedTracks = value; }
        }

        /// <summary>
        /// get the collection of downloaded track ids
        /// </summary>
        public ArrayList DownloadedTrackIDs
        {
            // The getter returns the live list. ResetStats clears it in place, so a list obtained
            // earlier is emptied as well. Assigning null makes ResetStats throw.
            get { return m_downloaded; }
            set { m_downloaded = value; }
        }

        /// <summary>
        /// The time since the stats began counts, in seconds, for the flavorizer setting in use.
        /// </summary>
        public void FinalizeFlavTimes()
        {
            if (m_flavorizerSetting >= 0 && m_flavorizerSetting < m_flavorizerTimes.Length)
                m_flavorizerTimes[m_flavorizerSetting] += (int)(DateTime.Now - m_start).TotalSeconds;
        }

		/// <summary>
		/// reset all stats for logging more usage
		/// </summary>
		public void ResetStats()
		{
			// UserID is not reset, so a reset object keeps reporting for the same user. The OS and
			// version strings are cleared as well and must be set again before the next report.
			m_songsPlayed = 0;
			m_soundsLikePlaylists = 0;
			m_historyPlaylists = 0;
			m_eraPlaylists = 0;
			m_stylePlaylists = 0;
			m_playlistsSavedToIPod = 0;
			m_playlistsSaved = 0;
			m_playlistsPicked = 0;
			m_playlistsShared = 0;
			m_playlistsDownloaded = 0;
			m_flavorizerTimes[0] = 0;
			m_flavorizerTimes[1] = 0;
			m_flavorizerTimes[2] = 0;
			m_flavorizerTimes[3] = 0;
			m_flavorizerTimes[4] = 0;
			m_songDetailsClicks = 0;
			m_playClipClicks = 0;
			m_buySongClicks = 0;
			m_buyCDClicks = 0;
			m_ticketClicks = 0;
            // The measuring window restarts at the moment of the reset.
            m_start = DateTime.Now;
            m_end = DateTime.MinValue;
            m_osVersion = string.Empty;
            m_newVersion = string.Empty;
            m_playerType = 0;
            m_elapsed = 0;
            m_tracks = 0;
            m_identifiedTracks = 0;
            m_fingerprintIdentifiedTracks = 0;
            m_downloaded.Clear();
            m_beginDownload = DateTime.Now;
		}

        /// <summary>
        /// override for writing the stats to a string
        /// </summary>
        /// <returns>stat object as string</returns>
        public override string ToString()
        {
            // The report is "Label: value" lines separated by CRLF, framed by rows of asterisks.
            // It leaves out UserID, the times, the track counts and the downloaded IDs.
            // StylePlaylists is printed under the label "Genre Playlists".
            System.Text.StringBuilder statString = new System.Text.StringBuilder();
            
            statString.Append("\r\n******************************************\r\nElapsed Time: " + ElapsedTime);
            statString.Append("\r\nSongs Played: " + SongsPlayed);
            statString.Append("\r\nSounds Like Playlists: " + SoundsLikePlaylists);
            statString.Append("\r\nHisotry Playlists: " + HistoryPlaylists);
            statString.Append("\r\nEra Playlists: " + EraPlaylists);
            statString.Append("\r\nGenre Playlists: " + StylePlaylists);
            statString.Append("\r\nPlaylists Saved To iPod: " + PlaylistsSavedToIPod);
            statString.Append("\r\nPlaylists Saved: " + PlaylistsSaved);
            statString.Append("\r\nPlaylists Picked: " + PlaylistsPicked);
            statString.Append("\r\nPlaylists Shared: " + PlaylistsShared);
            statString.Append("\r\nPlaylists Downloaded: " + PlaylistsDownloaded);
            statString.Append("\r\nFlavorizer 0 Time: " + FlavorizerTime[0]);
            statString.Append("\r\nFlavorizer 1 Time: " + FlavorizerTime[1]);
            statString.Append("\r\nFlavorizer 2 Time: " + FlavorizerTime[2]);
            statString.Append("\r\nFlavorizer 3 Time: " + FlavorizerTime[3]);
            statString.Append("\r\nFlavorizer 4 Time: " + FlavorizerTime[4]);
            statString.Append("\r\nSong Details Clicks: " + SongDetailsClicks);
            statString.Append("\r\nPlay Clip Clicks: " + PlayClipClicks);
            statString.Append("\r\nBuy Song Clicks: " + BuySongClicks);
            statString.Append("\r\nBuy CD Clicks: " + BuyCDClicks);
            statString.Append("\r\nTicket Clicks: " + TicketClicks);
            statString.Append("\r\nOSVersion: " + OSVersion);
            statString.Append("\r\nSFDJVersion: " + SFDJVersion);
            statString.Append("\r\nPlayerType: " + PlayerType + "\r\n******************************************\r\n");

            return statString.ToString();
        }
	}
}

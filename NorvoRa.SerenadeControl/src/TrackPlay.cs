/*
 * Records one play of a TrackEntry with the time it started and, once set, the time it stopped,
 * all as plain settable properties.
 */
using System;

using NorvoRa.SerenadeLibrary;

namespace NorvoRa.SerenadeControl
{
	/// <summary>
	/// Summary description for TrackPlay.
	/// </summary>
	public class TrackPlay
	{
		#region Member Variables

		private TrackEntry trackEntry = null;
		private DateTime trackPlayStarted = DateTime.MinValue;
		/// <summary>
		/// Stays DateTime.MinValue until PlayStopped is assigned, which marks a play not yet
		/// finished.
		/// </summary>
		private DateTime trackPlayStopped = DateTime.MinValue;
	
		#endregion Member Variables

		#region Constructors

		public TrackPlay(TrackEntry track, DateTime playStarted)
		{
			trackEntry = track;
			trackPlayStarted = playStarted;
		}

		#endregion Constructors

		public TrackEntry Track
		{
			get { return trackEntry; }
			set { trackEntry = value; }
		}

		public DateTime PlayStarted
		{
			get { return trackPlayStarted; }
			set { trackPlayStarted = value; }
		}

		public DateTime PlayStopped
		{
			get { return trackPlayStopped; }
			set { trackPlayStopped = value; }
		}
	}
}

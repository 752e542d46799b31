using System;
using NorvoRa.SerenadeLibrary;


namespace NorvoRa.SerenadeControl
{
	//Delegate for recommendation event
	public delegate void playerRecPlaylistEventHandler(TrackCollection myTracks, 
		TrackCollection worldTracks, 
		PlaystreamObjects AdvertTracks,
		TrackCollection freeSongTracks,
		TrackCollection refTracks);
}

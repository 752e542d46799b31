/*
 * Declares the members every playstream item must expose. These cover identifiers with their type
 * enums, display and ordering state, track metadata, advert slot data, product and event fields,
 * and ID3 sort strings. It also declares copy, image-loading and clip-playability methods. Each
 * implementing class must supply every member, so anything added here must be added to each
 * implementer.
 */
using System;
using System.Drawing;

namespace NorvoRa.SerenadeLibrary
{
	/// <summary>
	/// Summary description for IPlaystreamObject.
	/// </summary>
	public interface IPlaystreamObject
	{
		int TrackID {get;set;}
		int SirenID {get;set;}

		TrackCollection.TrackIDType IDType {get;set;}
		TrackCollection.TrackType TrackType {get;set;}
		int SortPosition {get;set;}
		int PlaylistCollectionID {get;set;}
		int RefTracksCollectionID {get;set;}
		int RefTracksCount {get;set;}
		int DisplayCount {get;set;}

		int FlavorizerValue {get;set;}
		/// <summary>
		/// These flags are get-only here, so callers cannot set them through the interface.
		/// </summary>
		bool IsPlaceHolder {get;}
		bool IsPublished {get;}
		bool IsPlayable {get;}
		bool IsPlaylistClip {get;}
		bool IsPlaystreamClip {get;}
		bool IsClip {get;}

		int PlayOrderIndex {get;set;}
		int CenterObject {get;set;}
		bool HasText {get;}
		bool HasImage {get;}
		string Artist {get;set;}
		int ArtistID {get;set;}
		string Album {get;set;}
		string Name {get;set;}
		short Year {get;set;}
		bool FlavorizerForced {get;set;}
		int PlaylistID {get;set;}
		string PlaylistName {get;set;}
		int TotalTime {get;set;}
		AttributeSet[] AttributeSets {get;set;}
		string SharedLibraryName {get;set;}
		bool Synched {get;set;}
		string PersistentID {get;set;}
		// Smart Adverts:
		// AdType for type of usage
		int[] AdTypeCollID {get;set;}
		int[] AdTypeCollCount {get;set;}
		/// <summary>
		/// The element type comes from TrackCollection.AdvertType, the same enum that AdvertType
		/// below uses.
		/// </summary>
		TrackCollection.AdvertType[] AdTypeAllowed {get;set;}
		TrackCollection.AdvertType AdvertType {get;set;}
		// additional attributes for Product
		string Description {get;set;}
		string PurchaseURL {get;set;}

		// additional attributes for EVENT
		string ItemName {get;set;}
		System.DateTime EventDate {get;set;}
		string Venue {get;set;}
		bool UsedInDisplay {get;set;}
		/// <summary>
		/// AttributesType is get-only, unlike most attributes here.
		/// </summary>
		TrackCollection.AttributesType AttributesType {get;}
		float Relevancy {get;set;}
		bool IsFreeSong {get;set;}
		int DownloadPercent {get;set;}
		string FreeSongURL {get;set;}
		string LabelName {get;set;}

		// additional attributes for ID3 sorting ifnformation
		string ArtistID3 {get;set;}
		string AlbumID3 {get;set;}
		string NameID3 {get;set;}

		/// <summary>
		/// Copy is declared as returning the interface, so callers cast back; DocLibrary casts the
		/// result of Copy to TrackEntry.
		/// </summary>
		IPlaystreamObject Copy();
		/// <summary>
		/// Overloaded pairs differ only by the trailing returnImage flag.
		/// </summary>
		Image PlaystreamImage(System.Drawing.Size newSize, bool fetch, bool returnImage);
		Image PlaystreamImage(System.Drawing.Size newSize, bool fetch);
		Image LoadImage(System.Drawing.Size newSize, bool fetch, bool returnImage);
		Image LoadImage(System.Drawing.Size newSize, bool fetch);
		bool IsClipPlayable(bool playstreamClips, bool playlistClips, bool overrideClipPlay);
		bool IsClipPlayable();
	}
}

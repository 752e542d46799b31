using System;
using System.Collections;
using System.Threading;
using System.Collections.Generic;
using Measurement;
using Utilities;
namespace Geometry {
	/// <summary>
	/// The tracks object.
	/// </summary>
	public class FeatureIndex {
		/// <summary>
		/// tracks sorted by id
		/// </summary>
		private Track[] features;
		/// <summary>
		/// tracks tagged ids sorted by id
		/// </summary>
		private TaggedTrack[] taggedTracks;
		/// <summary>
		/// Attributes used to compute distances
		/// It's used when computing similarity matrix of tracks
		/// </summary>
		private SpectrumTable[] usedAttributes;
		
		/// <summary>
		/// Used locking in WHOLE Tracks
		/// </summary>
		private ReaderWriterLock tracksLock;

		/// <summary>
		/// Initalize variables
		/// </summary>
		/// <param name="usedAttributes">Attributes used to compute distances</param>
		public FeatureIndex (SpectrumTable[] usedAttributes) {
			// Empty arrays let lookups and counts work before the first Update.
			features = new Track[0];
			taggedTracks = new TaggedTrack[0];
			this.usedAttributes = usedAttributes;
			tracksLock = new ReaderWriterLock ();
		}

		#region Methods to set

		/// <summary>
		/// Set the elements, and order it by id if needed.
		/// The id arrays needs to be ordered, cannot have duplicates.
		/// If track doesn't exits, it will be added.
		/// </summary>
		// <param name="ids">id of tracks</param>
		public void Update (int[] ids, int[][] mapIdsToTaggedIds, byte[][] attributes) {
			ArrayList taggedList;
			TaggedTrack[] newTaggedTracks;
			ArrayList featureList;
			Track[] newFeatures;
			try {
				// This locks Reader
				tracksLock.AcquireReaderLock (-1);
				
				// Set the tagged ids
				// ids are sorted
				taggedList = new ArrayList ();
				// Add the existing tagged ids
				for (int t = 0; t < taggedTracks.Length; t++) {
					TaggedTrack tagged = taggedTracks [t];
					// Stored children are indexes into the current feature array. Turning them
					// back into ids keeps them valid after that array is rebuilt and resorted.
					int[] childIds = (int[])tagged.Children.Clone ();
					for (int c = 0; c < childIds.Length; c++) {
						childIds [c] = features [childIds [c]].Id;
					}
					taggedList.Add (new TaggedTrack (tagged.Id, childIds));
				}
				int found;
				// Add or set new ids
				for (int n = 0; n < ids.Length; n++) {
					int id = ids [n];
					int[] taggedIds = mapIdsToTaggedIds [n];
					if (taggedIds != null) {
						found = Array.BinarySearch (taggedTracks, new TaggedTrack (id, null));
						TaggedTrack entry = new TaggedTrack (id, taggedIds);
						if (found > -1) {
							// Entries of taggedList follow the order of taggedTracks, so the index found
							// in taggedTracks is also the position in taggedList. New entries are
							// appended and sorted below.
							taggedList [found] = entry;
						} else {
							taggedList.Add (entry);
						}
					}
				}
				newTaggedTracks = (TaggedTrack[])taggedList.ToArray (typeof(TaggedTrack));
				Array.Sort (newTaggedTracks);
				
				// Set the attributes
				featureList = new ArrayList ();
				// Add the existing attributes
				for (int b = 0; b < features.Length; b++) {
					featureList.Add (features [b].Copy ());
				}
				// Add or set new ids
				for (int n = 0; n < ids.Length; n++) {
					int id = ids [n];
					byte[] trackAttributes = attributes [n];
					if (trackAttributes != null) {
						found = Array.BinarySearch (features, new Track (id));
						Track feature = new Track (id, trackAttributes);
						Normalize (feature);
						if (found > -1) {
							// featureList mirrors features in the same way, so found addresses the
							// existing copy.
							featureList [found] = feature;
						} else {
							featureList.Add (feature);
						}
					}
				}
				newFeatures = (Track[])featureList.ToArray (typeof(Track));
				Array.Sort (newFeatures);
				
				// Now we have consistency...
				// lets link the children
				for (int t = 0; t < newTaggedTracks.Length; t++) {
					TaggedTrack tagged = newTaggedTracks [t];
					List<int> childIndexes = new List<int> ();
					for (int c = 0; c < tagged.Children.Length; c++) {
						int childId = tagged.Children [c];
						found = Array.BinarySearch (newFeatures, new Track (childId));
						if (found < 0) {
							continue;
						}
						// We just want its index, not the old id
						childIndexes.Add (found);
						if (newFeatures [found].SimilarTrackIds == null) {
							newFeatures [found].SimilarTrackIds = new int[]{tagged.Id};
						} else {
							int[] similar = new int[newFeatures [found].SimilarTrackIds.Length + 1];
							newFeatures [found].SimilarTrackIds.CopyTo (similar, 0);
							similar [similar.Length - 1] = tagged.Id;
							newFeatures [found].SimilarTrackIds = similar;
						}
					}
					tagged.Children = childIndexes.ToArray ();
				}
			} finally {
				tracksLock.ReleaseReaderLock ();
			}
			
			// Assign the arrays		
			try {
				// Both arrays were built new while under the reader lock, so readers see either
				// the old pair or the new pair, swapped together.
				tracksLock.AcquireWriterLock (-1);
				taggedTracks = newTaggedTracks;
				features = newFeatures;
			} finally {
				tracksLock.ReleaseWriterLock ();
			}
		}

		#endregion Methods to set

		#region Methods to get


		/// <summary>
		/// Get the ids array of childs (if any)
		/// </summary>
		/// <param name="trackId">Track id</param>
		/// <returns></returns>
		public int[] GetTrackChildren (int trackId) {
			int found = Array.BinarySearch (taggedTracks, new TaggedTrack (trackId, null));
			if (found < 0) {
				return new int[0];
			} else {
				// These are indexes into the feature array, not track ids, and the stored array
				// itself is returned.
				return taggedTracks [found].Children;
			}
		}

		/// <summary>
		/// Gets the lock handling
		/// </summary>
		/// <returns></returns>
		public ReaderWriterLock GetLock () {
			return tracksLock;
		}
		/// <summary>
		/// Count of tracks
		/// </summary>
		/// <returns></returns>
		public int GetFeatureCount () {
			// No need of locks
			return features.Length;
		}

		/// <summary>
		/// Get the track id by index
		/// </summary>
		/// <returns></returns>
		public int GetFeatureId (int index) {
			// No need of locks
			return features [index].Id;
		}

		public float[] ToFloatArray (Track t) {
			// No need of locks
			float[] profile = new float[t.Features.Length];
			for (int i = 0; i < profile.Length; i++) {
				profile [i] = t.Features [i];
			}
			return profile;
		}


		public void Normalize (Track t) {
			// get the track
			if (t.Profile == null) {
				t.Profile = ToFloatArray (t);
				TableOps.InvertNormalization (t.Profile, usedAttributes, 0, 12);
				TableOps.Sphere (t.Profile);
			}
		}

		public Track GetFeature (int index) {
			if (index < 0 || index >= features.Length) {
				return null;
			}
			return features [index];
		}

		/// <summary>
		/// Get the track by id
		/// </summary>
		/// <returns></returns>
		public Track FindFeature (int trackId) {
			int found = Array.BinarySearch (features, new Track (trackId));
			if (found < 0) {
				return null;
			}
			return features [found];
		}

		/// <summary>
		/// Ordered by Id only, so a probe with null children is enough for BinarySearch.
		/// </summary>
		private class TaggedTrack : IComparable {
			public int Id;
			public int[] Children;

			public TaggedTrack (int id, int[] children) {
				Id = id;
				Children = children;
			}

			public int CompareTo (object obj) {
				if (obj == null) {
					return 1;
				} else {
					return Id.CompareTo (((TaggedTrack)obj).Id);
				}
			}
		}

		#endregion Methods to get
	}
}

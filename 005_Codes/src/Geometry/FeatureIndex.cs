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
		private global::Geometry.Track[] bf;
		/// <summary>
		/// tracks tagged ids sorted by id
		/// </summary>
		private Track[] bg;
		/// <summary>
		/// Attributes used to compute distances
		/// It's used when computing similarity matrix of tracks
		/// </summary>
		private SpectrumTable[] bh;
		
		/// <summary>
		/// Used locking in WHOLE Tracks
		/// </summary>
		private ReaderWriterLock bi;

		/// <summary>
		/// Initalize variables
		/// </summary>
		/// <param name="usedAttributes">Attributes used to compute distances</param>
		public FeatureIndex (SpectrumTable[] usedAttributes) {
			// Empty arrays let lookups and counts work before the first Update.
			bf = new global::Geometry.Track[0];
			bg = new Track[0];
			bh = usedAttributes;
			bi = new ReaderWriterLock ();
		}

		#region Methods to set

		/// <summary>
		/// Set the elements, and order it by id if needed.
		/// The id arrays needs to be ordered, cannot have duplicates.
		/// If track doesn't exits, it will be added.
		/// </summary>
		// <param name="ids">id of tracks</param>
		public void Update (int[] ids, int[][] mapIdsToTaggedIds, byte[][] attributes) {
			ArrayList c;
			Track[] d;
			ArrayList e;
			global::Geometry.Track[] f;
			try {
				// This locks Reader
				bi.AcquireReaderLock (-1);
				
				// Set the tagged ids
				// ids are sorted
				c = new ArrayList ();
				// Add the existing tagged ids
				for (int g = 0; g < bg.Length; g++) {
					Track h = bg [g];
					// Stored children are indexes into the current feature array. Turning them
					// back into ids keeps them valid after that array is rebuilt and resorted.
					int[] i = (int[])h.Children.Clone ();
					for (int j = 0; j < i.Length; j++) {
						i [j] = bf [i [j]].Id;
					}
					c.Add (new Track (h.Id, i));
				}
				int k;
				// Add or set new ids
				for (int n = 0; n < ids.Length; n++) {
					int t = ids [n];
					int[] v = mapIdsToTaggedIds [n];
					if (v != null) {
						k = Array.BinarySearch (bg, new Track (t, null));
						Track @as = new Track (t, v);
						if (k > -1) {
							// Entries of c follow the order of bg, so the index found in bg is
							// also the position in c. New entries are appended and sorted below.
							c [k] = @as;
						} else {
							c.Add (@as);
						}
					}
				}
				d = (Track[])c.ToArray (typeof(Track));
				Array.Sort (d);
				
				// Set the attributes
				e = new ArrayList ();
				// Add the existing attributes
				for (int br = 0; br < bf.Length; br++) {
					e.Add (bf [br].Copy ());
				}
				// Add or set new ids
				for (int bw = 0; bw < ids.Length; bw++) {
					int by = ids [bw];
					byte[] ca = attributes [bw];
					if (ca != null) {
						k = Array.BinarySearch (bf, new global::Geometry.Track (by));
						global::Geometry.Track cc = new global::Geometry.Track (by, ca);
						Normalize (cc);
						if (k > -1) {
							// e mirrors bf in the same way, so k addresses the existing copy.
							e [k] = cc;
						} else {
							e.Add (cc);
						}
					}
				}
				f = (global::Geometry.Track[])e.ToArray (typeof(global::Geometry.Track));
				Array.Sort (f);
				
				// Now we have consistency...
				// lets link the children
				for (int cd = 0; cd < d.Length; cd++) {
					Track ce = d [cd];
					List<int> cj = new List<int> ();
					for (int cf = 0; cf < ce.Children.Length; cf++) {
						int cg = ce.Children [cf];
						k = Array.BinarySearch (f, new global::Geometry.Track (cg));
						if (k < 0) {
							continue;
						}
						// We just want its index, not the old id
						cj.Add (k);
						if (f [k].SimilarTrackIds == null) {
							f [k].SimilarTrackIds = new int[]{ce.Id};
						} else {
							int[] ci = new int[f [k].SimilarTrackIds.Length + 1];
							f [k].SimilarTrackIds.CopyTo (ci, 0);
							ci [ci.Length - 1] = ce.Id;
							f [k].SimilarTrackIds = ci;
						}
					}
					ce.Children = cj.ToArray ();
				}
			} finally {
				bi.ReleaseReaderLock ();
			}
			
			// Assign the arrays		
			try {
				// Both arrays were built new while under the reader lock, so readers see either
				// the old pair or the new pair, swapped together.
				bi.AcquireWriterLock (-1);
				bg = d;
				bf = f;
			} finally {
				bi.ReleaseWriterLock ();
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
			int c = Array.BinarySearch (bg, new Track (trackId, null));
			if (c < 0) {
				return new int[0];
			} else {
				// These are indexes into the feature array, not track ids, and the stored array
				// itself is returned.
				return bg [c].Children;
			}
		}

		/// <summary>
		/// Gets the lock handling
		/// </summary>
		/// <returns></returns>
		public ReaderWriterLock GetLock () {
			return bi;
		}
		/// <summary>
		/// Count of tracks
		/// </summary>
		/// <returns></returns>
		public int GetFeatureCount () {
			// No need of locks
			return bf.Length;
		}

		/// <summary>
		/// Get the track id by index
		/// </summary>
		/// <returns></returns>
		public int GetFeatureId (int index) {
			// No need of locks
			return bf [index].Id;
		}

		public float[] ToFloatArray (global::Geometry.Track t) {
			// No need of locks
			float[] c = new float[t.Features.Length];
			for (int d = 0; d < c.Length; d++) {
				c [d] = t.Features [d];
			}
			return c;
		}


		public void Normalize (global::Geometry.Track t) {
			// get the track
			if (t.Profile == null) {
				t.Profile = ToFloatArray (t);
				TableOps.InvertNormalization (t.Profile, bh, 0, 12);
				TableOps.Sphere (t.Profile);
			}
		}

		public global::Geometry.Track GetFeature (int index) {
			if (index < 0 || index >= bf.Length) {
				return null;
			}
			return bf [index];
		}

		/// <summary>
		/// Get the track by id
		/// </summary>
		/// <returns></returns>
		public global::Geometry.Track FindFeature (int trackId) {
			int c = Array.BinarySearch (bf, new global::Geometry.Track (trackId));
			if (c < 0) {
				return null;
			}
			return bf [c];
		}

		/// <summary>
		/// Ordered by Id only, so a probe with null children is enough for BinarySearch.
		/// </summary>
		private class Track : IComparable {
			public int Id;
			public int[] Children;

			public Track (int id, int[] children) {
				Id = id;
				Children = children;
			}

			public int CompareTo (object obj) {
				if (obj == null) {
					return 1;
				} else {
					return Id.CompareTo (((Track)obj).Id);
				}
			}
		}

		#endregion Methods to get
	}
}

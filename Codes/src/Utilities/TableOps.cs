/*
 * Walks arrays of SpectrumTable as one flat sequence, taking tables in order and then points in
 * order, and skipping null tables and null entries. CountPoints, GetPoint and ExtractValues share
 * that numbering, ExtractValues and InvertNormalization work on the positions bgn through end, and
 * SelectFeatures and DefaultFeatureSet use the same nine indices.
 */
using System;
using Codes;
using Measurement;
using FeatureSet = Codes.BitVector;

namespace Utilities {

	public class TableOps {
		public static int CountPoints (SpectrumTable[] tables) {
			int count = 0;
			for (int table = 0; table < tables.Length; table++) {
				if (tables [table] == null)
					continue;
				for (int point = 0; point < tables [table].Points.Length; point++) {
					if (tables [table].Points [point] != null)
						count++;
				}
			}
			return count;
		}

		/// <summary>
		/// Linear scan that returns null for a negative index or for one at or past CountPoints.
		/// </summary>
		public static CalibrationEntry GetPoint (SpectrumTable[] tables, int index) {
			int count = 0;
			for (int table = 0; table < tables.Length; table++) {
				if (tables [table] == null)
					continue;
				for (int point = 0; point < tables [table].Points.Length; point++) {
					CalibrationEntry entry = tables [table].Points [point];
					if (entry == null)
						continue;
					if (index == count++)
						return entry;
				}
			}
			return null;
		}

		/// <summary>
		/// Rewrites v in place as (v − Mean) / StandardDeviation for positions bgn through end.
		/// Only entries with a nonzero standard deviation get a position, so numbering can differ
		/// from GetPoint. v needs at least end − bgn + 1 slots, and the result is true only if
		/// exactly v.Length were written.
		/// </summary>
		public static bool InvertNormalization (float[] v, SpectrumTable[] usedAttributes, int bgn, int end) {
			int position = 0, written = 0;
			for (int table = 0; position <= end && table < usedAttributes.Length; table++) {
				if (usedAttributes [table] == null)
					continue;
				CalibrationEntry[] points = usedAttributes [table].Points;
				for (int point = 0; position <= end && point < points.Length; point++) {
					CalibrationEntry entry = points [point];
					if (entry != null && Math.Abs (entry.StandardDeviation) > double.Epsilon) {
						if (bgn <= position) {
							v [written] = (float)(((double)v [written] - entry.Mean) / entry.StandardDeviation);
							written++;
						}
						position++;
					}
				}
			}
			return written == v.Length;
		}

		/// <summary>
		/// Returns Weight for positions bgn through end, or null when fewer entries exist; with
		/// Build's tables, bgn 0 and end 171 give 172 values, while end 172 gives null.
		/// </summary>
		public static float[] ExtractValues (SpectrumTable[] usedAttributes, int bgn, int end) {
			float[] values = new float [end - bgn + 1];
			int position = 0, written = 0;
			for (int table = 0; position <= end && table < usedAttributes.Length; table++) {
				if (usedAttributes [table] == null || usedAttributes [table].Points == null)
					continue;
				CalibrationEntry[] points = usedAttributes [table].Points;
				for (int point = 0; position <= end && point < points.Length; point++) {
					if (points [point] == null)
						continue;
					if (bgn <= position)
						values [written++] = points [point].Weight;
					position++;
				}
			}
			return written == values.Length ? values : null;
		}

		/// <summary>
		/// Needs dst shaped like src: a table in each slot, and an entry wherever src has one.
		/// </summary>
		public static void CopyValues (SpectrumTable[] src, SpectrumTable[] dst) {
			for (int table = 0; table < src.Length; table++) {
				if (src [table] == null)
					continue;
				for (int point = 0; point < src [table].Points.Length; point++) {
					if (src [table].Points [point] != null)
						dst [table].Points [point].Weight = src [table].Points [point].Weight;
				}
			}
		}

		/// <summary>
		/// Each call pairs a target index with A on a source index eleven higher, for example 0
		/// with 11 and 70 with 81.
		/// </summary>
		public static FeatureSet SelectFeatures (FeatureSet bCountAll) {
			FeatureSet selected = new FeatureSet (74);
			selected.A (0, bCountAll.A (11));
			selected.A (1, bCountAll.A (12));
			selected.A (14, bCountAll.A (25));
			selected.A (15, bCountAll.A (26));
			selected.A (16, bCountAll.A (27));
			selected.A (17, bCountAll.A (28));
			selected.A (29, bCountAll.A (40));
			selected.A (70, bCountAll.A (81));
			selected.A (71, bCountAll.A (82));
			return selected;
		}

		/// <summary>
		/// Scales v onto the unit sphere (divides by its Euclidean norm); a zero vector stays.
		/// </summary>
		public static void Sphere (float[] v) {
			double norm = 0;
			for (int i = 0; i < v.Length; i++)
				norm += (double)v [i] * v [i];
			norm = Math.Sqrt (norm);
			if (norm > double.Epsilon) {
				for (int i = 0; i < v.Length; i++)
					v [i] = (float)(v [i] / norm);
			}
		}

		/// <summary>
		/// Passes the same nine indices that SelectFeatures writes.
		/// </summary>
		public static FeatureSet DefaultFeatureSet () {
			return new FeatureSet (74, new int[] { 0, 1, 14, 15, 16, 17, 29, 70, 71 });
		}
	}
}

using Geometry;

namespace Measurement {

	/// <summary>
	/// One calibration entry: a (mean, standard deviation) pair for a point kind, with a weight.
	/// Utilities.Gaussian is the same record under readable names.
	/// </summary>
	public class CalibrationEntry {
		public PointKind Kind;
		/// <summary>Standard deviation.</summary>
		public double a;
		/// <summary>Mean.</summary>
		public double bm;
		/// <summary>Weight; WeightedCorrelation skips weights of zero.</summary>
		public float bl = 1;

		public CalibrationEntry (PointKind kind, double mean, double stdDev) {
			Kind = kind;
			bm = mean;
			a = stdDev;
		}
	}
}

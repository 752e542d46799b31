using Geometry;

namespace Measurement {

	/// <summary>
	/// One calibration entry: a (mean, standard deviation) pair for a point kind, with a weight.
	/// Utilities.Gaussian is the same record.
	/// </summary>
	public class CalibrationEntry {
		public PointKind Kind;
		/// <summary>Standard deviation.</summary>
		public double StandardDeviation;
		/// <summary>Mean.</summary>
		public double Mean;
		/// <summary>Weight; WeightedCorrelation skips weights of zero.</summary>
		public float Weight = 1;

		public CalibrationEntry (PointKind kind, double mean, double stdDev) {
			Kind = kind;
			Mean = mean;
			StandardDeviation = stdDev;
		}
	}
}

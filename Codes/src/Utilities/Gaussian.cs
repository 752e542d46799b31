/*
 * Holds a mean, standard deviation, scale and enabled flag for one PointKind; both constructors
 * set scale to 1.
 */
using Geometry;

namespace Utilities
{
	public class Gaussian
	{
		public PointKind Id;
		public float Scale = 1;
		public double Mean = 0;
		public double StandardDeviation = 0;
		public bool IsEnabled = true;
		
		/// <summary>
		/// Leaves mean and standard deviation at zero.
		/// </summary>
		public Gaussian (PointKind typeId)
		{
		    this.Id = typeId;
		    Scale = 1;
		    Mean = 0.0;
		    this.StandardDeviation = 0;
		}
		
		public Gaussian (PointKind typeId, double mean, double stdv)
		{
		    this.Id = typeId;
		    Scale = 1;
		    Mean = mean;
		    this.StandardDeviation = stdv;
		}
	}
}

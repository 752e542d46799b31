/*
 * Orders boxed TimeSpans by whole milliseconds, so spans less than a millisecond apart compare
 * equal.
 */
namespace NorvoRa.SerenadeControl
{
	class TimeSpanComparer: System.Collections.IComparer
	{
		public int Compare(object obj1, object obj2)
		{
			int i1 = (int)((System.TimeSpan)obj1).TotalMilliseconds;
			int i2 = (int)((System.TimeSpan)obj2).TotalMilliseconds;

			return i1.CompareTo(i2);
		}
	}
}

// Stand-in for the client of Amazon's product service (AmazonECS) that the track details ask for
// a CD's best review. It knows no product, so it finds no review.
using System;

public class AmazonECS : IDisposable
{
    private readonly string key;

    public AmazonECS(string key)
    {
        this.key = key;
    }

    /// <summary>
    /// The best review of the product: rankPair 1 for an editorial review, 2 for a customer's,
    /// 0 when there is none.
    /// </summary>
    public string GetBestReview(string asin, out int rankPair)
    {
        rankPair = 0;
        return string.Empty;
    }

    public void Dispose()
    {
    }
}

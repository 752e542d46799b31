// Stand-in for the Amazon S3 sample library (namespace com.amazon.s3), which is not on NuGet.
// It holds only what NorvoRa.SerenadeLibrary's TrackEntry calls: the S3 host name and a client built for a host.
namespace com.amazon.s3
{
    public class Utils
    {
        public static string Host = "s3.amazonaws.com";
    }

    public class sharpSh3ll
    {
        private readonly string host;

        public sharpSh3ll(string host)
        {
            this.host = host;
        }
    }
}

// Stand-in for the phone SDK's System.Net.HttpUtility, handing on to WebUtility.
namespace System.Net
{
    public static class HttpUtility
    {
        public static string UrlEncode(string url)
        {
            return WebUtility.UrlEncode(url);
        }
    }
}

/*
 * Sends a body as a form-encoded UTF-8 POST and returns the raw response, blocking the calling
 * thread.
 */
namespace Engine.Utility
{
    using System.IO;
    using System.Net;
    using System.Text;

    public static class HttpUtil
    {
        public static HttpWebResponse CreatePostHttpResponse(string body, string url)
        {
            if (string.IsNullOrEmpty(url))
            {
                // A null or empty url gives null instead of a request.
                return null;
            }
            var request = (HttpWebRequest)WebRequest.Create(url);
            request.Method = "POST";
            request.ContentType = "application/x-www-form-urlencoded";
            // Five seconds, in milliseconds, for GetRequestStream and GetResponse; running out
            // throws WebException.
            request.Timeout = 5000;
            byte[] data = Encoding.UTF8.GetBytes(body);
            request.ContentLength = data.Length;
            using (Stream stream = request.GetRequestStream())
            {
                stream.Write(data, 0, data.Length);
            }
            return (HttpWebResponse)request.GetResponse();
        }
    }
}

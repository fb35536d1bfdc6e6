using System.IO;
using System.Net;
using System.Text;
using ValvoZa.DW.Utils;

namespace ValvoZa.DW.Helper
{
    /// <summary>
    /// One HTTP request to a REST end point. MakeRequest throws on a transport error or a status
    /// that is not a success; the callers catch it.
    /// </summary>
    public class RestClient
    {
        public string EndPoint { get; set; }
        public HttpVerb Method { get; set; }
        public string ContentType { get; set; }
        public string PostData { get; set; }

        public RestClient(string endPoint)
        {
            EndPoint = endPoint;
            Method = HttpVerb.GET;
            ContentType = "application/json";
            PostData = "";
        }

        /// <summary>
        /// Returns the response body.
        /// </summary>
        public string MakeRequest()
        {
            var request = (HttpWebRequest)WebRequest.Create(EndPoint);
            request.Method = Method.ToString();
            request.ContentType = ContentType;

            if (Method != HttpVerb.GET)
            {
                byte[] body = Encoding.UTF8.GetBytes(PostData ?? "");
                request.ContentLength = body.Length;
                using (Stream stream = request.GetRequestStream())
                {
                    stream.Write(body, 0, body.Length);
                }
            }

            // GetResponse throws a WebException for every status from 400 up.
            using (var response = (HttpWebResponse)request.GetResponse())
            using (var reader = new StreamReader(response.GetResponseStream()))
            {
                return reader.ReadToEnd();
            }
        }
    }
}

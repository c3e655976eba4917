using System;
using System.IO;
using System.Net;
using System.Text;
using System.Xml;

namespace Common
{
    /// <summary>
    /// Form POSTs to the dispatch web server, which answers in XML.
    /// </summary>
    public class HttpHelper
    {
        /// <summary>
        /// Posts the name/value pairs as a form and returns the root of the XML answer. A failed
        /// connection or an answer that is not XML throws.
        /// </summary>
        public XmlElement Post(string url, params object[] fields)
        {
            StringBuilder form = new StringBuilder();
            for (int i = 0; i < fields.Length; i += 2)
            {
                form.Append(i == 0 ? "" : "&").Append(fields[i]).Append('=')
                    .Append(Uri.EscapeDataString(Convert.ToString(fields[i + 1], System.Globalization.CultureInfo.InvariantCulture)));
            }
            byte[] body = Encoding.UTF8.GetBytes(form.ToString());

            HttpWebRequest request = (HttpWebRequest)WebRequest.Create(url);
            request.Method = "POST";
            request.ContentType = "application/x-www-form-urlencoded";
            request.ContentLength = body.Length;
            using (Stream stream = request.GetRequestStream())
            {
                stream.Write(body, 0, body.Length);
            }
            XmlDocument answer = new XmlDocument();
            using (WebResponse response = request.GetResponse())
            using (Stream stream = response.GetResponseStream())
            {
                answer.Load(stream);
            }
            return answer.DocumentElement;
        }
    }
}

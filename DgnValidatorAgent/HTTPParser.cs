/*
 * Performs one HTTP GET against the stored URL, either as UTF-8 text kept in Html or as raw bytes
 * returned to the caller. Each method sends its own request.
 */
using System.Text;
using System.IO;
using System.Net;

namespace DgnValidatorAgent
{
    class HTTPParser
    {
        private string Html;
        private string url;
        public string GetHtml { get { return Html; } }
        public string Url { get { return url; } set { url = value; } }
        public HTTPParser(string url)
        {
            this.url = url;
        }

        /// <summary>
        /// Lappuses satura ielādes funkcija.
        /// Ielādētais saturs tiek ievadīts Html mainīgajā <see cref="GetHtml"/>.
        /// </summary>
        public void Parse()
        {
            // An exception from the request propagates and leaves Html unchanged, because Html is
            // assigned only after the full body is read.
            string data = string.Empty;
            HttpWebRequest req = (HttpWebRequest)WebRequest.Create(Url);

            using (HttpWebResponse resp = (HttpWebResponse)req.GetResponse())
            {
                Stream stream = resp.GetResponseStream();
                // The body is decoded as UTF-8 whatever charset the response declares.
                StreamReader reader = new StreamReader(stream, Encoding.UTF8);

                data = reader.ReadToEnd();

                reader.Close();
                resp.Close();
                stream.Close();
            }

            Html = data;
        }

        public byte[] getBinary()
        {
            byte[] _r;

            // This request is independent of Parse. GARVETEC.GetFile calls both, so that URL is
            // fetched twice.
            HttpWebRequest req = (HttpWebRequest)WebRequest.Create(Url);
            using (HttpWebResponse resp = (HttpWebResponse)req.GetResponse())
            {
                BinaryReader by = new BinaryReader(resp.GetResponseStream());

                // ContentLength is -1 when the header is absent, so the stream is copied to its
                // end. Otherwise that many bytes are requested, and ReadBytes returns fewer if the
                // stream ends early.
                if (resp.ContentLength < 0) // atbilde bez Content-Length (chunked): lasa līdz beigām
                {
                    MemoryStream ms = new MemoryStream();
                    by.BaseStream.CopyTo(ms);
                    _r = ms.ToArray();
                }
                else
                    _r = by.ReadBytes((int)resp.ContentLength);

                resp.Close();
            }

            return _r;
        }
    }
}

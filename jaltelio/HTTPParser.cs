/*
 * Downloads the resource at Url as UTF-8 text into GetHtml or as a byte array, optionally after
 * setting a process-wide proxy from CONFIG. The constructor stores the URL and calls SetProxy when
 * CONFIG.use_proxy is set; Parse and getBinary each send a separate GET request to the current
 * Url. Errors are passed to MSG.Exception instead of being thrown, so after a failure GetHtml
 * keeps its earlier value and getBinary returns null.
 */
using System;
using System.Net;
using System.IO;

namespace jaltelio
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
            if (CONFIG.use_proxy)
                SetProxy();
        }


        /// <summary>
        /// Sets WebRequest.DefaultWebProxy, which every later WebRequest in the process uses, not
        /// only this instance.
        /// </summary>
        public static void SetProxy()
        {
            try
            {
                if (CONFIG.use_proxy_defaults)
                {
                    // Uses the system proxy settings with the current user's network credentials.
                    IWebProxy proxy = WebRequest.GetSystemWebProxy();
                    proxy.Credentials = CredentialCache.DefaultNetworkCredentials;
                    WebRequest.DefaultWebProxy = proxy;
                }
                else
                {
                    WebProxy proxy = new WebProxy();
                    // The address is built as "address:port", so CONFIG.proxy_address must include
                    // the scheme for the Uri to parse.
                    proxy.Address = new Uri(string.Format("{0}:{1}", CONFIG.proxy_address, CONFIG.proxy_port));
                    proxy.Credentials = new NetworkCredential(CONFIG.proxy_username, CONFIG.proxy_passwd);
                    WebRequest.DefaultWebProxy = proxy;
                }
            }
            catch (Exception ex) { MSG.Exception(ex); }
        }
        /// <summary>
        /// Reads the whole response as UTF-8 whatever charset the server declares, and stores it in
        /// Html only after a complete read.
        /// </summary>
        public void Parse()
        {
            try
            {
                string data = string.Empty;
                HttpWebRequest httpWebRequest = (HttpWebRequest)WebRequest.Create(Url);
                using (HttpWebResponse httpWebResponse = (HttpWebResponse)httpWebRequest.GetResponse())
                {
                    Stream streamResponse = httpWebResponse.GetResponseStream();
                    StreamReader streamRead = new StreamReader(streamResponse, System.Text.Encoding.UTF8);
                    data = streamRead.ReadToEnd();
                    streamRead.Close();
                    httpWebResponse.Close();
                    streamResponse.Close();
                }
                Html = data;
            }
            catch (Exception ex) { MSG.Exception(ex); }
        }

        /// <summary>
        /// Returns the response body as bytes, or null if the request or read throws.
        /// </summary>
        public byte[] getBinary()
        {
            byte[] ByteArray = null;
            try
            {
                HttpWebRequest httpWebRequest = (HttpWebRequest)WebRequest.Create(Url);
                using (HttpWebResponse httpWebResponse = (HttpWebResponse)httpWebRequest.GetResponse())
                {
                    BinaryReader reader = new BinaryReader(httpWebResponse.GetResponseStream());
                    // ContentLength is -1 when the server sends no Content-Length header, so the
                    // stream is copied to its end instead of reading a fixed count.
                    if (httpWebResponse.ContentLength < 0) // atbilde bez Content-Length (chunked): lasa līdz beigām
                    {
                        MemoryStream ms = new MemoryStream();
                        reader.BaseStream.CopyTo(ms);
                        ByteArray = ms.ToArray();
                    }
                    else
                        ByteArray = reader.ReadBytes((int)httpWebResponse.ContentLength);
                    httpWebResponse.Close();
                }
            }
            catch (Exception ex) { MSG.Exception(ex); }
            return ByteArray;
        }
    }
}

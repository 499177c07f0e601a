// Aizvietotājs (stand-in) serveriem, kas šeit nav pieejami: jauninājumu serverim
// (getupdates.php, getfile.php), ko lieto GARVETEC.exe, un DGN pārbaudes serverim
// (upload.php, getstatus.php, download.php), ko lieto DgnValidatorAgent.
// Vienkāršs HTTP/1.1 serveris tikai uz 127.0.0.1; pieņem arī pieprasījumus caur
// starpniekserveri (proxy) ar pilnu adresi pieprasījuma rindā.
using System;
using System.Collections.Specialized;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Web;
using Newtonsoft.Json;

namespace StandInServer
{
    /// <summary>
    /// Servera atbilde: statuss, satura tips un saturs
    /// </summary>
    public class Response
    {
        public int Status = 200;
        public string ContentType = "text/plain; charset=utf-8";
        public byte[] Body = new byte[0];

        public static Response Text(int status, string text)
        {
            return new Response { Status = status, Body = Encoding.UTF8.GetBytes(text) };
        }

        public static Response Json(object value)
        {
            return new Response { ContentType = "application/json; charset=utf-8", Body = Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(value)) };
        }
    }

    public class StandInServer
    {
        private readonly TcpListener listener;
        private readonly UpdateServer updateServer;
        private readonly DgnServer dgnServer = new DgnServer();

        public StandInServer(int port, string updatesFolder)
        {
            listener = new TcpListener(IPAddress.Loopback, port);
            updateServer = new UpdateServer(updatesFolder);
        }

        public int Port { get { return ((IPEndPoint)listener.LocalEndpoint).Port; } }

        public void Start()
        {
            listener.Start();
            new Thread(Listen) { IsBackground = true }.Start();
        }

        public void Stop()
        {
            listener.Stop();
        }

        private void Listen()
        {
            while (true)
            {
                TcpClient client;
                try { client = listener.AcceptTcpClient(); }
                catch (Exception) { return; }
                ThreadPool.QueueUserWorkItem(x => Serve(client));
            }
        }

        private void Serve(TcpClient client)
        {
            using (client)
            using (NetworkStream stream = client.GetStream())
            {
                string[] requestLine = ReadLine(stream).Split(' ');
                int contentLength = 0;
                string header;
                while ((header = ReadLine(stream)).Length > 0)
                {
                    string[] nameValue = header.Split(new[] { ':' }, 2);
                    if (nameValue[0].Trim().Equals("Content-Length", StringComparison.OrdinalIgnoreCase))
                        contentLength = int.Parse(nameValue[1].Trim());
                    if (nameValue[0].Trim().Equals("Expect", StringComparison.OrdinalIgnoreCase))
                        Write(stream, Encoding.ASCII.GetBytes("HTTP/1.1 100 Continue\r\n\r\n"));
                }
                byte[] body = new byte[contentLength];
                for (int read = 0; read < contentLength; )
                {
                    int n = stream.Read(body, read, contentLength - read);
                    if (n == 0) break;
                    read += n;
                }

                // Caur proxy pieprasījuma rindā ir pilna adrese, tieši - tikai ceļš
                Uri uri = new Uri(new Uri("http://localhost/"), requestLine[1]);
                string page = uri.AbsolutePath.TrimStart('/');
                NameValueCollection query = HttpUtility.ParseQueryString(uri.Query);

                Response response;
                try
                {
                    response = UpdateServer.Pages.Contains(page) ? updateServer.Answer(page, query) : dgnServer.Answer(page, query, body);
                }
                catch (Exception ex)
                {
                    response = Response.Text(500, ex.Message);
                }
                Console.WriteLine("{0} {1} -> {2}", requestLine[0], requestLine[1], response.Status);

                Write(stream, Encoding.ASCII.GetBytes(string.Format("HTTP/1.1 {0} {1}\r\nContent-Type: {2}\r\nContent-Length: {3}\r\nConnection: close\r\n\r\n",
                    response.Status, ((HttpStatusCode)response.Status).ToString(), response.ContentType, response.Body.Length)));
                Write(stream, response.Body);
            }
        }

        private static string ReadLine(Stream stream)
        {
            StringBuilder sb = new StringBuilder();
            int b;
            while ((b = stream.ReadByte()) >= 0 && b != '\n')
            {
                if (b != '\r') sb.Append((char)b);
            }
            return sb.ToString();
        }

        private static void Write(Stream stream, byte[] data)
        {
            stream.Write(data, 0, data.Length);
            stream.Flush();
        }
    }
}

using System;
using System.IO;
using System.Threading;

namespace StandInServer
{
    /// <summary>
    /// StandInServer.exe [ports] [jauninājumu mape]
    /// </summary>
    static class Program
    {
        static void Main(string[] args)
        {
            int port = args.Length > 0 ? int.Parse(args[0]) : 8080;
            string updatesFolder = args.Length > 1 ? args[1] : Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "updates");

            StandInServer server = new StandInServer(port, updatesFolder);
            server.Start();
            Console.WriteLine("Aizvietotājserveris klausās http://127.0.0.1:{0}/ (jauninājumi: {1})", server.Port, updatesFolder);
            Thread.Sleep(Timeout.Infinite);
        }
    }
}

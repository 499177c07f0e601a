// Aizvietotājs jauninājumu serverim (getupdates.php, getfile.php).
// Jauninājumus nolasa no mapes: <mape>/<programma>/<versija>/, kurā ir update.txt
// (rindas added=..., cmd=..., describtion=...) un jauninājuma datnes.
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;

namespace StandInServer
{
    public class UpdateServer
    {
        public static readonly string[] Pages = new[] { "getupdates.php", "getfile.php" };
        private const string UpdateInfoFile = "update.txt";
        private readonly string updatesFolder;

        public UpdateServer(string updatesFolder)
        {
            this.updatesFolder = updatesFolder;
        }

        public Response Answer(string page, NameValueCollection query)
        {
            if (page == "getfile.php")
                return GetFile(query["hash"]);
            if (query["hash"] != null)
                return Response.Text(200, GetUpdateFileList(query["hash"]));
            return Response.Text(200, GetUpdates(query["app"], query["ver"]));
        }

        /// <summary>
        /// Programmas jauninājumi, kas ir jaunāki par norādīto versiju
        /// </summary>
        private string GetUpdates(string app, string ver)
        {
            StringBuilder sb = new StringBuilder("version|added|total_size|describtion|files_count|upd_hash|cmd\n");
            string appFolder = Path.Combine(updatesFolder, app ?? string.Empty);
            if (!Directory.Exists(appFolder)) return sb.ToString();

            Version current;
            if (!Version.TryParse(ver, out current)) current = new Version(0, 0);

            foreach (string versionFolder in Directory.GetDirectories(appFolder)
                .Where(x => ParseVersion(x) > current).OrderBy(ParseVersion))
            {
                Dictionary<string, string> info = ReadUpdateInfo(versionFolder);
                string[] files = UpdateFiles(versionFolder);
                long totalSize = files.Sum(x => new FileInfo(x).Length);
                sb.AppendFormat("{0}|{1}|{2}|{3}|{4}|{5}|{6}\n",
                    Path.GetFileName(versionFolder),
                    info["added"],
                    (totalSize / 1024.0).ToString("0.0", CultureInfo.InvariantCulture) + " KB",
                    info["describtion"],
                    files.Length,
                    UpdHash(app, versionFolder),
                    info["cmd"]);
            }
            return sb.ToString();
        }

        /// <summary>
        /// Jauninājuma datņu saraksts pēc jauninājuma upd_hash
        /// </summary>
        private string GetUpdateFileList(string hash)
        {
            StringBuilder sb = new StringBuilder("upd_hash|name|file_hash\n");
            foreach (var update in AllUpdates().Where(x => x.Value == hash))
            {
                foreach (string file in UpdateFiles(update.Key))
                    sb.AppendFormat("{0}|{1}|{2}\n", hash, Path.GetFileName(file), FileHash(file));
            }
            return sb.ToString();
        }

        /// <summary>
        /// Datnes saturs pēc tās file_hash; nezināmai datnei - tukša atbilde
        /// </summary>
        private Response GetFile(string hash)
        {
            string file = AllUpdates().SelectMany(x => UpdateFiles(x.Key)).FirstOrDefault(x => FileHash(x) == hash);
            return new Response { ContentType = "application/octet-stream", Body = file == null ? new byte[0] : File.ReadAllBytes(file) };
        }

        /// <summary>
        /// Visu jauninājumu mapes ar to upd_hash
        /// </summary>
        private IEnumerable<KeyValuePair<string, string>> AllUpdates()
        {
            if (!Directory.Exists(updatesFolder)) yield break;
            foreach (string appFolder in Directory.GetDirectories(updatesFolder))
                foreach (string versionFolder in Directory.GetDirectories(appFolder))
                    yield return new KeyValuePair<string, string>(versionFolder, UpdHash(Path.GetFileName(appFolder), versionFolder));
        }

        private static Version ParseVersion(string versionFolder)
        {
            Version v;
            return Version.TryParse(Path.GetFileName(versionFolder), out v) ? v : new Version(0, 0);
        }

        private static Dictionary<string, string> ReadUpdateInfo(string versionFolder)
        {
            Dictionary<string, string> info = new Dictionary<string, string> { { "added", "" }, { "cmd", "" }, { "describtion", "" } };
            foreach (string line in File.ReadAllLines(Path.Combine(versionFolder, UpdateInfoFile), Encoding.UTF8))
            {
                string[] keyValue = line.Split(new[] { '=' }, 2);
                if (keyValue.Length == 2) info[keyValue[0].Trim()] = keyValue[1].Trim();
            }
            return info;
        }

        private static string[] UpdateFiles(string versionFolder)
        {
            return Directory.GetFiles(versionFolder).Where(x => Path.GetFileName(x) != UpdateInfoFile).OrderBy(x => x).ToArray();
        }

        private static string UpdHash(string app, string versionFolder)
        {
            return MD5Hex(Encoding.UTF8.GetBytes(app + "|" + Path.GetFileName(versionFolder)));
        }

        private static string FileHash(string file)
        {
            return MD5Hex(File.ReadAllBytes(file));
        }

        public static string MD5Hex(byte[] data)
        {
            using (MD5 md5 = MD5.Create())
                return BitConverter.ToString(md5.ComputeHash(data)).Replace("-", "").ToLower();
        }
    }
}

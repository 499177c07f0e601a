using System;
using System.Data;
using System.IO;

namespace DgnValidatorAgent
{
    public class GARVETEC
    {
        #region "IELASTIT MAINIGOS"
        /// <summary>
        /// Klases sagatavošanas mainīgie. Tiek ielādēti klases konstruktorā
        /// </summary>
        private string app; // Programmas kods
        private string ver; // Programmas versija
        private string host_id; // Datora unikālais indetifikators
        public string SavePath;
        /// <summary>
        /// Sagatavotie update ielādēti mainīgie
        /// </summary>
        public DataTable Updates;
        public DataTable UpdateFileList;
        /// <summary>
        /// Both endpoints take their query appended after the trailing "?".
        /// </summary>
        public string url_updates_list = "http://updates.example/getupdates.php?";
        public string url_get_file = "http://updates.example/getfile.php?";
        #endregion

        public string app_full_name = "app";

        public GARVETEC(string app, string ver, string host_id)
        {
            this.app = app; this.ver = ver; this.host_id = host_id;
        }

        /// <summary>
        /// Datora nosaukuma noteikšana
        /// </summary>
        private string host_name { get { return System.Environment.MachineName; } }
        /// <summary>
        /// Lietotāja nosaukuma noteikšana
        /// </summary>
        private string user_name { get { return System.Environment.UserName; } }
        /// <summary>
        /// Funkcija, kas atgriež <see cref="DataTable"/> ar updeitojamām datnēm.
        /// Ja for <see cref="DataTable"/>.Rows.Count==0 tad update nav pieejams
        /// </summary>
        public DataTable GetUpdates()
        {
            // Ielādējam no servera updeitojamo datņu sarakstu
            HTTPParser hp = new HTTPParser(url_updates_list + "app=" + Uri.EscapeDataString(app) + "&ver=" + Uri.EscapeDataString(ver) + "&hostid=" + Uri.EscapeDataString(host_id) + "&hostname=" + Uri.EscapeDataString(host_name) + "&username=" + Uri.EscapeDataString(user_name));
            // Parse throws WebException on an HTTP error; nothing in this class catches it.
            hp.Parse();
            // Saformatējam saņemto saturu kā datu tabulu
            Updates = StrArr2DataTable(hp.GetHtml.Split('\n'), "Updates");
            // GetUpdates and GetUpdateHistory both overwrite Updates; the last call wins.
            return Updates;
        }

        /// <summary>
        /// The hash is appended as is, so it must need no URL escaping.
        /// </summary>
        public DataTable GetUpdateFileList(string hash)
        {
            // Ielādējam no servera jaunināšanas datņu sarakstu
            HTTPParser hp = new HTTPParser(url_updates_list + "hash=" + hash);
            hp.Parse();
            // Saformatējam saņemto saturu kā datu tabulu
            UpdateFileList = StrArr2DataTable(hp.GetHtml.Split('\n'), "UpdateFileList");
            return UpdateFileList;
        }

        /// <summary>
        /// Datņu lejupielādes funkcija
        /// </summary>
        public bool GetFile(string hash, string path)
        {
            HTTPParser hp = new HTTPParser(url_get_file + "hash=" + hash);
            hp.Parse();
            byte[] buf = hp.getBinary();

            // An empty body counts as failure and nothing is written, so an existing file at path
            // stays untouched.
            if (buf.Length == 0) return false; // Ja nekas nav nolasīts
            if (!BinWriter(buf, path)) return false; // Ja nekas nav uzrakstīts

            return true;
        }

        /// <summary>
        /// Saglabā BLOB datni lokāli
        /// </summary>
        public bool BinWriter(byte[] buf, string path)
        {
            // FileMode.Create truncates an existing file. The method returns true or throws.
            using (BinaryWriter writer = new BinaryWriter(new FileStream(path, FileMode.Create, FileAccess.Write)))
            {
                writer.Write(buf);
                writer.Close();
            }

            return true;
        }
        /// <summary>
        /// Tekstu masīvu konvertēšanas funkcija
        /// </summary>
        private DataTable StrArr2DataTable(string[] table, string TableName)
        {
            // The first non-empty line gives the column names, split on '|'; each later line
            // longer than 2 characters is one row. Example: "id|file\n7|a.dll" gives columns id
            // and file, and one row ("7", "a.dll"). The header must be longer than 2 characters to
            // produce columns. A row with fewer fields leaves the rest DBNull; with CRLF line
            // ends, the last field keeps the "\r".
            bool FirstRow = true;
            DataTable result = new DataTable(TableName);
            DataRow result_r = result.NewRow();
            foreach (string row in table)
            {
                if (row.Length > 0)
                {
                    if (!FirstRow) result_r = result.NewRow();

                    int i = 0;
                    if (row.Length > 2)
                    {
                        string[] _row = row.Split(new char[] { '|' });
                        foreach (string s in _row)
                        {
                            if (FirstRow) result.Columns.Add(new DataColumn(s, typeof(string)));
                            else
                            {
                                result_r[i] = s;
                                i++;
                            }
                        }
                        if (!FirstRow) result.Rows.Add(result_r);
                    }
                    FirstRow = false;
                }
            }

            // Marks all rows Unchanged, so the table starts with no pending changes.
            result.AcceptChanges();
            return result;
        }

        /// <summary>
        /// Datu ielāde, lai noteiktu vai darbinstrumentam ir versijas izmaiņas
        /// </summary>
        public DataTable GetUpdateHistory()
        {
            // Ielādējam no servera updeitojamo datņu sarakstu
            HTTPParser hp = new HTTPParser(url_updates_list + "app_history=" + Uri.EscapeDataString(app) + "&ver=" + Uri.EscapeDataString(ver) + "&hostid=" + Uri.EscapeDataString(host_id) + "&hostname=" + Uri.EscapeDataString(host_name) + "&username=" + Uri.EscapeDataString(user_name));
            hp.Parse();
            // Saformatējam saņemto saturu kā datu tabulu
            Updates = StrArr2DataTable(hp.GetHtml.Split('\n'), "Updates");
            return Updates;
        }
    }
}

/*
 * Client for an HTTP update service that requests the updates for an app, version and host, the
 * file list of one update, and the bytes of single files. The last list and file list are kept in
 * public fields. Responses are newline-separated lines with '|'-separated columns, and the first
 * line names the columns. StrArr2DataTable turns them into string-typed DataTables, and BinWriter
 * writes downloaded bytes to disk.
 */
namespace jaltelio
{
    using System;
    using System.Data;
	using System.Windows.Forms;
    using System.IO;
    using jaltelio;

    public class GARVETEC
    {
        public string url_updates_list = "http://updates.example/getupdates.php?";
        public string url_get_file = "http://updates.example/getfile.php?";

        private string app;
        private string ver;
        private string host_id;
        public string SavePath;
       
        /// <summary>
        /// Set by GetUpdates, while UpdateFileList is set by GetUpdateFileList; each call replaces
        /// the previous table.
        /// </summary>
        public DataTable Updates;
        public DataTable UpdateFileList;

        public GARVETEC(string app, string ver, string host_id)
        {
            this.app = app;
            this.ver = ver;
            this.host_id = host_id;
        }
        private string host_name
        {
            get {
                return System.Environment.MachineName;
            }
        }
        private string user_name
        {
            get
            {
                return System.Environment.UserName;
            }
        }
        public DataTable GetUpdates()
        {
            // Each value goes through Uri.EscapeDataString, so spaces or '&' in a machine or user
            // name cannot split the query.
            string url = url_updates_list + "app=" + Uri.EscapeDataString(app) + "&ver=" + Uri.EscapeDataString(ver) + "&hostid=" + Uri.EscapeDataString(host_id) + "&hostname=" + Uri.EscapeDataString(host_name) + "&username=" + Uri.EscapeDataString(user_name);
            
            HTTPParser HP = new HTTPParser(url);
            HP.Parse();
            Updates = StrArr2DataTable(HP.GetHtml.Split('\n'), "Updates");            
            
            return Updates;
        }
        public DataTable GetUpdateFileList(string hash)
        {
            string url = url_updates_list + "hash=" + hash;
            
            HTTPParser HP = new HTTPParser(url);
            HP.Parse();
            UpdateFileList = StrArr2DataTable(HP.GetHtml.Split('\n'), "UpdateFileList");
            
            return UpdateFileList;
        }
        public bool GetFile(string hash, string path)
        {
            string url = url_get_file + "hash=" + hash;

            HTTPParser HP = new HTTPParser(url);
            HP.Parse();
            byte[] BufBinaryData = HP.getBinary();
            // Null or empty content returns false and writes no file.
            if (BufBinaryData != null && BufBinaryData.Length != 0) {
                return BinWriter(BufBinaryData, path);
            }
            else
                return false;
        }
        public bool BinWriter(byte[] b, string path)
        {
            // FileMode.Create replaces any existing file at path, and disposing the writer also
            // closes the stream.
            FileStream fs = new FileStream(path, FileMode.Create, FileAccess.Write);
            using (System.IO.BinaryWriter w = new System.IO.BinaryWriter(fs))
            {
                w.Write(b);
                w.Close();
            }
            return true;
        }
        private DataTable StrArr2DataTable(string[] table, string TableName)
        {
            bool FirstRow = true;
            DataTable dt = new DataTable(TableName);
            DataRow dr = dt.NewRow();

            foreach (string row in table) {
                // Skips empty lines, which also drops the empty piece left by a trailing newline.
                if (row.Length > 0) {
                    if (!FirstRow) dr = dt.NewRow();
                    int c = 0;
                    if (row.Length > 2)
                    {
                        foreach (string col in row.Split('|')) {
                            if (FirstRow) {
                                dt.Columns.Add(new DataColumn(col, typeof(string)));
                            }
                            else {
                                // Values fill columns by position: header "version|added" and line
                                // "2.1|x" give version=2.1 and added=x.
                                dr[c] = col;
                                c++;
                            }
                        }
                        if (!FirstRow) dt.Rows.Add(dr);
                    }
                    FirstRow = false;
                }
            }
            // Marks the added rows as unchanged.
            dt.AcceptChanges();
            return dt;
        }

    }
}

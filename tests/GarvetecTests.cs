/*
 * Exercises the update client GARVETEC, the CONFIG settings and the XML store against a local
 * update server. The constructor writes that server's folder tree, updates/app/version with an
 * update.txt per version. It also writes proxy settings into the shared Config.xml so requests
 * reach the server through the proxy path, then loads them with CONFIG.GetConfig. Tests that need
 * unusual HTTP answers use Serve, which switches the proxy off in static CONFIG and WebRequest
 * state. The form test drives fmrMain end to end, and the last test covers a first start without a
 * config file.
 */
using System;
using System.Data;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;
using System.Windows.Forms;
using AutoUpdateClient;
using jaltelio;
using Xunit;

namespace Tests
{
    /// <summary>
    /// GARVETEC.exe darbi caur jaltelio.GARVETEC, CONFIG un XML pret jauninājumu aizvietotājserveri,
    /// kuru programma sasniedz caur Config.xml proxy iestatījumiem
    /// </summary>
    public class GarvetecTests : IDisposable
    {
        private readonly TempFolder temp = new TempFolder();
        private readonly StandInServer.StandInServer server;

        public GarvetecTests()
        {
            // Version 1.2.0 holds update.txt plus two payload files: 2048 zero bytes of
            // install.exe and a 14-byte UTF-8 text, in which ā takes two bytes.
            string package = Path.Combine(temp.Path, "updates", "Prog", "1.2.0");
            Directory.CreateDirectory(package);
            File.WriteAllText(Path.Combine(package, "update.txt"), "added=2026-12-01\ncmd=install.exe\ndescribtion=Pirmā rinda<br>otrā rinda\n");
            File.WriteAllBytes(Path.Combine(package, "install.exe"), new byte[2048]);
            File.WriteAllText(Path.Combine(package, "lasimani.txt"), "jaunā versija");
            Directory.CreateDirectory(Path.Combine(temp.Path, "updates", "Prog", "1.0.0"));
            // An older version holding only update.txt.
            File.WriteAllText(Path.Combine(temp.Path, "updates", "Prog", "1.0.0", "update.txt"), "cmd=vecs.exe\n");

            server = new StandInServer.StandInServer(0, Path.Combine(temp.Path, "updates"));
            server.Start();

            // Config.xml kā pēc lietotāja labojuma: pieprasījumi iet caur proxy uz aizvietotājserveri
            XML.NewXMLValue(XML.FileName, "use_proxy", "true");
            XML.NewXMLValue(XML.FileName, "use_proxy_defaults", "false");
            XML.NewXMLValue(XML.FileName, "proxy_address", "http://127.0.0.1");
            XML.NewXMLValue(XML.FileName, "proxy_port", server.Port.ToString());
            // GetConfig returns true here because Config.xml now exists; the last test shows it
            // returns false for a missing file.
            Assert.True(CONFIG.GetConfig());
        }

        public void Dispose()
        {
            server.Stop();
            temp.Dispose();
        }

        [Fact]
        public void GetUpdatesListsOnlyNewerUpdatesOfTheApp()
        {
            DataTable updates = new GARVETEC("Prog", "1.1.0", "HOST-1").GetUpdates();

            Assert.Equal(1, updates.Rows.Count);
            DataRow dr = updates.Rows[0];
            Assert.Equal("1.2.0", dr["version"]);
            Assert.Equal("2026-12-01", dr["added"]);
            // files_count 2 shows that update.txt is not counted. total_size is 2048 + 14 = 2062
            // bytes, and 2062 / 1024 ≈ 2.01, shown as 2.0 KB.
            Assert.Equal("2", dr["files_count"]);
            Assert.Equal("2.0 KB", dr["total_size"]);
            Assert.Equal("Pirmā rinda<br>otrā rinda", dr["describtion"]);
            Assert.Equal("install.exe", dr["cmd"]);
            // A client already on 1.2.0 gets no rows and one on 0.9 gets both versions, so only
            // versions strictly newer than the given one are listed.
            Assert.Empty(new GARVETEC("Prog", "1.2.0", "HOST-1").GetUpdates().Rows);
            Assert.Equal(2, new GARVETEC("Prog", "0.9", "HOST-1").GetUpdates().Rows.Count);
        }

        [Fact]
        public void DownloadWritesEveryFileOfTheUpdate()
        {
            GARVETEC garvetec = new GARVETEC("Prog", "1.1.0", "HOST-1");
            string updHash = garvetec.GetUpdates().Rows[0]["upd_hash"].ToString();

            DataTable files = garvetec.GetUpdateFileList(updHash);

            // The files come back as install.exe then lasimani.txt, without update.txt, and every
            // row carries the upd_hash it was asked for.
            Assert.Equal(new[] { "install.exe", "lasimani.txt" }, files.Rows.Cast<DataRow>().Select(x => x["name"].ToString()));
            Assert.All(files.Rows.Cast<DataRow>(), x => Assert.Equal(updHash, x["upd_hash"]));
            string path = temp.File("lasimani.txt");
            Assert.True(garvetec.GetFile(files.Rows[1]["file_hash"].ToString(), path));
            Assert.Equal("jaunā versija", File.ReadAllText(path));
            // An unknown hash gives false and leaves no file at the target path.
            Assert.False(garvetec.GetFile("nezinams", temp.File("nav.txt")));
            Assert.False(File.Exists(temp.File("nav.txt")));
        }

        /// <summary>
        /// Serveris bez proxy, kas uz katru pieprasījumu atbild ar body bez Content-Length (chunked)
        /// </summary>
        private static HttpListener Serve(string body, out string url)
        {
            // Binds a TcpListener to port 0 only to learn a free loopback port, then releases it
            // so HttpListener can claim that port.
            TcpListener free = new TcpListener(IPAddress.Loopback, 0);
            free.Start();
            url = "http://127.0.0.1:" + ((IPEndPoint)free.LocalEndpoint).Port + "/";
            free.Stop();
            HttpListener listener = new HttpListener();
            listener.Prefixes.Add(url);
            listener.Start();
            // The background loop answers every request with the same body sent chunked, so no
            // Content-Length is set. It ends when GetContext throws after listener.Stop.
            Task.Run(() =>
            {
                while (true)
                {
                    HttpListenerContext ctx;
                    try { ctx = listener.GetContext(); }
                    catch (Exception) { return; }
                    byte[] bytes = Encoding.UTF8.GetBytes(body);
                    ctx.Response.SendChunked = true;
                    ctx.Response.OutputStream.Write(bytes, 0, bytes.Length);
                    ctx.Response.Close();
                }
            });
            // Clears the proxy set up by the constructor, both in CONFIG and as the process-wide
            // default, so requests go straight to this listener. Both settings are static and
            // shared by all tests in the process.
            CONFIG.use_proxy = false;
            WebRequest.DefaultWebProxy = null;
            return listener;
        }

        [Fact]
        public void UpdateListParsingSkipsEmptyAndShortLines()
        {
            string url;
            // The header line names the columns version and added. The blank lines and ab, which
            // has no | separator, are expected to be skipped, leaving rows 1.5 and 1.6.
            HttpListener listener = Serve("version|added\n\n1.5|2026-01-01\nab\n\n1.6|2026-02-01\n", out url);

            DataTable updates = new GARVETEC("Prog", "1.0", "HOST-1") { url_updates_list = url + "getupdates.php?" }.GetUpdates();
            listener.Stop();

            Assert.Equal(new[] { "version", "added" }, updates.Columns.Cast<DataColumn>().Select(x => x.ColumnName));
            Assert.Equal(new[] { "1.5", "1.6" }, updates.Rows.Cast<DataRow>().Select(x => x["version"].ToString()));
        }

        [Fact]
        public void FileWithoutContentLengthIsDownloadedAndNoAnswerGivesNoFile()
        {
            string url;
            HttpListener listener = Serve("jaunā versija", out url);

            // The jaltelio and DgnValidatorAgent GARVETEC classes must both accept a chunked body.
            // Once the listener is stopped, the same call must return false rather than throw.
            Assert.True(new GARVETEC("Prog", "1.0", "HOST-1") { url_get_file = url + "getfile.php?" }.GetFile("h", temp.File("a.txt")));
            Assert.True(new DgnValidatorAgent.GARVETEC("Prog", "1.0", "HOST-1") { url_get_file = url + "getfile.php?" }.GetFile("h", temp.File("b.txt")));
            listener.Stop();
            Assert.False(new GARVETEC("Prog", "1.0", "HOST-1") { url_get_file = url + "getfile.php?" }.GetFile("h", temp.File("c.txt"))); // serveris vairs neatbild

            Assert.Equal("jaunā versija", File.ReadAllText(temp.File("a.txt")));
            Assert.Equal("jaunā versija", File.ReadAllText(temp.File("b.txt")));
        }

        private static fmrMain Form(string app, string ver)
        {
            fmrMain form;
            using (new MessageBoxCloser())
                form = new fmrMain(); // testu procesam nav GARVETEC.exe parametru: ziņojums par to tiek aizvērts
            // garvetec is replaced after construction and before Show, so the form works with the
            // given app and version.
            form.garvetec = new GARVETEC(app, ver, "HOST-1");
            form.Show();
            return form;
        }

        [Fact]
        public void FormSaysWhenThereAreNoUpdatesAndInstallsOnRetryAfterAFailedInstall()
        {
            using (fmrMain form = Form("Prog", "1.2.0"))
                Assert.Equal("Šai versijai atjauninājumi nav pieejami!", form.Controls.OfType<RichTextBox>().Single().Text);

            // A second app package is added while the server runs. Its update.txt names
            // install.exe as the command, but no install.exe exists yet, so the first attempt
            // fails.
            string package = Path.Combine(temp.Path, "updates", "Rasetajs", "1.0.1");
            Directory.CreateDirectory(package);
            File.WriteAllText(Path.Combine(package, "update.txt"), "added=2026-12-05\ncmd=install.exe\ndescribtion=Jaunumi\n");
            File.WriteAllText(Path.Combine(package, "jaunumi.txt"), "1.0.1");
            string cwd = Environment.CurrentDirectory;
            // The installed files land in the current directory, so it points at a temporary
            // programma folder and is restored in finally for later tests.
            Environment.CurrentDirectory = Directory.CreateDirectory(temp.File("programma")).FullName;
            try
            {
                using (fmrMain form = Form("Rasetajs", "1.0.0"))
                {
                    ToolStripItemCollection buttons = form.Controls.OfType<ToolStrip>().Single().Items;
                    RichTextBox text = form.Controls.OfType<RichTextBox>().Single();
                    buttons[0].PerformClick(); // serverim vēl nav install.exe
                    buttons[1].PerformClick();
                    Assert.Equal("Kļūda jauninājumu uzstādīšanā...", text.Text);

                    // Copies the install.exe found next to the test binaries into the package. The
                    // same two clicks then finish, and jaunumi.txt with 1.0.1 appears in
                    // programma.
                    File.Copy(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "install.exe"), Path.Combine(package, "install.exe"));
                    buttons[0].PerformClick();
                    buttons[1].PerformClick();
                    Assert.Equal("Jauninājumu uzstādīšana pabeigta!", text.Text);
                    Assert.Equal("1.0.1", File.ReadAllText(temp.File("programma/jaunumi.txt")));
                }
            }
            finally
            {
                Environment.CurrentDirectory = cwd;
            }
        }

        [Fact]
        public void FirstStartWritesDefaultConfigAndLaterStartsReadIt()
        {
            // Points the static XML file at a path with no file yet, so GetConfig fails and
            // SetConfig writes the in-memory values, such as proxy_port 3128.
            XML.FileName = temp.File("Jauns.xml");
            CONFIG.proxy_port = "3128";

            Assert.False(CONFIG.GetConfig());
            Assert.True(CONFIG.SetConfig());
            Assert.Equal("3128", XML.GetXMLValue(XML.FileName, "proxy_port"));

            // After the file is edited to 8888, GetConfig loads that value. SetConfig on another
            // new file then writes 8888, the value now held in CONFIG; that call shows a box,
            // which the closer dismisses.
            XML.NewXMLValue(XML.FileName, "proxy_port", "8888");
            Assert.True(CONFIG.GetConfig());
            Assert.Equal("8888", CONFIG.proxy_port);

            XML.FileName = temp.File("Cits.xml");
            using (new MessageBoxCloser())
                Assert.True(CONFIG.SetConfig());
            Assert.Equal("8888", XML.GetXMLValue(XML.FileName, "proxy_port"));
        }
    }
}

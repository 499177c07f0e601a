/*
 * Runs ControllerDgnWebClient against a local HTTP server started for each test, with the test
 * class as the only registered view, so every view callback lands in the received list in call
 * order. Each test builds a fresh client whose upload, status and download URLs point at that
 * server and whose SavePath is a temporary folder. It then drives uploads, status polls and
 * downloads, and checks both the return values and the callback sequence.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using DgnValidatorAgent;
using DgnValidatorAgent.Controllers;
using DgnValidatorAgent.Views;
using Xunit;

namespace Tests
{
    /// <summary>
    /// DgnValidatorAgent DGN pārbaudes servera klients pret aizvietotājserveri; skats tiek novērots
    /// </summary>
    public class DgnWebClientTests : IDisposable, IViewDgnWebClient
    {
        private readonly TempFolder temp = new TempFolder();
        private readonly StandInServer.StandInServer server = new StandInServer.StandInServer(0, "nav");
        private readonly ControllerDgnWebClient client;
        private readonly List<object> received = new List<object>();

        public DgnWebClientTests()
        {
            server.Start();
            // The URL is built after Start from the port the server reports, not from the 0 passed
            // to its constructor.
            string url = "http://127.0.0.1:" + server.Port + "/";
            client = new ControllerDgnWebClient(new List<IViewDgnWebClient>() { this })
            {
                url_upload = url + "upload.php?",
                url_get_status = url + "getstatus.php?",
                url_download = url + "download.php?",
                SavePath = temp.Path
            };
        }

        public void Dispose()
        {
            server.Stop();
            temp.Dispose();
        }

        /// <summary>
        /// Each view callback only records its argument. Tests read received right after a client
        /// call, so they rely on the callback running before that call returns.
        /// </summary>
        void IViewDgnWebClient.DocumentUploaded(UploadResponse uploadResponse) { received.Add(uploadResponse); }
        void IViewDgnWebClient.DocumentStatusReceived(GetStatusResponse getStatusResponse) { received.Add(getStatusResponse); }
        void IViewDgnWebClient.DocumentDoesNotExistOnServer(string hashJobId) { received.Add(hashJobId); }

        private string Document(string name, string content)
        {
            File.WriteAllText(temp.File(name), content);
            return temp.File(name);
        }

        [Fact]
        public void UploadedDocumentIsWaitingThenProcessedThenCheckedAndFixedOneDownloads()
        {
            string serverResponse;
            // The content has trailing blanks after a and d and a tab inside b\tc. The later
            // asserts expect 3 errors, 1 left, and a fixed copy that keeps only the inner tab.
            Assert.True(client.UploadDocument(Document("plans.dgn", "a  \r\nb\tc\r\nd\t \r\ne"), "lietotajs@example.com", out serverResponse));
            UploadResponse upload = Assert.IsType<UploadResponse>(Assert.Single(received));
            Assert.Equal(1u, upload.WorkId);
            Assert.Equal("plans.dgn", upload.Name);

            // Three polls of one job give three GetStatusResponse callbacks at received indexes 1
            // to 3. The test expects them to go from waiting (no status, no start time) to
            // processing (start time set) to done (Status true).
            client.GetDocumentStatus(upload.HashJobId);
            client.GetDocumentStatus(upload.HashJobId);
            client.GetDocumentStatus(upload.HashJobId);

            GetStatusResponse waiting = (GetStatusResponse)received[1], processed = (GetStatusResponse)received[2], done = (GetStatusResponse)received[3];
            Assert.Null(waiting.Status);
            Assert.Null(waiting.StartedAt);
            Assert.Null(processed.Status);
            Assert.NotNull(processed.StartedAt);
            Assert.True(done.Status);
            Assert.Equal(upload.HashJobId, done.HashJobId);
            Assert.Equal(3u, done.Errors);
            Assert.Equal(1u, done.ErrorsLeft);

            // The fixed document is saved in SavePath under the original name with labots_ in
            // front.
            client.DownloadDocument(done.HashFixedDocument, "plans.dgn");
            Assert.Equal("a\r\nb\tc\r\nd\r\ne", File.ReadAllText(temp.File("labots_plans.dgn")));
        }

        [Fact]
        public void StatusOfAJobTheServerDoesNotKnowIsReportedAsMissing()
        {
            client.GetDocumentStatus("nezinams");

            Assert.Equal("nezinams", Assert.Single(received));
        }

        [Fact]
        public void RefusedUploadReturnsTheServerAnswerAndTellsNoView()
        {
            string serverResponse;

            // A refused upload returns false with the server's text in serverResponse: first a bad
            // address with a .dwg file, then an empty .dgn file. Neither refusal reaches a view.
            Assert.False(client.UploadDocument(Document("plans.dwg", "x"), "bez-epasta", out serverResponse));
            Assert.Equal("Nederīga e-pasta adrese!", serverResponse);
            Assert.False(client.UploadDocument(Document("tukss.dgn", ""), "lietotajs@example.com", out serverResponse));
            Assert.Equal("Dokuments ir tukšs!", serverResponse);
            Assert.Empty(received);
        }
    }
}

/*
 * Talks to the checking server over HTTP with WebClient: it sends a document's bytes together with
 * the user's e-mail and file name, asks for a job's state by its hash, and saves a fixed document
 * to disk. Upload and status replies are JSON, deserialized and handed to every registered view. A
 * failed upload is reported only through the return value and the out text, not to the views. A
 * 404 on a status request is reported as the job no longer existing on the server.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Text;
using DgnValidatorAgent.Views;
using Newtonsoft.Json;

namespace DgnValidatorAgent.Controllers
{
	/// <summary>
	/// DGN pārbaudes servera klients: dokumenta augšupielāde, darba statuss un labotā dokumenta lejupielāde
	/// </summary>
	public class ControllerDgnWebClient : IControllerDgnWebClient
	{
		/// <summary>
		/// Each base address ends in "?", so the query parameters are appended directly without a
		/// separator.
		/// </summary>
		public string url_upload = "http://dgnvalidator.example/upload.php?";
		public string url_get_status = "http://dgnvalidator.example/getstatus.php?";
		public string url_download = "http://dgnvalidator.example/download.php?";

		/// <summary>
		/// Mape, kurā saglabā labotos dokumentus
		/// </summary>
		public string SavePath = Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments);

		/// <summary>
		/// The caller's list is kept, not copied; every callback goes to each entry in list order.
		/// </summary>
		private readonly List<IViewDgnWebClient> views;

		public ControllerDgnWebClient(List<IViewDgnWebClient> views)
		{
			this.views = views;
		}

		/// <summary>
		/// Nosūta dokumentu pārbaudei; ja serveris to nepieņem, serverResponse ir servera atbilde
		/// </summary>
		public bool UploadDocument(string documentPath, string userEmail, out string serverResponse)
		{
			// Only the file name, without its folder, is sent, and it is escaped along with the
			// e-mail, so a path like C:\a\my plan.dgn gives name=my%20plan.dgn.
			string url = url_upload + "email=" + Uri.EscapeDataString(userEmail) + "&name=" + Uri.EscapeDataString(Path.GetFileName(documentPath));
			try
			{
				using (WebClient webClient = new WebClient())
				{
					// UploadData with no method argument sends the whole file, read into memory,
					// as the body of a POST; the reply bytes are decoded as UTF-8.
					serverResponse = Encoding.UTF8.GetString(webClient.UploadData(url, File.ReadAllBytes(documentPath)));
				}
			}
			catch (WebException ex)
			{
				// When the server answered with an error status, its body becomes the message so
				// the caller can show the server's own reason; without a response, as on a
				// connection failure, the exception text is used.
				serverResponse = ex.Response == null ? ex.Message : new StreamReader(ex.Response.GetResponseStream(), Encoding.UTF8).ReadToEnd();
				ex.Response?.Close();
				return false;
			}
			catch (IOException ex)
			{
				// IOException also covers a missing or locked local file, since
				// FileNotFoundException derives from it.
				serverResponse = ex.Message;
				return false;
			}

			// Views are told only after a successful upload; a reply that is not valid JSON throws
			// from here to the caller.
			UploadResponse uploadResponse = JsonConvert.DeserializeObject<UploadResponse>(serverResponse);
			views.ForEach(x => x.DocumentUploaded(uploadResponse));
			return true;
		}

		public void GetDocumentStatus(string hashJobId)
		{
			string answer;
			try
			{
				using (WebClient webClient = new WebClient { Encoding = Encoding.UTF8 })
				{
					// The WebClient's Encoding setting makes DownloadString decode the reply as
					// UTF-8.
					answer = webClient.DownloadString(url_get_status + "hash=" + hashJobId);
				}
			}
			catch (WebException ex) when ((ex.Response as HttpWebResponse)?.StatusCode == HttpStatusCode.NotFound)
			{
				// Only a 404 is handled here; any other web error propagates, and
				// CheckDocumentStatus catches it per document.
				ex.Response.Close();
				views.ForEach(x => x.DocumentDoesNotExistOnServer(hashJobId));
				return;
			}

			GetStatusResponse getStatusResponse = JsonConvert.DeserializeObject<GetStatusResponse>(answer);
			views.ForEach(x => x.DocumentStatusReceived(getStatusResponse));
		}

		/// <summary>
		/// Saglabā laboto dokumentu mapē SavePath ar priedēkli "labots_"
		/// </summary>
		public void DownloadDocument(string hashFixedDocument, string documentName)
		{
			using (WebClient webClient = new WebClient())
			{
				// The copy is written into SavePath with the "labots_" prefix before the original
				// name; errors propagate and no view is notified.
				webClient.DownloadFile(url_download + "hash=" + hashFixedDocument, Path.Combine(SavePath, "labots_" + documentName));
			}
		}
	}
}

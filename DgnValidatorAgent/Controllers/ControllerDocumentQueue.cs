/*
 * Keeps the list of documents sent for checking, saves it as indented JSON under the common
 * application data folder, and polls the server on a one-shot timer that re-arms itself after each
 * pass. It registers itself as the only view of its own web client, so upload, status and
 * not-found callbacks come back into this class. Each callback updates the shared list under a
 * lock, saves it, and forwards Document objects to the queue views. Uploads run in a started Task
 * and polling runs in the timer callback, so view callbacks can arrive off the caller's thread.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using DgnValidatorAgent.Helpers;
using DgnValidatorAgent.ViewModels;
using DgnValidatorAgent.Views;
using Newtonsoft.Json;

namespace DgnValidatorAgent.Controllers
{
	/// <summary>
	/// Pārbaudei nosūtīto dokumentu rinda: augšupielāde, statusa pārbaude ik pēc
	/// Settings.Default.DocumentStatusCheckInterval sekundēm un rindas glabāšana lokālā failā
	/// </summary>
	public class ControllerDocumentQueue : IControllerDocumentQueue, IViewDgnWebClient
	{
		/// <summary>
		/// On Windows this usually resolves to ProgramData\DgnValidatorAgent\DocumentQueue.json.
		/// </summary>
		private readonly string pathForLocalDocumentQueue = Path.Combine(KnownFolders.GetPath(KnownFolder.ProgramData), "DgnValidatorAgent", "DocumentQueue.json");
		private readonly List<IViewDocumentQueue> views;
		private readonly IControllerDgnWebClient controllerDgnWebClient;
		/// <summary>
		/// Also used as the lock object; it is replaced only in the constructor, before the timer
		/// is created, so every lock uses the same instance.
		/// </summary>
		private readonly List<Document> documentQueue = new List<Document>();
		private readonly Timer statusCheckTimer;

		public ControllerDocumentQueue(List<IViewDocumentQueue> views)
		{
			this.views = views;
			controllerDgnWebClient = new ControllerDgnWebClient(new List<IViewDgnWebClient>() {this});

			if (File.Exists(pathForLocalDocumentQueue))
			{
				// The ?? keeps the empty list when the file holds JSON null; a file that is not
				// valid JSON makes the constructor throw.
				documentQueue = JsonConvert.DeserializeObject<List<Document>>(File.ReadAllText(pathForLocalDocumentQueue)) ?? documentQueue;
			}

			// A period of Timeout.Infinite makes the timer fire once; CheckDocumentStatus re-arms
			// it at the end of each pass, so passes never overlap.
			statusCheckTimer = new Timer(x => CheckDocumentStatus(), null, StatusCheckInterval, Timeout.Infinite);
		}

		private static int StatusCheckInterval
		{
			// The setting is in seconds and the timer takes milliseconds, so 30 gives 30000; it is
			// read on each use, so a changed setting applies from the next re-arm.
			get { return (int) Properties.Settings.Default.DocumentStatusCheckInterval * 1000; }
		}

		public void PutDocumentInQueue(string documentPath)
		{
			string extension = Path.GetExtension(documentPath);
			// The extension is lowercased before the lookup, so ".DGN" is treated like ".dgn"; the
			// views get it in its original case.
			if (!SystemTrayViewModel.ValidFileExtensions.Contains(extension.ToLower()))
			{
				views.ForEach(x => x.InvalidExtensionReceived(extension));
				return;
			}

			// The upload runs in the background so the caller is not blocked; on success the web
			// client calls DocumentUploaded back from that task's thread.
			Task.Factory.StartNew(() =>
			{
				string serverResponse;
				if (!controllerDgnWebClient.UploadDocument(documentPath, Properties.Settings.Default.UserEmail, out serverResponse))
				{
					views.ForEach(x => x.FailedToUploadDocument(serverResponse));
				}
			});
		}

		/// <summary>
		/// The flag is saved to disk so it survives a restart; a hash not in the list is ignored.
		/// </summary>
		public void DocumentHasBeenChecked(string hashJobId)
		{
			lock (documentQueue)
			{
				Document document = documentQueue.FirstOrDefault(x => x.HashJobId == hashJobId);
				if (document != null)
				{
					document.HasBeenChecked = true;
					SaveDocumentQueue();
				}
			}
		}

		/// <summary>
		/// Pieprasa nepārbaudīto dokumentu statusu, pārbaudītos nodod skatiem
		/// </summary>
		private void CheckDocumentStatus()
		{
			// The list is copied under the lock so the network calls run without holding it; the
			// callbacks they trigger take the lock and may add or remove entries while this loop
			// walks the copy.
			Document[] documents;
			lock (documentQueue)
			{
				documents = documentQueue.ToArray();
			}

			foreach (Document document in documents)
			{
				try
				{
					// Documents already marked checked are re-sent to the views on every pass
					// without a server request; a Status of null or false is queried again.
					if (document.Status == true)
						views.ForEach(x => x.DocumentStatusReceived(document));
					else
						controllerDgnWebClient.GetDocumentStatus(document.HashJobId);
				}
				catch (Exception)
				{
					// Serveris nav sasniedzams vai atbilde kļūdaina: šī dokumenta statusu pieprasīs nākamajā reizē
				}
			}
			// Re-arming after the whole pass means the interval counts from the end of the last
			// request, not from its start.
			statusCheckTimer.Change(StatusCheckInterval, Timeout.Infinite);
		}

		/// <summary>
		/// Serializes the shared list, so it must be called with the lock held, as every caller
		/// here does; the folder is created on first save.
		/// </summary>
		private void SaveDocumentQueue()
		{
			Directory.CreateDirectory(Path.GetDirectoryName(pathForLocalDocumentQueue));
			File.WriteAllText(pathForLocalDocumentQueue, JsonConvert.SerializeObject(documentQueue, Formatting.Indented));
		}

		public void DocumentUploaded(UploadResponse uploadResponse)
		{
			// A new entry has a null Status, so the next pass asks the server for it.
			Document document = new Document
			{
				Name = uploadResponse.Name,
				JobId = uploadResponse.WorkId,
				HashJobId = uploadResponse.HashJobId
			};
			lock (documentQueue)
			{
				documentQueue.Add(document);
				SaveDocumentQueue();
			}
			// Views are notified after the lock is released, so a view callback cannot block the
			// queue.
			views.ForEach(x => x.DocumentUploaded(document.JobId));
			views.ForEach(x => x.DocumentStatusReceived(document));
		}

		public void DocumentStatusReceived(GetStatusResponse getStatusResponse)
		{
			Document document;
			lock (documentQueue)
			{
				document = documentQueue.FirstOrDefault(x => x.HashJobId == getStatusResponse.HashJobId);
				// A status for a hash that is no longer in the list is dropped without telling the
				// views.
				if (document == null) return;

				document.Status = getStatusResponse.Status;
				document.StartedAt = getStatusResponse.StartedAt;
				document.Errors = getStatusResponse.Errors;
				document.ErrorsLeft = getStatusResponse.ErrorsLeft;
				document.HashFixedDocument = getStatusResponse.HashFixedDocument;
				SaveDocumentQueue();
			}
			// The object passed is the one kept in the list, so a later status reply changes it in
			// place.
			views.ForEach(x => x.DocumentStatusReceived(document));
		}

		public void DocumentDoesNotExistOnServer(string hashJobId)
		{
			lock (documentQueue)
			{
				// Every entry with this hash is removed, duplicates included; the views are not
				// told.
				documentQueue.RemoveAll(x => x.HashJobId == hashJobId);
				SaveDocumentQueue();
			}
		}
	}
}

/*
 * Holds the document list shown in the queue window and the download command. The constructor
 * creates a web client controller that reports back to this instance. Document status updates
 * arrive through DocumentStatusReceived(Document), are marshalled onto the UI thread and merged
 * into the list by HashJobId. Every read of CollectionDocumentQueue re-sorts the stored documents
 * by JobId, newest first. The remaining interface callbacks have no effect here.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.IO.Pipes;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Security.AccessControl;
using System.Security.Principal;
using System.Windows;
using System.Windows.Shell;
using Hardcodet.Wpf.TaskbarNotification;
using DgnValidatorAgent.Controllers;
using DgnValidatorAgent.Helpers;
using DgnValidatorAgent.Views;

namespace DgnValidatorAgent.ViewModels
{	
	public class DocumentQueueViewModel : INotifyPropertyChanged, IViewDocumentQueue, IViewDgnWebClient
	{
		/// <summary>
		/// Created in the constructor with this view model as its only listener; download requests
		/// go through it.
		/// </summary>
		public IControllerDgnWebClient controllerDgnWebClient;

		public event PropertyChangedEventHandler PropertyChanged;

		private ObservableCollection<Document> collectionDocumentQueue = new ObservableCollection<Document>();

		public ObservableCollection<Document> CollectionDocumentQueue
		{
			get
			{
				// Every get builds a new collection sorted by JobId descending and stores it, so
				// an Add or index assignment on the returned object persists, and indexes refer to
				// the order at that access.
				collectionDocumentQueue = new ObservableCollection<Document>(collectionDocumentQueue.OrderByDescending(x => x.JobId));
				return collectionDocumentQueue;
			}
			set { collectionDocumentQueue = value; }
		}

		public DocumentQueueViewModel()
		{
			controllerDgnWebClient = new ControllerDgnWebClient(new List<IViewDgnWebClient>() {this});
		}

		private void FillDemoContent()
		{
			// Each document gets its own Random, seeded from this shared generator.
			var randomSeed = new Random();

			iMD5Hash md5 = new MD5Hash();

			bool?[] statuses = new bool?[]
			{
				true,
				null
			};

			string[] extensions = new string[]
			{
				"blabla",
				null
			};

			for (int i = 0; i < 10; i++)
			{
				var rnd = new Random(randomSeed.Next());
				// Next(0, 3) yields 0, 1 or 2, so validator is 1 two times in three; statuses[1]
				// is null, leaving Status true for about a third of the documents.
				int validator = rnd.Next(0, 3) > 0 ? 1 : 0;
				int validatorExt = rnd.Next(0, 4);

				CollectionDocumentQueue.Add(new Document
				{
					Name = $"Testdoc{i}",
					Errors = (uint) rnd.Next(200, 2000),
					ErrorsLeft = (uint) rnd.Next(0, 200),
					HashFixedDocument = md5.CalculateMD5Hash($"{i}"),
					HashJobId = md5.CalculateMD5Hash($"{i + 1}"),
					Status = statuses[validator],
				});
			}
		}

		public DelegateCommand<string> DownloadCommand
		{
			get
			{
				// The command parameter is a fixed-document hash; the first document with that
				// hash supplies the file name passed to the controller.
				return new DelegateCommand<string>(
					x => DownloadFixedDocument(x,
					CollectionDocumentQueue
						.Where(w => w.HashFixedDocument == x)
						.FirstOrDefault()
						.Name));
			}
		}

		private void DownloadFixedDocument(string hashFixedDocument, string documentName)
		{
			controllerDgnWebClient.DownloadDocument(hashFixedDocument, documentName);
		}

		public void DocumentStatusReceived(Document document)
		{
			// Invoke blocks the calling thread until the UI thread has merged the document, so
			// list changes always happen on the dispatcher thread.
			Application.Current.Dispatcher.Invoke(() =>
			{
				if (CollectionDocumentQueue.Count > 0)
				{
					bool isAlreadyInCollection = false;
					for (int i = 0; i < CollectionDocumentQueue.Count; i++)
					{
						// A document with a matching HashJobId is replaced in place; otherwise the
						// document is appended below.
						if (CollectionDocumentQueue[i].HashJobId == document.HashJobId)
						{
							CollectionDocumentQueue[i] = document;
							isAlreadyInCollection = true;
							break;
						}
					}

					if (!isAlreadyInCollection)
					{
						CollectionDocumentQueue.Add(document);
					}
				}
				else
				{
					CollectionDocumentQueue.Add(document);
				}

				// Raising the change for the whole property makes the view fetch the getter again
				// and show the re-sorted list.
				OnPropertyChanged("CollectionDocumentQueue");
			});
		}

		protected virtual void OnPropertyChanged([CallerMemberName] string propertyName = null)
		{
			PropertyChangedEventHandler handler = PropertyChanged;
			if (handler != null) handler(this, new PropertyChangedEventArgs(propertyName));
		}

		/// <summary>
		/// These interface callbacks have no effect on this view model.
		/// </summary>
		public void DocumentUploaded(UploadResponse uploadResponse)
		{
		}

		public void DocumentStatusReceived(GetStatusResponse getStatusResponse)
		{
		}

		public void DocumentDoesNotExistOnServer(string hashJobId)
		{
		}

		public void InvalidExtensionReceived(string invalidExtension)
		{
		}

		public void DocumentUploaded(uint workId)
		{
		}

		public void FailedToUploadDocument(String serverResponse)
		{
		}
	}
}

/*
 * Callbacks the document queue makes to its views; they can arrive from background threads, not
 * the UI thread.
 */
namespace DgnValidatorAgent.Views
{
	public interface IViewDocumentQueue
	{
		void DocumentStatusReceived(Document document);

		void InvalidExtensionReceived(string invalidExtension);

		void DocumentUploaded(uint workId);

		void FailedToUploadDocument(string serverResponse);
	}
}

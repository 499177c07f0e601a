/*
 * Server operations the document queue uses: upload, status request and download; successful
 * uploads and status replies come back through IViewDgnWebClient.
 */
namespace DgnValidatorAgent.Controllers
{
	public interface IControllerDgnWebClient
	{
		bool UploadDocument(string documentPath, string userEmail, out string serverResponse);

		void GetDocumentStatus(string hashJobId);

		void DownloadDocument(string hashFixedDocument, string documentName);
	}
}

/*
 * Callbacks the web client makes after a successful upload, a status reply, or a 404 for a job.
 */
namespace DgnValidatorAgent.Views
{
	public interface IViewDgnWebClient
	{
		void DocumentUploaded(UploadResponse uploadResponse);

		void DocumentStatusReceived(GetStatusResponse getStatusResponse);

		void DocumentDoesNotExistOnServer(string hashJobId);
	}
}

/*
 * Queue operations for callers: submit a file path for checking, and mark a job as already
 * reported to the user.
 */
namespace DgnValidatorAgent.Controllers
{
	public interface IControllerDocumentQueue
	{
		void PutDocumentInQueue(string documentPath);

		void DocumentHasBeenChecked(string hashJobId);
	}
}

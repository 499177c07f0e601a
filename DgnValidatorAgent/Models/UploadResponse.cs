namespace DgnValidatorAgent
{
	/// <summary>
	/// Servera atbilde uz dokumenta augšupielādi
	/// </summary>
	public class UploadResponse
	{
		/// <summary>
		/// Becomes Document.JobId and is shown to the user in the upload balloon.
		/// </summary>
		public uint WorkId { get; set; }

		public string HashJobId { get; set; }

		public string Name { get; set; }
	}
}

using System;

namespace DgnValidatorAgent
{
	/// <summary>
	/// Servera atbilde uz darba statusa pieprasījumu
	/// </summary>
	public class GetStatusResponse
	{
		/// <summary>
		/// Fields are copied one-to-one onto the Document with the same HashJobId.
		/// </summary>
		public string HashJobId { get; set; }

		public bool? Status { get; set; }

		public DateTime? StartedAt { get; set; }

		public uint Errors { get; set; }

		public uint ErrorsLeft { get; set; }

		public string HashFixedDocument { get; set; }
	}
}

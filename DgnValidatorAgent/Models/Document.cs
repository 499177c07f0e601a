using System;

namespace DgnValidatorAgent
{
	/// <summary>
	/// Pārbaudei nosūtīts dokuments darbu tabulā
	/// </summary>
	public class Document
	{
		public string Name { get; set; }

		/// <summary>
		/// JobId holds the server's WorkId from the upload response.
		/// </summary>
		public uint JobId { get; set; }

		/// <summary>
		/// Lookup key for status updates and removal; with duplicate hashes, status updates reach
		/// only the first entry, while removal drops them all.
		/// </summary>
		public string HashJobId { get; set; }

		public string HashFixedDocument { get; set; }

		public uint Errors { get; set; }

		public uint ErrorsLeft { get; set; }

		/// <summary>
		/// true - pārbaudīts, null - vēl nav pārbaudīts
		/// </summary>
		public bool? Status { get; set; }

		/// <summary>
		/// Pārbaudes sākuma laiks; null - gaida rindā
		/// </summary>
		public DateTime? StartedAt { get; set; }

		/// <summary>
		/// Lietotājam jau paziņots, ka dokuments pārbaudīts
		/// </summary>
		public bool HasBeenChecked { get; set; }
	}
}

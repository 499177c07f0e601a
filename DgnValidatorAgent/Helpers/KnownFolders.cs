/*
 * Resolves a KnownFolder value to a path through Environment.GetFolderPath; ProgramData gives the
 * common application data folder, and any other value throws ArgumentOutOfRangeException.
 */
using System;

namespace DgnValidatorAgent.Helpers
{
	public enum KnownFolder
	{
		ProgramData
	}

	/// <summary>
	/// Windows zināmo mapju atrašanās vietas
	/// </summary>
	public static class KnownFolders
	{
		public static string GetPath(KnownFolder knownFolder)
		{
			switch (knownFolder)
			{
				case KnownFolder.ProgramData:
					return Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData);
				default:
					throw new ArgumentOutOfRangeException("knownFolder");
			}
		}
	}
}

/*
 * Turns a two-value WPF multi-binding, a nullable status flag followed by a start-time value, into
 * one of three Latvian status labels for display. Converting back always throws, so only one-way
 * bindings can use it.
 */
using System;
using System.Globalization;
using System.Windows.Data;

namespace DgnValidatorAgent.Helpers
{	
	public class DocumentStatusToStringConverter : IMultiValueConverter
	{
        uint indexStatus = 0;

		private uint indexStartedtAtTime = 1;

		public object Convert(object[] values, Type targetType, object parameter, System.Globalization.CultureInfo culture)
		{
			// values[0] must be a bool? or null. True wins over a non-null start time, so a
			// finished document shows the first label even when values[1] is set.
			bool? status = (bool?) values[indexStatus];

			if (status == true)
			{
				return "Pārbaudīts";
			}
			else if (values[indexStartedtAtTime] != null)
			{
				return "Tiek apstrādāts";
			}
			else
			{
				return "Gaida rindā";
			}
		}

		public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
		{
			throw new NotImplementedException("Two way conversion is not supported.");
		}
	}
}

/*
 * Maps a DeviceError to suggestion text from a table with one entry per enum member, and every
 * entry is filled with an empty string.
 */
using System;
using Solbevel.DaqSysInterface;

namespace Solbevel.DaqSys.Helpers
{
	internal static class ErrorCodeHelper
	{
		private static readonly String[] _errorCodeSuggestionTable;

		static ErrorCodeHelper()
		{
		    _errorCodeSuggestionTable = new string[Enum.GetValues(typeof (DeviceError)).Length];
            for (int i = 0; i < Enum.GetValues(typeof(DeviceError)).Length; i++)
		    {
		        _errorCodeSuggestionTable[i] = "";
		    }
		}

		internal static String ErrorCodeToSuggestionString(DeviceError errorCode)
		{
		    // Values at or past the member count return an empty string instead of indexing past
		    // the table.
		    return (int) errorCode < Enum.GetValues(typeof (DeviceError)).Length ? _errorCodeSuggestionTable[(int) errorCode] : "";
		}
	}
}

/*
 * Exception that carries a DaqDeviceExceptionType and a DeviceError, turns both into text once in
 * the constructor, and builds Message from those stored strings.
 */
using System;
using Solbevel.DaqSys.Helpers;
using Solbevel.DaqSysInterface;

namespace Solbevel.DaqSys.Exceptions
{
	public class DaqDeviceException : Exception
	{
		private readonly DaqDeviceExceptionType _daqDeviceExceptionType;
		private readonly DeviceError _deviceError;

		private readonly string _daqDeviceExceptionTypeString;
		private readonly string _errorCodeString;

		public DaqDeviceException(DaqDeviceExceptionType daqDeviceExceptionType, DeviceError deviceError)
		{
			_daqDeviceExceptionType = daqDeviceExceptionType;
			_deviceError = deviceError;
			_daqDeviceExceptionTypeString = ExceptionHelper.ExeptionToString(_daqDeviceExceptionType);
            _errorCodeString = ErrorCodeHelper.ErrorCodeToSuggestionString(_deviceError);
		}

		public DaqDeviceException(DaqDeviceExceptionType daqDeviceExceptionType)
		{
			_daqDeviceExceptionType = daqDeviceExceptionType;
			// Without an explicit error the code is fixed to DeviceError value 1, and that number
			// then appears in Message.
			_deviceError = (DeviceError)1;
			_daqDeviceExceptionTypeString = ExceptionHelper.ExeptionToString(_daqDeviceExceptionType);
            _errorCodeString = ErrorCodeHelper.ErrorCodeToSuggestionString(_deviceError);
		}

		public override string Message
		{
			get
			{
				// Example: type 3 with error 7 gives "<type text> [3DA7]", followed by a newline
				// and the suggestion only when the suggestion string is non-empty.
				return (_errorCodeString != "")
                    ? (_daqDeviceExceptionTypeString + " [" + (int)_daqDeviceExceptionType + "DA" + (int)_deviceError + "]\n" + _errorCodeString)
                    : (_daqDeviceExceptionTypeString + " [" + (int)_daqDeviceExceptionType + "DA" + (int)_deviceError + "]");
			}
		}
	}
}

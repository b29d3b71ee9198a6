/*
 * An immutable error record with a severity, a code and a message, printed as one line.
 */
using System;
using System.Collections;
using System.Collections.Generic;

namespace A2m.Server
{
	public class Error
	{
		public enum Severity
		{
			WARNING,
			ERROR,
			FATAL
		}

		public enum Code
		{
			CONNECT_ABORT = 0,
			CONNECT_DNS = 1,
			CONNECT_REFUSED = 2,
			CONNECT_SECURITY = 3,
			CONNECT_TIMEOUT = 4,
			CONNECT_UNKNOWN = 5,
			DATA_BAD = 6,
			DISCONNECT = 7,
			DISCONNECT_EXCEPTION = 8,
			DISCONNECT_SOCKET = 9,
			READ_DISPOSE = 10,
			READ_EMPTY = 11,
			READ_EXCEPTION = 12,
			WRITE_EMPTY = 13,
			WRITE_EXCEPTION = 14
		}

		private readonly Severity _severity;
		private readonly Code _code;
		private readonly string _message;

		public Error(Severity severity, Code code, string message)
		{
			_severity = severity;
			_code = code;
			// Null becomes an empty message, so ToString never shows a null.
			_message = message ?? string.Empty;
		}

		public Severity ErrorSeverity { get { return _severity; } }
		public Code ErrorCode { get { return _code; } }
		public string Message { get { return _message; } }

		public override string ToString()
		{
			// Enum names print as declared: ERROR with DATA_BAD and "bad packet" gives "ERROR
			// DATA_BAD: bad packet".
			return _severity + " " + _code + ": " + _message;
		}
	}
}

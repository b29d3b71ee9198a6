/*
 * An exception type that carries only a message, passed on to Exception.
 */
using System;

namespace A2m.Server
{
	public class ConnectionManagerError : Exception
	{
		public ConnectionManagerError(string message) : base(message) { }
	}
}

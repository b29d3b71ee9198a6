using System;
using System.Collections;
using System.Collections.Generic;

namespace A2m.Server
{
	// The result of moving an account's old data to the current game; its kind names the subclass.
	public class MigrationResult
	{
		public readonly string Type;

		public MigrationResult(string type)
		{
			Type = type ?? string.Empty;
		}
	}
}

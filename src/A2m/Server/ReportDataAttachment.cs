using System;

namespace A2m.Server
{
	// One named part of a bug or abuse report.
	public class ReportDataAttachment
	{
		public readonly string Name;
		public readonly byte[] Data;

		public ReportDataAttachment(string name, byte[] data)
		{
			Name = name ?? string.Empty;
			Data = data ?? new byte[0];
		}
	}
}

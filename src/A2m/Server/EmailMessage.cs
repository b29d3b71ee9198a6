using System;
using System.Collections;
using System.Collections.Generic;

namespace A2m.Server
{
	// A whole mail: header, body, and for a gift the card background, the wrapping (Package) and the
	// gifted item. Ids are -1 (or 0 for plain mail) when unused.
	public class EmailMessage
	{
		public EmailHeader EmailHeader;
		public string Body;
		public int BackgroundId;
		public int PackageId;
		public int ItemId;
		public ItemDescription Package;
		public ItemDescription Item;

		public EmailMessage(EmailHeader header, string body, int backgroundId, int packageId, int itemId)
		{
			EmailHeader = header;
			Body = body ?? string.Empty;
			BackgroundId = backgroundId;
			PackageId = packageId;
			ItemId = itemId;
		}

		public override string ToString()
		{
			return "From: " + EmailHeader.From + "\nTo: " + EmailHeader.To + "\nSubject: " + EmailHeader.Subject + "\n\n" + Body;
		}
	}
}

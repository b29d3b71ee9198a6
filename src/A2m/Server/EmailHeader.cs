/*
 * Holds the sender, recipient, subject, id, folder and read state of a mail, built by hand or from
 * a server dictionary.
 */
using System;
using System.Collections;
using System.Collections.Generic;

namespace A2m.Server
{
	// What the inbox shows of a mail.
	public class EmailHeader
	{
		public enum EmailStatus
		{
			Unread = 0,
			Read = 1
		}

		public int MessageId = -1;
		public string From;
		public string To;
		public string Subject;
		public EmailCategory CategoryId = EmailCategory.Inbox;
		public EmailStatus Status = EmailStatus.Unread;

		public EmailHeader(string from, string to, string subject)
		{
			// Null parts become empty strings, so readers of these fields never meet null.
			From = from ?? string.Empty;
			To = to ?? string.Empty;
			Subject = subject ?? string.Empty;
		}

		internal EmailHeader(IDictionary d) : this(Fields.Str(d, "from"), Fields.Str(d, "to"), Fields.Str(d, "subject"))
		{
			MessageId = Fields.Int(d, "id", -1);
			// A missing category gives the enum's zero value, replacing the Inbox initializer; a
			// missing status gives Unread.
			CategoryId = Fields.Enum<EmailCategory>(d, "category");
			Status = Fields.Enum<EmailStatus>(d, "status");
		}
	}
}

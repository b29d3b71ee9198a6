/*
 * Sends mail requests for the played character and turns the answers into events. Every answer
 * first passes through Failed, which raises OnEmailError with the server's error text. Inbox and
 * read answers then stop, while send and delete answers still raise their event with a false
 * result. Gift items and packages in a read mail are resolved through the item handler.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Hashtable = SmartFoxClientAPI.Data.Hashtable;

namespace A2m.Server
{
	// Mail between characters, gifts included: the inbox, reading, sending and deleting.
	public class EmailHandler : Handler
	{
		public delegate void OnGetInboxStatsDelegate(List<EmailHeader> headers);
		public delegate void OnGetMessageDetailDelegate(int messageId, EmailMessage message);
		public delegate void OnSendMessageDelegate(string toChar, bool result);
		public delegate void OnDeleteMessageDelegate(int messageId, bool result);
		public delegate void OnNewMessageReceivedDelegate(EmailHeader header);
		public delegate void OnEmailErrorDelegate(string errMsg);

		public event OnGetInboxStatsDelegate OnGetInboxStats;
		public event OnGetMessageDetailDelegate OnGetMessageDetail;
		public event OnSendMessageDelegate OnSendMessage;
		public event OnDeleteMessageDelegate OnDeleteMessage;
		public event OnNewMessageReceivedDelegate OnNewMessageReceived;
		public event OnEmailErrorDelegate OnEmailError;

		private readonly ItemHandler _items;

		public EmailHandler(GameClient client, ItemHandler items) : base(client)
		{
			_items = items;
			On(Commands.MailInbox, OnInboxAnswer);
			On(Commands.MailRead, OnReadAnswer);
			On(Commands.MailSend, OnSendAnswer);
			On(Commands.MailDelete, OnDeleteAnswer);
			On(Commands.MailNew, data => { if (OnNewMessageReceived != null) OnNewMessageReceived(new EmailHeader(Fields.Obj(data, "header"))); });
		}

		public void GetInboxStats()
		{
			Send(Commands.MailInbox);
		}

		public void GetMessageDetail(int messageId)
		{
			Send(Commands.MailRead, "id", messageId);
		}

		public void SendMessage(EmailMessage message)
		{
			// Sends the header's recipient and subject with the body and the ids of background,
			// package and item, exactly as the message holds them.
			Send(Commands.MailSend, "to", message.EmailHeader.To, "subject", message.EmailHeader.Subject, "body", message.Body,
				"background", message.BackgroundId, "package", message.PackageId, "item", message.ItemId);
		}

		public void DeleteMessage(int messageId)
		{
			Send(Commands.MailDelete, "id", messageId);
		}

		// Reports an answer's error; true when there was one.
		private bool Failed(Hashtable data)
		{
			string error = Fields.Error(data);
			if (string.IsNullOrEmpty(error)) return false;
			if (OnEmailError != null) OnEmailError(error);
			return true;
		}

		private void OnInboxAnswer(Hashtable data)
		{
			if (Failed(data)) return;
			List<EmailHeader> headers = new List<EmailHeader>();
			foreach (IDictionary d in Fields.Objs(data, "headers"))
			{
				headers.Add(new EmailHeader(d));
			}
			if (OnGetInboxStats != null) OnGetInboxStats(headers);
		}

		/// <summary>
		/// Ids of zero or less mean no attachment, so the -1 from a missing field gives null, as
		/// does a handler built without an item source.
		/// </summary>
		private ItemDescription Item(int itemId)
		{
			return itemId > 0 && _items != null ? _items.GetItemFromId(itemId) : null;
		}

		private void OnReadAnswer(Hashtable data)
		{
			if (Failed(data)) return;
			EmailHeader header = new EmailHeader(Fields.Obj(data, "header"));
			// Set locally because the mail has now been opened, overriding the status the header
			// was read with.
			header.Status = EmailHeader.EmailStatus.Read;
			EmailMessage message = new EmailMessage(header, Fields.Str(data, "body"), Fields.Int(data, "background", -1), Fields.Int(data, "package", -1), Fields.Int(data, "item", -1));
			message.Package = Item(message.PackageId);
			message.Item = Item(message.ItemId);
			// The reported id comes from the answer's id field, else from the header's MessageId.
			if (OnGetMessageDetail != null) OnGetMessageDetail(Fields.Int(data, "id", header.MessageId), message);
		}

		private void OnSendAnswer(Hashtable data)
		{
			bool ok = !Failed(data);
			// The result is false whenever the answer carried an error, after OnEmailError has
			// already been raised.
			if (OnSendMessage != null) OnSendMessage(Fields.Str(data, "to"), ok);
		}

		private void OnDeleteAnswer(Hashtable data)
		{
			bool ok = !Failed(data);
			if (OnDeleteMessage != null) OnDeleteMessage(Fields.Int(data, "id", -1), ok);
		}
	}
}

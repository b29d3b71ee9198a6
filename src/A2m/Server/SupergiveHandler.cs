/*
 * Requests the account's system mails and acknowledges single mails, handing each answer to the
 * callback passed with its request. List answers are matched to requests by order through a queue,
 * and acknowledgements by mail id through a dictionary.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Hashtable = SmartFoxClientAPI.Data.Hashtable;

namespace A2m.Server
{
	// Gift mails from the studio: the list waiting for the account, and their acknowledgement, which
	// hands the items over. Each request's answer goes to the callback given with it.
	public class SupergiveHandler : Handler
	{
		public delegate void OnSystemMailListDelegate(Dictionary<int, SystemMail> mails);
		public delegate void OnAcknowledgeMailDelegate(int mailId, bool result);

		private readonly ItemHandler _items;
		/// <summary>
		/// Served first in, first out: a list answer goes to the oldest pending request, and a list
		/// answer that arrives with none pending is dropped.
		/// </summary>
		private readonly Queue<OnSystemMailListDelegate> _listCallbacks = new Queue<OnSystemMailListDelegate>();
		private readonly Dictionary<int, OnAcknowledgeMailDelegate> _ackCallbacks = new Dictionary<int, OnAcknowledgeMailDelegate>();

		public SupergiveHandler(GameClient client, ItemHandler items, LocalizationHandler localization) : base(client)
		{
			_items = items;
			On(Commands.SupergiveMails, OnMailsAnswer);
			On(Commands.SupergiveAck, OnAckAnswer);
		}

		public void RequestSystemMails(OnSystemMailListDelegate callback)
		{
			_listCallbacks.Enqueue(callback);
			Send(Commands.SupergiveMails);
		}

		public void RequestAcknowledgeMail(int mailId, OnAcknowledgeMailDelegate callback)
		{
			// A second request for the same mail before its answer arrives replaces the earlier
			// callback, so only the latest one is called.
			_ackCallbacks[mailId] = callback;
			Send(Commands.SupergiveAck, "id", mailId);
		}

		private void OnMailsAnswer(Hashtable data)
		{
			Dictionary<int, SystemMail> mails = new Dictionary<int, SystemMail>();
			foreach (IDictionary d in Fields.Objs(data, "mails"))
			{
				SystemMail mail = new SystemMail(d, _items);
				// When two mails share an id, the one read last is kept.
				mails[mail.MailId] = mail;
			}
			OnSystemMailListDelegate callback = _listCallbacks.Count > 0 ? _listCallbacks.Dequeue() : null;
			if (callback != null) callback(mails);
		}

		private void OnAckAnswer(Hashtable data)
		{
			int mailId = Fields.Int(data, "id");
			OnAcknowledgeMailDelegate callback;
			if (_ackCallbacks.TryGetValue(mailId, out callback))
			{
				_ackCallbacks.Remove(mailId);
				// The entry is removed before the call, so each callback runs at most once. The
				// result is true only when the answer has no error text, and answers for ids with
				// no pending callback are ignored.
				if (callback != null) callback(mailId, string.IsNullOrEmpty(Fields.Error(data)));
			}
		}
	}
}

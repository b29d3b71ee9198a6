/*
 * Asks the server for stored messages, deletes them by id, and turns each polled entry into a
 * Message plus a typed Notification, raised one at a time. The type string picks the notification:
 * levelUp and specialItem read their own sub-object, and any other type keeps only its name.
 * Moderation messages arrive as raw JSON text.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using A2m.Server.MessageCenter.Proto;
using A2m.Server.Messages;
using Hashtable = SmartFoxClientAPI.Data.Hashtable;

namespace A2m.Server
{
	// The message center: notifications kept by the server for the character (level-ups, special
	// items) until deleted, and moderation messages.
	public class MessageCenterHandler : Handler
	{
		public delegate void OnNotificationDelegate(Message message, Notification notification);
		public delegate void OnModerationMessageDelegate(string moderationJsonMessage);

		public event OnNotificationDelegate OnNotification;
		public event OnModerationMessageDelegate OnModerationMessage;

		public MessageCenterHandler(GameClient client) : base(client)
		{
			On(Commands.MessagesPoll, OnPollAnswer);
			// The JSON is passed on unparsed, with "{}" given to Fields.Str as the fallback value.
			On(Commands.MessagesModeration, data => { if (OnModerationMessage != null) OnModerationMessage(Fields.Str(data, "json", "{}")); });
		}

		public void Poll()
		{
			Send(Commands.MessagesPoll);
		}

		public void DeleteMessage(long messageId)
		{
			Send(Commands.MessagesDelete, "mid", messageId);
		}

		private void OnPollAnswer(Hashtable data)
		{
			foreach (IDictionary d in Fields.Objs(data, "messages"))
			{
				// The mid read here is the id that DeleteMessage sends back to delete this
				// message.
				Message message = new Message(Fields.Long(d, "mid"), Fields.Long(d, "expiry"));
				string type = Fields.Str(d, "type");
				Notification notification;
				if (type == "levelUp")
				{
					notification = new LevelUpNotification(new LevelUp(Fields.Obj(d, "lu")));
				}
				else if (type == "specialItem")
				{
					notification = new SpecialItemNotification(new SpecialItem(Fields.Obj(d, "si")));
				}
				else
				{
					notification = new Notification(type);
				}
				if (OnNotification != null) OnNotification(message, notification);
			}
		}
	}
}

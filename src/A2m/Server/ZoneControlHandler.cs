/*
 * Raises events for the zone's notices, the trade service status and the published version, and
 * asks for the version through GetPublishVersion. Notice and status fields are passed on as they
 * are read, while the version answer is flattened into a dictionary of strings.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Hashtable = SmartFoxClientAPI.Data.Hashtable;

namespace A2m.Server
{
	// Notices of the zone's operators (shutdowns, moves to another level), the state of the trade
	// service and the published content version.
	public class ZoneControlHandler : Handler
	{
		public delegate void OnNotificationDelegate(string action, string forwardLevelName, bool keepLevel, string message, string countdown);
		public delegate void OnTradeServiceStatusDelegate(int tradeServiceStatus);
		public delegate void OnPublishVersionDelegate(Dictionary<string, string> version);

		public event OnNotificationDelegate OnNotification;
		public event OnTradeServiceStatusDelegate OnTradeServiceStatus;
		public event OnPublishVersionDelegate OnPublishVersion;

		public ZoneControlHandler(GameClient client) : base(client)
		{
			// A notice passes on its action, the level to forward to, whether to keep the level,
			// the message and the countdown, all as read from the answer.
			On(Commands.ZoneNotification, data => { if (OnNotification != null) OnNotification(Fields.Str(data, "action"), Fields.Str(data, "level"),
				Fields.Bool(data, "keepLevel"), Fields.Str(data, "message"), Fields.Str(data, "countdown")); });
			On(Commands.ZoneTradeService, data => { if (OnTradeServiceStatus != null) OnTradeServiceStatus(Fields.Int(data, "status")); });
			On(Commands.ZonePublishVersion, OnPublishVersionAnswer);
		}

		public void GetPublishVersion()
		{
			Send(Commands.ZonePublishVersion);
		}

		private void OnPublishVersionAnswer(Hashtable data)
		{
			// Every key of the "version" object is turned into a string and its value read again
			// through Fields.Str. Without that object, the event still fires, with an empty
			// dictionary.
			Dictionary<string, string> version = new Dictionary<string, string>();
			IDictionary parts = Fields.Obj(data, "version");
			if (parts != null)
			{
				foreach (DictionaryEntry part in parts)
				{
					version[Convert.ToString(part.Key)] = Fields.Str(parts, Convert.ToString(part.Key));
				}
			}
			if (OnPublishVersion != null)
			{
				OnPublishVersion(version);
			}
		}
	}
}

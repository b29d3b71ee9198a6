/*
 * Asks the server for descriptive data and turns each answer into an event. Object texts are
 * resolved through the localization and item handlers at answer time. Portal information is routed
 * to the callback of the matching request, and event information is unpacked with its secondary
 * events. Portal requests share per-portal callback queues between RequestPortalInfos and
 * OnPortalInfosAnswer, so answers for one portal are taken to come back in the order they were
 * asked.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Hashtable = SmartFoxClientAPI.Data.Hashtable;

namespace A2m.Server
{
	// Texts of objects and UI names, portal conditions, and the running events of the world.
	public class DescriptionHandler : Handler
	{
		public delegate void OnTextFromUiNameDelegate(string uiName, string name, string text);
		public delegate void OnTextFromGoIdDelegate(string goId, string name, string text, ItemDescription itemDescription);
		public delegate void OnPortalInfosDelegate(PortalInfos portalInfos);
		public delegate void OnEventInfoDelegate(int eventId, bool displayAd, bool displayPopupMenu, bool displayPopupIcon,
			List<SecondaryEventInfo> secondaryEvents, bool displayAutoPopup, string timedEventName);
		public delegate void OnTribeReminderDelegate();

		// A field, not an event: callers hand its current list to LocalRequest.UiLocalizationRequest.
		public OnTextFromUiNameDelegate OnTextFromUiName;
		public event OnTextFromGoIdDelegate OnTextFromGoId;
		public event OnPortalInfosDelegate OnPortalInfos;
		public event OnEventInfoDelegate OnEventInfo;
		public event OnTribeReminderDelegate OnTribeReminder;

		public class SecondaryEventInfo
		{
			public int EventId;
			public bool DisplayAd;
			public bool DisplayIcon;

			public SecondaryEventInfo(int eventId, bool displayAd, bool displayIcon)
			{
				EventId = eventId;
				DisplayAd = displayAd;
				DisplayIcon = displayIcon;
			}
		}

		private readonly LocalizationHandler _localization;
		private readonly ItemHandler _items;
		/// <summary>
		/// Pending portal callbacks per key "goId_levelId", oldest first; a null entry stands for a
		/// request that wants the OnPortalInfos event.
		/// </summary>
		private readonly Dictionary<string, Queue<OnPortalInfosDelegate>> _portalCallbacks = new Dictionary<string, Queue<OnPortalInfosDelegate>>();

		public DescriptionHandler(GameClient client, LocalizationHandler localization, ItemHandler items) : base(client)
		{
			_localization = localization;
			_items = items;
			On(Commands.DescriptionGameObject, OnGameObjectTextAnswer);
			On(Commands.DescriptionPortal, OnPortalInfosAnswer);
			On(Commands.EventInfo, OnEventInfoAnswer);
			On(Commands.TribeReminder, data => { if (OnTribeReminder != null) OnTribeReminder(); });
		}

		public void RequestTextFromGameObjectId(string goId)
		{
			Send(Commands.DescriptionGameObject, "goId", goId);
		}

		// The answer goes to the callback when one is given, else to OnPortalInfos.
		public void RequestPortalInfos(string goId, int levelId, string requester, OnPortalInfosDelegate callback = null)
		{
			// For example goId "p7" and level 3 give "p7_3"; the answer side must build the same
			// key from PortalInfos.GoID and LevelID to find this queue.
			string key = goId + "_" + levelId;
			Queue<OnPortalInfosDelegate> callbacks;
			if (!_portalCallbacks.TryGetValue(key, out callbacks))
			{
				_portalCallbacks[key] = callbacks = new Queue<OnPortalInfosDelegate>();
			}
			// A null callback is queued too, which keeps each answer paired with its own request.
			callbacks.Enqueue(callback);
			Send(Commands.DescriptionPortal, "goId", goId, "levelId", levelId);
		}

		private void OnGameObjectTextAnswer(Hashtable data)
		{
			if (OnTextFromGoId != null)
			{
				// Missing name and text ids fall back to -1 and a missing item id to 0 before the
				// lookups run.
				OnTextFromGoId(Fields.Str(data, "goId"), _localization.GetLocalizationTextById(Fields.Int(data, "nameId", -1)),
					_localization.GetLocalizationTextById(Fields.Int(data, "textId", -1)), _items.GetItemFromId(Fields.Int(data, "itemId")));
			}
		}

		private void OnPortalInfosAnswer(Hashtable data)
		{
			PortalInfos infos = new PortalInfos(data, _items);
			OnPortalInfosDelegate callback = null;
			Queue<OnPortalInfosDelegate> callbacks;
			// An answer with no queued request, or whose queue is already empty, goes to the event
			// instead.
			if (_portalCallbacks.TryGetValue(infos.GoID + "_" + infos.LevelID, out callbacks) && callbacks.Count > 0)
			{
				callback = callbacks.Dequeue();
			}
			if (callback != null)
			{
				callback(infos);
			}
			else if (OnPortalInfos != null)
			{
				OnPortalInfos(infos);
			}
		}

		private void OnEventInfoAnswer(Hashtable data)
		{
			List<SecondaryEventInfo> secondary = new List<SecondaryEventInfo>();
			// Entries that are not dictionaries are skipped; the list is built even when no one
			// listens.
			foreach (IDictionary d in Fields.Objs(data, "secondary"))
			{
				secondary.Add(new SecondaryEventInfo(Fields.Int(d, "eventId"), Fields.Bool(d, "ad"), Fields.Bool(d, "icon")));
			}
			if (OnEventInfo != null)
			{
				OnEventInfo(Fields.Int(data, "eventId"), Fields.Bool(data, "ad"), Fields.Bool(data, "popupMenu"), Fields.Bool(data, "popupIcon"),
					secondary, Fields.Bool(data, "autoPopup"), Fields.Str(data, "timedEvent"));
			}
		}
	}
}

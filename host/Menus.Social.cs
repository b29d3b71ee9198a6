// The start: the social menus that the HUD opens by name (hidden children of the HUD): chat, friends,
// party, mail, gifts, notifications and events; and the XMPP messaging manager kept with the HUD.
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

static partial class Host
{
	static void AddSocialMenus(Dictionary<string, Obj[]> scenes, string scene)
	{
		AddEventBundles();
		AddGiftBundles();
		AddLevelUpMenuBundle();
		scenes[scene] = scenes[scene].Concat(new[]
		{
			// the chat window stays open beside the other menus and leaves the HUD's keys to its log and canned chat (Return sends);
			// the notebook, where a whisper's addressee is picked, leaves them to the chat and to its own search (Return searches)
			O("GlobalHud/HUD", C("HUDWindow", "Chat.BlockInput", false, "Chat.InteractionMenuAll", true, "SocialNoteBook.BlockInput", false, "SocialNoteBookV2.BlockInput", false)),
			// the colours of the party members' name tags and notebook rows, by member number
			O("GlobalHud/HUD", C("HUDWindow", "GroupColor", new[] { Color.yellow, Color.blue, Color.green, Color.red })),
			// the party panel's frame leaves the mouse to what lies under it (the chat's canned lists); its members' parts take their own clicks
			O("GlobalHud/HUD/GroupParty", C("UIContainer", "TriggerTooltip", false)),
			// the quick chat icons that the party panel shows (placeholders)
			O("GlobalHud/HUD/ChatManager", C("ChatManager", "QuickChatIcon", Textures(5).ToArray())),
			// the notifications button opens the container of the events' popups (NotificationProxy, on its parent)
			O("GlobalHud/HUD/19_MapAndNotificationIcon/NotificationButton", C("UIButton", "MessageOnClick", "OpenNotificationContainer")),
			// the XMPP messaging of the slash console's /xmpp commands (JabberManager), kept with the HUD as the console is
			O("GlobalHud/HUD/JabberManager", C("JabberManager")),
			GiftZoneWraps(),
		}).Concat(ChatMenu()).Concat(EmotesWheel()).Concat(SocialNoteBookMenu()).Concat(SocialNoteBookV2Menu()).Concat(SocialContextualMenuV2()).Concat(AutoGroupIcon()).Concat(MailMenu()).Concat(EventMenus()).Concat(NoticeMenus()).ToArray();
	}
}

/*
 * Collects chat traffic from GameGlobals.ChatHandler into two sets of per-channel text logs, one
 * fed by canned messages and one by free-chat messages, and hands the chat window whichever set
 * matches FreeChatActive. Start subscribes to the handler events. Each incoming line is prefixed
 * by channel, copied into the Client channel, optionally shown as a bubble and announced to the
 * chat menu. Update polls Enter and the five quick-chat inputs every frame. OpenChat queues the
 * chat menu and configures it once the HUD reports it built, while server status changes clear
 * both logs and lock the chat button.
 */
using System;
using System.Collections.Generic;
using A2m.Common.ContainerData;
using A2m.Server;
using UnityEngine;

public class ChatManager : MonoBehaviour
{
	private const int CHAT_LOG_SIZE = 100;

	public GameObject BubbleChat3D;

	public GameObject BubbleChat2D;

	public Texture[] QuickChatIcon = new Texture[5];

	public string SelectMonkeyText = "SELECTMONKEY";

	public bool ChatOpened;

	public bool CanChatMinimized;

	public int MaxAmountOfChatBubble = int.MaxValue;

	public List<CannedChatChannel> NoChatBubbleChannel;

	/// <summary>
	/// Per-channel history for canned chat, indexed by the channel's integer value; six slots are
	/// allocated, and Awake fills each one with a list.
	/// </summary>
	private List<string>[] _historyCannedChatLog;

	/// <summary>
	/// Per-channel history for free chat, indexed the same way as the canned history; GetLog
	/// returns this set while FreeChatActive is true.
	/// </summary>
	private List<string>[] _historyLog;

	/// <summary>
	/// Index of the last quick-chat input that was sent; -1 means none yet, so the first press
	/// always passes the throttle in Update.
	/// </summary>
	private int _lastIconIndex;

	private float _lastTimeQuickChat;

	private float _timeBetweenQuickChat;

	private bool _freeChatActive;

	private string _newZone;

	private bool _firstOpen;

	/// <summary>
	/// Name of the last whisper sender other than the local player, set in AddFreeChatLineText.
	/// </summary>
	private string _replyMonkey;

	private UIContainer _hudContainer;

	private bool _chatAvailable;

	private string _msgAvailable;

	private string _msgUnavailable;

	private string _msgBadSentence;

	private string _msgIsDND;

	private string[] QUICK_CHAT;

	private BubbleManager _bubbleManager;

	private bool _defaultOpen;

	/// <summary>
	/// Absolute Time.time at which the timed chat lock ends; -1 means no timer is pending.
	/// </summary>
	private float _lockChatIconForDuration;

	public delegate void OnChatLogUpdateDelegate();

	public bool FreeChatActive
	{
		get
		{
			return this._freeChatActive;
		}
		set
		{
			this._freeChatActive = value;
		}
	}

	public string ReplyMonkey
	{
		get
		{
			return this._replyMonkey;
		}
		set
		{
			this._replyMonkey = value;
		}
	}

	public BubbleManager BubbleManager
	{
		get
		{
			return this._bubbleManager;
		}
	}

	public event OnChatLogUpdateDelegate UpdateLogChat;

	public ChatManager()
	{
		this.NoChatBubbleChannel = new List<CannedChatChannel>(1)
		{
			CannedChatChannel.Emote
		};
		// Only the arrays are allocated here; their lists are created in Awake.
		this._historyCannedChatLog = new List<string>[6];
		this._historyLog = new List<string>[6];
		this._lastIconIndex = -1;
		this._timeBetweenQuickChat = 1.5f;
		this._freeChatActive = true;
		// These key strings are replaced in place by their localized text the first time
		// Localization runs.
		this._newZone = "NEWZONE";
		this._firstOpen = true;
		this._replyMonkey = string.Empty;
		this._chatAvailable = true;
		this._msgAvailable = "AVAILABLE";
		this._msgUnavailable = "UNAVAILABLE";
		this._msgBadSentence = "BADSENTENCE";
		this._msgIsDND = "SOC_Whisper_DND_ON";
		this.QUICK_CHAT = new string[]
		{
			"QuickChat1",
			"QuickChat2",
			"QuickChat3",
			"QuickChat4",
			"QuickChat5"
		};
		this._bubbleManager = new BubbleManager();
		this._lockChatIconForDuration = -1f;
	}

	/// <summary>
	/// Registers this instance as GameFlow.ChatManager and creates an empty list for each of the
	/// six channels in both log sets.
	/// </summary>
	private void Awake()
	{
		GameFlow.ChatManager = this;
		for (int i = 0; i < 6; i++)
		{
			this._historyCannedChatLog[i] = new List<string>();
			this._historyLog[i] = new List<string>();
		}
	}

	/// <summary>
	/// Overwrites each key field with its localized text through the out parameter. _firstOpen is
	/// cleared first, so this runs once; running it again would look up already-localized text as
	/// keys.
	/// </summary>
	private void Localization()
	{
		this._firstOpen = false;
		GameGlobals.LocalizationHandler.GetUIText(this._newZone, out this._newZone);
		GameGlobals.LocalizationHandler.GetUIText(this._msgAvailable, out this._msgAvailable);
		GameGlobals.LocalizationHandler.GetUIText(this._msgUnavailable, out this._msgUnavailable);
		GameGlobals.LocalizationHandler.GetUIText(this.SelectMonkeyText, out this.SelectMonkeyText);
		GameGlobals.LocalizationHandler.GetUIText(this._msgBadSentence, out this._msgBadSentence);
		GameGlobals.LocalizationHandler.GetUIText(this._msgIsDND, out this._msgIsDND);
	}

	private void Start()
	{
		this.AddDelegateListener();
	}

	private void OnEnable()
	{
		GameFlow.ChatManager = this;
	}

	/// <summary>
	/// The first call only localizes the strings and logs nothing. Later calls write a separator
	/// line and the localized zone prefix followed by the level name into the Client channel of
	/// both log sets.
	/// </summary>
	public void NewZone(string displayLevelName)
	{
		if (this._firstOpen)
		{
			this.Localization();
			return;
		}
		this.AddTextInbothLogs(CannedChatChannel.Client, "______________________");
		this.AddTextInbothLogs(CannedChatChannel.Client, this._newZone + displayLevelName);
		if (GameFlow.HUDWindow.Chat.Menu != null && this.UpdateLogChat != null)
		{
			this.UpdateLogChat();
		}
	}

	private void AddTextInbothLogs(CannedChatChannel channel, string text)
	{
		this.AddTextInLog(this._historyCannedChatLog, channel, text);
		this.AddTextInLog(this._historyLog, channel, text);
	}

	/// <summary>
	/// The oldest line is dropped only when the count is already above 100, so a channel settles at
	/// 101 entries: at 101 one line is removed and one is added.
	/// </summary>
	private void AddTextInLog(List<string>[] log, CannedChatChannel channel, string text)
	{
		if (log[(int)channel].Count > 100)
		{
			log[(int)channel].RemoveAt(0);
		}
		log[(int)channel].Add(text);
	}

	/// <summary>
	/// With addSpaces, the message is framed by asterisk lines in the Client channel of both log
	/// sets; listeners are told only while the chat menu exists.
	/// </summary>
	public void SetServerMessage(string serverMessage, bool addSpaces = true)
	{
		if (addSpaces)
		{
			this.AddTextInbothLogs(CannedChatChannel.Client, "**********************");
		}
		this.AddTextInbothLogs(CannedChatChannel.Client, serverMessage);
		if (addSpaces)
		{
			this.AddTextInbothLogs(CannedChatChannel.Client, "**********************");
		}
		if (GameFlow.HUDWindow.Chat.Menu != null && this.UpdateLogChat != null)
		{
			this.UpdateLogChat();
		}
	}

	public void AddFreeChatLineText(CannedChatChannel channelId, string slaveName, string text, bool isValidated)
	{
		this.AddFreeChatLineText(channelId, slaveName, text, isValidated, false);
	}

	/// <summary>
	/// Logs "source: text" into the chat logs without the framing lines and also writes it to the
	/// Unity console.
	/// </summary>
	public void DebugMessage(string source, string text)
	{
		string message = source + ": " + text;
		this.SetServerMessage(message, false);
		Debug.Log(message);
	}

	/// <summary>
	/// Handles a free-chat line: it applies whisper and guild handling, records the line in the
	/// free-chat logs, may show a bubble, remembers whom to reply to and alerts the player.
	/// </summary>
	public void AddFreeChatLineText(CannedChatChannel channelId, string slaveName, string text, bool isValidated, bool fromCannedChat)
	{
		if (channelId == CannedChatChannel.Whisper)
		{
			CharacterData character = GameGlobals.CharacterInfos.PlayerInfos.Character;
			// Do-not-disturb blocks a whisper unless the sender is a member of the local player's
			// group.
			bool isDndBlocking = character.IsInteractionActive(CharacterLightData.InteractionStatus.DND) && (character.Group == null || !character.Group.GetGroupMembers().ContainsKey(slaveName));
			// While blocked or unregistered, a whisper from someone else that is not itself a DND
			// notice is answered with the formatted DND notice and is not logged. Our own DND
			// notice coming back is dropped, and any other whisper continues.
			if (isDndBlocking || !GameGlobals.CharacterInfos.PlayerInfos.Character.Registered)
			{
				bool isFromSelf = slaveName == character.Name;
				bool isDndReply = text.Contains(string.Format(this._msgIsDND, slaveName));
				if (!isFromSelf && !isDndReply)
				{
					GameFlow.ChatManager.SendFreeChatMessage(channelId, string.Format(this._msgIsDND, character.Name), slaveName);
					return;
				}
				if (isFromSelf && isDndReply)
				{
					return;
				}
			}
			// Whispers get a "*" prefix and guild lines a "-" prefix; the prefixed text is what
			// gets logged and shown in bubbles.
			text = "*" + text;
		}
		else if (channelId == CannedChatChannel.Guild)
		{
			text = "-" + text;
		}
		// Channel values past the end of the log array are ignored.
		if (this._historyLog.Length <= (int)channelId)
		{
			return;
		}
		// Every channel except Client and Emote is copied into the Client channel, which serves as
		// the combined view. For example, a validated guild line "hi" lands as "-hi" in both
		// Client and Guild.
		if (channelId != CannedChatChannel.Client && channelId != CannedChatChannel.Emote)
		{
			this.AddTextInLog(this._historyLog, CannedChatChannel.Client, text);
		}
		// Validated lines go into their own channel and make a bubble when they came from canned
		// chat or free chat is on. Rejected lines are stored with the bad-sentence prefix and make
		// no bubble.
		if (isValidated)
		{
			this.AddTextInLog(this._historyLog, channelId, text);
			if (fromCannedChat || GameFlow.ChatManager.FreeChatActive)
			{
				this._bubbleManager.InstanciateBubble(slaveName, text, channelId);
			}
		}
		else
		{
			this.AddTextInLog(this._historyLog, channelId, this._msgBadSentence + " " + text);
		}
		if (channelId == CannedChatChannel.Whisper && slaveName != GameGlobals.Connection.ClientState.Player.Character.Name)
		{
			this._replyMonkey = slaveName;
		}
		if (GameFlow.HUDWindow.Chat.Menu != null && this.UpdateLogChat != null)
		{
			this.UpdateLogChat();
		}
		// When the chat menu is closed, a whisper (with free chat on) or a guild line flashes the
		// chat button and plays a sound. When the menu is open, the menu receives NewMessage with
		// the channel instead.
		if (GameFlow.HUDWindow.Chat.Menu == null && ((channelId == CannedChatChannel.Whisper && this.FreeChatActive) || channelId == CannedChatChannel.Guild))
		{
			GameFlow.HUDWindow.GetSideMenuBar().MenuItems[UIMenuBar.Menus.MB_ChatButton].InteractionButton.SetTutorialFlash(true);
			GameFlow.HUDWindow.PlayUISound("OnNewMail");
		}
		else if (GameFlow.HUDWindow.Chat.Menu != null && ((channelId == CannedChatChannel.Whisper && this.FreeChatActive) || channelId == CannedChatChannel.Guild))
		{
			GameFlow.HUDWindow.Chat.Menu.SendMessage("NewMessage", channelId, SendMessageOptions.DontRequireReceiver);
		}
	}

	/// <summary>
	/// Handles a canned message. It first runs the free-chat path as validated and from canned
	/// chat, so the free-chat logs and bubbles stay in step. It then repeats the prefixing, because
	/// the text parameter there was only a local copy, and records the line in the canned logs.
	/// </summary>
	public void AddLineText(CannedChatChannel channelId, string slaveName, string text)
	{
		this.AddFreeChatLineText(channelId, slaveName, text, true, true);
		if (channelId == CannedChatChannel.Whisper)
		{
			text = "*" + text;
		}
		else if (channelId == CannedChatChannel.Guild)
		{
			text = "-" + text;
		}
		if (channelId != CannedChatChannel.Client && channelId != CannedChatChannel.Emote)
		{
			this.AddTextInLog(this._historyCannedChatLog, CannedChatChannel.Client, text);
		}
		this.AddTextInLog(this._historyCannedChatLog, channelId, text);
		if (GameFlow.HUDWindow.Chat.Menu != null && this.UpdateLogChat != null)
		{
			this.UpdateLogChat();
		}
	}

	/// <summary>
	/// Chooses the canned or free-chat log set from FreeChatActive and returns the live list for
	/// that channel.
	/// </summary>
	public List<string> GetLog(CannedChatChannel channel)
	{
		return (!this.FreeChatActive) ? this._historyCannedChatLog[(int)channel] : this._historyLog[(int)channel];
	}

	public void SendMessage(CannedChatChannel channel, int sentenceID, int specificID, int itemID, string whisperMonkey)
	{
		GameGlobals.ChatHandler.SendMessage(channel, sentenceID, specificID, itemID, whisperMonkey);
	}

	public void SendFavorite(CannedChatChannel channel, int slotId, string whisperMonkey)
	{
		GameGlobals.ChatHandler.SendFavorite(channel, slotId, whisperMonkey);
	}

	public void DeleteFavorite(int slotId)
	{
		GameGlobals.ChatHandler.RemoveFromFavorite(slotId);
	}

	/// <summary>
	/// Only the sentence and specific IDs are forwarded to the handler.
	/// </summary>
	public void SaveFavorite(int categoryID, int sentenceID, int specificID)
	{
		GameGlobals.ChatHandler.SaveToFavorite(sentenceID, specificID);
	}

	private void OnQuickChat(int userId, int iconId)
	{
		// iconId indexes QuickChatIcon, which holds five textures.
		GameFlow.HUDWindow.GroupParty.QuickChatMessage(userId, this.QuickChatIcon[iconId], iconId);
	}

	public void SendFreeChatMessage(CannedChatChannel channel, string msg, string whisperMonkey)
	{
		GameGlobals.ChatHandler.SendFreeMessage(channel, msg, whisperMonkey);
	}

	/// <summary>
	/// Runs only once the HUD exists and its container is displayed. It clears an expired chat-lock
	/// timer, opens chat on Enter, sends quick chats and advances the bubbles.
	/// </summary>
	private void Update()
	{
		if (GameFlow.HUDWindow == null)
		{
			return;
		}
		if (this._hudContainer == null)
		{
			this._hudContainer = GameFlow.HUDWindow.GetComponent<UIContainer>();
		}
		if (!this._hudContainer.GetDisplay())
		{
			return;
		}
		if (this._lockChatIconForDuration != -1f && Time.time > this._lockChatIconForDuration)
		{
			Debug.Log("UNLOCKING CHAT!");
			this._lockChatIconForDuration = -1f;
		}
		this._hudContainer = GameFlow.HUDWindow.GetComponent<UIContainer>();
		if (GameFlow.HUDWindow.InputController.HasBeenPressed("Enter"))
		{
			this.CheckAndSetFocusOnChatWindow();
		}
		for (int i = 0; i < 5; i++)
		{
			if (!(GameFlow.InputController == null) && GameFlow.InputController.HasBeenPressed(this.QUICK_CHAT[i]))
			{
				// A different quick-chat input is sent at once, but the same input is sent again
				// only after 1.5 seconds. For example, input 1 at t=10 is sent, input 1 at t=11 is
				// skipped, and input 2 at t=11 is sent.
				if (this._lastIconIndex != i || this._timeBetweenQuickChat <= Time.time - this._lastTimeQuickChat)
				{
					this._lastIconIndex = i;
					this._lastTimeQuickChat = Time.time;
					GameGlobals.ChatHandler.SendQuickChat(i);
				}
			}
		}
		this._bubbleManager.Update();
	}

	/// <summary>
	/// Opens chat from the keyboard only outside the tutorial, while the server is available, with
	/// the menu closed, outside the newbzone level, with no text field focused, without a
	/// slash-command lock and outside the pet masters arena.
	/// </summary>
	public void CheckAndSetFocusOnChatWindow()
	{
		if (TutorialData.IsTutorialInProgress())
		{
			return;
		}
		if (!this._chatAvailable)
		{
			return;
		}
		if (GameFlow.HUDWindow.Chat.Menu != null)
		{
			return;
		}
		if (GameFlow.LevelName.ToLower().Contains("newbzone"))
		{
			return;
		}
		if (GameGlobals.FocusTextField != null)
		{
			return;
		}
		if (GameFlow.SlashCommands.ChatLock)
		{
			return;
		}
		if (GameFlow.InfoLevel.IsPetMastersArena())
		{
			return;
		}
		this._defaultOpen = false;
		this.OpenChat();
	}

	public void OpenChat()
	{
		if (GameFlow.HUDWindow.IsMenuOpen(GameFlow.HUDWindow.Chat))
		{
			return;
		}
		Debug.Log("-----++++++++++++-------->>>>>>>> OPENING CHAT!");
		// The handler is removed before it is added, so repeated calls leave a single
		// subscription.
		GameFlow.HUDWindow.MenuInstantiateDone -= this.OpenCChat;
		GameFlow.HUDWindow.MenuInstantiateDone += this.OpenCChat;
		if (GameFlow.HUDWindow.IsMenuOpen(GameFlow.HUDWindow.Chat))
		{
			return;
		}
		// The menu is built later; OpenCChat finishes the setup when MenuInstantiateDone fires for
		// it.
		GameFlow.HUDWindow.QueueMenuToOpen(GameFlow.HUDWindow.Chat);
	}

	public void OpenChat(string openCannedChat, bool defaultOpen)
	{
		// Stores the flag that OpenCChat passes to UICanChat and UIChatLog once the menu is built.
		this._defaultOpen = defaultOpen;
		this.OpenChat();
	}

	/// <summary>
	/// Ignores other menus and unsubscribes itself once the chat menu arrives. The canned-chat
	/// panel opens only when free chat is off, minimizing is not allowed and the chat was not
	/// opened in default mode.
	/// </summary>
	private void OpenCChat(string openedMenu, object data)
	{
		if (openedMenu != GameFlow.HUDWindow.Chat.MenuName)
		{
			return;
		}
		GameFlow.HUDWindow.MenuInstantiateDone -= this.OpenCChat;
		UICanChat canChat = GameFlow.HUDWindow.Chat.Menu.GetComponent<UICanChat>();
		canChat.DefaultOpen = this._defaultOpen;
		Debug.Log(string.Concat(new object[]
		{
			"#################### %%%%%%%%%% -----> FreeChatActive : ",
			this.FreeChatActive,
			" CanChatMinimized : ",
			this.CanChatMinimized,
			" _defaultOpen : ",
			this._defaultOpen
		}));
		canChat.OpenCanChat(!this.FreeChatActive && !this.CanChatMinimized && !this._defaultOpen);
		canChat.GetComponent<UIChatLog>().DefaultOpen = this._defaultOpen;
	}

	private void OnChatServerStatus(bool chatServerAvailable)
	{
		GameFlow.Log("=========== Chat Server Status is " + chatServerAvailable);
		// Only a change of status clears every log. Becoming available logs the framed available
		// message and shows a localized popup, while becoming unavailable raises the SERVICE_CHAT
		// notification.
		if (chatServerAvailable != this._chatAvailable)
		{
			for (int i = 0; i < this._historyCannedChatLog.Length; i++)
			{
				this._historyCannedChatLog[i].Clear();
				this._historyLog[i].Clear();
			}
			if (chatServerAvailable)
			{
				this.SetServerMessage(this._msgAvailable, true);
			}
			if (chatServerAvailable)
			{
				string message = string.Empty;
				GameGlobals.LocalizationHandler.GetUIText("ErrorChat113", out message);
				GameFlow.HUDWindow.PopupMessage(message);
			}
			else
			{
				GameGlobals.Notifier.Notify(GameError.Code.SERVICE_CHAT);
			}
		}
		this._chatAvailable = chatServerAvailable;
		// The status is stored before locking, because LockChatIcon reads it.
		if (!this._chatAvailable)
		{
			this.LockChatIcon();
		}
	}

	/// <summary>
	/// Locks the chat button now and sets the time after which Update resets the timer marker.
	/// </summary>
	public void LockChatIconForDuration(float durationInSeconds)
	{
		this.LockChatIcon();
		this._lockChatIconForDuration = Time.time + durationInSeconds;
	}

	public void LockChatIcon()
	{
		// The lock flag follows the server status, so a lock is requested only while chat is
		// unavailable; an open chat menu is closed either way.
		GameFlow.HUDWindow.GetSideMenuBar().LockMenuRequest(this, UIMenuBar.Menus.MB_ChatButton, !this._chatAvailable);
		if (GameFlow.HUDWindow.Chat.Menu != null)
		{
			GameFlow.HUDWindow.QuitMenu(GameFlow.HUDWindow.Chat);
		}
	}

	private void OnApplicationQuit()
	{
		this.RemoveDelegateListener();
		GameFlow.ChatManager = null;
	}

	private void AddDelegateListener()
	{
		// These four subscriptions are undone in OnApplicationQuit. Removal with new delegate
		// instances works because delegates compare equal by target and method.
		GameGlobals.ChatHandler.OnMessage += new ChatHandler.OnMessageDelegate(this.AddLineText);
		GameGlobals.ChatHandler.OnQuickChat += new ChatHandler.OnQuickChatDelegate(this.OnQuickChat);
		GameGlobals.ChatHandler.OnMessageFree += new ChatHandler.OnMessageFreeDelegate(this.AddFreeChatLineText);
		GameGlobals.ChatHandler.OnChatServerStatus += new ChatHandler.OnChatServerStatusDelegate(this.OnChatServerStatus);
	}

	private void RemoveDelegateListener()
	{
		GameGlobals.ChatHandler.OnMessage -= new ChatHandler.OnMessageDelegate(this.AddLineText);
		GameGlobals.ChatHandler.OnQuickChat -= new ChatHandler.OnQuickChatDelegate(this.OnQuickChat);
		GameGlobals.ChatHandler.OnMessageFree -= new ChatHandler.OnMessageFreeDelegate(this.AddFreeChatLineText);
		GameGlobals.ChatHandler.OnChatServerStatus -= new ChatHandler.OnChatServerStatusDelegate(this.OnChatServerStatus);
	}
}

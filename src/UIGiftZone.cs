/*
 * Tracks pending gift, inbox and guest-pass mails for a HUD zone and picks the wrap icon it shows.
 * Start downloads the gift wrap bundle and waits frame by frame until wrap textures are loaded,
 * then subscribes to email, level-change and player events and finds its widgets. Inbox stats and
 * new messages add unseen ids to _messageIds and their headers to _giftInfos, with GiftPack
 * headers placed first. Detail requests then let OnGetMessageDetail set the icon for the first
 * gift and the texture for the newest one. OpenGift opens the receiving menu for the first gift,
 * and Update brings hidden gifts back once their time is up.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

using A2m.Server;
using A2m;

using UnityEngine;

[AddComponentMenu("UI/HUD/Windows/Others/UIGiftZone")]
public class UIGiftZone : MonoBehaviour
{
	#region Variables
	private bool 						_playIntro = true;
	/// <summary>
	/// The first instantiation requests inbox stats. Later instantiations only poll the message
	/// center.
	/// </summary>
	private bool						_inboxRequested = false;
	
	/// <summary>
	/// Used for duplicate checks and the pending count. It is kept in step with _giftInfos by every
	/// add and remove.
	/// </summary>
	private List<int> 					_messageIds = new List<int>();
	/// <summary>
	/// GiftPack headers are inserted at the front and all others appended, so index 0 is the gift
	/// whose icon is shown and which OpenGiftReceiving opens.
	/// </summary>
	private List<EmailHeader> 			_giftInfos = new List<EmailHeader>();
	private Dictionary<string, Texture2D>	_giftWrapsTextures = new Dictionary<string, Texture2D>();
	/// <summary>
	/// Update keeps the zone hidden while this is true. OnChangeLevel sets it on each level change.
	/// </summary>
	private bool						_isInATrail = true;
	private UIContainer					_parentContainer;
	private UILabel						_giftIcon;
	/// <summary>
	/// Index in _giftInfos of the most recently received message, or -1 when there is none. Front
	/// insertions and OnGiftRemovedAt keep it pointing at the same header.
	/// </summary>
	private int 						_newGiftIndex = -1;
	private Texture2D  					_newGiftTexture;
	private UITransitionHandler			_uiGiftZoneTransitionhandler;
	/// <summary>
	/// Incremented for each newly tracked message. Update decrements it once per frame while it
	/// raises a toast.
	/// </summary>
	private int							_totalNumberOfNewGiftNotifications = 0;
	public string						GiftWrapsPrefabName = string.Empty;

	/// <summary>
	/// Holds a hidden gift's header until a deadline on the local clock. SetTime(20) makes
	/// IsExpired true from 20 seconds after the call, and calling SetTime again restarts the wait.
	/// </summary>
	private class HiddenEmailInfo
	{
		public int 			_messageId;
		public EmailHeader 	_emailHeader;
		public DateTime		_dateTime;

		public HiddenEmailInfo(int messageId, EmailHeader emailHeader, int seconds)
		{
			_messageId		= messageId;
			_emailHeader	= emailHeader;
			SetTime(seconds);
		}

		public void SetTime(int seconds)
		{
			_dateTime = DateTime.Now.AddSeconds(seconds);
		}

		public bool IsExpired()
		{
			// CompareTo returning zero counts as expired, so the deadline instant itself already
			// qualifies.
			return DateTime.Now.CompareTo(_dateTime) >= 0;
		}
	}

	/// <summary>
	/// One entry per hidden message id.
	/// </summary>
	private Dictionary<int, HiddenEmailInfo>	hiddenEmailInfoList = new Dictionary<int, HiddenEmailInfo>();

	/// <summary>
	/// Name of the first wrap in the bundle, used as the fallback texture key.
	/// </summary>
	private string	_defaultName;

	#endregion

	#region Accessors

	public List<EmailHeader> GiftInfos
	{
		get { return _giftInfos; }
	}

	#endregion

	// Always called
	#region UNITY FUNCTION
	private IEnumerator Start()
	{
		GameFlow.SceneData.AssetBundleDownloadManager.StartDownloadOfThisBundle(OnGiftWrapsDownloaded, null, GiftWrapsPrefabName, false);

		// Subscriptions and widget lookups wait until at least one wrap texture is loaded. No
		// inbox event is handled before an icon can be chosen.
		while(_giftWrapsTextures.Count == 0)
		{
			yield return null;
		}

		GameGlobals.EmailHandler.OnGetInboxStats += OnGetInboxStats;
		GameGlobals.EmailHandler.OnNewMessageReceived += OnNewMessageReceived;
		
		GameFlow.OnChangeLevel += OnChangeLevel;
		GameFlow.PlayerInstantiated += PlayerInstantiated;
		
		_parentContainer = gameObject.GetComponent<UIContainer>();
		_uiGiftZoneTransitionhandler = gameObject.GetComponent<UITransitionHandler>();
		_giftIcon = transform.FindChild("GiftIcon").GetComponent<UILabel>();
	}

	private void OnGiftWrapsDownloaded(string name, System.Object data)
	{
		// Callbacks for any other bundle name are ignored.
		if (GiftWrapsPrefabName == name)
		{
			var prefab = GameFlow.SceneData.AssetBundleDownloadManager.GetMainAsset(name) as GameObject;

			GiftingWrapSettings giftWrapSettings = prefab.GetComponent<GiftingWrapSettings>();

			if (giftWrapSettings.WrapsSettings.Count > 0)
			{
				_defaultName = giftWrapSettings.WrapsSettings[0].WrapObject.name;
			}

			for (int i = 0; i < giftWrapSettings.WrapsSettings.Count; i++)
			{
				_giftWrapsTextures.Add(giftWrapSettings.WrapsSettings[i].WrapObject.name, giftWrapSettings.WrapsSettings[i].WrapTextures);
			}
		}
	}

	// Character instantiated
	public void PlayerInstantiated(bool isIntantiated)
	{
		if(isIntantiated)
		{
			if(!_inboxRequested)
				GameGlobals.EmailHandler.GetInboxStats();
			
			GameGlobals.MessageCenterHandler.Poll();
			_inboxRequested = true;
		}
	}
	
	private void OnChangeLevel()
	{
		// Re-read on every level change, so the zone follows the player's trail state.
		_isInATrail = PlayerStatus.IsInATrail();
		_playIntro = true;		
	}
	
	/// <summary>
	/// Handles only the Inbox, GiftPack and GuestPass categories and skips ids already tracked. For
	/// example, if _newGiftIndex is 1 and a GiftPack is inserted at 0, it becomes 2 and still names
	/// the same header. Every new id also adds one notification.
	/// </summary>
	public void OnGetInboxStats(List<EmailHeader> headers)
	{
		foreach(EmailHeader header in headers)
		{
			if(header.CategoryId == EmailCategory.Inbox || header.CategoryId == EmailCategory.GiftPack || header.CategoryId == EmailCategory.GuestPass)
			{
				if(!_messageIds.Contains(header.MessageId))
				{
					_totalNumberOfNewGiftNotifications += 1;
					_messageIds.Add(header.MessageId);

					if(header.CategoryId == EmailCategory.GiftPack)
					{
						_giftInfos.Insert(0, header);
						if(_newGiftIndex >= 0)
							_newGiftIndex++;
					}
					else
						_giftInfos.Add(header);

					GameFlow.HUDWindow.NotificationProxy.AccumlateGiftRecieving(header.MessageId);
				}
			}
		}
		
		// This is _messageIds, which leaves out hidden gifts.
		if(_messageIds.Count > 0)
			GameGlobals.EmailHandler.GetMessageDetail(_giftInfos[0].MessageId);
	}
	
	/// <summary>
	/// Also called by ShowExpiredHiddenEmail to restore a hidden gift. For example, with [A, B] a
	/// new GuestPass C is appended and _newGiftIndex becomes 2, while a new GiftPack D goes to
	/// index 0 and _newGiftIndex becomes 0. Details are then requested for both the first and the
	/// new header, which can be the same id.
	/// </summary>
	public void OnNewMessageReceived(EmailHeader header)
	{
		if(header.CategoryId == EmailCategory.Inbox || header.CategoryId == EmailCategory.GiftPack || header.CategoryId == EmailCategory.GuestPass)
		{
			if(!_messageIds.Contains(header.MessageId))
			{
				_totalNumberOfNewGiftNotifications += 1;
				
				_messageIds.Add(header.MessageId);
				
				if(header.CategoryId == EmailCategory.GiftPack)
				{
					_giftInfos.Insert(0, header);
					_newGiftIndex = 0;
				}
				else
				{
					_giftInfos.Add(header);
					_newGiftIndex = _giftInfos.Count - 1;
				}

				GameFlow.HUDWindow.NotificationProxy.AccumlateGiftRecieving(header.MessageId);

				GameGlobals.EmailHandler.GetMessageDetail(_giftInfos[0].MessageId);
				GameGlobals.EmailHandler.GetMessageDetail(_giftInfos[_newGiftIndex].MessageId);
			}
		}
	}
	
	/// <summary>
	/// A reply for the first header sets the zone icon, and a reply for the newest header sets
	/// _newGiftTexture. When both are index 0, the first check wins. A package prefab name with no
	/// wrap falls back to the default wrap texture.
	/// </summary>
	public void OnGetMessageDetail(int messageId, EmailMessage message)
	{
		if(_giftInfos.Count > 0)
		{
			if(_giftInfos[0].MessageId == messageId)
			{
				if (_giftWrapsTextures.ContainsKey(message.Package.PrefabName))
				{
					_giftIcon.ChangeNormalBackground(_giftWrapsTextures[message.Package.PrefabName]);
				}
				else 
				{
					Debug.LogWarning("using default gift icon in giftzone because " + message.Package.PrefabName + " icon missing");
					_giftIcon.ChangeNormalBackground(_giftWrapsTextures[_defaultName]);
				}

				
				GameFlow.HUDWindow.UpdateNotificationDisplay();
			}
			else if(_newGiftIndex >= 0 && _newGiftIndex < _giftInfos.Count && _giftInfos[_newGiftIndex].MessageId == messageId)
			{
				if (_giftWrapsTextures.ContainsKey(message.Package.PrefabName))
				{
					_newGiftTexture = _giftWrapsTextures[message.Package.PrefabName];
				}
				else
				{
					Debug.LogWarning("using default gift icon in giftzone because " + message.Package.PrefabName + " icon missing");
					_newGiftTexture = _giftWrapsTextures[_defaultName];
				}

				GameFlow.HUDWindow.UpdateNotificationDisplay();
			}
		}
	}
	
	/// <summary>
	/// Removing the handler before adding it keeps at most one subscription, even after repeated
	/// calls.
	/// </summary>
	public void OpenGift()
	{
		if(!GameFlow.HUDWindow.IsMenuOpen(GameFlow.HUDWindow.GiftReceiving))
		{
			GameFlow.HUDWindow.MenuInstantiateDone -= OpenGiftReceiving;
			GameFlow.HUDWindow.MenuInstantiateDone += OpenGiftReceiving;
			GameFlow.HUDWindow.OpenMenu(GameFlow.HUDWindow.GiftReceiving);
		}
	}
	
	/// <summary>
	/// Unsubscribes only when the receiving menu itself finished instantiating and a gift is
	/// pending. It then hands the first header's id to that window.
	/// </summary>
	public void OpenGiftReceiving(string menuOpened, System.Object data)
	{
		if(menuOpened == GameFlow.HUDWindow.GiftReceiving.MenuName && _giftInfos.Count > 0)
		{
			GameFlow.HUDWindow.MenuInstantiateDone -= OpenGiftReceiving;
				
			UIGiftReceiving gift = GameFlow.HUDWindow.GiftReceiving.Menu.GetComponent<UIGiftReceiving>();
			gift.GiftMailId = _giftInfos[0].MessageId;
		}
	}

	/// <summary>
	/// Does nothing when the id is not in _giftInfos. An id already hidden has its timer restarted
	/// instead of getting a second entry.
	/// </summary>
	public void HideCurrentGift(int giftMailId, int seconds)
	{
		EmailHeader email = null;

		for(int i = 0; i < _giftInfos.Count; i++)
		{
			if(_giftInfos[i].MessageId == giftMailId)
			{
				email = _giftInfos[i];
				break;
			}
		}

		if(email != null)
		{
			HiddenEmailInfo info = null;

			if (hiddenEmailInfoList.ContainsKey(giftMailId))
			{
				info = hiddenEmailInfoList[giftMailId];
			}
			
			if(info == null)
			{
				info = new HiddenEmailInfo(giftMailId, email, seconds);

				hiddenEmailInfoList.Add(giftMailId, info);
			}
			else
			{
				info.SetTime(seconds);
			}

			// The header leaves _giftInfos and its id leaves _messageIds, so GetEmailCount
			// leaves it out; when it expires, OnNewMessageReceived adds it back.
			int index = _giftInfos.IndexOf(email);
			_giftInfos.RemoveAt(index);
			OnGiftRemovedAt(index);
			_messageIds.Remove(giftMailId);

			// Refreshes the icon for whichever gift is now first.
			if(_messageIds.Count > 0)
				GameGlobals.EmailHandler.GetMessageDetail(_giftInfos[0].MessageId);
		}
	}

	/// <summary>
	/// Drops the gift from the list, the hidden table and the id list, then refreshes the icon for
	/// the new first gift.
	/// </summary>
	public void RemoveCurrentGift(int GiftMailId)
	{
		for(int i = 0; i < _giftInfos.Count; i++)
		{
			if(_giftInfos[i].MessageId == GiftMailId)
			{
				_giftInfos.RemoveAt(i);
				OnGiftRemovedAt(i);
				break;
			}
		}

		if(hiddenEmailInfoList.ContainsKey(GiftMailId))
			hiddenEmailInfoList.Remove(GiftMailId);

		_messageIds.Remove(GiftMailId);

		if(_messageIds.Count > 0)
			GameGlobals.EmailHandler.GetMessageDetail(_giftInfos[0].MessageId);
	}

	/// <summary>
	/// For example, with _newGiftIndex 3, removing index 1 makes it 2, removing index 3 makes it
	/// -1, and removing index 5 leaves it at 3.
	/// </summary>
	private void OnGiftRemovedAt(int index)
	{
		if(index < _newGiftIndex)
			_newGiftIndex--;
		else if(index == _newGiftIndex)
			_newGiftIndex = -1;
	}

	void Update()
	{
		// The zone shows only while notifications are pending, the player is not in a trail, and
		// the bottom HUD is displayed.
		bool displayWindow = _totalNumberOfNewGiftNotifications > 0 && !_isInATrail && GameFlow.HUDWindow.BottomHudDisplayed;

		if(_uiGiftZoneTransitionhandler != null)
		{
			if(displayWindow)
			{
				_uiGiftZoneTransitionhandler.SetTransition(displayWindow);
				
				// While the receiving menu is closed, each frame consumes one pending notification
				// and raises one toast.
				if(displayWindow && !GameFlow.HUDWindow.IsMenuOpen(GameFlow.HUDWindow.GiftReceiving))
				{
					if(Debug.isDebugBuild)
						Debug.Log("Getting gifts");

					_totalNumberOfNewGiftNotifications -= 1;
					
					GameFlow.HUDWindow.ToasterEventsProxy.OnGiftRecieved();
				}
			}
			else
			{
				// Hiding waits for any running transition to finish first.
				if(!_uiGiftZoneTransitionhandler.IsInTransition())
				{
					_uiGiftZoneTransitionhandler.SetTransition(false);
				}
			}
		}

		ShowExpiredHiddenEmail();
	}

	private void ShowExpiredHiddenEmail()
	{
		try 
		{
			if (hiddenEmailInfoList == null || hiddenEmailInfoList.Count == 0)
				return;

			// The query is copied with ToList before the loop because the loop removes entries
			// from the dictionary it reads.
			var queryList = from entry in hiddenEmailInfoList where entry.Value != null && entry.Value.IsExpired() select entry;

			foreach (var entry in queryList.ToList())
			{
				hiddenEmailInfoList.Remove(entry.Value._messageId);
				OnNewMessageReceived(entry.Value._emailHeader);
			}

		}
		catch (Exception e)
		{
			// Errors are logged instead of thrown, so Update keeps running every frame.
			Debug.LogError("An unknown error occured while verifying hidden email: " + e.Message);
		}

	}

	void OnApplicationQuit()
	{
		GameGlobals.EmailHandler.OnGetInboxStats -= OnGetInboxStats;
		GameGlobals.EmailHandler.OnNewMessageReceived -= OnNewMessageReceived;
		GameFlow.PlayerInstantiated -= PlayerInstantiated;
		
		GameFlow.OnChangeLevel -= OnChangeLevel;
	}
	#endregion
	
	#region MISC GETTERS AND SETTERS
	
	/// <summary>
	/// Counts tracked ids only; hidden gifts are not included.
	/// </summary>
	public int GetEmailCount()
	{
		return _messageIds.Count;
	}
	
	/// <summary>
	/// Returns the newest gift's texture unless the current gift is asked for or no such texture
	/// exists. Otherwise it returns the zone icon's texture.
	/// </summary>
	public Texture2D GetGiftIcon(bool currentGiftIsRequested)
	{
		if(!currentGiftIsRequested && _newGiftTexture != null)
		{
			return _newGiftTexture;
		}
		
		return _giftIcon.GetNormalBackground();
	}
	#endregion
}

/*
 * Drives a canned-chat menu in which the player builds a chat line by stepping from a category to
 * a sentence and optionally a specific, or by picking a saved favorite, then sends it through
 * GameFlow.ChatManager. SelectWord and ShowFavorite rebuild the button list for each level,
 * ChangeSelection tracks the highlighted row and whether Enter can send from it, and ChangeTab
 * walks back or forward between levels. They all share _indexTab and the _indexSelectedByTab
 * slots, which hold the chosen key for each finished level and the highlighted row for the level
 * on screen. Update mirrors the container's visibility and turns Enter, arrow keys and mouse hover
 * into the same calls that button clicks make. Favorite-save results come back through the
 * ChatHandler.OnFavoriteSaved event.
 */
using A2m.Server;
using System;
using System.Collections.Generic;
using System.Globalization;
using UnityEngine;

[AddComponentMenu("UI/HUD/Windows/SubWindow/Chat/UICanChat")]
public class UICanChat : MonoBehaviour
{
	public bool DefaultOpen
	{
		get
		{
			return this._defaultOpen;
		}
		set
		{
			this._defaultOpen = value;
		}
	}

	/// <summary>
	/// Subscribes to favorite-save results once, when the component wakes; OnDisable and
	/// OnApplicationQuit remove the subscription.
	/// </summary>
	private void Awake()
	{
		this.AddDelegateListener();
	}

	/// <summary>
	/// Looks up and caches the child widgets by their hierarchy paths. _init makes later calls
	/// return at once; UpdateMonkeyWhisper, OpenCanChat and Start call it before they touch those
	/// widgets.
	/// </summary>
	private void Init()
	{
		if (!this._init)
		{
			this._init = true;
			this._canChatMask = base.transform.FindChild("CanChatMask").GetComponent<UIContainer>();
			this._canChatMask.UpdateChilds();
			this._canChatContainer = base.transform.FindChild("CanChatMask/CannedChatMask/CanChatContainer").GetComponent<UIContainer>();
			this._transition = this._canChatContainer.GetComponent<UITransitionHandler>();
			// Row pitch for every list: the height of the tab-0 prefab button plus a 1-pixel gap,
			// so a 19-pixel button gives rows 20 pixels apart.
			this._heightButton = this.CannedChatItemPrefab[0].GetComponent<UIButton>().RenderWindow.WindowParams.height + 1f;
			this._backButton = this._canChatMask.transform.FindChild("BackButton").GetComponent<UIButton>();
			this._canChatButton = base.transform.FindChild("CanChatButton").GetComponent<UIButton>();
			this._cannedChatSentenceMask = this._canChatMask.transform.FindChild("CannedChatMask").GetComponent<UIContainer>();
			// How many whole rows fit in the visible sentence mask; a 200-pixel mask with 20-pixel
			// rows gives 10, and a sentence list shorter than that hides the scroll arrows.
			this._numberOfItemsToShowArrows = Mathf.FloorToInt(this._cannedChatSentenceMask.RenderWindow.WindowParams.height / this._heightButton);
			this._arrowDown = this._canChatMask.transform.FindChild("DownButton").GetComponent<UIButton>();
			this._arrowUp = this._canChatMask.transform.FindChild("UpButton").GetComponent<UIButton>();
			this._sentence = this._canChatMask.transform.FindChild("Sentence").GetComponent<UILabel>();
			this._sendButton = this._canChatMask.transform.FindChild("SendButton").GetComponent<UIButton>();
			this._favButton = this._canChatMask.transform.FindChild("FavButton").GetComponent<UIButton>();
			this._chat = base.GetComponent<UIChatLog>();
			// Both fields start out holding localization keys and are overwritten here with the
			// localized text, so they hold usable text only after Init has run.
			GameGlobals.LocalizationHandler.GetUIText(this._MonkeyBlocked, out this._MonkeyBlocked);
			GameGlobals.LocalizationHandler.GetUIText(this._chatToManyFavoritesError, out this._chatToManyFavoritesError);
			// Send and favorite buttons stay hidden until a message is complete and
			// EndConstructMessageButton shows them.
			this._sendButton.SetDisplay(false);
			this._favButton.SetDisplay(false);
		}
	}

	/// <summary>
	/// Rebuilds the preview label from the current selection. On the whisper channel the reply
	/// target's name and a newline come first, then the sentence text for the category and sentence
	/// keys in slots 0 and 1, plus the specific text from slot 2 when it exists. If that sentence
	/// lookup fails, the favorite keyed by slot 4 is shown instead; with neither, only the prefix
	/// remains. Resetting the colour to white and _timerRed to zero ends any red error shown by
	/// SendMessage.
	/// </summary>
	public void UpdateMonkeyWhisper()
	{
		string sentenceText = string.Empty;
		string whisperPrefix = string.Empty;
		this.Init();
		if (this._chat.GetCurrentChannel() == CannedChatChannel.WHISPER)
		{
			whisperPrefix = whisperPrefix + GameFlow.ChatManager.ReplyMonkey + Environment.NewLine;
		}
		if (GameGlobals.ChatHandler.GetCannedChatDic.ContainsKey(this._indexSelectedByTab[0]) && GameGlobals.ChatHandler.GetCannedChatDic[this._indexSelectedByTab[0]].Sentences.ContainsKey(this._indexSelectedByTab[1]))
		{
			sentenceText += GameGlobals.ChatHandler.GetCannedChatDic[this._indexSelectedByTab[0]].Sentences[this._indexSelectedByTab[1]].Text;
			if (GameGlobals.ChatHandler.GetCannedChatDic[this._indexSelectedByTab[0]].Sentences[this._indexSelectedByTab[1]].Specifics.ContainsKey(this._indexSelectedByTab[2]))
			{
				sentenceText = sentenceText + " " + GameGlobals.ChatHandler.GetCannedChatDic[this._indexSelectedByTab[0]].Sentences[this._indexSelectedByTab[1]].Specifics[this._indexSelectedByTab[2]].Text;
			}
		}
		else if (ChatHandler.GetFavorites() != null && ChatHandler.GetFavorites().Count > 0 && ChatHandler.GetFavorites().ContainsKey(this._indexSelectedByTab[4]))
		{
			sentenceText += ChatHandler.GetFavorites()[this._indexSelectedByTab[4]].Text;
		}
		this._sentence.SetDisplay(true);
		this._sentence.Content.text = whisperPrefix + sentenceText;
		this._sentence.Style.normal.textColor = Color.white;
		this._timerRed = 0f;
	}

	/// <summary>
	/// Scrolls the list 14 pixels per call and clamps y between 0 and -(container height - mask
	/// height), so the container never moves past either end of the mask. For a 300-pixel list in a
	/// 200-pixel mask, Down from -98 would reach -112 and is clamped to -100.
	/// </summary>
	public void MoveCannedChat(string movement)
	{
		switch (movement)
		{
		case "Up":
			this._canChatContainer.RenderWindow.WindowParams.y = this._canChatContainer.RenderWindow.WindowParams.y + 14f;
			if (this._canChatContainer.RenderWindow.WindowParams.y > 0f)
			{
				this._canChatContainer.RenderWindow.WindowParams.y = 0f;
			}
			break;
		case "Down":
			this._canChatContainer.RenderWindow.WindowParams.y = this._canChatContainer.RenderWindow.WindowParams.y - 14f;
			if (this._canChatContainer.RenderWindow.WindowParams.y < -(this._canChatContainer.RenderWindow.WindowParams.height - this._cannedChatSentenceMask.RenderWindow.WindowParams.height))
			{
				this._canChatContainer.RenderWindow.WindowParams.y = -(this._canChatContainer.RenderWindow.WindowParams.height - this._cannedChatSentenceMask.RenderWindow.WindowParams.height);
			}
			break;
		}
	}

	/// <summary>
	/// Slot 4 holds -1 whenever no favorite is chosen; ResetCanChatParams, ChangeTab and the send
	/// paths put that value back.
	/// </summary>
	public void Start()
	{
		this.Init();
		this._indexSelectedByTab[4] = -1;
	}

	/// <summary>
	/// String overload for button messages, whose data is text; bool.Parse accepts "true" or
	/// "false" in any letter case and throws on anything else.
	/// </summary>
	public void OpenCanChat(string boolean)
	{
		this.OpenCanChat(bool.Parse(boolean));
	}

	/// <summary>
	/// Closing clears both readiness flags, hides the panel, releases the input block held by this
	/// component and resets every selection slot. Opening hides the send and favorite buttons, puts
	/// the preview label back at its list-mode height of 218, blocks other input and builds the
	/// category list with row 0 highlighted. ChatManager.CanChatMinimized is kept as the inverse of
	/// open.
	/// </summary>
	public void OpenCanChat(bool open)
	{
		GameFlow.ChatManager.CanChatMinimized = !open;
		this.Init();
		if (!open)
		{
			this._readyToSend = false;
			this._halfReady = false;
			this._canChatMask.SetDisplay(false);
			if (GameFlow.InputController != null)
			{
				GameFlow.InputController.BlockInput(false, this);
			}
			this._displayCanChat = false;
			this.ResetCanChatParams();
		}
		else
		{
			this._sendButton.SetDisplay(false);
			this._favButton.SetDisplay(false);
			this._sentence.RenderWindow.WindowParams.y = 218f;
			this._canChatMask.SetDisplay(true);
			GameFlow.InputController.BlockInput(true, this);
			this.SelectWord(-1, 0, string.Empty);
			this.ChangeSelection(0);
		}
	}

	/// <summary>
	/// Records a choice and rebuilds the list for the next level. tab is the level the choice came
	/// from: -1 opens the category root, 0 is a chosen category, 1 a sentence, 2 a specific and 4 a
	/// favorite. _indexTab becomes tab + 1. For tabs 0 to 2 and 4, wordId is stored as the chosen
	/// key before the preview is refreshed. text only picks the slide direction: empty slides up
	/// from below, otherwise moving back slides in from the left and moving forward from the right.
	/// </summary>
	public void SelectWord(int tab, int wordId, string text)
	{
		int previousTab = this._indexTab;
		this._indexTab = tab + 1;
		if (tab > -1 && tab < 3)
		{
			this._indexSelectedByTab[tab] = wordId;
			this.UpdateMonkeyWhisper();
		}
		else if (tab == -1)
		{
			this.UpdateMonkeyWhisper();
		}
		else if (tab == 4)
		{
			this._indexSelectedByTab[4] = wordId;
			this.UpdateMonkeyWhisper();
		}
		else
		{
			this.UpdateMonkeyWhisper();
		}
		// Old rows and arrows are removed before new ones are laid out from y = 0.
		this.DeleteOldButton();
		float posY = 0f;
		float posX = 0f;
		switch (tab)
		{
		// Root list: a Favorites entry first, then one row per category. A category without
		// sentences gets no arrow and, as a tab-0 row, no click message. With no categories at
		// all, the menu goes straight to send mode and the list is hidden.
		case -1:
		{
			Dictionary<int, CategoryNode> categories = GameGlobals.ChatHandler.GetCannedChatDic;
			if (categories == null || categories.Count <= 0)
			{
				this._backButton.SetDisplay(false);
				this.EndConstructMessage(true);
				this._canChatContainer.UpdateChilds();
				this._displayCanChat = false;
				return;
			}
			// The Favorites row carries key "0" and the ShowFavorite message, and it is clickable
			// only while at least one favorite exists.
			this.CreateButtonList(ref posY, posX, "0", "Favorites", "ShowFavorite", 0, ChatHandler.GetFavorites().Count > 0);
			this._listButton[0].Style.normal.background = null;
			this._listButton[0].Style.onNormal.background = null;
			this._listButton[0].Style.onFocused.background = this.SelectedBackground;
			foreach (KeyValuePair<int, CategoryNode> keyValuePair in categories)
			{
				this.CreateButtonList(ref posY, posX, keyValuePair.Key.ToString(), keyValuePair.Value.Text, "SelectCategory", 0, categories[keyValuePair.Key].Sentences.Count > 0);
			}
			this._backButton.SetDisplay(true);
			// Back at the root reopens the menu, which rebuilds it from the start.
			this._backButton.MessageOnClick = "OpenCanChat";
			this._backButton.MessageDataOnClick = "true";
			this._arrowUp.SetDisplay(true);
			this._arrowDown.SetDisplay(true);
			break;
		}
		// A category was chosen, so its sentences are listed and Back returns to the root through
		// ChangeTab("0"). A category without sentences is already a complete message, so the send
		// controls appear and the list is hidden.
		case 0:
		{
			this._backButton.SetDisplay(true);
			this._backButton.MessageOnClick = "ChangeTab";
			this._backButton.MessageDataOnClick = "0";
			Dictionary<int, SentenceNode> sentences = GameGlobals.ChatHandler.GetCannedChatDic[this._indexSelectedByTab[0]].Sentences;
			if (sentences == null || sentences.Count <= 0)
			{
				this.EndConstructMessage(true);
				this._canChatContainer.UpdateChilds();
				this._displayCanChat = false;
				return;
			}
			foreach (KeyValuePair<int, SentenceNode> keyValuePair in sentences)
			{
				this.CreateButtonList(ref posY, posX, keyValuePair.Key.ToString(), keyValuePair.Value.Text, "SelectSentence", 1, sentences[keyValuePair.Key].Specifics.Count > 0);
			}
			// Arrows appear only when the sentences can overflow the mask, counted in rows; the
			// specifics case below compares heights instead.
			if (sentences.Count < this._numberOfItemsToShowArrows)
			{
				this._arrowUp.SetDisplay(false);
				this._arrowDown.SetDisplay(false);
			}
			else
			{
				this._arrowUp.SetDisplay(true);
				this._arrowDown.SetDisplay(true);
			}
			break;
		}
		// A sentence was chosen, so its specifics are listed. A sentence without specifics
		// completes the message, and one flagged OpenInventory also opens the chat trade menu.
		case 1:
		{
			this._backButton.SetDisplay(true);
			this._backButton.MessageOnClick = "ChangeTab";
			this._backButton.MessageDataOnClick = "1";
			SentenceNode sentence = GameGlobals.ChatHandler.GetCannedChatDic[this._indexSelectedByTab[0]].Sentences[this._indexSelectedByTab[1]];
			if (sentence == null || sentence.Specifics.Count <= 0)
			{
				if (sentence != null && sentence.OpenInventory)
				{
					GameFlow.HUDWindow.OpenMenu(GameFlow.HUDWindow.ChatTrade);
				}
				this.EndConstructMessage(true);
				this._canChatContainer.UpdateChilds();
				this._displayCanChat = false;
				return;
			}
			foreach (KeyValuePair<int, SpecificNode> keyValuePair in sentence.Specifics)
			{
				this.CreateButtonList(ref posY, posX, keyValuePair.Key.ToString(), keyValuePair.Value.Text, "SelectSpecific", 2, false);
			}
			if (this._canChatContainer.RenderWindow.WindowParams.height < this._cannedChatSentenceMask.RenderWindow.WindowParams.height)
			{
				this._arrowUp.SetDisplay(false);
				this._arrowDown.SetDisplay(false);
			}
			else
			{
				this._arrowUp.SetDisplay(true);
				this._arrowDown.SetDisplay(true);
			}
			break;
		}
		// A specific was chosen, so the message is complete: the list is hidden, Back returns to
		// the specifics list, and a specific flagged OpenInventory opens the chat trade menu.
		case 2:
			this._arrowUp.SetDisplay(false);
			this._arrowDown.SetDisplay(false);
			this.EndConstructMessage(true);
			this._backButton.MessageOnClick = "ChangeTab";
			this._backButton.MessageDataOnClick = "2";
			this._canChatContainer.UpdateChilds();
			this._displayCanChat = false;
			this._backButton.SetDisplay(true);
			if (GameGlobals.ChatHandler.GetCannedChatDic[this._indexSelectedByTab[0]].Sentences[this._indexSelectedByTab[1]].Specifics[this._indexSelectedByTab[2]].OpenInventory)
			{
				GameFlow.HUDWindow.OpenMenu(GameFlow.HUDWindow.ChatTrade);
			}
			return;
		// A favorite was chosen: the send button is wired to SendFavorite, the favorite button to
		// deletion, and Back rebuilds the favorites list.
		case 4:
			this._arrowUp.SetDisplay(false);
			this._arrowDown.SetDisplay(false);
			this.EndConstructMessage(false);
			this._canChatContainer.UpdateChilds();
			this._displayCanChat = false;
			this._backButton.SetDisplay(true);
			this._backButton.MessageOnClick = "ShowFavorite";
			this._backButton.MessageDataOnClick = "0";
			return;
		}
		// Only the cases that build a list get here. The container is sized to its rows plus a
		// 10-pixel margin, so 8 rows 20 pixels apart give 170.
		this._canChatContainer.RenderWindow.WindowParams.height = posY + 10f;
		this._canChatContainer.UpdateChilds();
		if (text == string.Empty)
		{
			this._transition.SetTransitionSlide(new Vector2(0f, this._canChatMask.RenderWindow.WindowParams.height), new Vector2(0f, 0f));
		}
		else if (previousTab > this._indexTab)
		{
			this._transition.SetTransitionSlide(new Vector2(-this._canChatMask.RenderWindow.WindowParams.width, 0f), new Vector2(0f, 0f));
		}
		else
		{
			this._transition.SetTransitionSlide(new Vector2(this._canChatMask.RenderWindow.WindowParams.width, 0f), new Vector2(0f, 0f));
		}
		// Update copies _displayCanChat onto the container each frame; the early returns above set
		// it false to hide the list.
		this._cannedChatSentenceMask.SetDisplay(true);
		this._displayCanChat = true;
	}

	/// <summary>
	/// Instantiates the prefab for tab, sets its label, places it at (posX, posY), parents it to
	/// the list container, appends it to _listButton and advances posY by one row pitch. The click
	/// message carries key as its data, and the button is named "CChatWord" plus key so Update can
	/// match hover tooltips back to a row. For tab-0 rows without a next level the click message is
	/// emptied so the row does nothing; rows of other tabs always keep it.
	/// </summary>
	private void CreateButtonList(ref float posY, float posX, string key, string text, string msgOnClick, int tab, bool addArrow)
	{
		GameObject itemObject = UnityEngine.Object.Instantiate(this.CannedChatItemPrefab[tab]) as GameObject;
		UIButton button = itemObject.GetComponent<UIButton>();
		button.SoundOnClick = "OnScroll";
		button.Content.text = text;
		button.RenderWindow.WindowParams.y = posY;
		button.RenderWindow.WindowParams.x = posX;
		if (tab == 0)
		{
			if (addArrow)
			{
				button.MessageOnClick = msgOnClick;
			}
			else
			{
				button.MessageOnClick = string.Empty;
			}
		}
		else
		{
			button.MessageOnClick = msgOnClick;
		}
		button.MessageDataOnClick = key;
		button.name = "CChatWord" + key;
		button.Style.normal.background = null;
		button.Style.onNormal.background = null;
		button.Style.onFocused.background = this.SelectedBackground;
		button.transform.parent = this._canChatContainer.transform;
		button.SetConsiderParentsOnMouseOver(true);
		// Next-level arrow: a separate label 26 pixels in from the row's right edge and 3 pixels
		// down, which DeleteOldButton later finds by its NextArrow name.
		if (addArrow)
		{
			GameObject arrowObject = UnityEngine.Object.Instantiate(this.Arrow) as GameObject;
			arrowObject.name = "NextArrow";
			UILabel arrowLabel = arrowObject.GetComponent<UILabel>();
			arrowLabel.RenderWindow.WindowParams.x = posX + button.RenderWindow.WindowParams.width - 26f;
			arrowLabel.RenderWindow.WindowParams.y = posY + 3f;
			arrowLabel.transform.parent = this._canChatContainer.transform;
		}
		posY += this._heightButton;
		this._listButton.Add(button);
	}

	/// <summary>
	/// Shows the saved favorites as the level-4 list, starting 10 pixels in from the top and left.
	/// Rows are built as tab-0 rows without arrows, which empties their click message, so each one
	/// is wired again to SelectFavorite with its favorite key. The list is in send mode at once,
	/// with the send button set to SendFavorite. Slot 4 is cleared so the preview shows no
	/// favorite, then ChangeSelection(0) stores row 0 in slot 4.
	/// </summary>
	public void ShowFavorite()
	{
		int indexTab = this._indexTab;
		this._indexTab = 4;
		this.DeleteOldButton();
		float posY = 10f;
		float posX = 10f;
		int row = 0;
		foreach (KeyValuePair<int, Chat.Sentence> keyValuePair in ChatHandler.GetFavorites())
		{
			this.CreateButtonList(ref posY, posX, keyValuePair.Key.ToString(), keyValuePair.Value.Text, "SelectFavorite", 0, false);
			this._listButton[row].Style.normal.background = null;
			this._listButton[row].Style.onNormal.background = null;
			this._listButton[row].Style.onFocused.background = this.SelectedBackground;
			this._listButton[row].MessageOnClick = "SelectFavorite";
			this._listButton[row].MessageDataOnClick = keyValuePair.Key.ToString();
			row++;
		}
		this._canChatContainer.RenderWindow.WindowParams.height = posY + 10f;
		// Slides in from the left when coming back from a higher level, otherwise from the right.
		if (indexTab > this._indexTab)
		{
			this._transition.SetTransitionSlide(new Vector2(-this._canChatMask.RenderWindow.WindowParams.width, 0f), new Vector2(0f, 0f));
		}
		else
		{
			this._transition.SetTransitionSlide(new Vector2(this._canChatMask.RenderWindow.WindowParams.width, 0f), new Vector2(0f, 0f));
		}
		this.EndConstructMessageButton(false);
		this._canChatContainer.UpdateChilds();
		this._backButton.MessageOnClick = "ChangeTab";
		this._backButton.MessageDataOnClick = "0";
		this._displayCanChat = true;
		this._indexSelectedByTab[4] = -1;
		this.UpdateMonkeyWhisper();
		this.ChangeSelection(0);
	}

	/// <summary>
	/// Destroys every tracked row from last to first, then every NextArrow label still under the
	/// container. DestroyImmediate removes them within this call, so the GetComponentsInChildren
	/// search and the rows built next never meet the old objects.
	/// </summary>
	private void DeleteOldButton()
	{
		for (int i = this._listButton.Count - 1; i >= 0; i--)
		{
			GameObject buttonObject = this._listButton[i].gameObject;
			this._listButton.Remove(this._listButton[i]);
			UnityEngine.Object.DestroyImmediate(buttonObject);
		}
		Component[] labels = this._canChatContainer.transform.GetComponentsInChildren<UILabel>();
		for (int j = 0; j < labels.Length; j++)
		{
			if (labels[j].name == "NextArrow")
			{
				UnityEngine.Object.DestroyImmediate(labels[j].gameObject);
			}
		}
	}

	/// <summary>
	/// Button data is the favorite key as text, parsed with the invariant culture; a key not
	/// present in the favorites makes the dictionary lookup throw.
	/// </summary>
	public void SelectFavorite(string favId)
	{
		int favoriteKey = int.Parse(favId, CultureInfo.InvariantCulture);
		this.SelectWord(4, favoriteKey, ChatHandler.GetFavorites()[favoriteKey].Text);
	}

	/// <summary>
	/// Choosing a category moves to its sentence list and highlights the first sentence.
	/// </summary>
	public void SelectCategory(string catId)
	{
		int categoryKey = int.Parse(catId, CultureInfo.InvariantCulture);
		this.SelectWord(0, categoryKey, GameGlobals.ChatHandler.GetCannedChatDic[categoryKey].Text);
		this.ChangeSelection(0);
	}

	public void SelectSentence(string sentenceId)
	{
		int sentenceKey = int.Parse(sentenceId, CultureInfo.InvariantCulture);
		this.SelectWord(1, sentenceKey, GameGlobals.ChatHandler.GetCannedChatDic[this._indexSelectedByTab[0]].Sentences[sentenceKey].Text);
		this.ChangeSelection(0);
	}

	/// <summary>
	/// Choosing a specific completes the message, so no row is highlighted afterwards.
	/// </summary>
	public void SelectSpecific(string specificId)
	{
		int specificKey = int.Parse(specificId, CultureInfo.InvariantCulture);
		this.SelectWord(2, specificKey, GameGlobals.ChatHandler.GetCannedChatDic[this._indexSelectedByTab[0]].Sentences[this._indexSelectedByTab[1]].Specifics[specificKey].Text);
	}

	/// <summary>
	/// Switches the panel into send mode: _readyToSend is set, the send and favorite buttons
	/// appear, the scroll arrows hide and the preview label moves up to y 115. A built message
	/// sends through SendMessage, and its favorite button offers add or remove depending on whether
	/// it is already saved; a favorite sends through SendFavorite, and its favorite button always
	/// removes it.
	/// </summary>
	private void EndConstructMessageButton(bool normalEnd)
	{
		this._readyToSend = true;
		this._sendButton.SetDisplay(true);
		this._favButton.SetDisplay(true);
		this._arrowUp.SetDisplay(false);
		this._arrowDown.SetDisplay(false);
		if (normalEnd)
		{
			this._sendButton.MessageOnClick = "SendMessage";
		}
		else
		{
			this._sendButton.MessageOnClick = "SendFavorite";
		}
		this._sendButton.MessageDataOnClick = string.Empty;
		if (normalEnd)
		{
			this.ChangeFavButton(true, this._favButton);
		}
		else
		{
			// FavoriteTexture[3] is the normal and hover image of the remove state and [2] its
			// click flash; [1] and [0] play the same roles for the add state.
			this._favButton.ChangeNormalBackground(this.FavoriteTexture[3]);
			this._favButton.Style.normal.background = this.FavoriteTexture[3];
			this._favButton.HoverFX = this.FavoriteTexture[3];
			this._favButton.FlashOnClick = this.FavoriteTexture[2];
			this._favButton.MessageOnClick = "DeleteFavorite";
		}
		this._sentence.RenderWindow.WindowParams.y = 115f;
	}

	private void EndConstructMessage(bool normalEnd)
	{
		this.EndConstructMessageButton(normalEnd);
	}

	/// <summary>
	/// Puts the button into its add state first. When toDelete is true it then looks for a saved
	/// favorite that matches the current message, either by the same sentence and specific keys in
	/// slots 1 and 2 or by the same text as the favorite in slot 4. The first match switches it to
	/// the remove state, wired to UnFavorite with that favorite's key.
	/// </summary>
	private void ChangeFavButton(bool toDelete, UIButton favButton)
	{
		favButton.ChangeNormalBackground(this.FavoriteTexture[1]);
		favButton.Style.normal.background = this.FavoriteTexture[1];
		favButton.HoverFX = this.FavoriteTexture[1];
		favButton.FlashOnClick = this.FavoriteTexture[0];
		favButton.MessageOnClick = "AddFavorite";
		favButton.MessageDataOnClick = string.Empty;
		if (toDelete)
		{
			foreach (KeyValuePair<int, Chat.Sentence> keyValuePair in ChatHandler.GetFavorites())
			{
				if (keyValuePair.Value.SentenceTextId == this._indexSelectedByTab[1] && keyValuePair.Value.SpecificTextId == this._indexSelectedByTab[2])
				{
					favButton.ChangeNormalBackground(this.FavoriteTexture[3]);
					favButton.Style.normal.background = this.FavoriteTexture[3];
					favButton.HoverFX = this.FavoriteTexture[3];
					favButton.FlashOnClick = this.FavoriteTexture[2];
					favButton.MessageOnClick = "UnFavorite";
					favButton.MessageDataOnClick = keyValuePair.Key.ToString();
					break;
				}
				if (ChatHandler.GetFavorites().ContainsKey(this._indexSelectedByTab[4]) && keyValuePair.Value.Text == ChatHandler.GetFavorites()[this._indexSelectedByTab[4]].Text)
				{
					favButton.ChangeNormalBackground(this.FavoriteTexture[3]);
					favButton.Style.normal.background = this.FavoriteTexture[3];
					favButton.HoverFX = this.FavoriteTexture[3];
					favButton.FlashOnClick = this.FavoriteTexture[2];
					favButton.MessageOnClick = "UnFavorite";
					favButton.MessageDataOnClick = keyValuePair.Key.ToString();
					break;
				}
			}
		}
	}

	/// <summary>
	/// The save result comes back through OnFavoriteSaved, not as a return value.
	/// </summary>
	private void AddFavorite()
	{
		GameFlow.ChatManager.SaveFavorite(this._indexSelectedByTab[0], this._indexSelectedByTab[1], this._indexSelectedByTab[2]);
	}

	/// <summary>
	/// On success the favorite button is checked again, and it now finds the saved entry and shows
	/// remove. Error code -2 shows the too-many-favorites popup; other failures leave the panel as
	/// it is.
	/// </summary>
	private void OnFavoriteSaved(bool success, int errorCode)
	{
		if (success)
		{
			this.ChangeFavButton(true, this._favButton);
		}
		else if (errorCode == -2)
		{
			GameFlow.HUDWindow.PopupMessage(this._chatToManyFavoritesError);
		}
	}

	/// <summary>
	/// Turns slot 4 into a favorite key. A value below the row count is taken as a row of the
	/// favorites list, and the key is read from that row's button. Otherwise it is used as a key,
	/// and the first favorite with the same text is deleted.
	/// </summary>
	private void DeleteFavorite()
	{
		if (this._listButton.Count > this._indexSelectedByTab[4])
		{
			this.DeleteFavorite(this._listButton[this._indexSelectedByTab[4]].MessageDataOnClick);
		}
		else
		{
			string text = ChatHandler.GetFavorites()[this._indexSelectedByTab[4]].Text;
			int favoriteKey = -1;
			foreach (KeyValuePair<int, Chat.Sentence> keyValuePair in ChatHandler.GetFavorites())
			{
				if (keyValuePair.Value.Text == text)
				{
					favoriteKey = keyValuePair.Key;
					break;
				}
			}
			if (favoriteKey != -1)
			{
				this.DeleteFavorite(favoriteKey.ToString());
			}
		}
	}

	/// <summary>
	/// Acts only in send mode and leaves it. When no favorites remain the menu returns to the
	/// category root; otherwise every slot is reset and the favorites list is rebuilt.
	/// </summary>
	private void DeleteFavorite(string index)
	{
		if (this._readyToSend)
		{
			int favoriteKey = int.Parse(index, CultureInfo.InvariantCulture);
			this._readyToSend = false;
			this._halfReady = false;
			GameFlow.ChatManager.DeleteFavorite(favoriteKey);
			if (ChatHandler.GetFavorites().Count <= 0)
			{
				this.ChangeTab("0");
			}
			else
			{
				this.DeleteOldButton();
				for (int i = 0; i < this._indexSelectedByTab.Length; i++)
				{
					this._indexSelectedByTab[i] = 0;
				}
				this._indexSelectedByTab[4] = -1;
				this._indexTab = 0;
				this.ShowFavorite();
			}
		}
	}

	/// <summary>
	/// Removes the favorite with the given key and turns the favorite button back to its add state
	/// without rebuilding any list, so the built message stays ready to send.
	/// </summary>
	private void UnFavorite(string index)
	{
		if (this._readyToSend)
		{
			GameFlow.ChatManager.DeleteFavorite(int.Parse(index, CultureInfo.InvariantCulture));
			this._favButton.MessageOnClick = "AddFavorite";
			this._favButton.MessageDataOnClick = string.Empty;
			this._favButton.ChangeNormalBackground(this.FavoriteTexture[1]);
			this._favButton.Style.normal.background = this.FavoriteTexture[1];
			this._favButton.HoverFX = this.FavoriteTexture[1];
			this._favButton.FlashOnClick = this.FavoriteTexture[0];
		}
	}

	/// <summary>
	/// Leaves send mode when stepping back a level: it hides the send and favorite buttons, shows
	/// the arrows and returns the preview label to its list position of 218.
	/// </summary>
	private void RedoConstructMessage()
	{
		this._readyToSend = false;
		this._sendButton.SetDisplay(false);
		this._favButton.SetDisplay(false);
		this._arrowUp.SetDisplay(true);
		this._arrowDown.SetDisplay(true);
		this._sentence.RenderWindow.WindowParams.y = 218f;
	}

	/// <summary>
	/// Sends from a completed message or from a half-ready highlighted row. On the whisper channel
	/// a target is required; with none, or with only the placeholder prompt, it plays an error
	/// sound, shows the prompt in red and starts _timerRed so that Update restores the preview
	/// after three seconds. Otherwise the sentence key, specific key and attached item id go to
	/// ChatManager, unless the whisper target is on the player's block list, in which case a local
	/// warning line is shown instead. In both cases the selection is reset and the panel closed.
	/// </summary>
	public void SendMessage()
	{
		if (this._readyToSend || this._halfReady)
		{
			if (this._chat.GetCurrentChannel() == CannedChatChannel.WHISPER && (GameFlow.ChatManager.ReplyMonkey == string.Empty || GameFlow.ChatManager.ReplyMonkey == GameFlow.ChatManager.SelectMonkeyText))
			{
				GameFlow.HUDWindow.PlayUISound("OnBuyError");
				this._sentence.SetText(GameFlow.ChatManager.SelectMonkeyText);
				this._sentence.Style.normal.textColor = Color.red;
				this._timerRed = Time.time;
			}
			else
			{
				this._readyToSend = false;
				this._halfReady = false;
				if (this._chat.GetCurrentChannel() == CannedChatChannel.WHISPER)
				{
					if (!GameGlobals.CharacterInfos.PlayerInfos.Character.BlockList.List.ContainsKey(GameFlow.ChatManager.ReplyMonkey))
					{
						GameFlow.ChatManager.SendMessage(this._chat.GetCurrentChannel(), this._indexSelectedByTab[1], this._indexSelectedByTab[2], this._itemCatalogId, GameFlow.ChatManager.ReplyMonkey);
					}
					else
					{
						this.ShowMessageOnBlockedMonkey();
					}
				}
				else
				{
					GameFlow.ChatManager.SendMessage(this._chat.GetCurrentChannel(), this._indexSelectedByTab[1], this._indexSelectedByTab[2], this._itemCatalogId, string.Empty);
				}
				this.ResetCanChatParams();
				this.OpenCanChat(false);
			}
		}
	}

	/// <summary>
	/// Sets all six slots to 0, then slot 4 back to -1, drops any attached item and returns to
	/// level 0.
	/// </summary>
	private void ResetCanChatParams()
	{
		for (int i = 0; i < this._indexSelectedByTab.Length; i++)
		{
			this._indexSelectedByTab[i] = 0;
		}
		this._indexSelectedByTab[4] = -1;
		this._itemCatalogId = -1;
		this._indexTab = 0;
	}

	/// <summary>
	/// Called by the send button and by Enter when the send button is wired to favorites.
	/// </summary>
	private void SendFavorite()
	{
		// While the favourite list is shown, the slot is a row position, so the key is read from
		// that row's button.
		if (this._indexTab == 4 && this._indexSelectedByTab[4] >= 0 && this._listButton.Count > this._indexSelectedByTab[4])
		{
			this._indexSelectedByTab[4] = int.Parse(this._listButton[this._indexSelectedByTab[4]].MessageDataOnClick, CultureInfo.InvariantCulture);
		}
		this.SendFavorite(this._indexSelectedByTab[4].ToString());
	}

	/// <summary>
	/// Unlike SendMessage, it needs both flags set. It sends the favorite key in slot 4 to the
	/// current channel with the same whisper block-list check, then resets the slots and closes the
	/// panel.
	/// </summary>
	private void SendFavorite(string index)
	{
		if (this._readyToSend && this._halfReady)
		{
			this._readyToSend = false;
			this._halfReady = false;
			if (this._chat.GetCurrentChannel() == CannedChatChannel.WHISPER)
			{
				if (!GameGlobals.CharacterInfos.PlayerInfos.Character.BlockList.List.ContainsKey(GameFlow.ChatManager.ReplyMonkey))
				{
					GameFlow.ChatManager.SendFavorite(this._chat.GetCurrentChannel(), this._indexSelectedByTab[4], GameFlow.ChatManager.ReplyMonkey);
				}
				else
				{
					this.ShowMessageOnBlockedMonkey();
				}
			}
			else
			{
				GameFlow.ChatManager.SendFavorite(this._chat.GetCurrentChannel(), this._indexSelectedByTab[4], string.Empty);
			}
			for (int i = 0; i < this._indexSelectedByTab.Length; i++)
			{
				this._indexSelectedByTab[i] = 0;
			}
			this._indexSelectedByTab[4] = -1;
			this._indexTab = 0;
			this.OpenCanChat(false);
		}
	}

	/// <summary>
	/// _MonkeyBlocked holds the localized format text, and the whisper target's name is passed as
	/// its first format argument.
	/// </summary>
	private void ShowMessageOnBlockedMonkey()
	{
		GameFlow.ChatManager.AddLineText(CannedChatChannel.WHISPER, null, string.Format(this._MonkeyBlocked, GameFlow.ChatManager.ReplyMonkey));
	}

	/// <summary>
	/// Highlights one row and stores its position in the slot of the level on screen, wrapping at
	/// both ends: one past the last row goes to 0, and -1 goes to the last row. It then sets
	/// _halfReady, which lets Enter send from the highlighted row: in the category list when that
	/// category has no sentences, in the sentence list when that sentence has no specifics, and
	/// always in the specifics and favorites lists.
	/// </summary>
	private void ChangeSelection(int index)
	{
		if (index >= this._listButton.Count)
		{
			index = 0;
		}
		if (index <= -1)
		{
			index = this._listButton.Count - 1;
		}
		this._indexSelectedByTab[this._indexTab] = index;
		for (int i = 0; i < this._listButton.Count; i++)
		{
			if (i == index)
			{
				// CreateButtonList put SelectedBackground in onFocused and null in onNormal, so
				// this swaps the highlight in and out.
				this._listButton[i].ChangeNormalBackground(this._listButton[i].Style.onFocused.background);
				this._listButton[i].Style.normal.textColor = this.TextColor[0];
			}
			else
			{
				this._listButton[i].ChangeNormalBackground(this._listButton[i].Style.onNormal.background);
				this._listButton[i].Style.normal.textColor = this.TextColor[1];
			}
		}
		this._halfReady = false;
		switch (this._indexTab)
		{
		case 0:
			// A row's button data is its dictionary key; in the category list, row 0 is the
			// Favorites entry with data "0".
			if (GameGlobals.ChatHandler.GetCannedChatDic.ContainsKey(int.Parse(this._listButton[this._indexSelectedByTab[0]].MessageDataOnClick)) && GameGlobals.ChatHandler.GetCannedChatDic[int.Parse(this._listButton[this._indexSelectedByTab[0]].MessageDataOnClick)].Sentences.Count == 0)
			{
				this._halfReady = true;
			}
			break;
		case 1:
			if (GameGlobals.ChatHandler.GetCannedChatDic.ContainsKey(this._indexSelectedByTab[0]) && GameGlobals.ChatHandler.GetCannedChatDic[this._indexSelectedByTab[0]].Sentences.ContainsKey(int.Parse(this._listButton[this._indexSelectedByTab[1]].MessageDataOnClick)) && GameGlobals.ChatHandler.GetCannedChatDic[this._indexSelectedByTab[0]].Sentences[int.Parse(this._listButton[this._indexSelectedByTab[1]].MessageDataOnClick)].Specifics.Count == 0)
			{
				this._halfReady = true;
			}
			break;
		case 2:
		case 4:
			this._halfReady = true;
			break;
		default:
			this._halfReady = false;
			break;
		}
	}

	public void ChangeItemCatalog(string itemName, int itemId)
	{
		if (this._readyToSend)
		{
			string str = this._sentence.Content.text;
			if (!string.IsNullOrEmpty(this._sentence.Content.text) && this._itemCatalogName != string.Empty)
			{
				str = this._sentence.Content.text.Replace(this._itemCatalogName, string.Empty);
			}
			this._sentence.SetText(str + itemName);
			this._itemCatalogName = itemName;
			this._itemCatalogId = itemId;
		}
	}

	/// <summary>
	/// Moves to level newTab, numbered like _indexTab, unless it is already there or negative.
	/// Going back leaves send mode if needed, clears the slots above the target and rebuilds that
	/// level from the keys still stored below it. Going forward opens the entry highlighted in the
	/// current list, using its button data as the key; level 3 does this only when the list has
	/// rows.
	/// </summary>
	private void ChangeTab(string index)
	{
		int newTab = int.Parse(index, CultureInfo.InvariantCulture);
		if (newTab != this._indexTab && newTab >= 0)
		{
			// The list is hidden while it is swapped, and SelectWord shows it again.
			this._cannedChatSentenceMask.SetDisplay(false);
			if (newTab < this._indexTab)
			{
				if (this._readyToSend)
				{
					this.RedoConstructMessage();
				}
				switch (newTab)
				{
				case 0:
					this._indexSelectedByTab[0] = 0;
					this._indexSelectedByTab[1] = 0;
					this._indexSelectedByTab[2] = 0;
					this._indexSelectedByTab[4] = -1;
					this.SelectWord(-1, 0, string.Empty);
					this.ChangeSelection(0);
					break;
				case 1:
					this._indexSelectedByTab[1] = 0;
					this._indexSelectedByTab[2] = 0;
					this._indexSelectedByTab[4] = -1;
					this.SelectCategory(this._indexSelectedByTab[0].ToString());
					break;
				case 2:
					this._indexSelectedByTab[2] = 0;
					this._indexSelectedByTab[4] = -1;
					this.SelectSentence(this._indexSelectedByTab[1].ToString());
					break;
				case 4:
					this._indexSelectedByTab[4] = -1;
					this.ShowFavorite();
					break;
				}
			}
			else
			{
				switch (newTab)
				{
				case 1:
					this.SelectCategory(this._listButton[this._indexSelectedByTab[0]].MessageDataOnClick);
					break;
				case 2:
					this.SelectSentence(this._listButton[this._indexSelectedByTab[1]].MessageDataOnClick);
					break;
				case 3:
					if (this._listButton.Count > 0)
					{
						this.SelectSpecific(this._listButton[this._indexSelectedByTab[2]].MessageDataOnClick);
					}
					break;
				case 4:
					this.ShowFavorite();
					break;
				}
			}
		}
	}

	protected void Update()
	{
		// The list container's visibility follows _displayCanChat, which other methods set instead
		// of showing or hiding the container directly.
		if (this._canChatContainer.GetDisplay() != this._displayCanChat)
		{
			this._canChatContainer.SetDisplay(this._displayCanChat);
		}
		// Three seconds after a red whisper-target error the normal preview comes back, and
		// UpdateMonkeyWhisper clears the timer.
		if (this._timerRed != 0f && this._timerRed + 3f < Time.time)
		{
			this.UpdateMonkeyWhisper();
		}
		// While free chat is active, Enter belongs to this panel only when the panel is open or
		// something can be sent.
		if (GameFlow.HUDWindow.InputController.HasBeenPressed("Enter") && (!GameFlow.ChatManager.FreeChatActive || this._canChatMask.GetDisplay() || this._readyToSend || this._halfReady))
		{
			if (this._readyToSend)
			{
				if (this._sendButton.MessageOnClick == "SendMessage")
				{
					this.SendMessage();
				}
				else
				{
					this.SendFavorite();
				}
			}
			else if (this._halfReady)
			{
				// A half-ready slot still holds a row position, so it is replaced by that row's
				// key before sending; level 4 is the favorites list.
				this._indexSelectedByTab[this._indexTab] = int.Parse(this._listButton[this._indexSelectedByTab[this._indexTab]].MessageDataOnClick, CultureInfo.InvariantCulture);
				if (this._indexTab != 4)
				{
					this.SendMessage();
				}
				else
				{
					this.SendFavorite();
				}
			}
			else
			{
				// With nothing to send, Enter opens or closes the panel.
				this.OpenCanChat(!this._canChatMask.GetDisplay());
			}
		}
		if (this._canChatContainer.GetDisplay() || this._sendButton.GetDisplay())
		{
			// A first press moves one row and holds off repeating for half a second; while the key
			// is held, the selection then moves every 0.05 seconds. Up on the pad moves to the
			// previous row, and CheckPosition scrolls the new row into view.
			if (GameFlow.HUDWindow.InputController.HasBeenPressed("Vertical") && GameFlow.HUDWindow.InputController.GetDPad().y != 0f)
			{
				this._timePressKeyDown = Time.time + 0.5f;
				if (GameFlow.HUDWindow.InputController.GetDPad().y > 0f)
				{
					this.ChangeSelection(this._indexSelectedByTab[this._indexTab] - 1);
				}
				else
				{
					this.ChangeSelection(this._indexSelectedByTab[this._indexTab] + 1);
				}
				this.CheckPosition();
			}
			if (GameFlow.HUDWindow.InputController.IsPressed("Vertical"))
			{
				if (this._timePressKeyDown + this._timeBetweenKeyDown < Time.time)
				{
					if (GameFlow.HUDWindow.InputController.GetDPad().y != 0f)
					{
						this._timePressKeyDown = Time.time;
						if (GameFlow.HUDWindow.InputController.GetDPad().y > 0f)
						{
							this.ChangeSelection(this._indexSelectedByTab[this._indexTab] - 1);
						}
						else
						{
							this.ChangeSelection(this._indexSelectedByTab[this._indexTab] + 1);
						}
						this.CheckPosition();
					}
				}
			}
		}
		if (this._canChatContainer.GetDisplay() || this._sendButton.GetDisplay())
		{
			// Right acts like clicking the highlighted row by invoking its click message on this
			// object, and left acts like the back button. RequireReceiver makes Unity log an error
			// when no method of that name exists.
			if (GameFlow.HUDWindow.InputController.HasBeenPressed("Horizontal"))
			{
				if (GameFlow.HUDWindow.InputController.GetDPad().x > 0f)
				{
					if (this._listButton.Count <= 0)
					{
						// Returning here also skips the hover check for this frame.
						return;
					}
					if (this._listButton[this._indexSelectedByTab[this._indexTab]].MessageOnClick != string.Empty)
					{
						base.SendMessage(this._listButton[this._indexSelectedByTab[this._indexTab]].MessageOnClick, this._listButton[this._indexSelectedByTab[this._indexTab]].MessageDataOnClick, SendMessageOptions.RequireReceiver);
					}
				}
				else
				{
					base.SendMessage(this._backButton.MessageOnClick, this._backButton.MessageDataOnClick, SendMessageOptions.RequireReceiver);
				}
			}
		}
		// When the mouse moves over the list, the row whose name suffix matches the current
		// tooltip object is highlighted, keeping mouse and keyboard selection in step.
		if (this._canChatContainer.GetDisplay() && Input.mousePosition != this._lastMousePos)
		{
			this._lastMousePos = Input.mousePosition;
			if (GameGlobals.GetToolTip() != null && GameGlobals.GetToolTip().name.Contains("CChatWord"))
			{
				string toolTipKey = GameGlobals.GetToolTip().name.Replace("CChatWord", string.Empty);
				for (int i = 0; i < this._listButton.Count; i++)
				{
					if (this._listButton[i].name.Replace("CChatWord", string.Empty) == toolTipKey)
					{
						this.ChangeSelection(i);
					}
				}
			}
		}
	}

	/// <summary>
	/// Scrolls the highlighted row into the mask in 14-pixel steps: down while its bottom edge (row
	/// y + height + container y) reaches the mask height, then up while its top lies above the
	/// container's offset. A row at y 200 with height 19 in a 200-pixel mask, container at 0, takes
	/// two Down steps to bring the sum to 191.
	/// </summary>
	private void CheckPosition()
	{
		while (this._listButton[this._indexSelectedByTab[this._indexTab]].RenderWindow.WindowParams.y + this._listButton[this._indexSelectedByTab[this._indexTab]].RenderWindow.WindowParams.height + this._canChatContainer.RenderWindow.WindowParams.y >= this._cannedChatSentenceMask.RenderWindow.WindowParams.height)
		{
			this.MoveCannedChat("Down");
		}
		while (-this._listButton[this._indexSelectedByTab[this._indexTab]].RenderWindow.WindowParams.y > this._canChatContainer.RenderWindow.WindowParams.y)
		{
			this.MoveCannedChat("Up");
		}
	}

	private void OnApplicationQuit()
	{
		this.RemoveDelegateListener();
	}

	private void OnDisable()
	{
		this.RemoveDelegateListener();
	}

	private void AddDelegateListener()
	{
		GameGlobals.ChatHandler.OnFavoriteSaved += this.OnFavoriteSaved;
	}

	/// <summary>
	/// Unsubscribes from favorite results and releases any input block this component holds; the
	/// truth test skips the release when no controller is available.
	/// </summary>
	private void RemoveDelegateListener()
	{
		GameGlobals.ChatHandler.OnFavoriteSaved -= this.OnFavoriteSaved;
		if (GameFlow.InputController)
		{
			GameFlow.InputController.BlockInput(false, this);
		}
	}

	/// <summary>
	/// True when Enter can send from the highlighted row without a completed message.
	/// </summary>
	public bool IsHalfReady()
	{
		return this._halfReady;
	}

	/// <summary>
	/// True once a message is complete and the send button is shown.
	/// </summary>
	public bool IsReady()
	{
		return this._readyToSend;
	}

	public Texture2D SelectedBackground;

	/// <summary>
	/// One list-row prefab per level, indexed by the tab passed to CreateButtonList: 0 for
	/// categories and favorites, 1 for sentences, 2 for specifics. Element 0 also sets the row
	/// pitch.
	/// </summary>
	public GameObject[] CannedChatItemPrefab = new GameObject[5];

	public GameObject Arrow;

	/// <summary>
	/// Images of the favorite button: [0] add flash, [1] add image, [2] remove flash, [3] remove
	/// image.
	/// </summary>
	public Texture2D[] FavoriteTexture = new Texture2D[4];

	/// <summary>
	/// [0] colours the highlighted row's text and [1] every other row's.
	/// </summary>
	public Color[] TextColor = new Color[2];

	private UIContainer _canChatContainer;

	private UIContainer _canChatMask;

	private UITransitionHandler _transition;

	private float _heightButton;

	/// <summary>
	/// Rows of the list on screen in display order, so an index into this list equals the row
	/// position stored in the selection slots.
	/// </summary>
	private List<UIButton> _listButton = new List<UIButton>();

	/// <summary>
	/// Set when a message is complete and the send button is shown; cleared by sending, closing,
	/// stepping back or deleting a favorite.
	/// </summary>
	private bool _readyToSend;

	/// <summary>
	/// Level on screen: 0 categories, 1 sentences, 2 specifics, 3 after a specific is chosen, 4
	/// favorites list, 5 after a favorite is chosen.
	/// </summary>
	private int _indexTab;

	/// <summary>
	/// Six slots, one per level. While a level's list is shown, its slot holds the highlighted row
	/// position; once an entry is chosen, the slot holds its dictionary key (0 category, 1
	/// sentence, 2 specific, 4 favorite, with -1 in slot 4 for none).
	/// </summary>
	private int[] _indexSelectedByTab = new int[6];

	private bool _init;

	/// <summary>
	/// Time after which a held up or down key may repeat next.
	/// </summary>
	private float _timePressKeyDown;

	/// <summary>
	/// Hover matching runs only on frames where the mouse has moved since the last check.
	/// </summary>
	private Vector3 _lastMousePos = Vector3.zero;

	private float _timeBetweenKeyDown = 0.05f;

	/// <summary>
	/// Target visibility of the list container, applied by Update.
	/// </summary>
	private bool _displayCanChat;

	private UIButton _backButton;

	private UIButton _canChatButton;

	private UIContainer _cannedChatSentenceMask;

	private UIButton _arrowDown;

	private UIButton _arrowUp;

	private UILabel _sentence;

	private UIButton _sendButton;

	private UIButton _favButton;

	/// <summary>
	/// Set when Enter can send the highlighted row without opening a further level; each
	/// ChangeSelection call computes it again.
	/// </summary>
	private bool _halfReady;

	private UIChatLog _chat;

	/// <summary>
	/// Item name now appended to the preview, removed before a new one is appended.
	/// </summary>
	private string _itemCatalogName = string.Empty;

	/// <summary>
	/// Item id sent with the message; -1 when no item is attached.
	/// </summary>
	private int _itemCatalogId = -1;

	/// <summary>
	/// Localization key, replaced by Init with the localized format text of the blocked-whisper
	/// warning.
	/// </summary>
	private string _MonkeyBlocked = "whisper_warning_on_blocked";

	/// <summary>
	/// Time of the last red whisper error; 0 means no error is showing.
	/// </summary>
	private float _timerRed;

	/// <summary>
	/// Localization key, replaced by Init with the localized too-many-favorites popup text.
	/// </summary>
	private string _chatToManyFavoritesError = "ChatToManyFavoritesError";

	/// <summary>
	/// Rows that fit in the mask; 10 until Init computes the real value.
	/// </summary>
	private int _numberOfItemsToShowArrows = 10;

	private bool _defaultOpen;
}

/*
 * Runs the chat panel of the HUD. Init finds the child widgets once, either from Start or from the
 * first public call that needs them, subscribes FillChatText to the chat manager's log updates and
 * selects a channel. Channel changes go through ChangeChannelChatLog, which moves the highlight
 * between the channel buttons, manages the whisper target and refills the log label. The Enter key
 * runs ValidateEntry, which opens the free chat field or hands its text to the field's check, and
 * ValidationAnswer then sends it through GameFlow.ChatManager. Opening the field blocks game input
 * through GameFlow.InputController, keyed by this component, and the closing paths release that
 * block.
 */
using A2m.Server;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// <para>The ingame chat is described by several channel : </para>
/// <para>Map channel : chat message you do only viewable by player around you.</para>
/// <para>Party channel : chat message you do only viewable by player in your party.</para>
/// <para>Guild channel : chat message you do only viewable by player in your guild.</para>
/// <para>Whisper channel : chat message you send to one precise player.</para>
/// <para>Trade : chat message you do only viewable by player asking for an item.</para>
/// <para>This UIChat is a combination of three parts and the use of special textField classes.</para>
/// <para>1) The LogChat : it's all the messages the player send and received are printed on the screen (This text also allow you to scrolled that</para>
/// <para>You can modified its behaviour with ChangeChannelChatLog method.</para>
/// <para>2) The CanChat (UICanChat, base class) : This part of the UIChat is base on another script : UICanChat.cs.</para>
/// <para>This allow to send pre define message by clicking on specific buttons.</para>
/// <para>3)The FreeChat(UITextField) : This part of the UIChat is base on the UITextField class.(base on TextField Widgets).</para>
/// <para>It's the part (when open) the player can type any message and send them in the LogChat.</para>
/// <para>You can trigger the display of this FreeChat text Field by setting the FreeChatActive variable in GameFlow.ChatManager</para>
/// <para>I you want to close the FreeChatTextField the methode BlockFreeChat(true) allow the the block the freechat entries.</para>
/// </summary>
[AddComponentMenu("UI/HUD/Windows/SubWindow/Chat/UIChatLog")]
public class UIChatLog : MonoBehaviour
{
    #region The Traveller T0CR-09-05
    #region Public Declarations

    /// <summary>
    /// Prefab of the empty button in the chat
    /// </summary>
    public GameObject ChatLogItemPrefab;

    /// <summary>
    /// All buttons above the chat
    /// </summary>
    public Texture2D[] TextureButton;

    public GameObject ChatScrollBar;

    public GameObject ChatScrollView;

    public Color[] TextColor = new Color[2];
    #endregion
    #region Private Declarations
    /// <summary>
    /// Reduce the numbering number applying to chat keys by this values
    /// </summary>
    const int THE_TRAVELLER_T0CR_09_05_ID = 934;
    #endregion
    #endregion

    public UIChatLog()
    {
    }

    private void Awake()
    {
    }

    /// <summary>
    /// Sets the whisper target and refreshes both the canned chat and the whisper label. A null or
    /// empty name leaves everything unchanged. The label goes back to white because
    /// ValidationAnswer turns it red when a whisper has no target.
    /// </summary>
    public void ChangeWhisperMonkey(string monkeyName)
    { 
        if (!string.IsNullOrEmpty(monkeyName))
        {
            // Init runs first because this method can be called from outside before Start has
            // looked up _cannedChat and the labels.
            if (!_init)
            {
                Init();
            }

            GameFlow.ChatManager.ReplyMonkey = monkeyName;
            _cannedChat.UpdateMonkeyWhisper();
            _freeChatWhisper.SetText(GameFlow.ChatManager.ReplyMonkey);
            _freeChatWhisper.Style.normal.textColor = Color.white;
            // The free chat field is not reset here but after a short delay, in
            // WaitAndFocusOnChatBox.
            StartCoroutine(WaitAndFocusOnChatBox());
        }
    }

    /// <summary>
    /// After 0.1 seconds the free chat field is disabled, unfocused and emptied. The ValidateEntry
    /// call that follows therefore finds the field disabled. When free chat is on, no other text
    /// field holds focus and the canned chat is not showing, it opens and focuses the field through
    /// FocusOnChat.
    /// </summary>
    IEnumerator WaitAndFocusOnChatBox()
    {
        yield return new WaitForSeconds(0.1f);
        _freeChat.SetEnableUI(false);
        _freeChat.ForceFocus(false);
        _freeChat.Text = String.Empty;

        ValidateEntry();
    }

    /// <summary>
    /// Initialization of the UIChat.
    /// </summary>
    private void Init()
    {
        // _init is set before anything else. The ChangeChannel call further down checks _init, so
        // it does not run Init a second time.
        _init = true;

        if (GameFlow.ChatManager != null)
        {
            // Removing the handler before adding it keeps a single subscription if Init runs
            // twice, so one log update never refills the label twice.
            GameFlow.ChatManager.UpdateLogChat -= FillChatText;
            GameFlow.ChatManager.UpdateLogChat += FillChatText;
        }
        else
        {
            GameFlow.Log("Oups Need a chat manager!!!");
        }

        // Every widget is found by its path under this transform. A renamed or moved child makes
        // FindChild return null, and the GetComponent call on it throws here.
        _chatScrollView = transform.FindChild("0_BarScrollView/ScrollViewList").GetComponent<UIContainer>();

        _canChatMask = transform.FindChild("CanChatMask").GetComponent<UIContainer>();
        _textChat = transform.FindChild("0_BarScrollView/ScrollViewList/TextChat").GetComponent<UILabel>();
        _freeChat = transform.FindChild("FreeChat").GetComponent<UICrispTextField>();
        _canChatButton = transform.FindChild("CanChatButton").GetComponent<UIButton>();
        _chatWindowSizeToggleButton = transform.FindChild("ChatWindowSizeToggleButton").GetComponent<UIButton>();
        _chatRoomButtonContainer = transform.FindChild("ChatRoomButtons").GetComponent<UIContainer>();
        // Button slots match channel values minus one, so value 1 uses slot 0. Slot 3 is left
        // unassigned, and ToggleDisplayOfChatComponents skips empty slots.
        _channels[0] = transform.FindChild("ChatRoomButtons/RoomButton1").GetComponent<UIButton>();
        _channels[1] = transform.FindChild("ChatRoomButtons/RoomButton2").GetComponent<UIButton>();
        _channels[2] = transform.FindChild("ChatRoomButtons/RoomButton3").GetComponent<UIButton>();
        _channels[4] = transform.FindChild("ChatRoomButtons/RoomButton5").GetComponent<UIButton>();

        _chatTradeButton = transform.FindChild("ChatTradeButton").GetComponent<UIButton>();
        // Every call in this class keeps the trade button hidden.
        _chatTradeButton.SetDisplay(false);

        _freeChatWhisper = transform.FindChild("FreeChatWhisper").GetComponent<UILabel>();

        _background = transform.FindChild("Background").GetComponent<UILabel>();
        _upCanButton = transform.FindChild("0_BarScrollView/UpCanButton").GetComponent<UIButton>();
        _downCanButton = transform.FindChild("0_BarScrollView/DownCanButton").GetComponent<UIButton>();
        _backgroundFreeChat = transform.FindChild("BackgroundFreeChat").GetComponent<UILabel>();
        _backgroundMinimized = transform.FindChild("BackgroundMinimized").GetComponent<UILabel>();
        // The canned chat component sits on this same GameObject, not on a child.
        _cannedChat = GetComponent<UICanChat>();
        
        // Without free chat, the text field can never take focus and the button in slot 2 is
        // disabled. ChangeChannelChatLog also refuses the whisper channel in this case.
        if (!GameFlow.ChatManager.FreeChatActive)
        {
            _freeChat.ForceFocus(false);
            _freeChat.BlockFocus = true;
            _channels[2].SetEnableUI(false);
        }
        else
        {
            // The message name matches the private ForceFocusChat below, which blocks or releases
            // game input according to the focus flag it receives.
            _freeChat.MessageForceFocus = "ForceFocusChat";
            _freeChat.ToParent = true;
        }

        if (GameFlow.ChatManager.FreeChatActive && GameFlow.InputController != null)
        {
            // When ChatOpened is false, the field opens at once with input blocked and the canned
            // chat mask hidden. When ChatOpened is true, the flag is consumed, input is released,
            // the field is closed and _display is marked maximized.
            if (!GameFlow.ChatManager.ChatOpened)
            {
                GameFlow.InputController.BlockInput(true, this);
                _freeChat.SetEnableUI(true);
                _freeChat.ForceFocus(false);
                _freeChat.Text = string.Empty;
                _canChatMask.SetDisplay(false);
            }
            else
            {
                GameFlow.ChatManager.ChatOpened = false;
                GameFlow.InputController.BlockInput(false, this);
                _freeChat.SetEnableUI(false);
                _freeChat.ForceFocus(false);
                _freeChat.Text = string.Empty;

                _display = true;
            }
        }
        else
        {
            // Without free chat, the canned chat mask is shown unless the chat manager reports it
            // as minimized.
            _canChatMask.SetDisplay(true && !GameFlow.ChatManager.CanChatMinimized);
        }

        // _currentChannel starts at Map, so the first Init selects channel "1" unless the whisper
        // channel is already current.
        if (_currentChannel != CannedChatChannel.MonkeyToMonkeyWhisper)
        {
            ChangeChannel("1");
        }

        FillChatText();

        ChatUINewbZoneDisplay();

        // The panel starts in the minimized layout, whichever branch ran above.
        ToggleDisplayOfChatComponents(false);
    }

    /// <summary>
    /// A focus value of true blocks game input while the chat field has focus, and false releases
    /// it. Like every other BlockInput call here, the block is keyed by this component.
    /// </summary>
    private void ForceFocusChat(bool focus)
    {
        if (GameFlow.InputController != null)
        {
            GameFlow.InputController.BlockInput(focus,this);
        }
    }

    /// <summary>
    /// Closes the free chat field so the canned chat can be used. Game input is released only when
    /// neither social notebook menu exists.
    /// </summary>
    public void OpenCanChat()
    {
        if (GameFlow.HUDWindow.SocialNoteBook.Menu == null && GameFlow.HUDWindow.SocialNoteBookV2.Menu == null)
        {
            GameFlow.InputController.BlockInput(false, this);
        }
        _freeChat.SetEnableUI(false);
        _freeChat.ForceFocus(false);
        _freeChat.Text = string.Empty;
    }

    /// <summary>
    /// The one-argument form lets the social notebook open when whisper is chosen without a target.
    /// </summary>
    public void ChangeChannel(string channelString)
    {
        ChangeChannelChatLog(channelString, true);
    }

    public void ChangeChannel(string channelString, bool openSocialNoteBook)
    {
        ChangeChannelChatLog(channelString, openSocialNoteBook);
    }

    /// <summary>
    /// Change the chat log between the three channel types.
    /// </summary>
    private void ChangeChannelChatLog(string channelString, bool openSocialNoteBook)
    {
        if (!_init)
        {
            Init();
        }

        // ChatUINewbZoneDisplay returns false, so this body runs on every call.
        if (!ChatUINewbZoneDisplay())
        {
            // The string holds the channel's enum value in digits, for example "1". Non-numeric
            // text throws from int.Parse, and a value with no button slot fails at the indexing
            // below.
            CannedChatChannel channel = (CannedChatChannel)(int.Parse(channelString));

            // Whisper without free chat returns before any state changes, so the highlighted
            // button and the log stay as they were.
            if (!GameFlow.ChatManager.FreeChatActive && channel == CannedChatChannel.MonkeyToMonkeyWhisper)
            {
                return;
            }
            else if (channel == CannedChatChannel.MonkeyToMonkeyWhisper && (!GameFlow.HUDWindow.IsMenuOpen(GameFlow.HUDWindow.SocialNoteBook) && !GameFlow.HUDWindow.IsMenuOpen(GameFlow.HUDWindow.SocialNoteBookV2)))
            {
                // With no notebook open, the last reply target is reused. If that target is empty,
                // ChangeWhisperMonkey does nothing and the label keeps its old text.
                ChangeWhisperMonkey(GameFlow.ChatManager.ReplyMonkey);

                // With no usable target, the label shows the select prompt and the notebook opens
                // so the player can pick someone. When openSocialNoteBook is false, the label is
                // left alone.
                if (string.IsNullOrEmpty(_freeChatWhisper.GetText()) ||
                    _freeChatWhisper.GetText() == GameFlow.ChatManager.SelectMonkeyText)
                {
                    if (openSocialNoteBook)
                    {
                        _freeChatWhisper.SetText(GameFlow.ChatManager.SelectMonkeyText);
                        // USE_VERSION_2 picks which of the two notebook menus is used, here and at
                        // the selection lookup below.
                        if (UISocialNoteBook.USE_VERSION_2)
                        {
                            GameFlow.HUDWindow.OpenMenu(GameFlow.HUDWindow.SocialNoteBookV2);
                        }
                        else
                        {
                            GameFlow.HUDWindow.OpenMenu(GameFlow.HUDWindow.SocialNoteBook);
                        }
                    }
                }
            }
            else if (channel == CannedChatChannel.MonkeyToMonkeyWhisper)
            {
                if (GameFlow.HUDWindow.IsMenuOpen(GameFlow.HUDWindow.SocialNoteBook) || GameFlow.HUDWindow.IsMenuOpen(GameFlow.HUDWindow.SocialNoteBookV2))
                {
                    // The notebook's selected name is used only when no target is set yet, or when
                    // the target is still the select prompt.
                    if (GameFlow.ChatManager.ReplyMonkey == string.Empty || GameFlow.ChatManager.ReplyMonkey == GameFlow.ChatManager.SelectMonkeyText)
                    {
                        string monkeyName = null;
                        if (UISocialNoteBook.USE_VERSION_2)
                        {
                            monkeyName = GameFlow.HUDWindow.SocialNoteBookV2.Menu.GetComponent<UISocialNoteBookVersion2>().GetMonkeySelected();
                        }
                        else
                        {
                            monkeyName = GameFlow.HUDWindow.SocialNoteBook.Menu.GetComponent<UISocialNoteBook>().GetMonkeySelected();
                        }

                        // The player's own character name is never set as the whisper target.
                        if (!monkeyName.Equals(((CharacterLightData)GameGlobals.CharacterInfos.PlayerInfos.Character).Name))
                        {
                            ChangeWhisperMonkey(monkeyName);
                        }
                    }
                }
            }
            
            // The whisper target label is visible only for the whisper channel with free chat on.
            _freeChatWhisper.SetDisplay(GameFlow.ChatManager.FreeChatActive && channel == CannedChatChannel.MonkeyToMonkeyWhisper);

            // On Auction with free chat, the field is 225 wide instead of 255, which is 30 pixels
            // narrower. The trade button is hidden in both branches.
            if (GameFlow.ChatManager.FreeChatActive && channel == CannedChatChannel.Auction)
            {
                _chatTradeButton.SetDisplay(false);
                _freeChat.RenderWindow.WindowParams.width = 225;
            }
            else
            {
                _chatTradeButton.SetDisplay(false);
                _freeChat.RenderWindow.WindowParams.width = 255;
            }
            
            // The old button is reset before _currentChannel changes, because both use the same
            // index expression. Swapping the order would leave the old button highlighted and
            // disabled.
            _channels[(int)_currentChannel - 1].Style.normal.background = null;
            _channels[(int)_currentChannel - 1].ChangeNormalBackground(null);
            _channels[(int)_currentChannel - 1].SetEnableUI(true);

            _currentChannel = channel;

            // An empty flip book stops any new-message flash started by NewMessage. It also lets
            // ToggleDisplayOfChatComponents show or hide this button along with the others.
            if (_channels[(int)_currentChannel - 1].GetComponent<UIAnimation>() != null)
                _channels[(int)_currentChannel - 1].GetComponent<UIAnimation>().FlipBookTexture = new Texture2D[0];

            // The selected button shows its SelectionFX background and stays disabled while it is
            // the current channel.
            _channels[(int)_currentChannel - 1].Style.normal.background = _channels[(int)_currentChannel - 1].SelectionFX;
            _channels[(int)_currentChannel - 1].ChangeNormalBackground(_channels[(int)_currentChannel - 1].SelectionFX);
            _channels[(int)_currentChannel - 1].SetEnableUI(false);

            // The log is rebuilt from the newly selected channel.
            FillChatText();
        }
    }

    /// <summary>
    /// Scrool the Text of the CanChat.
    /// </summary>
    private void ScrollChat(string direction)
    {

        // Scrolls the log label by one lineHeight of the canned chat mask style. The value a, or
        // b, is the label height minus the view height, which is the distance the text can travel.
        switch (direction)
        {
            case "Up":
                float a = _textChat.RenderWindow.WindowParams.height - _chatScrollView.RenderWindow.WindowParams.height;
                _textChat.RenderWindow.WindowParams.y += _canChatMask.Style.lineHeight;
                // Passing 0 clamps the position. With a 300 high label in a 100 high view, a is
                // 200 and -a is -200, so y returns to 0. With a 60 high label, -a is 40, so y
                // stops at 40.
                if (_textChat.RenderWindow.WindowParams.y > 0)
                {
                    if (-a > 0)
                    {
                        _textChat.RenderWindow.WindowParams.y = -a;
                    }
                    else
                    {
                        _textChat.RenderWindow.WindowParams.y = 0;
                    }
                }
                break;

            case "Down":
                float b = _textChat.RenderWindow.WindowParams.height - _chatScrollView.RenderWindow.WindowParams.height;
                _textChat.RenderWindow.WindowParams.y -= _canChatMask.Style.lineHeight;
                // Scrolling down stops at -b. With b at 200 and a lineHeight of 14, y at -195
                // would move to -209 and is clamped to -200, the lowest position that still fills
                // the view.
                if (_textChat.RenderWindow.WindowParams.y < -b)
                {
                    _textChat.RenderWindow.WindowParams.y = -b;
                }
                break;
            default:
                break;
        }
    }
    
    /// <summary>
    /// Start is one of several entry points into Init; the public methods also call it when they
    /// are used first.
    /// </summary>
    public void Start ()
    {
        if (!_init)
        {
            Init();
        }
    }

    /// <summary>
    /// Fill the CanChat with the log of the current channel
    /// </summary>
    private void FillChatText()
    {
        // Rebuilds the whole label from the chat manager's log for _currentChannel. It runs on
        // every UpdateLogChat event and after each channel change.
        _textChat.Content.text = string.Empty;

        float wholeTextHeight = 0;
        foreach (string oneLineChatText in GameFlow.ChatManager.GetLog(_currentChannel))
        {
            string sepLine = oneLineChatText + Environment.NewLine;

            // Each entry is measured alone and with a trailing newline at the label's width. The
            // newline is kept only when it adds exactly one lineHeight; otherwise the entry is
            // appended without it.
            float oneLineChatTextHeight = _textChat.Style.CalcHeight(new GUIContent(oneLineChatText), _textChat.RenderWindow.WindowParams.width);
            float sepLineChatTextHeight = _textChat.Style.CalcHeight(new GUIContent(sepLine), _textChat.RenderWindow.WindowParams.width);
            _textChat.Content.text += (oneLineChatTextHeight + _textChat.Style.lineHeight == sepLineChatTextHeight) ? sepLine : oneLineChatText;

            // wholeTextHeight collects the negative of the total entry height and leaves out the
            // height of the newlines.
            wholeTextHeight -= oneLineChatTextHeight;
        }

        // This places the text at the bottom of the view. With three 14 high entries and a 101
        // high view, wholeTextHeight is -42 and y becomes -42 + 101 - 4 = 55. With 300 of text, y
        // becomes -203, so the newest lines sit at the bottom.
        if (wholeTextHeight < _chatScrollView.RenderWindow.WindowParams.height)
            _textChat.RenderWindow.WindowParams.y = wholeTextHeight + _chatScrollView.RenderWindow.WindowParams.height - 4;
        else
            _textChat.RenderWindow.WindowParams.y = 0;

        // The height is the positive total plus one, which is 43 in the three-entry example.
        // ScrollChat derives its limits from this height.
        _textChat.RenderWindow.WindowParams.height = -(wholeTextHeight) + 1;
    }
    
    /// <summary>
    /// Allow you to change the itemCatalog entry. Use by the Item catalog menu.
    /// </summary>
    /// <param name="itemName"></param>
    /// <param name="itemId"></param>
    public void ChangeItemCatalog(string itemName, int itemId)
    {
        // Acts only while free chat is the active input, meaning the canned chat mask is hidden
        // and the canned chat is neither ready nor half ready.
        if (!_canChatMask.GetDisplay() && !_cannedChat.IsReady() && !_cannedChat.IsHalfReady())
        {
            string text = _freeChat.Text;
            // The previously inserted item name is removed before the new one is appended, so
            // picking items in turn replaces the last one. For example, "want Sword" with Sword
            // stored becomes "want Shield". Replace removes every occurrence of the old name,
            // including any the player typed.
            if (!String.IsNullOrEmpty(_freeChat.Text) && _itemCatalogName != string.Empty)
            {
                text = _freeChat.Text.Replace(_itemCatalogName, string.Empty);
            }
            _freeChat.SetText(text + itemName);
            // The name is stored so the next pick can remove it.
            _itemCatalogName = itemName;
        }
    }

    /// <summary>
    /// The mainly updata of this class. Manage the behaviour (advance) of the chat
    /// </summary>
    protected void Update()
    {
        // Enter is read each frame through the HUD window's input controller and handled by
        // ValidateEntry.
        if(GameFlow.HUDWindow.InputController.HasBeenPressed("Enter"))
        {
            ValidateEntry();
        }   
    }

    private void ValidateEntry()
    {
        Console.Write("Chat Enter : " + GameFlow.ChatManager.FreeChatActive + " " + _canChatMask.GetDisplay() + " " + _cannedChat.IsReady() + " " + _cannedChat.IsHalfReady());

        // Enter is ignored while another text field holds the global focus.
        if ( GameGlobals.FocusTextField == null || GameGlobals.FocusTextField == _freeChat.gameObject)
        {
            // Free chat must be on, and the canned chat must be neither shown, ready nor half
            // ready.
            if (GameFlow.ChatManager.FreeChatActive && !_canChatMask.GetDisplay() && !_cannedChat.IsReady() && !_cannedChat.IsHalfReady())
            {
                // An open field either closes, when it holds only whitespace, or passes its text
                // to CheckValidEntry. A closed field is opened. So one Enter opens the chat and a
                // second Enter submits it.
                if (_freeChat.IsGUIEnabled())
                {
                    if (_freeChat.Text.Trim().Length <= 0)
                    {
                        if (UnityEngine.Debug.isDebugBuild)
                        {
                            UnityEngine.Debug.Log("Nothing entered");
                        }
                        // Game input stays blocked while any HUD menu is open.
                        if (!GameFlow.HUDWindow.IsMenuOpen())
                        {
                            GameFlow.InputController.BlockInput(false, this);
                        }
                        _freeChat.SetEnableUI(false);
                        _freeChat.ForceFocus(false);
                        _freeChat.Text = String.Empty;
                    }
                    else
                    {
                        _freeChat.CheckValidEntry();
                    }
                }
                else
                {
                    FocusOnChat();
                }
            }
        }  
    }

    /// <summary>
    /// Blocks game input while the field has focus. The closing paths in ValidateEntry, OpenCanChat
    /// and ValidationAnswer release it again.
    /// </summary>
    private void FocusOnChat()
    {
        GameFlow.InputController.BlockInput(true, this);
        _freeChat.SetEnableUI(true);
        _freeChat.ForceFocus(true);
    }

    /// <summary>
    /// The chat as an half transparency, to allow character to be seen trough the canchat.
    /// This function restore the chat at an full opaque style.
    /// </summary>
    private void ResolveTransparency()
    {
        // Chooses between the maximized and minimized layout from the mouse position.
        if (_background != null)
        {
            bool mouseIsOnChatWindow = false;
            // Input.mousePosition counts y from the bottom of the screen while GUI rectangles
            // count it from the top, so y is flipped before the Contains test.
            Vector2 mousePosition = new Vector2(Input.mousePosition.x, Screen.height - Input.mousePosition.y);
            mouseIsOnChatWindow = _background.MouseInsideUI == true
                                || _background.RenderWindow.WindowParams.Contains(mousePosition) == true
                                || _canChatButton.MouseInsideUI == true
                                || _chatRoomButtonContainer.MouseInsideUI == true;

            // While the canned chat mask is shown, or a trade or notebook menu is open, the panel
            // stays maximized whatever the mouse does.
            if (_canChatMask.GetDisplay() || GameFlow.HUDWindow.ChatTrade.Menu != null || GameFlow.HUDWindow.SocialNoteBook.Menu != null || GameFlow.HUDWindow.SocialNoteBookV2.Menu != null)
            {
                mouseIsOnChatWindow = true;
            }

            // The layout is rebuilt only when the state changes, not on every call.
            if (mouseIsOnChatWindow != _display)
            {
                ToggleDisplayOfChatComponents(mouseIsOnChatWindow);
            }
            
            _display = mouseIsOnChatWindow;
        }
    }

    /// <summary>
    /// Accepts the string form of the state: "1" maximizes and any other string minimizes.
    /// </summary>
    private void ToggleDisplayOfChatComponents(string stringParam)
    {
        bool maximizeChat = (stringParam == "1" ? true : false);
        ToggleDisplayOfChatComponents(maximizeChat);
    }

    private void ToggleDisplayOfChatComponents(bool maximizeChat)
    {
        _background.SetDisplay(maximizeChat);

        // Empty slots, such as slot 3, are skipped. A button with a running new-message flip book
        // keeps its current display, so its alert stays visible in the minimized layout.
        foreach (UIButton channelButton in _channels)
        {
            if (channelButton == null)
                continue;

            UIAnimation animation = channelButton.GetComponent<UIAnimation>();
            if (animation == null || animation.FlipBookTexture.Length == 0)
                channelButton.SetDisplay(maximizeChat);
        }
        
        _upCanButton.SetDisplay(maximizeChat);
        _downCanButton.SetDisplay(maximizeChat);
        
        if (GameFlow.ChatManager.FreeChatActive && _currentChannel == CannedChatChannel.Auction)
        {
            _chatTradeButton.SetDisplay(false);
        }

        if (GameFlow.ChatManager.FreeChatActive && _currentChannel == CannedChatChannel.Auction)
            _chatTradeButton.SetDisplay(false);

        // The free chat background is always the reverse of the main background.
        _backgroundFreeChat.SetDisplay(!maximizeChat);
        
        // In the minimized layout, the log view is 252 by 52 at y 60 and the other widgets move
        // down by about 70. In the maximized layout, the view is 252 by 101 at y 0.
        if (!maximizeChat)
        {
            _canChatButton.SetPosition(93, 456);
            _chatScrollView.SetPosition(23f, 60f);
            _chatScrollView.SetScale(252f, 52f);
            // MessageDataOnClick holds the state the next click asks for: "1" from the minimized
            // layout and "0" from the maximized one. _toggleSizeButtonTextures needs at least two
            // entries.
            _chatWindowSizeToggleButton.MessageDataOnClick = "1";
            _chatWindowSizeToggleButton.SetPosition(241, 455);
            _chatWindowSizeToggleButton.HoverFX = this._toggleSizeButtonTextures[0];
            _canChatMask.SetPosition(10, 155);
        }
        else
        {
            _canChatButton.SetPosition(93, 385);
            _chatScrollView.SetPosition(23f, 0f);
            _chatScrollView.SetScale(252f, 101f);
            _chatWindowSizeToggleButton.MessageDataOnClick = "0";
            _chatWindowSizeToggleButton.SetPosition(241, 383);
            _chatWindowSizeToggleButton.HoverFX = this._toggleSizeButtonTextures[1];
            _canChatMask.SetPosition(10, 87);
        }

        // The mask moved above, so its children are updated after it.
        _canChatMask.UpdateChilds();
    }

    /// <summary>
    /// Enable or disable the freechat feature.
    /// </summary>
    /// <param name="block"></param>
    public void BlockFreeChat(bool block)
    {
        // While the canned chat mask is shown, the free chat field is left alone, and unblocking
        // sends the canned chat message instead.
        if (_canChatMask.GetDisplay())
        {
            if (!block)
            {
                _cannedChat.SendMessage();
            }

            return;
        }

        _freeChat.SetEnableUI(!block);
        _freeChat.ForceFocus(!block);

        // ValidateEntry acts only when this global is null or the free chat field, so both values
        // set here leave Enter handled by this panel.
        if (block)
        {
            GameGlobals.FocusTextField = null;
        }
        else
        {
            GameGlobals.FocusTextField = _freeChat.gameObject;
        }

        if (!block)
        {
            // The cursor moves to the end so typing continues after any text already in the field,
            // such as an item name added by ChangeItemCatalog.
            _freeChat.ForceCursorToTheEnd = true;
        }
    }

    /// <summary>
    /// Display a special animatin telling the player that a monkey mail come from another monkey
    /// </summary>
    /// <param name="channel"></param>
    public void NewMessage(CannedChatChannel channel)
    {
        // _isInNewbZone is always false, so alerts are not suppressed here.
        if (!_isInNewbZone)
        {
            // A whisper that arrives while a channel other than whisper or Map is current makes
            // slot 2 flash between its FlashOnClick texture and TextureButton[0], and plays the
            // mail sound. Selecting a channel clears the flip book of that channel's button.
            if (channel == CannedChatChannel.MonkeyToMonkeyWhisper && _currentChannel != CannedChatChannel.MonkeyToMonkeyWhisper && _currentChannel != CannedChatChannel.Map)
            {
                _channels[2].SetDisplay(true);
                _channels[2].SetAlpha(1);
                _channels[2].GetComponent<UIAnimation>().FlipBookTexture = new Texture2D[2];
                _channels[2].GetComponent<UIAnimation>().SetFlipBookTexture(0, _channels[2].FlashOnClick);
                _channels[2].GetComponent<UIAnimation>().SetFlipBookTexture(1, TextureButton[0]);
                GameFlow.HUDWindow.PlayUISound("OnNewMail");
            }
            // Party alerts work the same way on slot 1, using the TextureButton entry at the Party
            // value minus one.
            if (channel == CannedChatChannel.Party && _currentChannel != CannedChatChannel.Party && _currentChannel != CannedChatChannel.Map)
            {
                _channels[1].SetDisplay(true);
                _channels[1].SetAlpha(1);
                _channels[1].GetComponent<UIAnimation>().FlipBookTexture = new Texture2D[2];
                _channels[1].GetComponent<UIAnimation>().SetFlipBookTexture(0, _channels[1].FlashOnClick);
                _channels[1].GetComponent<UIAnimation>().SetFlipBookTexture(1, TextureButton[(int)CannedChatChannel.Party - 1]);
                GameFlow.HUDWindow.PlayUISound("OnNewMail");
            }
        }
    }

    /// <summary>
    /// Check if the player focus on the freeChat text field.
    /// </summary>
    /// <returns>True is the freeChat have the focus.</returns>
    public bool IsFreeChatFocus()
    {
        // The field is looked up here when Init has not run yet, so callers can ask before Start.
        // The result tells whether the field's GUI is enabled.
        if (_freeChat == null)
            _freeChat = transform.FindChild("FreeChat").GetComponent<UICrispTextField>();

        return _freeChat.IsGUIEnabled();
    }

    public CannedChatChannel GetCurrentChannel()
    {
        return _currentChannel;
    }

    public void ValidationAnswer(bool valid)
    {
        if (valid)
        {
            // A whisper with no target is not sent. Newlines are removed, the target label turns
            // red, an error sound plays and the field stays open.
            if (_currentChannel == CannedChatChannel.MonkeyToMonkeyWhisper)
            {
                if (GameFlow.ChatManager.ReplyMonkey == string.Empty || GameFlow.ChatManager.ReplyMonkey == GameFlow.ChatManager.SelectMonkeyText)
                {
                    _freeChat.Text = _freeChat.Text.Replace(((char)('\n')).ToString(), string.Empty);
                    _freeChatWhisper.Style.normal.textColor = Color.red;
                    GameFlow.HUDWindow.PlayUISound("OnBuyError");
                    return;
                }
            }
            if (!GameFlow.HUDWindow.IsMenuOpen())
            {
                GameFlow.InputController.BlockInput(false, this);
            }
            _freeChat.SetEnableUI(false);
            _freeChat.ForceFocus(true);
            // Newlines from the Enter key are removed before sending. A text made only of a
            // newline becomes empty, and nothing is sent.
            _freeChat.Text = _freeChat.Text.Replace(((char)('\n')).ToString(), string.Empty);
            if (!String.IsNullOrEmpty(_freeChat.Text))
            {
                GameFlow.Log("SendFreeChatMessage " + _freeChat.Text + " " + GameFlow.ChatManager.ReplyMonkey);
                // Only whispers carry the reply target; other channels pass an empty recipient.
                if (_currentChannel == CannedChatChannel.MonkeyToMonkeyWhisper)
                    GameFlow.ChatManager.SendFreeChatMessage(_currentChannel, _freeChat.Text, GameFlow.ChatManager.ReplyMonkey);
                else
                    GameFlow.ChatManager.SendFreeChatMessage(_currentChannel, _freeChat.Text, string.Empty);
            }
            _freeChat.Text = string.Empty;
        }
        else
        {
            // For rejected input, an empty field closes and hides its background. Non-empty text
            // keeps the field open with game input blocked and plays an error sound.
            if (_freeChat.Text == string.Empty)
            {
                if (GameFlow.HUDWindow.SocialNoteBook.Menu == null && GameFlow.HUDWindow.SocialNoteBookV2.Menu == null)
                {
                    GameFlow.InputController.BlockInput(false, this);
                }
                _freeChat.SetEnableUI(false);
                _freeChat.ForceFocus(false);
                _backgroundFreeChat.SetDisplay(false);
                return;
            }
            GameFlow.HUDWindow.PlayUISound("OnBuyError");
            GameFlow.InputController.BlockInput(true, this);
            _freeChat.SetEnableUI(true);
            _freeChat.ForceFocus(true);
        }
    }

    /// <summary>
    /// Releases this component's input block so that disabling the panel while the field is open
    /// does not leave game input blocked.
    /// </summary>
    void OnDisable()
    {
        if (GameFlow.InputController != null)
        {
            GameFlow.InputController.BlockInput(false, this);
        }
    }

    /// <summary>
    /// Always resets _isInNewbZone to false and returns false, so ChangeChannelChatLog and
    /// NewMessage always proceed.
    /// </summary>
    public bool ChatUINewbZoneDisplay()
    { 
        _isInNewbZone = false; 

        return _isInNewbZone;
    }
    #region UIChatLog Accessor and Mutator

    public bool DefaultOpen
    {
        get
        {
            return _defaultOpen;
        }
        set
        {
            _defaultOpen = value;
        }
    }

    #endregion

    #region Private Declarations

    /// <summary>
    /// Set at the start of Init; every entry point checks it.
    /// </summary>
    private bool _init;
    /// <summary>
    /// Starts at Map. Its numeric value minus one is the index of its button in _channels, so it
    /// has to hold a value whose slot is filled.
    /// </summary>
    private CannedChatChannel _currentChannel = CannedChatChannel.Map;
    /// <summary>
    /// Five slots indexed by channel value minus one; Init fills slots 0, 1, 2 and 4.
    /// </summary>
    private UIButton[] _channels = new UIButton[5];
    /// <summary>
    /// Item name last appended by ChangeItemCatalog, which removes it from the text on the next
    /// pick.
    /// </summary>
    private string _itemCatalogName = string.Empty;
    private bool _isInNewbZone;
    private UILabel _textChat;
    private UIContainer _canChatMask;
    private UIContainer _chatScrollView;
    private UIContainer _chatRoomButtonContainer;
    private UIButton _canChatButton;
    private UIButton _chatTradeButton;
    private UIButton _chatWindowSizeToggleButton;
    private UIButton _upCanButton;
    private UIButton _downCanButton;
    private UICanChat _cannedChat;
    private UICrispTextField _freeChat;
    private UILabel _backgroundFreeChat;
    private UILabel _backgroundMinimized;

    private UILabel _freeChatWhisper;
    private bool _defaultOpen;
    private bool _cannedChatOpen;
    private bool _updateFade;
    private float _fadeDuration = .5f; // in seconds
    /// <summary>
    /// The last layout applied by ResolveTransparency, true for maximized. Init sets it to true
    /// when it consumes ChatOpened.
    /// </summary>
    private bool _display = true;
    private UILabel _background;
    /// <summary>
    /// Hover textures for the size toggle: index 0 in the minimized layout and index 1 in the
    /// maximized one.
    /// </summary>
    [SerializeField]
    private Texture2D[] _toggleSizeButtonTextures;

    #endregion
}

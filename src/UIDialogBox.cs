/*
 * Shows a speaker's text as a paged dialog bubble with Previous, Next and Exit buttons. An
 * InitializeDialogBox overload turns a Conversation or a string into pages in _lineConversation
 * and sizes the background to the text. The private overload then finds the child widgets,
 * requests voice-over, starts the speaker's emotes or talk sound, and calls PlayBubble to show
 * page zero. The container is made visible only in the voice-over download callback. Update
 * flashes a hint on Next or Exit, handles paging from the keyboard, and uses Jump to advance or
 * close; CloseBubble either messages the speaker or quits the menu.
 */
using System.Collections.Generic;
using System.Text;
using A2m.Server;
using UnityEngine;

[AddComponentMenu("UI/HUD/Windows/Others/UIDialogBox")]
public class UIDialogBox : MonoBehaviour
{
	/// <summary>
	/// Line-count thresholds that pick the background. Only BIG is used as the page size; MEDIUM
	/// and SMALL select among BackgroundTextures.
	/// </summary>
	private const int MAX_LINE_ON_BACKGROUND_BIG = 8;
	private const int MAX_LINE_ON_BACKGROUND_MEDIUM = 6;
	private const int MAX_LINE_ON_BACKGROUND_SMALL = 3;

	/// <summary>
	/// Indexed 0 to 2 from smallest to largest background. Index 0 is also the reference height for
	/// moving the buttons.
	/// </summary>
	public Texture2D[] BackgroundTextures;

	public UILabel Background;
	public UIButton ExitButton;
	public UIButton NextButton;
	public UIButton PreviousButton;
	public bool UseBreakLine;
	
	private UIText _uiText;
	private GameObject _speakerObj;
	private string _chameleonName = "Chameleon";
	private bool _manuallySettingConversations;
	/// <summary>
	/// One entry per page. Either it is filled by DispatchTextLineByLine or it is supplied whole by
	/// SetLineConversation.
	/// </summary>
	private List<string> _lineConversation = new List<string>();
	private int _bubbleIndex;
	private bool _sendCallbackOnLastBubble;
	private List<int> _emotesToBePlayed = new List<int>();
	/// <summary>
	/// Set through the ref argument of DispatchTextLineByLine. While it is true, Jump turns the
	/// page instead of closing the dialog.
	/// </summary>
	private bool _forceChangePageFound;
	/// <summary>
	/// Starts at -1 so that a horizontal press counts only after the axis has been read as 0 once.
	/// This gives one page turn per press, not one per frame.
	/// </summary>
	private float _previousInput = -1;
	/// <summary>
	/// Seconds left before the visible Next or Exit button starts flashing. A value of zero or less
	/// means no countdown is running.
	/// </summary>
	private float _nextButtonBlinkTimer = -1f;

	private UIContainer _mainContainer;
	private UITitle _uiTitle;
	private UILabel _iconLabel;
	private UILabel _backgroundCompanionLabel;
    public int TitleXOffsetIfIconVisible = 28;
	private float _delayBeforeKeyShortcuts;
	private float _initTime;
	private bool _closed;
	private bool _contentInitialized;
	
    private bool _buttonParamsInitialized;
	private Rect _initialExitButtonRect;
	private Rect _initialNextButtonRect;
	private Rect _initialPreviousButtonRect;

    // Button visibility
    private bool _showExitButton;
    private bool _showNextButton;
    private bool _showPreviousButton;

	/// <summary>
	/// While true, GetUIHandles still has to look up the child widgets.
	/// </summary>
	private bool _uiInit = true;

	void Start()
	{
		_manuallySettingConversations = false;
	}

	void Update()
	{
		// An empty page list closes the dialog menu, and this check runs again on every frame.
		if (_lineConversation.Count <= 0)
		{
			GameFlow.HUDWindow.QuitMenu(GameFlow.HUDWindow.DialogBox);
		}

		if (_nextButtonBlinkTimer > 0f)
		{
			_nextButtonBlinkTimer -= Time.deltaTime;
			// The flash goes on the first button that is both assigned and displayed, trying Next
			// before Exit.
			if (_nextButtonBlinkTimer <= 0f)
			{
				UIButton theButton = null;

				if (NextButton != null && NextButton.GetDisplay())
				{
					theButton = NextButton; 
				}
				else if (ExitButton != null && ExitButton.GetDisplay())
				{
					theButton = ExitButton; 
				}

				if (theButton != null)
				{
					theButton.SetTutorialFlash(true);
				}
				
			}
		}
		
		UpdateButtonVisibility();

		// Input is ignored until a dialog is initialized and _delayBeforeKeyShortcuts seconds have
		// passed since _initTime. This delay is 1 second when the chameleon UI is shown, otherwise
		// it is the stored value, which is 0 by default.
		if (GameFlow.HUDWindow.InputController.IsInputBlocked() == false && _contentInitialized &&
			Time.time - _initTime > _delayBeforeKeyShortcuts)
		{
			if (NextButton != null && Input.GetAxisRaw("Horizontal") > 0 && _previousInput == 0)
			{
				if (NextButton.GetDisplay())
				{
					DialogChange("Next");
				}
			}
			else if (PreviousButton != null && PreviousButton.GetDisplay() && Input.GetAxisRaw("Horizontal") < 0 && _previousInput == 0)
			{
				DialogChange("Prev");
			}
			else
			{
				// Only the presence of ExitButton is checked here, not whether it is displayed.
				if (ExitButton)
				{
					if (GameFlow.HUDWindow.InputController.HasBeenPressed("Jump"))
					{
						// Marks Jump as already pressed so that the same press does not act again
						// elsewhere.
						GameFlow.InputController.SetInputState("Jump", InputControllerDefines.InputStatesEnum.Pressed);

						if (_forceChangePageFound)
						{
							DialogChange("Next");
						}
						else
						{
							CloseBubble();
						}
					}
				}
			}

			_previousInput = Input.GetAxisRaw("Horizontal");
		}

	}

	/// <summary>
	/// Supplies pages directly. The string overload of InitializeDialogBox then keeps this list
	/// instead of building its own from the message.
	/// </summary>
	public void SetLineConversation(List<string> conversation)
	{
		_lineConversation = conversation;
		_manuallySettingConversations = true;
	}

	/// <summary>
	/// Hides all three buttons while input is blocked, and otherwise shows the ones PlayBubble
	/// selected. SetDisplay is called only when the state actually changes.
	/// </summary>
	public void UpdateButtonVisibility()
	{
		bool displayInputBlocked = GameFlow.HUDWindow.InputController.IsInputBlocked();

		bool enabled = _showExitButton && !displayInputBlocked;
        if (ExitButton != null && ExitButton.GetDisplay() != enabled)
        {
			ExitButton.SetDisplay(enabled);
        }

		enabled = _showPreviousButton && !displayInputBlocked;
        if (PreviousButton != null && PreviousButton.GetDisplay() != enabled)
        {
			PreviousButton.SetDisplay(enabled);
        }

		enabled = _showNextButton && !displayInputBlocked;
        if (NextButton != null && NextButton.GetDisplay() != enabled)
        {
			NextButton.SetDisplay(enabled);
        }
    }


	private void DialogChange(string msg)
	{
		// Each button press restarts the 5-second hint countdown and stops any flash that is
		// running.
		if (_lineConversation.Count <= 0)
		{
			return;
		}

		_nextButtonBlinkTimer = 5;
		NextButton.SetTutorialFlash(false);
		
		if (msg == "Next")
		{
			_bubbleIndex++;
			// Stepping past the last page keeps the index on the last page and closes the dialog.
			// Stepping below page 0 stays on page 0 and does not redraw.
			if (_bubbleIndex >= _lineConversation.Count)
			{
				_bubbleIndex = _lineConversation.Count - 1;
				CloseBubble();
			}
			else
			{
				PlayBubble();
			}
		}
		else
		{
			_bubbleIndex--;
			if (_bubbleIndex < 0)
			{
				_bubbleIndex = 0;
			}
			else
			{
				PlayBubble();
			}
		}
	}

	/// <summary>
	/// Collects every nonzero EmoteId and joins the line texts, each preceded by a space. The
	/// string overload then trims the result.
	/// </summary>
	public void InitializeDialogBox(GameObject speakerObj, string name, Conversation conversation, bool sendCallbackOnLastBubble, VoiceOverController.VOContext VOContext, int VOId)
	{
		StringBuilder sb = new StringBuilder();

		foreach (ConversationLine currentLine in conversation.Lines)
		{
			if (currentLine.EmoteId != 0)
			{
				_emotesToBePlayed.Add(currentLine.EmoteId);
			}

			currentLine.Text.TrimEnd(' ');
			sb.Append(" ");
			sb.Append(currentLine.Text);
		}

		InitializeDialogBox(speakerObj, name, sb.ToString(), sendCallbackOnLastBubble, VOContext, VOId);
	}

	public void InitializeDialogBox(GameObject speakerObj, string name, string message, bool sendCallbackOnLastBubble, VoiceOverController.VOContext VOContext, int VOId = 0)
	{
		InitializeDialogBox(speakerObj, name, message, sendCallbackOnLastBubble, false, VOContext, VOId);
	}

	public void InitializeDialogBox(GameObject speakerObj, string name, string message, bool sendCallbackOnLastBubble, bool hideChameleonUI, VoiceOverController.VOContext VOContext, int VOId)
	{
		// Without break lines, line feeds and TextProcessor.NEW_LINE_SEPERATOR become spaces, and
		// the text is split into pages of at most MAX_LINE_ON_BACKGROUND_BIG lines. With break
		// lines, the whole message is a single page.
		if (UseBreakLine == false)
		{
			message = message.Replace(char.ConvertFromUtf32(10), " ");
			message = message.Replace(TextProcessor.NEW_LINE_SEPERATOR, " ");
			message = message.Trim();

			if (_manuallySettingConversations == false)
			{
				_lineConversation.Clear();
			}

			_uiText = transform.FindChild("DialogText").GetComponent<UIText>();
			_forceChangePageFound = false;

			// A list given through SetLineConversation is kept as it is. Otherwise the list was
			// just cleared, so it is rebuilt from the message.
			if (_manuallySettingConversations == false && _lineConversation.Count == 0)
			{
				_lineConversation = _uiText.DispatchTextLineByLine(message, MAX_LINE_ON_BACKGROUND_BIG, ref _forceChangePageFound);
			}

			_uiText.SetText(_lineConversation[0]);
		}
		else
		{
			message = message.Trim();
			_lineConversation.Clear();
			_lineConversation.Add(message);
			_uiText = transform.FindChild("DialogText").GetComponent<UIText>();
			_uiText.SetText(message);
		}

		// The text has to be measured before SetDialogBoxDimension reads TextHeight.
		_uiText.CalculateFirstDraw();
		SetDialogBoxDimension();
		
		InitializeDialogBox(speakerObj, name, sendCallbackOnLastBubble, hideChameleonUI, VOContext, VOId);
	}

	/// <summary>
	/// Requires all four widgets to be assigned. The button rectangles are captured once, so every
	/// later shift is applied from the original positions.
	/// </summary>
	private void SetDialogBoxDimension()
	{
		if (Background != null && ExitButton != null && NextButton != null && PreviousButton != null)
		{
			if (_buttonParamsInitialized == false)
			{
				_buttonParamsInitialized = true;
				_initialExitButtonRect = ExitButton.RenderWindow.WindowParams;
				_initialNextButtonRect = NextButton.RenderWindow.WindowParams;
				_initialPreviousButtonRect = PreviousButton.RenderWindow.WindowParams;	
			}
			
			// The ratio is the number of text lines. For example, TextHeight 100 with LineHeight
			// 20 gives 5, which is not above 6 but is above 3, so BackgroundTextures[1] is used
			// and the buttons move 1 unit sideways.
			if (_uiText.TextHeight / _uiText.LineHeight > MAX_LINE_ON_BACKGROUND_MEDIUM)
			{
				Background.ChangeNormalBackground(BackgroundTextures[2]);
				ExitButton.RenderWindow.WindowParams.x =_initialExitButtonRect.x - 2;
				NextButton.RenderWindow.WindowParams.x = _initialNextButtonRect.x - 2;
				PreviousButton.RenderWindow.WindowParams.x = _initialPreviousButtonRect.x + 2;
			}
			else if (_uiText.TextHeight / _uiText.LineHeight > MAX_LINE_ON_BACKGROUND_SMALL)
			{
				Background.ChangeNormalBackground(BackgroundTextures[1]);
				ExitButton.RenderWindow.WindowParams.x = _initialExitButtonRect.x - 1;
				NextButton.RenderWindow.WindowParams.x = _initialNextButtonRect.x - 1; 
				PreviousButton.RenderWindow.WindowParams.x = _initialPreviousButtonRect.x + 1;
			}
			else
			{
				Background.ChangeNormalBackground(BackgroundTextures[0]);
				ExitButton.RenderWindow.WindowParams.x = _initialExitButtonRect.x;
				NextButton.RenderWindow.WindowParams.x = _initialNextButtonRect.x; 
				PreviousButton.RenderWindow.WindowParams.x = _initialPreviousButtonRect.x;
			}

			Background.RenderWindow.WindowParams.height = Background.Style.normal.background.height;

			// Buttons move down by the amount the chosen background is taller than the smallest
			// one. For example, heights of 180 and 120 move them down by 60.
			float yPosChange = Background.Style.normal.background.height - BackgroundTextures[0].height;
			
			ExitButton.RenderWindow.WindowParams.y =
				_initialExitButtonRect.y + yPosChange;
			NextButton.RenderWindow.WindowParams.y =
				_initialNextButtonRect.y + yPosChange;
			PreviousButton.RenderWindow.WindowParams.y =
				_initialPreviousButtonRect.y + yPosChange;
		}
	}

	private void InitializeDialogBox(GameObject speakerObj, string name, bool sendCallbackOnLastBubble, bool hideChameleonUI, VoiceOverController.VOContext VOContext, int VOId)
	{
		GetUIHandles();
		
		// VODownloadedCB shows the container and sets the hint timer once the download finishes.
		GameFlow.VoiceOverController.DownloadVO(VOContext, VOId, VODownloadedCB, null);
		
		if (_backgroundCompanionLabel != null)
		{
			if (hideChameleonUI)
			{
				_backgroundCompanionLabel.SetDisplay(false);

				if (_uiTitle != null)
				{
					_uiTitle.SetDisplay(false);
				}
			}
			else
			{
				// The localized result is written back into _chameleonName, the same field that
				// holds the key.
				GameGlobals.LocalizationHandler.GetUIText(_chameleonName, out _chameleonName);

				if (_uiTitle != null)
				{
					_uiTitle.SetText(_chameleonName);
				}

				_delayBeforeKeyShortcuts = 1f;
			}
		}
		
		_contentInitialized = true;
		_initTime = Time.time;
		_speakerObj = speakerObj;
		_bubbleIndex = 0;
		_sendCallbackOnLastBubble = sendCallbackOnLastBubble;
		

		if (_uiTitle != null)
		{
			// Shifts the title right by TitleXOffsetIfIconVisible when the icon label has a
			// background texture.
			if (_iconLabel != null && _iconLabel.Style.normal.background != null)
			{
				Vector2 contentOffset = _uiTitle.Style.contentOffset;
				contentOffset.x += TitleXOffsetIfIconVisible;
				_uiTitle.Style.contentOffset = contentOffset;
			}
			// Little hack so old dialog boxes without a name to not breach and other dialog boxes have names localized
			if (!string.IsNullOrEmpty(name))
			{
				_uiTitle.SetText(name);
				_uiTitle.Style.padding.top = 0;
			}
		}

		SoundController soundController = speakerObj.GetComponent<SoundController>();
		EmotionController emotionController = _speakerObj.GetComponent<EmotionController>();

		// Sound and emotes need both components on the speaker. Queued emotes take priority over
		// the GenericTalk sound.
		if (soundController != null && emotionController != null)
		{
			if (_emotesToBePlayed.Count > 0)
			{
				emotionController.PlayEmotions(_emotesToBePlayed);
			}
			else
			{
				string soundName = soundController.ContainsSoundName("GenericTalk");

				if (string.IsNullOrEmpty(soundName) == false)
				{
					soundController.PlaySound(soundName, speakerObj.transform, -1, false, 1.0f);
				}
			}
		}

		PlayBubble();
	}

	private void VODownloadedCB(string prefabName, object data)
	{
		if (_mainContainer != null)
		{
			if (!string.IsNullOrEmpty(prefabName))
			{
				// PlayVO's return value becomes the hint countdown. A value of -1, whether
				// returned or left from before, falls back to 5 seconds.
				_nextButtonBlinkTimer = GameFlow.VoiceOverController.PlayVO(prefabName);
			}

			_nextButtonBlinkTimer = (_nextButtonBlinkTimer == -1) ? 5 : _nextButtonBlinkTimer;
			_mainContainer.SetDisplay(true);
		}
	}

	/// <summary>
	/// Only the first call searches for the children. A missing child leaves its field null, and
	/// later code checks for that.
	/// </summary>
	private void GetUIHandles()
	{
		if (_uiInit)
		{
			_uiInit = false;
			_mainContainer = transform.GetComponent<UIContainer>();

			Transform uiChild;

			uiChild = transform.FindChild("DialogTitle");
			if (uiChild != null)
			{
				_uiTitle = uiChild.GetComponent<UITitle>();
			}

			uiChild = transform.FindChild("Icon");
			if (uiChild != null)
			{
				_iconLabel = uiChild.GetComponent<UILabel>();
			}

			uiChild = transform.FindChild("DialogBackgroung_2");
			if (uiChild != null)
			{
				_backgroundCompanionLabel = uiChild.GetComponent<UILabel>();
			}
		}
	}

	private void PlayBubble()
	{
       
		if (_bubbleIndex < _lineConversation.Count && _uiText != null)
		{
			_uiText.Content.text = _lineConversation[_bubbleIndex];
			_uiText.CalculateFirstDraw();
			SetDialogBoxDimension();
		}
		
		// Prev button
		if (PreviousButton != null)
		{
			_showPreviousButton = (_bubbleIndex != 0);	
		}


		// A page counts as last when it is the final entry or the next entry is blank. The next
		// entry is read only when there is one. When _sendCallbackOnLastBubble is true, no page
		// counts as last, so Next stays shown and Exit stays hidden.
		bool lastLine = (_sendCallbackOnLastBubble == false && 
			(_bubbleIndex >= _lineConversation.Count - 1 || string.IsNullOrEmpty(_lineConversation[_bubbleIndex + 1].Trim())));

		// Next button
		if (NextButton != null)
		{
			_showNextButton = !lastLine;
		}

		// Exit button
		if (ExitButton != null)
		{
			_showExitButton = lastLine;
		}

		UpdateButtonVisibility();

		
	}

	private void CloseBubble()
	{
		// Only the first call does anything, for as long as _closed stays set.
		if (_closed == false)
		{
			_closed = true;
		
			// Ensure the chameleon is no longer emoting
			_emotesToBePlayed.Clear();
		
			if (_speakerObj != null)
			{
				EmotionController emote = _speakerObj.GetComponent<EmotionController>();
	
				if (emote != null)
				{
					emote.StopEmotions();
				}
			}
		
			// Close
			if (_sendCallbackOnLastBubble)
			{
				// The speaker receives the message OnDialogBoxClose with the argument
				// "OnQuitMenu". No receiver is required.
				_speakerObj.SendMessage("OnDialogBoxClose", "OnQuitMenu", SendMessageOptions.DontRequireReceiver);
			}
			else
			{
				// The menu is looked up by this component's object name.
				GameFlow.HUDWindow.QuitMenu(GameFlow.HUDWindow.Menus[name]);
			}

		}
	}
}

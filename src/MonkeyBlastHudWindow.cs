/*
 * Drives the Monkey Blast HUD and the main HUD around it. Start registers the window with
 * MonkeyBlastManager, hides the general game menus, and looks up every child widget by name. It
 * then shows the idle layout, starts a once-per-second play-count coroutine and follows membership
 * changes. After that, the manager calls the phase methods: DisplayIdleUI,
 * DisplayReadyForLaunchUI, DisplayFlyingUI, UpdatePowerMeter, ActivateJetPack, UpdateMonkeyScore
 * and DisplayGameOverScreen. The game-over screen counts its results up in a coroutine, the
 * buy-tokens popup waits until the loading screen is gone, and OnDestroy gives the main HUD back.
 */
using System.Collections;
using UnityEngine;
using SelnoDex.GameConstants;

public class MonkeyBlastHUDWindow : MonoBehaviour
{
    /// <summary>
    /// Suffix added to every distance shown, so 125 is displayed as "125m".
    /// </summary>
    private const string UNIT_OF_MEASURE = "m";
    /// <summary>
    /// Last distance written into the best-score label by UpdateHighestScore.
    /// </summary>
    private long longestXDistance;

    /// <summary>
    /// Indexed by star count, from 0 up to the stars value passed to DisplayGameOverScreen, so the
    /// array needs at least stars + 1 entries.
    /// </summary>
    public Texture2D[] StarsTextures;
    /// <summary>
    /// Read in pairs, a normal background followed by its hover texture, starting at one of the two
    /// offsets below; four entries are needed.
    /// </summary>
    public Texture2D[] GameOverFlyAgainButtonStates;

    /// <summary>
    /// Non-members use entries 2 and 3.
    /// </summary>
    public const int GameOverFlyAgainButtonStatesNonMemberOffset = 2;
    /// <summary>
    /// Members use entries 0 and 1.
    /// </summary>
    public const int GameOverFlyAgainButtonStatesMemberOffset = 0;

    private UILabel _currentScoreLabel;
    private UILabel _bestScoreLabel;
    private UIContainer _powerMeterBackground;
    private UILabel _powerMeter;
	private UILabel _jetpackMeter;
	private UIContainer _instructionsWindow;
	private UIButton _instructionsButton;
	/// <summary>
	/// Bar height captured in Start, taken as the empty-power height that UpdatePowerMeter scales
	/// from.
	/// </summary>
	private float _maxHeightOfPowerMeter;
    /// <summary>
    /// X scale captured in Start, treated as a full jetpack meter.
    /// </summary>
    private float _maxWidthOfJetpackMeter;
    private float _originalPowerMeterY;
    private UILabel _spaceBar;
    private UILabel _arrowKeysLabel;
    private UIContainer _scoreContainer;
    private UIContainer _bottomRightButtons;
    private UIButton _bottomRightQuitButton;
    private UIContainer _gameOverContainer;
    private UIContainer _gameOverWindow;
    private UILabel _gameOverBananas;
    private UILabel _gameOverCurrentHighScore;
    private UILabel _gameOverDistance;
    private UILabel _gameOverNewHighScore;
    private UIButton _gameOverPlayAgain;
    private UIButton _gameOverQuit;
    private UILabel _gameOverXp;
    private UILabel _gameOverStars;
	private UIButton _gameOverPlayAgainButton;
    private UILabel _fuelBarBackgroundLabel;
    private UILabel _highScoreNotificationLabel;
    private UIAnimation _highScoreNotificationAnimation;
    private UIAnimation _fuelBarBackgroundLabelAnimation;
    private UIContainer _confirmQuit;
    private UILabel _gameOverPlaysRemaining;
    private UIContainer _buyTokens;
    private UIButton _buyTokensBtn;
    private UILabel _buyTokensDisabledBtn;
    private UIContainer _playsLeftContainer;
    private UILabel _buyMoreTokensBananaIcon;
    private UILabel _buyMoreTokensNotEnoughBananas;
    private UILabel _numPlaysLeft;
    private UILabel _numTimeTillPlaysReset;

    /// <summary>
    /// Stops the high-score notification from restarting while it is up; it is cleared only by
    /// ShowHighScoreNotification(false), so the notification plays at most once between
    /// DisplayIdleUI calls.
    /// </summary>
    private bool _highScoreNotificationShown = false;       

    void Start()
    {
        // Registered first so the manager can reach this window through its static field.
        MonkeyBlastManager.MonkeyBlastHUDWindow = this;
        // Hides the main HUD pieces; OnDestroy shows them again.
        HideGameMenus();

        _scoreContainer = transform.FindChild("ScoreArea").GetComponent<UIContainer>();
        _currentScoreLabel = _scoreContainer.transform.FindChild("CurrentScoreLabel").GetComponent<UILabel>();
        _bestScoreLabel = _scoreContainer.transform.FindChild("BestScoreLabel").GetComponent<UILabel>();
        _powerMeterBackground = transform.FindChild("PowerMeter").GetComponent<UIContainer>();
        _powerMeter = _powerMeterBackground.transform.FindChild("Bar").GetComponent<UILabel>();
		_jetpackMeter = transform.FindChild("JetpackMeter").GetComponent<UILabel>();
		_instructionsWindow = transform.FindChild("InstructionsWindow").GetComponent<UIContainer>();
         _spaceBar = transform.FindChild("SpaceBar").GetComponent<UILabel>();
         _arrowKeysLabel = transform.FindChild("ArrowKeys").GetComponent<UILabel>();
         _bottomRightButtons = transform.FindChild("BottomRightButtons").GetComponent<UIContainer>();
        _instructionsButton = _bottomRightButtons.transform.FindChild("InstructionsButton").GetComponent<UIButton>();
        _bottomRightQuitButton = _bottomRightButtons.transform.FindChild("QuitButton").GetComponent<UIButton>();
        _fuelBarBackgroundLabel = transform.FindChild("FuelMeter").GetComponent<UILabel>();
        _fuelBarBackgroundLabelAnimation = _fuelBarBackgroundLabel.GetComponent<UIAnimation>();
        _confirmQuit= transform.FindChild("ConfirmQuit").GetComponent<UIContainer>();
        _highScoreNotificationLabel = transform.FindChild("HighScoreNotification").GetComponent<UILabel>();
        _highScoreNotificationAnimation = _highScoreNotificationLabel.GetComponent<UIAnimation>();
        // Must follow both lookups above, since it uses the label and its animation.
        ShowHighScoreNotification(false);
        Transform playsLeftObj = transform.FindChild("PlaysLeftContainer");
        _playsLeftContainer = playsLeftObj.GetComponent<UIContainer>();        
        
        // Runs before DisplayIdleUI, which hides the game-over container and needs it already
        // found.
        InitGameOverMenu();

		// Read after the lookups and before any meter update, so these are the unchanged full
		// sizes.
		_maxHeightOfPowerMeter = _powerMeter.RenderWindow.WindowParams.height;
		_maxWidthOfJetpackMeter = _jetpackMeter.GetScale().x;
        _originalPowerMeterY = _powerMeter.RenderWindow.WindowParams.yMin;

        _numPlaysLeft = playsLeftObj.FindChild("PlaysLeft").GetComponent<UILabel>();
        _numTimeTillPlaysReset = playsLeftObj.FindChild("TimeTillReset").GetComponent<UILabel>();

        Transform buyTokenContainer = transform.FindChild("BuyMoreGameTokensContainer");
        Transform buyTokenWindow = buyTokenContainer.FindChild("Window");
        
        // The same BuyTokens child supplies both the label component and the button component.
        _buyTokensDisabledBtn = buyTokenWindow.FindChild("BuyTokens").GetComponent<UILabel>();
        _buyTokensBtn = buyTokenWindow.FindChild("BuyTokens").GetComponent<UIButton>();
        _buyMoreTokensNotEnoughBananas = buyTokenWindow.FindChild("NotEnoughBananasInfo").GetComponent<UILabel>();
        _buyMoreTokensBananaIcon = buyTokenWindow.FindChild("BananaIcon").GetComponent<UILabel>();        

        _buyTokens = buyTokenContainer.GetComponent<UIContainer>();

        // The popup stays hidden until ShowBuyTokens opens it.
        HideBuyTokens();

        // Comes after every lookup because the idle layout touches most of the fields.
        DisplayIdleUI();

        // Forced, so the saved best distance is written without triggering the new-high-score
        // notification.
        UpdateHighestScore(MonkeyBlastManager.Instance.PreviousFurthestDistance, true);
        // Runs for the life of this component.
        StartCoroutine(UpdateRemainingPlaysCountDown());

        // Subscribing and then calling once makes the plays-left box match current membership
        // without waiting for the first event.
        GameFlow.SubscribeStatusUpdated += UpdateSubscriptionStatus;
        UpdateSubscriptionStatus(GameFlow.Subscribe);
    }

    /// <summary>
    /// Called when the user hits the "return to town" button
    /// </summary>
    public void QuitMonkeyBlast(string quitTo)
    {
        // The quitTo text is handed to the manager unchanged.
        MonkeyBlastManager.Instance.QuitToGame(quitTo);
    }
    
    public void OnDestroy()
    {
        // Puts back the main HUD pieces hidden in Start.
        DisplayGameMenus(true);
    }

    private void HideGameMenus()
    {
        DisplayGameMenus(false);
    }

	/// <summary>
	/// One flag drives every main HUD piece; the tracker's HideTracking takes the opposite value,
	/// and chat is opened or closed as a menu.
	/// </summary>
	private void DisplayGameMenus(bool show)
	{
		GameFlow.HUDWindow.ShowHotkeys(show);
		GameFlow.HUDWindow.BananaZone.SetDisplay(show);
		GameFlow.HUDWindow.ShowEventPopupIcon(show);
		GameFlow.HUDWindow.ObjectiveTracker.HideTracking(!show);
		GameFlow.HUDWindow.ShowBecomeMemberButton(show);
		GameFlow.HUDWindow.ShowPlayerAndGroupProfiles(show);
		GameFlow.HUDWindow.ShowActivityHub(show);
		GameFlow.HUDWindow.ExperienceBarContainer.SetDisplay(show);

		if (show)
		{
			GameFlow.HUDWindow.ObjectiveTracker.ShowQuestTracker();
		}
		else
		{
			GameFlow.HUDWindow.ObjectiveTracker.HideQuestTracker();
		}

		if (show)
		{
			GameFlow.HUDWindow.OpenMenu(GameFlow.HUDWindow.Chat);
		}
		else
		{
			GameFlow.HUDWindow.QuitMenu(GameFlow.HUDWindow.Chat);
		}

		GameFlow.HUDWindow.ShowOnlyMedalsAndLeaderBoard(show);
	}

    /// <summary>
    /// Child names must match the hierarchy; FindChild returns null for a missing name, and the
    /// GetComponent call then throws.
    /// </summary>
    private void InitGameOverMenu()
    {
        _gameOverContainer = transform.FindChild("GameOver").GetComponent<UIContainer>();
        _gameOverWindow = _gameOverContainer.transform.FindChild("Window").GetComponent<UIContainer>();
        Transform gameOverContent = _gameOverWindow.transform;
        _gameOverBananas = gameOverContent.FindChild("Bananas").GetComponent<UILabel>();
        _gameOverCurrentHighScore = gameOverContent.FindChild("CurrentHighScore").GetComponent<UILabel>();
        _gameOverDistance = gameOverContent.FindChild("Distance").GetComponent<UILabel>();
        _gameOverNewHighScore = gameOverContent.FindChild("NewHighScore").GetComponent<UILabel>();
        _gameOverPlayAgain = gameOverContent.FindChild("PlayAgain").GetComponent<UIButton>();
        _gameOverQuit = gameOverContent.FindChild("Quit").GetComponent<UIButton>();
        _gameOverXp = gameOverContent.FindChild("Xp").GetComponent<UILabel>();
        _gameOverStars = gameOverContent.FindChild("StarsBox").GetComponent<UILabel>();
        _gameOverPlaysRemaining = gameOverContent.FindChild("PlaysRemaining").GetComponent<UILabel>();
		// PlayAgain is looked up a second time; this field gets the textures, while
		// _gameOverPlayAgain is the one enabled by the animation.
		_gameOverPlayAgainButton = gameOverContent.FindChild("PlayAgain").GetComponent<UIButton>();
	}

    public void DisplayIdleUI()
    {
        ResetJetpackMeter();
        ResetCurrentMonkeyScore();
        // Closes the instructions window and shows both the instructions and quit buttons.
        HideInstructionsWindow(true, true);
        HideGameOverScreen();
        DisplayPowerMeter(false);
        HideArrowKeys();
        DisplayQuitMonkeyBlastConfirm(false);
        ShowHighScoreNotification(false);
        ShowSpacePrompt();             
    }

    /// <summary>
    /// Keeps the guard flag, the animation and the label visibility in step.
    /// </summary>
    private void ShowHighScoreNotification(bool show)
    {
        _highScoreNotificationShown = show;
        _highScoreNotificationAnimation.enabled = show;
        if(!show)
        {
            StopCoroutine("DisplayHighScoreNotificationLabel");
        }
        _highScoreNotificationLabel.SetDisplay(show);
    }

    public void ShowSpacePrompt()
    {
        _spaceBar.SetDisplay(true);
    }

    public void HideSpacePrompt()
    {
        _spaceBar.SetDisplay(false);
    }

    private void ShowArrowKeys()
    {
        _arrowKeysLabel.SetDisplay(true);
    }

    private void HideArrowKeys()
    {
        _arrowKeysLabel.SetDisplay(false);
    }

    /// <summary>
    /// String form for callers that pass "true" or "false"; bool.Parse throws FormatException on
    /// other text.
    /// </summary>
    public void DisplayQuitMonkeyBlastConfirmStr(string show)
    {
        DisplayQuitMonkeyBlastConfirm(bool.Parse(show));
    }

    public void DisplayQuitMonkeyBlastConfirm(bool show)
    {
        _confirmQuit.SetDisplay(show);
        _confirmQuit.UpdateChilds();
    }

    public void DisplayReadyForLaunchUI()
    {
        DisplayPowerMeter(true);
        ShowArrowKeys();
        HideSpacePrompt();
        HideInstructionsWindow(true, true);
    }

    public void DisplayFlyingUI()
    {
        DisplayPowerMeter(false);
        HideArrowKeys();        
        // During flight only the quit button stays, with instructions hidden.
        DisplayBottomRightButtons(false, true);
    }

    private void DisplayBottomRightButtons(bool displayInstructions, bool displayQuit)
    {
        // The container shows if either button does, and each button's enabled flag follows its
        // visibility.
        _bottomRightButtons.SetDisplay(displayInstructions || displayQuit);
        _instructionsButton.SetDisplay(displayInstructions);
        _instructionsButton.enabled = displayInstructions;
        _bottomRightQuitButton.SetDisplay(displayQuit);
        _bottomRightQuitButton.enabled = displayQuit;        
        _bottomRightButtons.UpdateChilds();
    }    

    /// <summary>
    /// Resets the jetpack bar to 100%
    /// </summary>
    public void ResetJetpackMeter()
    {
        // Width returns to the value captured in Start, and height is kept.
        _jetpackMeter.SetScale(_maxWidthOfJetpackMeter, _jetpackMeter.GetScale().y);
    }

    /// <summary>
    /// Show or hide the power tube
    /// </summary>
    public void DisplayPowerMeter(bool display)
    {
        _powerMeterBackground.SetDisplay(display);
        _powerMeter.SetDisplay(display);
    }

    /// <summary>
    /// Reset the score meter to 0
    /// </summary>
    public void ResetCurrentMonkeyScore()
    {
        // Goes through UpdateMonkeyScore, so the best-score check also runs with 0 and returns
        // early unless the saved best is negative.
        UpdateMonkeyScore(0);
    }

    /// <summary>
    /// Update the monkeys current distance score
    /// </summary>
    public void UpdateMonkeyScore(int currentDistance)
    {
        _currentScoreLabel.SetText(currentDistance + UNIT_OF_MEASURE);
        // Every score update also checks whether the best was passed.
        UpdateHighestScore(currentDistance);
    }

    /// <summary>
    /// Updates the high score display row
    /// </summary>
    public void UpdateHighestScore(long distance, bool force = false)
    {
        // Unforced calls need a distance strictly above the manager's saved best: with 300 saved,
        // 300 returns here, while 301 sets "301m" and triggers the notification. Forced calls skip
        // both the check and the notification.
        if(distance <= MonkeyBlastManager.Instance.PreviousFurthestDistance && !force)
        {
            return;
        }

        if(!force)
        {
            ShowNewHighScoreNotification();
        }

        longestXDistance = distance;
        _bestScoreLabel.SetText(longestXDistance + UNIT_OF_MEASURE);
    }

    /// <summary>
    /// Called when the jet pack is activated
    /// </summary>
    public void ActivateJetPack(float timeLeftToDeactivate, float totalTime)
    {
        // Time left as a share of the full width. For example, a full width of 200 with 1.5 of 3
        // seconds left gives 100. totalTime must be nonzero.
        float pixelScale = _maxWidthOfJetpackMeter * timeLeftToDeactivate /totalTime;
        _jetpackMeter.SetScale(pixelScale, _jetpackMeter.GetScale().y);
    }

    public IEnumerator ShowNewHighScore()
    {
        // Waits 0.1 seconds and ends, with no UI change.
        yield return new WaitForSeconds(0.1f);
    }

    private void ShowNewHighScoreNotification()
    {
        // The flag means repeated score updates within one flight start the notification coroutine
        // once.
        if(!_highScoreNotificationShown)
        {
            _highScoreNotificationShown = true;
            StartCoroutine(DisplayHighScoreNotificationLabel());
        }
    }

    /// <summary>
    /// Shows the label for the animation's BounceTime, then hides it; the flag stays set, so it
    /// does not replay.
    /// </summary>
    private IEnumerator DisplayHighScoreNotificationLabel()
    {
        ShowHighScoreNotification(true);
        yield return new WaitForSeconds(_highScoreNotificationAnimation.BounceTime);
        _highScoreNotificationLabel.SetDisplay(false);
    }

    /// <summary>
    /// Display the game over window
    /// </summary>
    public void DisplayGameOverScreen(int distance, int previousHighScore, short score, short bananas, short xp)
    {
        // Every value starts at zero, or at the old best, and HighScoreAnimation then counts them
        // up; the score argument is used as the star count.
        _gameOverContainer.SetDisplay(true);
        _gameOverStars.Style.normal.background = StarsTextures[0];
        _gameOverNewHighScore.SetDisplay(false);

        //reset values
        _gameOverDistance.SetText("0" + UNIT_OF_MEASURE);
        _gameOverCurrentHighScore.SetText(previousHighScore + UNIT_OF_MEASURE);
        _gameOverBananas.SetText(0 + "x");
        _gameOverXp.SetText(0 + "x");

        // first one is non member tooltip stretch then member second is non member button stretch then member
        int buttonTextureOffset = (GameFlow.Subscribe) ? GameOverFlyAgainButtonStatesMemberOffset : GameOverFlyAgainButtonStatesNonMemberOffset;

        // Members get textures 0 and 1 and non-members 2 and 3, as normal background and hover.
        _gameOverPlayAgainButton.ChangeNormalBackground(GameOverFlyAgainButtonStates[buttonTextureOffset]);
        _gameOverPlayAgainButton.HoverFX = GameOverFlyAgainButtonStates[buttonTextureOffset + 1];
         
        _gameOverNewHighScore.SetDisplay(false);		
		DisplayBottomRightButtons(false, false);
        _gameOverPlaysRemaining.SetText(MonkeyBlastManager.Instance.GetRemainingPlays().ToString());
        // Only non-members see their remaining plays.
        _gameOverPlaysRemaining.SetDisplay(!GameFlow.Subscribe);
        _gameOverContainer.UpdateChilds();
        StartCoroutine(HighScoreAnimation(distance, previousHighScore, score, bananas, xp));

    }

    private IEnumerator HighScoreAnimation(int distance, int previousHighScore, short stars, short bananas, short xp)
    {
        _gameOverPlayAgain.enabled = true;
        _gameOverQuit.enabled = true;

        // Counts in fifths of the distance, at least 1. Distance 500 gives steps of 100, while
        // distance 3 with 20 bananas steps by 1 for 20 frames, because the loop runs to the
        // largest of the four values.
        int step = Mathf.Max(1, distance / 5);
        bool isNewHighScore = distance > previousHighScore;
        int newHighScore = isNewHighScore ? distance : previousHighScore;
        int max = Mathf.Max(new int[] { distance, stars, bananas, xp });
        bool passedPreviousHighScore = false;
        int i = 0;

        while(i < max)
        {
            // Releasing Space skips the count; the code after the loop still writes the final
            // values.
            if(Input.GetKeyUp(KeyCode.Space))
            {
                break;
            }
            
            int localDistance = Mathf.Clamp(i, 0, distance);
            int localStars = Mathf.Clamp(i, 0, stars);
            int localBananas = Mathf.Clamp(i, 0, bananas);
            int localXp = Mathf.Clamp(i, 0, xp);

            // On a new record, once i passes the old best, the best label follows i and the NEW
            // label is turned on once.
            if(isNewHighScore && i > previousHighScore)
            {
                int localHighScore = Mathf.Clamp(i, previousHighScore, distance);
                _gameOverCurrentHighScore.SetText(i + UNIT_OF_MEASURE);

                if(!passedPreviousHighScore)
                {
                    _gameOverNewHighScore.SetDisplay(true);
                    _gameOverNewHighScore.enabled = true;
                    passedPreviousHighScore = true;
                }
            }

            _gameOverDistance.SetText(localDistance + UNIT_OF_MEASURE);
            // The index is the clamped star count, so StarsTextures must hold stars + 1 entries.
            _gameOverStars.Style.normal.background = StarsTextures[localStars];
            _gameOverBananas.SetText(localBananas + "x");
            _gameOverXp.SetText(localXp + "x");

            yield return new WaitForSeconds(.02f);
            i += step;
        }

        // Exact totals are written because the steps may skip them. For distance 12, the step is
        // 2, the loop stops showing at 10, and this line writes 12.
        _gameOverDistance.SetText(distance + UNIT_OF_MEASURE);
        _gameOverCurrentHighScore.SetText(newHighScore + UNIT_OF_MEASURE);
        _gameOverStars.Style.normal.background = StarsTextures[stars];
        _gameOverBananas.SetText(bananas + "x");
        _gameOverXp.SetText(xp + "x");

        _gameOverPlayAgain.enabled = true;
    }

    /// <summary>
    /// Removes the game over UI
    /// </summary>
    public void HideGameOverScreen()
    {
        _gameOverContainer.SetDisplay(false);
    }

    
    public void CloseGameOver(string quit)
    {
        // The parsed text becomes the playAgain flag, and bool.Parse throws on text other than
        // true or false.
        CloseGameOver(bool.Parse(quit));
    }

    public void CloseGameOver(bool playAgain)
    {
        HideGameOverScreen();

        // The screen is always hidden. Only play-again opens the buy popup when no plays remain,
        // then returns the monkey to its idle state either way.
        if(playAgain)
        {
            if(!MonkeyBlastManager.Instance.HasRemainingPlays())
            {
                MonkeyBlastManager.MonkeyBlastHUDWindow.ShowBuyTokens();
            }
            MonkeyBlastManager.Instance.MonkeyStateMachine.ChangeState(typeof(StateMonkeyIdle));
        }

        
    }

    public void ShowBuyTokens()
    {
        // With no contextual popup present, nothing is shown.
        if(GameFlow.ContextualPopup == null)
        {
            return;
        }

        StartCoroutine(OpenBuyTokensWhenLoadingScreenDown());
        
    }

    private IEnumerator OpenBuyTokensWhenLoadingScreenDown()
    {
        while(GameFlow.IsLoadingScreenEnable())
        {
            // Polls once per physics step until the loading screen is gone.
            yield return new WaitForFixedUpdate();
        }

        // The balance counts as 0 while character info is not loaded.
        int bananaBalance = GameGlobals.CharacterInfos != null ? GameGlobals.CharacterInfos.PlayerInfos.Character.Cash : 0;
        bool enoughBananasForTokens = bananaBalance >= 1000;
        bool stillHasPlays = MonkeyBlastManager.Instance.GetRemainingPlays() != 0;
        // Buying needs at least 1000 bananas and exactly zero plays left: 1500 bananas with 1 play
        // cannot buy, while 1500 with 0 can.
        bool canBuyTokens = enoughBananasForTokens && !stillHasPlays;
        
        _buyTokens.SetDisplay(true);
        _buyTokensBtn.SetDisplay(canBuyTokens);
        _buyMoreTokensNotEnoughBananas.SetDisplay(true);
        _buyMoreTokensBananaIcon.SetDisplay(true);

        // Overrides the line above, so the banana icon shows only when no plays remain.
        _buyMoreTokensBananaIcon.SetDisplay(!stillHasPlays);

        if(stillHasPlays)
        {
            _buyMoreTokensNotEnoughBananas.SetText("You still have\nplays!");
        }
        else
        {            
            // Formats with group separators, so 12345 becomes "12,345" under an English culture,
            // and 0 shows as "0".
            _buyMoreTokensNotEnoughBananas.SetText(string.Format("You have:\n{0:#,###0}", bananaBalance));
        }
             
        _buyTokensDisabledBtn.SetDisplay(!canBuyTokens);
        _buyTokens.UpdateChilds();
    }

    private void HideBuyTokens()
    {
        _buyTokens.SetDisplay(false);
        _buyTokens.UpdateChilds();
    }

    public void ConfirmBuyTokens()
    {
        System.Collections.Generic.List<Texture> textures = new System.Collections.Generic.List<Texture>();
		textures.Add(GameFlow.HUDWindow.Currency[HUDCurrency.CASH]);
		// Markup for an icon tag; the index 1 is padded to "01".
		string BANANA_ICON = "<icon index = " + 1.ToString().PadLeft(2, '0') + " size = 032X032> ";

		// States the price of 1000, the same threshold checked in
		// OpenBuyTokensWhenLoadingScreenDown.
		string line = "Buy " + 5 + " more BLASTS for " + 1000 + BANANA_ICON + "?";		

		GameFlow.HUDWindow.ConfirmationManager.OpenConfirmationWindow(
			ConfirmationDefines.ConfirmationTypes.Trading, this.gameObject, line, textures
			, ConfirmationDefines.ConfirmationButton.Nothing);			
			
    }

    /// <summary>
    /// An accepted answer buys the tokens through the manager and hides the popup; the confirmation
    /// window closes in either case.
    /// </summary>
    public void OnConfirmation(ConfirmationDefines.ConfirmationAnswer answer)
	{
		if (answer.IsAccepted)
		{
            MonkeyBlastManager.Instance.BuyAdditionalLimitedGameplayTokens();            
            HideBuyTokens();
		}

		GameFlow.HUDWindow.ConfirmationManager.CloseConfirmationWindow(answer.ConfirmationType);
	}

    public void ShowMembershipUpsell()
    {
        // The token popup is closed before the membership offer opens.
        HideBuyTokens();
        GameFlow.ContextualPopup.OpenMinigameLimitedPlay();
    }

    /// <summary>
    /// Update the power meter height
    /// </summary>
    public void UpdatePowerMeter(float value, float maxValue, float minValue)
    {        
        // The range is held at 1 or more before dividing.
        float range = Mathf.Clamp(maxValue - minValue, 1, maxValue);
        float currentValue = value - minValue;
        // The bar shrinks as the value rises. With a full height of 200, a min of 0 and a max of
        // 100, a value of 25 gives 200 − 0.25·200 = 150; the max gives 0.
        float newHeight = _maxHeightOfPowerMeter - (currentValue / range) * _maxHeightOfPowerMeter;
        Rect rect = new Rect(_powerMeter.RenderWindow.WindowParams);
        // Only the height changes; x, y and width are taken from the current rect.
        _powerMeter.RenderWindow.WindowParams.Set(rect.xMin, rect.yMin, rect.width, newHeight);
    }

    private IEnumerator UpdateRemainingPlaysCountDown()
    {
        while(true)
        {
            System.DateTime now = System.DateTime.Now;
            System.DateTime resetOn = MonkeyBlastManager.Instance.GetTimeTillPlaysReset();                        
            // Turns negative once the reset time has passed.
            System.TimeSpan delta = resetOn - now;

            _numTimeTillPlaysReset.SetText(TimeUtils.ToHoursFormat(delta));
            _numPlaysLeft.SetText(MonkeyBlastManager.Instance.GetRemainingPlays().ToString());

            if(MonkeyBlastManager.Instance.NotifyNoPlaysRemaining)
            {
                // The manager's flag is cleared here, so each raise opens the popup once.
                MonkeyBlastManager.Instance.NotifyNoPlaysRemaining = false;
                ShowBuyTokens();
            }

            // Once the reset time is reached, asks for a new count each second until a request is
            // in flight.
            if(!MonkeyBlastManager.Instance.GettingNewBalance && resetOn <= now)
            {
                MonkeyBlastManager.Instance.RequestRemainingPlays();
            }

            yield return new WaitForSeconds(1);
        }
    }

    private void UpdateSubscriptionStatus(bool status)
    {
        // Reads GameFlow.Subscribe directly; members never see the plays-left box.
        _playsLeftContainer.SetDisplay(!GameFlow.Subscribe);
        _playsLeftContainer.UpdateChilds();

        // The parent is refreshed too when it has a UIContainer.
        UIContainer parentContainer = _playsLeftContainer.transform.parent.GetComponent<UIContainer>();

        if(parentContainer != null)
        {
                        
            parentContainer.UpdateChilds();
        }
    }

	private void ShowInstructionsWindow()
	{
		DisplayInstructionsWindow(true);
		// An open instructions window hides both bottom-right buttons.
		DisplayBottomRightButtons(false, false);
	}

	private void HideInstructionsWindow(bool showInstructions, bool showQuit)
	{
		DisplayInstructionsWindow(false);
		DisplayBottomRightButtons(showInstructions, showQuit);
	}

	private void HideInstructionsWindowStr(string show)
    {
        // One parsed value sets both buttons, so "true" shows instructions and quit.
        bool displayQuit = bool.Parse(show);
        HideInstructionsWindow(displayQuit, displayQuit);
    }

	private void DisplayInstructionsWindow(bool show)
    {        
        _instructionsWindow.SetDisplay(show);
        _instructionsWindow.UpdateChilds();
    }

    /// <summary>
    /// Enables or disables the flashing fuel bar background animation
    /// </summary>
    public void EnableFuelBarAnimation(bool playAnimation)
    {
        if(playAnimation)
        {
            _fuelBarBackgroundLabelAnimation.enabled = true;
        }
        else
        {            
            _fuelBarBackgroundLabelAnimation.enabled = false;
            // Stopping puts the bar back on flip-book frame 0 rather than the frame the animation
            // was on.
            _fuelBarBackgroundLabel.ChangeNormalBackground(_fuelBarBackgroundLabelAnimation.FlipBookTexture[0]);
        }
    }
}//class

/*
 * Runs the arena HUD: a countdown with a flashing warning, a wave-progress background and
 * highlight, and a protect mode with an enemy counter and a damage bar. StartTimer sets the end
 * time and subscribes to avatar deaths, and each death cuts the remaining time. Update redraws the
 * countdown and hides the panel once the time runs out. SetBackground compares its dead count with
 * the previous call's count to trigger the highlight.
 */
using UnityEngine;
using System.Collections.Generic;

[AddComponentMenu ( "UI/HUD/Windows/Others/UIArenaHandler" )]
public class UIArenaHandler : MonoBehaviour
{
	public Texture2D protectArenaDisplay;
	public List<Texture2D>	arenaDisplays = new List<Texture2D>();
	
	private UILabel _uiBackground;
	private UILabel _uiTimer;
	private UILabel _uiHighlight;
	private UILabel _uiTimerIcon;
	private UILabel _uiMessages;
	
	private UILabel _damageMeterOff;
	private UITransitionHandler _damageMeterOffTransitionHandler;
	private UILabel _enemyCount;
	private UILabel _enemyCountText;
	private UILabel _protectHealthLabel;
	private UILabel _protectIcon;
	
	private UIContainer	_container;
	
	/// <summary>
	/// Holds the dead spawner count from the previous SetBackground call, used to detect new
	/// deaths.
	/// </summary>
	private int _currentDeath;
	
	private float _initialPosX;
	private float _arenaEndTime;
	
	private float _maxProtectHealth;
	private float _lifebarWidth;
	
	private string _arenaMsg = "ARENA_DEFEATENEMIES";
    private float _previousHealth;
    private const float DEATH_TIME_PENALITY = 5.0f;
    private const float WARNING_TIME_LIMIT = 30.0f;
    private const float WARNING_FLASH_SPEED = 0.3f;
    private const float HEALTH_OFF_TRANSITION_SPEED = 0.5f;
	
	public void Awake()
	{
		_container = gameObject.GetComponent<UIContainer>();
		
		// Each named child must exist and carry a UILabel, or these lookups fail in Awake.
		_uiBackground = transform.FindChild("1_ArenaBackground").GetComponent<UILabel>();
		_uiTimer = transform.FindChild("2_ArenaTimer").GetComponent<UILabel>();
		_uiHighlight = transform.FindChild("3_ArenaHighligth").GetComponent<UILabel>();
		_initialPosX = _uiHighlight.RenderWindow.WindowParams.x;
		_uiTimerIcon = transform.FindChild("4_ArenaTimerIcon").GetComponent<UILabel>();
		_uiTimerIcon.SetColor(Color.red);
		_uiMessages = transform.FindChild("5_ArenaMsg").GetComponent<UILabel>();
		
		_enemyCount = transform.FindChild("7_EnemyCount").GetComponent<UILabel>();
		_enemyCountText = transform.FindChild("10_EnemyCountText").GetComponent<UILabel>();
		_damageMeterOff = transform.FindChild("8_HealthOff").GetComponent<UILabel>();
		_damageMeterOffTransitionHandler = _damageMeterOff.GetComponent<UITransitionHandler>();
		_protectHealthLabel = transform.FindChild("9_ArenaHealth").GetComponent<UILabel>();
		_protectIcon = transform.FindChild("11_ProtectIcon").GetComponent<UILabel>();
		
		// Stored as a positive width, because SetProtectUI scales it by fractions between -1 and
		// 0.
		_lifebarWidth = Mathf.Abs(_damageMeterOff.RenderWindow.WindowParams.width);
		
		if(GameGlobals.LocalizationHandler.GetUIText(_arenaMsg,out _arenaMsg))
		{
			_uiMessages.SetText(_arenaMsg);
		}
	}
	
	public void Start()
	{	
		// DontRequireReceiver stops SendMessage from logging an error when no component handles
		// SetTransition.
		_container.SendMessage("SetTransition", true, SendMessageOptions.DontRequireReceiver);
	}
	
	// Set the arena display and control special transition for new emphasized waves
	public void SetBackground(int spawnerDead, int spawnerCount)
	{
        if (0 != spawnerCount)
        {
            // get the texture
            int counter = spawnerCount;
            int displayIndex = 0;

            // Sums spawnerCount + ... + 1, giving each spawner total its own block of images. With
            // 3 spawners the block starts at 6, and 1 dead selects index 7.
            while (counter > 0)
            {
                displayIndex += counter;
                counter--;
            }

            // An out-of-range index leaves the current image unchanged.
            if (displayIndex + spawnerDead < arenaDisplays.Count)
                _uiBackground.Content.image = arenaDisplays[displayIndex + spawnerDead];
        }
		
		// We have to emphasize the round done and put a special transition in effect
		if(spawnerDead > _currentDeath)
		{
			if(!_uiHighlight.GetDisplay())
			{
				_uiHighlight.SetDisplay(true);
			}
			
			// Moves the highlight 43 units per remaining spawner, so 3 spawners with 1 dead gives
			// _initialPosX + 86.
			_uiHighlight.RenderWindow.WindowParams.x = _initialPosX + 43.0f*(spawnerCount-spawnerDead);
			
			_uiHighlight.SendMessage("ResetTransition", null, SendMessageOptions.DontRequireReceiver);
			_uiHighlight.SendMessage("SetTransition", false, SendMessageOptions.DontRequireReceiver);
		}
		
		if(spawnerDead == spawnerCount)
		{
			_uiMessages.SetDisplay(true);
			_uiMessages.SetAlpha(0.0f);
			// Once every spawner is dead, the last image in the list is shown and the message
			// fades in from alpha 0.
			_uiBackground.Content.image = arenaDisplays[arenaDisplays.Count-1];
			_uiMessages.SendMessage("ResetTransition", null, SendMessageOptions.DontRequireReceiver);
			_uiMessages.SendMessage("SetTransition", true, SendMessageOptions.DontRequireReceiver);
		}
		
		_currentDeath = spawnerDead;
	}
	
	// Start the timer and show message
	public void StartTimer(float _startTime, float totalTime)
	{
        // Subscribe to delegates
        GameFlow.AvatarDeath += OnPlayersDeath;

		_arenaEndTime = _startTime + totalTime;
		
		// timer text
		int intTimeInSeconds = (int)(_arenaEndTime - Clock.time);
		// Minutes are unpadded and seconds are padded to two digits, so 125 seconds shows as
		// "2:05".
		_uiTimer.SetText(intTimeInSeconds/60+":"+(intTimeInSeconds%60).ToString().PadLeft(2, '0'));
	}

    public void OnPlayersDeath(string characterName)
    {
        // Each death takes 5 s off the countdown, which Update picks up on its next frame.
        _arenaEndTime -= DEATH_TIME_PENALITY;
    }

    public void Update()
    {
        // Update timer text
        if (Clock.time < _arenaEndTime)
        {
            int intTimeInSeconds = (int)(_arenaEndTime - Clock.time);
            _uiTimer.SetText(intTimeInSeconds / 60 + ":" + (intTimeInSeconds % 60).ToString().PadLeft(2, '0'));
        }
        else
        {
            // Unsubscribing here stops deaths after the end from moving the end time.
            _container.SetDisplay(false);

            // Unsubscribe to delegates
            GameFlow.AvatarDeath -= OnPlayersDeath;
        }

        // Alert the players
        if (_arenaEndTime - Clock.time < WARNING_TIME_LIMIT)
        {
            if (!_uiTimerIcon.GetDisplay())
            {
                _uiTimerIcon.SetDisplay(true);
            }
            // PingPong runs over 0.3 s of time spent inside the warning window. Dividing by 0.3
            // sweeps alpha from 0 to 1 and back every 0.6 s.
            _uiTimerIcon.SetAlpha(Mathf.PingPong(WARNING_TIME_LIMIT - (_arenaEndTime - Clock.time), WARNING_FLASH_SPEED) / WARNING_FLASH_SPEED);
        }
    }

    void OnApplicationQuit()
    {
        RemoveDelegates();
    }

    void OnDisable()
    {
        RemoveDelegates();
    }

    /// <summary>
    /// Removing a handler that is not subscribed does nothing in C#, so this still works after
    /// Update has unsubscribed.
    /// </summary>
    private void RemoveDelegates()
    {
        // Unsubscribe to delegates
        GameFlow.AvatarDeath -= OnPlayersDeath;
    }

    public void InitializeProtectUI(int maxNumberOfEnemies, float maxHealth)
    {
        SetProtectDisplay();
        // Seeding the previous health with the maximum makes the first SetProtectUI call animate
        // from 0 to 0.
        _previousHealth = maxHealth;
        SetProtectUI(0, maxNumberOfEnemies, maxHealth, maxHealth);
    }

    public void SetProtectUI(int numberOfEnemiesKilled, int maxNumberOfEnemies, float currentHealth, float maxHealth)
    {
        float currentPercent = -1.0f;
        float targetPercent = 0.0f;
        _maxProtectHealth = maxHealth;

        _enemyCountText.SetText((maxNumberOfEnemies - numberOfEnemiesKilled).ToString());
        // The fractions run from -1 (no health) to 0 (full). With max 200, previous 200 and
        // current 150, the bar goes from 0 to -0.25. When max is 0, it goes from -1 to 0.
        if (maxHealth != 0)
        {
            currentPercent = -1.0f + (_previousHealth / _maxProtectHealth);
            targetPercent = -1.0f + (currentHealth / _maxProtectHealth);
        }
        _damageMeterOff.RenderWindow.WindowParams.width = (_lifebarWidth * currentPercent);
        _damageMeterOffTransitionHandler.Duration = HEALTH_OFF_TRANSITION_SPEED;
        _damageMeterOffTransitionHandler.ScaleX = true;
        _damageMeterOffTransitionHandler.SetScaleXTransition(_lifebarWidth, currentPercent, targetPercent);
        // Kept so the next call animates from this value.
        _previousHealth = currentHealth;
    }

    public void SetProtectDisplay()
    {
        _uiBackground.SetDisplay(false);
        _uiTimer.SetDisplay(false);
        _uiHighlight.SetDisplay(false);
        _uiTimerIcon.SetDisplay(false);
        _uiMessages.SetDisplay(false);

        _enemyCount.SetDisplay(true);
        _enemyCountText.SetDisplay(true);
        _protectHealthLabel.SetDisplay(true);
        _damageMeterOff.SetDisplay(true);
        _protectIcon.SetDisplay(true);
    }
}

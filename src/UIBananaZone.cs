/*
 * Shows the player's banana (cash) count in a HUD window, with a backdrop texture that reflects
 * how many party members stand near the player. Start caches the container, transition and labels,
 * registers with the HUD and subscribes to cash updates. OnUpdateCash then raises a flag that
 * makes Update rewrite the counter text for a few frames. Each frame CheckMultiplier counts nearby
 * party members and swaps the backdrop, playing an up or down sound when the count changes.
 * SetDisplay slides the window in or out and gates later display requests through _canDisplay.
 */
using UnityEngine;


[AddComponentMenu("UI/HUD/Windows/Others/UIBananaZone")]
public class UIBananaZone : MonoBehaviour {
	/// <summary>
	/// The counter text is rewritten on frames where the counter goes 1 to 5, so five times; the
	/// flag clears once it exceeds 4.
	/// </summary>
	private const int NUMBER_OF_FRAME_TO_FLASH = 4;
	public GameObject BananaCounter ;
	public GameObject BananaCounterBack;
	/// <summary>
	/// Indexed by the nearby count, which ranges from zero to party size minus one, so the array
	/// needs an entry for each of those values.
	/// </summary>
	public Texture2D[] BananaMutiplier ;
	
	UITransitionHandler _transition;
	bool _updateBananasCount = false ;
	int _updateBananasCounter = 0 ;
	UIContainer _mainContainer ;
	
	UILabel _uiBananaCounterLabel;
	UILabel _uiBananaCounterBackLabel;
	/// <summary>
	/// Starts at -1 so the first cash update, even one of zero, differs from it and forces a
	/// refresh.
	/// </summary>
	int _bananaCount = -1 ;
	GameObject _mainPlayer =null;
	int _numberNearSlave =0;
	float _maxSelectionDistance = 25f;
	private bool _canDisplay = true;

	Vector2 _startPosition;
	Vector2 _outPosition;
	
	private static bool sendBananaCountToOmniture = false;
	
    // Use this for initialization
    void Start ()
	{
		_mainContainer = GetComponent<UIContainer>();
		_transition = GetComponent<UITransitionHandler>();
		_startPosition = new Vector2(_mainContainer.RenderWindow.WindowParams.x, _mainContainer.RenderWindow.WindowParams.y);
		_outPosition = new Vector2(_mainContainer.RenderWindow.WindowParams.x + _mainContainer.RenderWindow.WindowParams.width, _mainContainer.RenderWindow.WindowParams.y);
        _uiBananaCounterLabel = BananaCounter.GetComponent<UILabel>();
        _uiBananaCounterBackLabel = BananaCounterBack.GetComponent<UILabel>();
        _updateBananasCount =true ;
 		GameFlow.HUDWindow.BananaZone = this;
		GameGlobals.CharacterHandler.OnUpdateCash += OnUpdateCash;
    }
	
	// Update is called once per frame
	void Update ()
	{
		if(_updateBananasCount)
		{
			_uiBananaCounterLabel.SetText(GameFlow.GetFormattedCount(_bananaCount, GameFlow.MAX_VISUAL_BANANA_COUNT, GameFlow.MAX_VISUAL_BANANA_INDICATOR));
			_updateBananasCounter++;
			if(_updateBananasCounter > NUMBER_OF_FRAME_TO_FLASH)
			{
				_updateBananasCount = false;
			}
		}
		else if(_uiBananaCounterBackLabel.Style.normal.background != BananaMutiplier[_numberNearSlave])
		{
			_uiBananaCounterBackLabel.Style.normal.background = BananaMutiplier[_numberNearSlave];
		}
		CheckMultiplier();
	}
	
	void CheckMultiplier()
	{
		int count = 0 ;
		if(GameFlow.HUDWindow && GameFlow.HUDWindow.GroupParty && GameFlow.InfoLevel != null && !GameFlow.InfoLevel.IsAMiniGame())
		{
			// Member 0 is skipped. On the pass that first caches the player, that member is not
			// measured, so it goes uncounted for that frame.
			for(int i =1 ; i< GameFlow.HUDWindow.GroupParty.GetNbPartyMembers(); i++)
			{
				if(_mainPlayer == null)
				{
					_mainPlayer = GameFlow.Player;
					if(GameFlow.Player == null)
					{
						break;
					}
				}
				else
				{
					if(GameFlow.HUDWindow.GroupParty.PartyMembers[i].GetSlaveController() ==null)
					{
						continue;
					}
					float dx = _mainPlayer.transform.position.x - GameFlow.HUDWindow.GroupParty.PartyMembers[i].GetSlaveController().transform.position.x;
					float dy = _mainPlayer.transform.position.y - GameFlow.HUDWindow.GroupParty.PartyMembers[i].GetSlaveController().transform.position.y;
					float dz = _mainPlayer.transform.position.z - GameFlow.HUDWindow.GroupParty.PartyMembers[i].GetSlaveController().transform.position.z;
					// Uses only x and y for the 25-unit radius and a separate 2.5 band on z. For
					// example, dx=15 and dy=20 give 625, which is not above 625, so that member
					// counts.
					if((dx*dx+dy*dy <= _maxSelectionDistance*_maxSelectionDistance) && (Mathf.Abs(dz) <= 2.5f))
					{
						count ++;
					}
					
				}
			}
		}
		// If the guard above fails, count stays 0, so the multiplier drops to zero and the down
		// sound plays.
		if(_numberNearSlave > count)
		{
			_numberNearSlave = count;
			GameFlow.HUDWindow.PlayUISound("BananaMultDown");
			_uiBananaCounterBackLabel.Style.normal.background = BananaMutiplier[count];
		}
		else if(_numberNearSlave < count)
		{
			_numberNearSlave = count;
			GameFlow.HUDWindow.PlayUISound("BananaMultUp");
			_uiBananaCounterBackLabel.Style.normal.background = BananaMutiplier[count];
		}
			
	}
	
	void OnUpdateCash(int cashAmount, int zenveLinAmount)
	{
		if(cashAmount != _bananaCount)
		{
			_updateBananasCount = true;
			_updateBananasCounter = 0 ;
			_bananaCount = cashAmount;
			// Only reveals the window once the balance is positive, and still only if SetDisplay
			// allows it.
			if(_bananaCount > 0 && _mainContainer != null && ! _mainContainer.GetDisplay())
			{
				_mainContainer.SetDisplay(true && _canDisplay);
			}
		}
	}
	
	void OnApplicationQuit()
	{
		GameGlobals.CharacterHandler.OnUpdateCash -= OnUpdateCash;
	}
	
	public void EnableUI(bool enable)
	{
		if(enable && GameGlobals.CharacterInfos.PlayerInfos != null)
		{
			OnUpdateCash(GameGlobals.CharacterInfos.PlayerInfos.Character.Cash,GameGlobals.CharacterInfos.PlayerInfos.Character.ZenveLin);
			// The flag is static, so the balance is logged once for all instances, not once per
			// window.
			if(!sendBananaCountToOmniture)
			{
				Omniture.LogOmniture("mq.user.setBananaBalance",  new object[]{GameGlobals.CharacterInfos.PlayerInfos.Character.Cash});
				sendBananaCountToOmniture = true;
			}
		}
	}
	
	public void SetNewbZoneDisplay()
	{
		// Applies only while no positive balance has arrived, including the unset -1 state.
		if(_bananaCount <= 0)
		{
			_mainContainer.SetDisplay(!GameFlow.HUDWindow.PlayerInNewbZone && _canDisplay);
		}
	}
	
	public void SetDisplay(bool show)
	{
		// The slide runs only when the state actually flips, so repeated calls with the same value
		// do not replay it.
		if (_canDisplay && !show)
		{
			_transition.SetTransitionSlide(_startPosition, _outPosition);
		}
		else if(!_canDisplay && show)
		{
			_transition.SetTransitionSlide(_outPosition, _startPosition);
		}
		_canDisplay = show;
		_uiBananaCounterBackLabel.TriggerTooltip = show;
	}

}

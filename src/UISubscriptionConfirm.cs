/*
 * Shows a subscription confirmation dialog only after localization is ready, the level has
 * initialized and a true subscription status has arrived. Each handler sets its own flag and
 * re-checks the others, so these events may come in any order. A status that arrives early is
 * stored and replayed later. While the dialog is up, input is blocked for this component.
 */
using UnityEngine;
using A2m.Server;

public class UISubscriptionConfirm : MonoBehaviour 
{
    const string NEW_CROSS_ROADS_NOOGO_VILLAGE = "LV_CRS_NewbZoneNew01";

	UILabel _congrats;
	UILabel _message;

	UIContainer _mainContainer;
	
	bool _localizationReady = false;
	bool _statusReceived = false;
	bool _ewSubscriptionStatus = false;

	private bool	_levelInitReceived = false;

	/// <summary>
	/// Counts down to zero in Update. OnLevelInit arms it to five seconds when running standalone
	/// without a subscription.
	/// </summary>
	private float	_memberCheckTimer = 0.0f;
	
	/// <summary>
	/// These hold localization keys until OnLocalizationReady overwrites each one with its
	/// translated text.
	/// </summary>
	private string _congratulation = "UI_Congratulation";
	private string _subscription = "UI_SubscriptionMessage";
	
	void Awake() 
	{
		gameObject.transform.parent = RoomManager.GetPermanentUIFolder().transform;
	}
	
	void Update() {
		// Releases any input block this component holds whenever the container is hidden, so the
		// block cannot outlive the dialog.
		if(!_mainContainer.GetDisplay()) {
			if(GameFlow.InputController != null)
				if(GameFlow.InputController.IsInputBlocked(this))
					GameFlow.InputController.BlockInput(false, this);
		}

		if(_memberCheckTimer > 0.0f) {
			_memberCheckTimer -= Time.deltaTime;
			if(_memberCheckTimer <= 0.0f) {
				_memberCheckTimer = 0.0f;
			}
		}
	}

	void Start () 
	{
		GameGlobals.LocalizationHandler.OnLocalizationReady += OnLocalizationReady;
		GameGlobals.CharacterHandler.OnEwSubscriptionStatusChange += OnEwSubscriptionStatusChange;
        GameGlobals.ExtLevelEditor.OnLevelInit += OnLevelInit;

		_mainContainer = GetComponent<UIContainer>();
	
		_congrats = transform.FindChild("Dialog/Congratulation").gameObject.GetComponent<UILabel>();
		_message = transform.FindChild("Dialog/Message").gameObject.GetComponent<UILabel>();
	}

	void OnApplicationQuit() {
		GameGlobals.LocalizationHandler.OnLocalizationReady -= OnLocalizationReady;
		GameGlobals.CharacterHandler.OnEwSubscriptionStatusChange -= OnEwSubscriptionStatusChange;
        GameGlobals.ExtLevelEditor.OnLevelInit -= OnLevelInit;
    }

	private void			OnLevelInit(ExtLevelEditor.GameObjectsStore gameObjectStore) {
		_levelInitReceived = true;
        GameGlobals.ExtLevelEditor.OnLevelInit -= OnLevelInit;

        if (_localizationReady && _statusReceived && _ewSubscriptionStatus) {
			_mainContainer.SetDisplay(true);

			if (GameFlow.InputController != null) {
				GameFlow.InputController.BlockInput(true, this);
			}
		}

		if (Configuration.IsStandalone && GameFlow.Subscribe == false) {
			_memberCheckTimer = 5.0f;
		}
	}
	
	void OnLocalizationReady() 
	{
		_localizationReady = true;
		
		// Replays a status stored before the other conditions were met. This happens before the
		// label texts are set.
		if(_statusReceived && _levelInitReceived) {
			OnEwSubscriptionStatusChange(_ewSubscriptionStatus);
		}
		
		GameGlobals.LocalizationHandler.GetUIText(_congratulation, out _congratulation);
		GameGlobals.LocalizationHandler.GetUIText(_subscription, out _subscription);

		_congrats.SetText(_congratulation);
		_message.SetText(_subscription);
		
		GameGlobals.LocalizationHandler.OnLocalizationReady -= OnLocalizationReady;
	}
	
	void OnEwSubscriptionStatusChange(bool ewSubscriptionStatus) 
	{
		// Until localization and level init are both done, the status is only recorded, and the
		// last call before then wins.
		if(_localizationReady && _levelInitReceived)
		{
			if(ewSubscriptionStatus) 
			{
				_mainContainer.SetDisplay(true);

				if(GameFlow.InputController != null) {
					GameFlow.InputController.BlockInput(true, this);
				}
			}

			// Once ready, every status change, true or false, requests portal info for each portal
			// in the current level.
			foreach (var prtl in GameFlow.PortalObjects)
			{
				// refresh
				string portalId = prtl.Value.GetComponent<ObjectUniqueId>().ObjectId;
				int levelId = GameFlow.WorldGraph.LevelIDFromName(GameFlow.LevelName);
				GameGlobals.DescriptionHandlerInfo.RequestPortalInfos(portalId, levelId, "UISubscriptionConfirm.OnEwSubscriptionStatusChange: refresh");
			}
		}
		else 
		{
			_statusReceived = true;
			_ewSubscriptionStatus = ewSubscriptionStatus;
		}
	}
	
	public void SubscriptionConfirm() 
	{
		_mainContainer.SetDisplay(false);
		
		if(GameFlow.InputController != null) {
			GameFlow.InputController.BlockInput(false, this);
		}
	}
}

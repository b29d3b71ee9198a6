/*
 * Central scene component. On Start it hides the loading screen and copies the player's character
 * data, but only if a loading screen exists. Each Update then searches for PaperDollMonkey and the
 * PF_CRS_Launcher02 cannon until both exist. It then publishes the doll, applies the
 * customization, sets the default pose, and starts the avatar machine in StateStandIdle and the
 * cannon machine in CannonStateIdle. From then on it ticks both machines every frame. Other
 * components find it by the name MonkeyBlasterManager and read its machines, the doll, and the
 * launch angle and speed that the cannon writes.
 */
using UnityEngine;

public class MonkeyBlasterManager : MonoBehaviour
{
    private GameObject _followCamera;
    private CustomAvatarController _avatarCustomizationController;
    private A2m.Server.CharacterLightData _character;

    private StateMachine _avatarStateMachine;
    private StateMachine _cannonStateMachine;
    private float _timeTillPlaysReset;
    private Vector3 _cameraPosition;

    private bool _foundPaperDollMonkey;

    #region Properties
    public static Vector3 DEFAULT_MONKEY_POSITION = new Vector3(0f, 0f, 5.5f);
    public static Quaternion DEFAULT_MONKEY_ROTATION = Quaternion.Euler(0f, 90f, 0f);
    public GameObject PaperDollMonkey { get; set; }
    public float AngleOfLaunch { get; set; }
    public float SpeedOfLaunch { get; set; }
    #endregion Properties

    void Start()
    {
        if (GameFlow.LoadingScreen != null)
        {
            GameFlow.EnableLoadingScreen(false,false);
            _character = new A2m.Server.CharacterLightData((A2m.Server.CharacterLightData)GameGlobals.CharacterInfos.PlayerInfos.Character);
        }
        _foundPaperDollMonkey = false;
        // 86400 seconds past the current game time, that is, one day ahead.
        _timeTillPlaysReset = Time.time + 86400f;
    }

    void Update()
    {
        if (!_foundPaperDollMonkey)
        {
            string _name = "PaperDollMonkey";
            GameObject _paperDollCharacter = GameObject.Find(_name);
            GameObject _cannon = GameObject.Find("PF_CRS_Launcher02");

            // Both objects must exist in the same frame; otherwise the search repeats next Update.
            if (_paperDollCharacter != null && _cannon != null)
            {
                _foundPaperDollMonkey = true;
                PaperDollMonkey = _paperDollCharacter;
                _avatarCustomizationController = _paperDollCharacter.GetComponent<CustomAvatarController>();
                // _character is set only when a loading screen existed in Start, so otherwise the
                // doll keeps its default look.
                if (_character != null)
                {
                    _avatarCustomizationController.SetCustomizationWithCB(_character, false, gameObject);
                }

                _avatarCustomizationController.transform.position = DEFAULT_MONKEY_POSITION;
                _avatarCustomizationController.transform.rotation = DEFAULT_MONKEY_ROTATION;

                _avatarStateMachine = _avatarCustomizationController.GetComponent<StateMachine>();
                _avatarStateMachine.ChangeState(typeof(StateStandIdle));

                _cannonStateMachine = _cannon.GetComponent<StateMachine>();
                _cannonStateMachine.ChangeState(typeof(CannonStateIdle));
            }
        }

        // The avatar machine is ticked before the cannon machine within each frame.
        if (_avatarStateMachine != null && _cannonStateMachine != null)
        {
            _avatarStateMachine.UpdateSM(false);
            _cannonStateMachine.UpdateSM(false);
        }
    }

    void OnGUI()
    {
        if (GUI.Button(new Rect(10, 10, 150, 100), "Go to Game"))
        {
            GameFlow.ServerManager.StartLoadPlayLevel();
        }
    }

    #region Properties

    public StateMachine AvatarStateMachine
    {
        get { return _avatarStateMachine; }
    }
	
	public StateMachine CannonStateMachine
    {
        get { return _cannonStateMachine; }
    }

    #endregion Properties
}

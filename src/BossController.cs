/*
 * Runs a network-synced boss fight. Each phase sync event overwrites the phase, attack and step
 * counters. The first event runs one-time setup, and an event whose attack number first reaches
 * AttackCount starts a phase transition. Setup spawns the health label, locates the health source
 * and cutscene objects by name, replaces the scene's ambient and music objects with the boss's
 * own, and starts the intro cutscene. Every frame copies health into the label and fades
 * KeyMaterial01's tint alpha toward 1 or 0.
 */
using UnityEngine;

public class BossController : EnemyController
{
	
	/// <summary>
	/// Filled by Initialize; Update only pushes health to the label when both this and _healthSlave
	/// were found.
	/// </summary>
	protected UIHealthLabel _uiHealth;
    protected InterObjStatus _healthSlave;
    /// <summary>
    /// Makes Initialize run once, on the first sync event rather than at scene start.
    /// </summary>
    protected bool _initDone = false;
	
	/// <summary>
	/// Attack number that marks a phase change when a sync event reports it.
	/// </summary>
	[MQ] public int AttackCount = 5;
	[MQ] public string PhaseAttacks1 = string.Empty;
	[MQ] public string PhaseAttacks2 = string.Empty;
	[MQ] public string PhaseAttacks3 = string.Empty;

	[MQ] public string IntroCutsceneManager = string.Empty;
	[MQ] public string PhaseTransitionCutsceneManager = string.Empty;

	[MQ] public string HealthComponent = string.Empty;
	/// <summary>
	/// These three counters are overwritten wholesale by every SetPhaseSync call.
	/// </summary>
	protected int _currentPhase = 0;
	protected int _currentAttack = 0;
	protected int _currentStep = 0;

    [MQ] public float KeyPosition01_X = 0f;
    [MQ] public float KeyPosition01_Y = 0f;

    [MQ] public float KeyPosition02_X = 0f;
    [MQ] public float KeyPosition02_Y = 0f;
    public GameObject KeyFX02;
    [MQ] public float KeyPosition03_X = 0f;
    [MQ] public float KeyPosition03_Y = 0f;
    [MQ] public float KeyPosition04_X = 0f;
    [MQ] public float KeyPosition04_Y = 0f;
    [MQ] public float KeyPosition05_X = 0f;
    [MQ] public float KeyPosition05_Y = 0f;

    public GameObject KeyFX01;
    public GameObject  Phase01FX;
    public GameObject Phase02FX;
    public GameObject Phase03FX;

    public GameObject BossMusic;
    public GameObject Phase01Ambiance;
    public GameObject Phase02Ambiance;
    public GameObject Phase03Ambiance;

    public Material KeyMaterial01;
    /// <summary>
    /// Tint alpha kept in [0,1]; at _flashSpeed 0.25 per second a full fade between the ends takes
    /// 4 seconds.
    /// </summary>
    protected float _currentAlpha = 1f;
    protected float _flashSpeed = 0.25f;


    /// <summary>
    /// Only one ambiance instance is kept; the old one is destroyed before its replacement is
    /// spawned.
    /// </summary>
    protected GameObject _currentAmbiance = null;
    protected GameObject _cutsceneManagerObject = null;
	
	/// <summary>
	/// Non-null once spawned, so each later phase FX is created at most once.
	/// </summary>
	protected GameObject _phase02FX;
	protected GameObject _phase03FX;

    public GameObject UIHealth;
    /// <summary>
    /// Fade direction: true raises alpha toward 1, false lowers it toward 0.
    /// </summary>
    protected bool _flashColor;
	
	// called via sync event from network
	public virtual void SetPhaseSync (PhaseSync_SyncEvent syncEvent) 
	{
		// Must be decided before _currentAttack is overwritten, because it compares against the
		// old value; with AttackCount 5 and stored attack 4, an event with attack 5 transitions,
		// and a repeat of 5 does not.
		bool phaseChausAttack = false;
		if (syncEvent.Attack == AttackCount && syncEvent.Attack != _currentAttack) {
			phaseChausAttack = true;
		}
		
		_currentPhase = syncEvent.Phase + 1; // in order for the keys sync correctly for the network viewers
		_currentAttack = syncEvent.Attack;
		_currentStep = syncEvent.Step + 1; // in order for the keys sync correctly for the network viewers
		
		// Runs before PhaseTransition so the cutscene object and first ambiance exist when a
		// transition swaps them.
		if (!_initDone) {
            Initialize();
		}
        
        if (phaseChausAttack) {
            PhaseTransition();
        }
	}
   
   public override void Update()
   {
       base.Update();
		
	   if (_healthSlave  && _uiHealth) {
           _uiHealth.UpdateHealth(_healthSlave.Health, _healthSlave.MaxHealth, false);
	   }      

       // Runs even before setup; since alpha starts at 1 and _flashColor starts false, the first
       // frames already write to KeyMaterial01, so it must be assigned.
       UpdateMaterialFlashing();
	}
   
	
   private void PhaseTransition()
   {
        // Sync phase 0 arrives as _currentPhase 1, so the first transition spawns the second
        // phase's FX and ambiance.
        if (_currentPhase == 1 && _phase02FX == null) {
            _phase02FX = (GameObject) Instantiate(Phase02FX, Vector3.zero, Quaternion.identity);
            
            if (_currentAmbiance) {
                // Immediate destruction keeps the old and new ambiance from coexisting for the
                // rest of the frame.
                DestroyImmediate(_currentAmbiance);
            }
            
            _currentAmbiance = (GameObject)Instantiate(Phase02Ambiance, Vector3.zero, Quaternion.identity);
        } else if (_currentPhase == 2 && _phase03FX == null) {
            _phase03FX = (GameObject) Instantiate(Phase03FX, Vector3.zero, Quaternion.identity);
            
            if (_currentAmbiance) {
                DestroyImmediate(_currentAmbiance);
            }
            
            _currentAmbiance = (GameObject)Instantiate(Phase03Ambiance, Vector3.zero, Quaternion.identity);
        }
        
       
	    // The transition cutscene is restarted on every transition, even when neither phase branch
	    // matched.
	    if (_cutsceneManagerObject != null) {
            _cutsceneManagerObject.SendMessage("StartCutscene", null, SendMessageOptions.DontRequireReceiver);
	   }
   }
   
	
    private void Initialize()
    {
        // Set first so nothing called below can re-enter setup.
        _initDone = true;

        // create the UI object
        if (UIHealth) {
            GameObject newGO = (GameObject)Instantiate(UIHealth, Vector3.zero, Quaternion.identity);
            _uiHealth = newGO.transform.GetComponentInChildren<UIHealthLabel>();
        }

        if (_healthSlave == null) {
            GameObject healthObject = GameObject.Find(HealthComponent);
            if (healthObject) {
                _healthSlave = healthObject.GetComponent<InterObjStatus>();
            }
        }

        if (_cutsceneManagerObject == null) {
            _cutsceneManagerObject = GameObject.Find(PhaseTransitionCutsceneManager);
        }
		
		if (Phase01FX) {
			Instantiate(Phase01FX, Vector3.zero, Quaternion.identity);
		}

	
        // Removes the scene's ambient controllers so only the boss ambiance plays; each one's
        // object is looked up again by its name.
        Object[] anims = FindObjectsOfType(typeof(AmbientController)) as Object[];
		for (int i = 0; i < anims.Length; i++) {
			Destroy(GameObject.Find(anims[i].name));
		}
		
        // Find all objects in scene and disable their sound
        UnityEngine.Object[] sounds = FindObjectsOfType(typeof(SoundScript)) as UnityEngine.Object[];

        for (int i = 0; i < sounds.Length; i++)
        {

            // Only sound objects whose name contains "PF_MU" are removed; other sounds keep
            // playing.
            if (sounds[i].name.Contains("PF_MU"))
            {
                Destroy(GameObject.Find(sounds[i].name));
            }
        }

        if (BossMusic) {
            Instantiate(BossMusic, Vector3.zero, Quaternion.identity);
        }

        if (Phase01Ambiance)
        {
            _currentAmbiance = (GameObject)Instantiate(Phase01Ambiance, Vector3.zero, Quaternion.identity);
        }
        
        GameObject cutsceneObject = GameObject.Find(IntroCutsceneManager);
        
        if (cutsceneObject != null) {
           cutsceneObject.SendMessage("StartCutscene", null, SendMessageOptions.DontRequireReceiver);
        }
    }

    public void UpdateMaterialFlashing()
    {
        // Stays false once alpha sits at its target, so the material is not rewritten every frame.
        bool update = false;
        if (_flashColor)
        {
            if (_currentAlpha < 1f)
            {
                update = true;
                // With deltaTime 0.02 and speed 0.25 alpha moves 0.005 per frame.
                _currentAlpha += Time.deltaTime * _flashSpeed;
            }
        }
        else if (_currentAlpha > 0f)
        {
            update = true;
            _currentAlpha -= Time.deltaTime * _flashSpeed;
        }

        // Clamping an overshoot such as 1.003 back to 1 ends the fade on the next frame.
        _currentAlpha = Mathf.Clamp(_currentAlpha, 0f, 1f);

        // apply to the model
        if (update)
        {
            // Reads the current tint so red, green and blue are kept and only alpha changes.
            Color tintColor = KeyMaterial01.GetColor("_TintColor");
            KeyMaterial01.SetColor("_TintColor", new Color(tintColor.r, tintColor.g, tintColor.b, _currentAlpha));
        }
    }

}

/*
 * Drives an avatar's visual, movement hooks and per-frame update in Unity. Awake picks or builds
 * the visual object, and Start caches sibling components and the collider size, then calls the
 * Init hook. Update runs status effects, the state machine, direction, gravity, movement and
 * friction in a fixed order before the UpdateAvatar hook, and LateUpdate runs a late state-machine
 * pass. The Set/Unset methods record the current water and air-flow layers, whose values are
 * copied into AvatarPhys. ChangeVisual swaps between a morph form and the default visual and
 * rebuilds the animation list, while helper lists track launched projectiles and an optional debug
 * label.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using picoLib;

#region AvatarController
[RequireComponent(typeof(AnimationController))]
public class AvatarController : DataComponentAccessor
{
    #region AvatarController.Member.Public

    /// <summary>
    /// Base turn rate for HandleDirection; it is multiplied by AvatarPhys.SpeedFactor and by
    /// Time.deltaTime to give the Slerp fraction each frame.
    /// </summary>
    public float              RotationSpeed = 5.0f;
    public GameObject         AvatarVisualPrefab;
    public GameObject         AvatarMorphForm;
    public string             SysProfile    = string.Empty;
    public string             LastPerformance = string.Empty;
    public AvatarPhysic       AvatarPhys      = new AvatarPhysic();

    [NonSerialized]
    public int                ForceDirectionX = 0;
    [NonSerialized]
    public Vector3            ForceOrientation;
    [NonSerialized]
    public SpawnPoint         CurrentSpawnPoint;
    [NonSerialized]
    public float              ForceRotationSpeed = 0.0f;
    [NonSerialized]
    public bool               FlashColor = true;
    [NonSerialized]
    public bool               DeactivateVisualRendering = false;
    [NonSerialized]
    public float              ColorShiftingSpeed = 0.2f;
    [NonSerialized]
    public string			  CharacterName;
    #endregion

    #region AvatarController.Member.Protected

    protected GameObject                _visual;
    protected GameObject                _defaultVisual;
    /// <summary>
    /// Projectiles this avatar launched, keyed by id; Add does not check for duplicate ids.
    /// </summary>
    protected List<LaunchedProjectile>  _launchedProjectiles = new List<LaunchedProjectile>();
    protected string                    _objectID;
    protected CustomAvatarController    _customAvatarController;
    protected UnderwaterDetector        _underwaterLayer;
    protected AirFlowController         _airFlowLayer;
    protected SkinnedMeshRenderer       _skinnedMeshRenderer;
    /// <summary>
    /// When set, HandleDirection mirrors the local X scale to match the sign of ForceDirectionX.
    /// </summary>
    protected bool                      _matchScaleWithDirectionInX;
    protected SoundController           _soundController;
    protected ParticlesController       _particlesController;
    protected UIParty					_uiParty;
    /// <summary>
    /// Filled in Start with one entry per material; materials without a _Color property keep the
    /// default Color value.
    /// </summary>
    protected Color[]                   _defaultColors; // For blink color.
    /// <summary>
    /// Child node of the visual that gets hidden when a custom avatar visual is installed, and is
    /// looked up again on each new visual.
    /// </summary>
    protected Transform                 _monkeyREFMonkey1Node;
    protected Vector3                   _visualOffset = new Vector3();
    protected StatusEffectsManager      _statusEffectsManager;
    protected bool                      _updateVisual		 = false;

    #endregion

    #region AvatarController.Member.Private

    /// <summary>
    /// Name of the active morph form, or "None" while the default visual is used; CanApplyEffect
    /// matches it against an effect's PrefabFrom.
    /// </summary>
    private string      _currentMorphForm = "None";

  	/// <summary>
  	/// Height and radius of the CharacterController, recorded in Start; IsTopClear sizes and
  	/// spreads its rays from these, so both stay 0 when there is no CharacterController.
  	/// </summary>
  	private float 		_originalCCHeight;
  	private float 		_originalCCRadius;
    private StateMachine _stateMachine;

    private UILabel     _uiDebugDisplay;

    private bool        _waterSafeZone    = false;
    private float       _lastUnderWaterExitTime = 0.0f;
    /// <summary>
    /// Physics steps left before the avatar is forced out of water; SetUnderWater refills it and
    /// FixedUpdate counts it down.
    /// </summary>
    private int         _outsideWaterFrameCount = 0;
    #endregion

    #region Accessors
    public string ObjectID
    {
        get
        {
            return _objectID;
        }
    }

    public StatusEffectsManager StatusEffectsManager
    {
        get
        {
            return _statusEffectsManager;
        }
    }

    public bool WaterSafeZone
    {
        get
        {
            return _waterSafeZone;
        }
        set
        {
            _waterSafeZone = value;
        }
    }

    public float LastUnderWaterExitTime
    {
        get
        {
            return _lastUnderWaterExitTime;
        }
    }

    public SoundController SoundController
    {
        get
        {
            return _soundController;
        }
    }
    #endregion

    #region Operation
    protected virtual void Init()
    {
    }


    protected virtual void Construct()
    {
    }

    protected virtual void UpdateAvatar()
    {
    }

    protected virtual void LateUpdateAvatar()
    {
    }

    protected virtual void HandleMovement(float deltaTime)
    {
    }
    #endregion

    #region Game cycle
    void Awake()
    {
        _uiParty = (UIParty)GameFlow.PartyManager;

        // Construct runs first so a subclass can supply _visual itself; a visual is only chosen
        // below when it is still null.
        Construct();

        // Preference order: an AvatarMorphForm instance, then an AvatarVisualPrefab instance (also
        // kept as _defaultVisual), otherwise this GameObject itself.
        if(_visual == null)
        {
            GameObject visual = this.gameObject;

            if(AvatarMorphForm != null)
            {
                visual = (GameObject)Instantiate(AvatarMorphForm, Vector3.zero, Quaternion.identity);
            }
            else if(AvatarVisualPrefab != null)
            {
                visual = (GameObject)Instantiate(AvatarVisualPrefab, Vector3.zero, Quaternion.identity);
                _defaultVisual = visual;
            }

            SetVisual(visual, false);

            AnimationController e = GetComponent<AnimationController>();

            e.RegisterAnimation(_visual.animation);

        }
    }

    public virtual void Start()
    {
		GameFlow.Manager.ValidateKinematicRigidbody(this.gameObject);

        if(AvatarVisualPrefab != null)
        {
            // Appends the owner's name, e.g. a visual named "Monkey(Clone)" on "Player1" becomes
            // "Monkey(Clone)_Player1".
            _visual.name = _visual.name + "_" + this.name;
            // Objects whose name contains "MA#" keep their visual's own culling settings; all
            // others animate only when rendered and skip off-screen skinning updates.
            if (!this.name.Contains("MA#"))
            {
                _visual.animation.cullingType = AnimationCullingType.BasedOnRenderers;
                if (_skinnedMeshRenderer != null)
                {
                    _skinnedMeshRenderer.updateWhenOffscreen = false;
                }
            }
        }

        _soundController = GetComponent<SoundController>();
        _particlesController = GetComponent<ParticlesController>();

        CharacterController cc = GetComponent<CharacterController>();

        // ObjectID falls back to the GameObject name when no ObjectUniqueId component is present.
        ObjectUniqueId uniqueId = gameObject.GetComponent<ObjectUniqueId>();
        if(uniqueId != null)
        {
            _objectID = uniqueId.ObjectId;
        }
        else
        {
            _objectID = this.name;
        }

        if(cc)
        {
            _originalCCHeight = cc.height;
            _originalCCRadius = cc.radius;
        }

        if(_skinnedMeshRenderer)
        {
            // One slot per material, so indexes line up with the materials array.
            _defaultColors = new Color[_skinnedMeshRenderer.materials.Length];
            for(int i = 0; i < _skinnedMeshRenderer.materials.Length; ++i)
            {
                if(_skinnedMeshRenderer.materials[i].HasProperty("_Color"))
                    _defaultColors[i] = _skinnedMeshRenderer.materials[i].color;
            }
        }

        _stateMachine = this.GetComponent<StateMachine>();

        // Init runs last so subclass setup can rely on the cached controllers, ObjectID and
        // collider size.
        Init();
    }
    #endregion

    #region Avatar visual handling
    public GameObject GetVisual()
    {
        return _visual;
    }

    public void SetVisual(GameObject go, bool delete)
    {
        // The old visual is hidden and deactivated, and destroyed only when delete is true;
        // passing the current visual again skips all of this.
        if(_visual != null && _visual != go)
        {
            if(_visual.renderer != null)
                _visual.renderer.enabled = false;

            _visual.active = false;

            if(delete)
                Destroy(_visual);
        }

        _visual = go;

        if(go == null)
            return;

        // This branch runs before _monkeyREFMonkey1Node and _skinnedMeshRenderer are reassigned,
        // so it hides the node and mesh of the previous visual, not those of the new one.
        _customAvatarController = _visual.GetComponent<CustomAvatarController>();

        if(_customAvatarController != null)
        {
            if(_monkeyREFMonkey1Node != null)
                _monkeyREFMonkey1Node.gameObject.active = false;

            if(_skinnedMeshRenderer != null)
                _skinnedMeshRenderer.enabled = false;

            _customAvatarController.Avatar = this.gameObject;
        }

        // Looked up by exact child name on the new visual; it is null when no such child exists,
        // and the skinned mesh below is re-read from the new visual in the same way.
        _monkeyREFMonkey1Node = _visual.transform.FindChild("Monkey_REF:Monkey1");
        if(_monkeyREFMonkey1Node != null)
            _monkeyREFMonkey1Node.gameObject.active = true;

        // Get skinmesh that has to be blinked
        _skinnedMeshRenderer = _visual.GetComponentInChildren<SkinnedMeshRenderer>();

        // Activate skinmesh of the new avatar.
        if(_skinnedMeshRenderer != null)
            _skinnedMeshRenderer.enabled = true;
    }

    #endregion

    #region HandleEffect
    public bool CanApplyEffect(StatusEffect_SyncEvent syncEvent)
    {
        bool startEffect = syncEvent.Start;

        int nbParams = syncEvent.EventDataList.Count;
        string param = string.Empty;
        for (int i = 0; i < nbParams; ++i)
        {
            param += syncEvent.EventDataList[i].ToString() + ";";
        }

        // A starting effect whose PrefabFrom contains the current form name removes any existing
        // effect of that type and is allowed; e.g. form "Chicken" matches PrefabFrom "Chicken_FX".
        if (startEffect && syncEvent.PrefabFrom.Contains(_currentMorphForm))
        {
            _statusEffectsManager.RemoveStatusEffect(syncEvent.EffectType, true);
            return true;
        }

        // Ending a PlayersAvatar effect is passed to the status manager and reported as not
        // applicable; every other case returns true.
        if (!startEffect && syncEvent.EffectType == A2m.Server.ItemEffectType.PlayersAvatar)
        {
            _statusEffectsManager.UpdateStatusEffect(syncEvent);
            return false;
        }

        return true;
    }

    #endregion

    #region ChangeVisual

    public GameObject ChangeVisual(bool bUseMorph, string form, bool bDelete)
    {
        // Morph path: the morph object is instantiated fresh, and the default visual is hidden and
        // deactivated but kept, since SetVisual is told not to delete it, so it can be restored
        // later.
        if (bUseMorph)
        {
            _currentMorphForm = form;

            AvatarMorphForm = GameFlow.MorphingManager.GetMorphObject(form);

            GameObject go = (GameObject)Instantiate(AvatarMorphForm, Vector3.zero, Quaternion.identity);

            if(_defaultVisual != null && _defaultVisual.renderer != null)
                _defaultVisual.renderer.enabled = false;

            SetVisual(go, false);

            // An avatar built without AvatarVisualPrefab may have no
            // _defaultVisual.
            if(_defaultVisual != null)
            {
                _defaultVisual.active = false;
                _defaultVisual.SetActiveRecursively(false);
            }

            _visual.name = _visual.name + "_" + this.name;
        }
        else if(AvatarVisualPrefab != null)
        {
            // Return path: the default visual is re-created if it was destroyed, then reactivated
            // and installed with delete true, which destroys the morph instance being replaced.
            _currentMorphForm = "None";

            AvatarMorphForm = null;
            if(_defaultVisual == null)
                _defaultVisual = (GameObject)Instantiate(AvatarVisualPrefab, Vector3.zero, Quaternion.identity);
            _defaultVisual.SetActiveRecursively(true);
            SetVisual(_defaultVisual, true);
            _defaultVisual.active = true;

			_customAvatarController.SetCustomization(null, true);
        }

        // This runs whichever branch was taken, including neither (not morphing and no
        // AvatarVisualPrefab): the animation list is cleared, rebuilt from the current visual and
        // unlocked.
        AnimationController e = GetComponent<AnimationController> ();

        e.ResetAnimationList();
        e.RegisterAnimation (_visual.animation);
        e.LockAnimation = false;

        // Morphed visuals also get the emote bank clips and a ChickenShake01 emote entry, then
        // start on Crow01; the default visual returns to idle01.
        if (bUseMorph)
        {
            AddAnims (e, "AnimationBank_Emote_Chicken01");
            e.AddAnim ("EM1_ChickenShake01", "ChickenShake01", WrapMode.ClampForever);

            StateActEmote.EmoteAnimInfo emoteInfo = new StateActEmote.EmoteAnimInfo ();
            emoteInfo.AnimName = "ChickenShake01"; // Anim name override emote base anim name.
            emoteInfo.Animation = "EM1_ChickenShake01";

            GameFlow.StateActEmote.AppendAnim (emoteInfo);

            e.CrossFade ("Crow01", 0.1f);
        }
        else
        {
            e.CrossFade ("idle01", 0.1f);
        }


        _updateVisual = true;

        return _visual;
    }

    private void AddAnims(AnimationController animationController, string bank)
    {
        // A missing bank, or a bank object without an AnimationBank, adds nothing. Otherwise every
        // AnimInfo is added under its own name, followed by each of three emote clips the bank
        // manager can find.
        GameObject bankGO = GameFlow.AnimationBankManager.GetBank(bank);
        if (bankGO == null)
        {
            return;
        }

        AnimationBank animationBank = bankGO.GetComponent<AnimationBank>();
        if (animationBank != null)
        {
            foreach (AnimInfo animInfo in animationBank.Animations)
            {
                animationController.AddAnim(animInfo.Name, animInfo.Animation.name, WrapMode.ClampForever);
            }

            AnimationClip crowClip = GameFlow.AnimationBankManager.GetBankObject("EM1_Crow01") as AnimationClip;
            AnimationClip chickenShakeClip = GameFlow.AnimationBankManager.GetBankObject("EM1_ChickenShake01") as AnimationClip;
            AnimationClip musclePoseClip = GameFlow.AnimationBankManager.GetBankObject("EM1_MusclePose01") as AnimationClip;
            if(crowClip != null)
                animationController.AddClip(crowClip, crowClip.name);
            if(chickenShakeClip != null)
                animationController.AddClip(chickenShakeClip, chickenShakeClip.name);
            if(musclePoseClip != null)
                animationController.AddClip(musclePoseClip, musclePoseClip.name);
        }
    }

    #endregion

    #region underwater
    public virtual void SetUnderwaterLayer(UnderwaterDetector underwaterDetector)
    {
        // Acts only when the detector differs from the current one, so repeated calls from the
        // same zone leave physics and lighting untouched; the zone's fall speed, gravity and
        // frictions are copied into AvatarPhys.
        if(_underwaterLayer != underwaterDetector)
        {
            _underwaterLayer = underwaterDetector;

            AvatarPhys.IsUnderwater              = true;
            AvatarPhys.UnderwaterMaxFallSpeed    = underwaterDetector.GetMaxFallSpeed;
            AvatarPhys.UnderwaterGravity         = underwaterDetector.GetGravity;
            AvatarPhys.UnderwaterAirFriction     = underwaterDetector.GetAirFriction;
            AvatarPhys.UnderwaterGroundFriction  = underwaterDetector.GetGroundFriction;

            // Get light profile
            if(GameFlow.LightManager != null)
            {
                GameFlow.LightManager.ActivateNewLightTransition();
            }
        }
    }

    public virtual void UnsetUnderwaterLayer(UnderwaterDetector underwaterDetector)
    {
        // Clears only when the caller is the current layer or null, and FixedUpdate passes null to
        // force an exit; leaving a zone that is no longer current changes nothing.
        if(underwaterDetector == _underwaterLayer || underwaterDetector == null)
        {
            _underwaterLayer = null;

            if(AvatarPhys != null)
            {
                AvatarPhys.IsUnderwater = false;

                // Read back through LastUnderWaterExitTime, so callers can measure the time since
                // leaving water.
                _lastUnderWaterExitTime = Time.time;
            }

            // Get light profile.
            if(GameFlow.LightManager != null)
            {
                GameFlow.LightManager.ActivateOriginalLightTransition();
            }
        }
    }

    #endregion

    #region AirFlow
    public void SetAirFlowLayer(AirFlowController airFlowController)
    {
        _airFlowLayer = airFlowController;
    }

    public void UnsetAirFlowLayer(AirFlowController airFlowController)
    {
        // Only the stored controller is cleared, so leaving an older flow after entering a newer
        // one keeps the newer one active.
        if(airFlowController == _airFlowLayer)
            _airFlowLayer = null;
    }
    #endregion

    public bool IsUnderwater()
    {
        return AvatarPhys.IsUnderwater;
    }

    public UnderwaterDetector GetUnderwaterLayer()
    {
        return _underwaterLayer;
    }

    public AirFlowController GetAirFlowLayer()
    {
        return _airFlowLayer;
    }

    #region CustomColor & Morph
    /// <summary>
    /// Reapply* only reads the flag on the custom avatar controller; the matching ColorReapplied or
    /// MorphReapplied call clears it.
    /// </summary>
    public bool ReapplyColor()
    {
        if(_customAvatarController.ReapplyColorTonic)
        {
            return true;
        }

        return false;
    }

    public void ColorReapplied()
    {
        _customAvatarController.ReapplyColorTonic = false;
    }

    public bool ReapplyMorph()
    {
        if (_customAvatarController.ReapplyMorph)
        {
            return true;
        }

        return false;
    }

    public void MorphReapplied()
    {
        _customAvatarController.ReapplyMorph = false;
    }
    #endregion

    #region Visibility
    public void DisplayModel(bool display)
    {
        // Showing is blocked while DeactivateVisualRendering is set, but hiding always goes
        // through. With a custom controller that controller handles display, otherwise the skinned
        // mesh is toggled directly; off-screen updates follow the display flag either way.
        if(DeactivateVisualRendering && display == true)
            return;

        if(_customAvatarController)
        {
            _customAvatarController.SetDisplay(display);
            _skinnedMeshRenderer.updateWhenOffscreen = display;
        }
        else if(_skinnedMeshRenderer)
        {
            _skinnedMeshRenderer.enabled = display;
            _skinnedMeshRenderer.updateWhenOffscreen = display;
        }
    }
    #endregion

    #region Update
    public virtual void Update()
    {
        // Nothing below runs in Monkey Blast levels or before a level name is set, including
        // gravity and movement.
        if(GameFlow.InfoLevel.IsMonkeyBlast() || string.IsNullOrEmpty(GameFlow.InfoLevel.Name))
        {
            return;
        }

        // Flow values are copied from the current layer every frame, so a changing flow is
        // followed continuously.
        AvatarPhys.IsAirFlow = (_airFlowLayer != null);

        if(AvatarPhys.IsAirFlow)
        {
            AvatarPhys.AirFlowForceX          = _airFlowLayer.CurrentFlowX;
            AvatarPhys.AirFlowForceY          = _airFlowLayer.CurrentFlowY;
            AvatarPhys.AirFlowAcceleration    = _airFlowLayer.CurrentFlowAcceleration;
        }

        // Update status effects.
        if( _statusEffectsManager != null)
        {
            _statusEffectsManager.UpdateStatusEffects();
        }

        // Update state machine
        if(_stateMachine)
            _stateMachine.UpdateSM(false);

        // Direction is handled after the state machine step, so any change it makes to
        // ForceDirectionX or ForceOrientation this frame is used at once.
        HandleDirection();

        // Gravity
        AvatarPhys.UpdateGravity(Time.deltaTime);

        // Movement
        HandleMovement(Time.deltaTime);

        // Friction comes after gravity and the HandleMovement hook, and all three use the same
        // frame time.
        AvatarPhys.UpdateFriction(Time.deltaTime);

        // Update avatar
        UpdateAvatar();
    }


    public void SetUnderWater()
    {
        // Delays the forced water exit by two physics steps. Example: the count goes to 1 on the
        // next FixedUpdate and 0 on the one after, which calls UnsetUnderwaterLayer(null); calling
        // this every step keeps postponing the exit.
        _outsideWaterFrameCount = 2;
    }

    void FixedUpdate()
    {
        if (_outsideWaterFrameCount > 0)
        {
            _outsideWaterFrameCount--;
            // Reaching zero triggers a null unset, which clears the water layer whichever zone was
            // current.
            if (_outsideWaterFrameCount <= 0)
            {
                UnsetUnderwaterLayer(null);
            }
        }
    }

    void LateUpdate()
    {
        // Update state machine
        if(_stateMachine)
            _stateMachine.UpdateSM(true);

        // Runs after the late state-machine pass (UpdateSM(true)), which itself comes after every
        // Update.
        LateUpdateAvatar();
    }


    #endregion

    #region Handle direction
    protected virtual void HandleDirection()
    {
        // Example: RotationSpeed 5, SpeedFactor 1 and a 0.02 frame give a Slerp fraction of 0.1,
        // covering a tenth of the remaining angle each frame.
        float rotSpeed = RotationSpeed * AvatarPhys.SpeedFactor;

        if(ForceRotationSpeed != 0.0f)
            rotSpeed = ForceRotationSpeed * AvatarPhys.SpeedFactor;

        if(ForceOrientation != Vector3.zero)
        {
            transform.localRotation = Quaternion.Slerp(transform.localRotation,
                                                       Quaternion.Euler(ForceOrientation.x, ForceOrientation.y, ForceOrientation.z),
                                                       Time.deltaTime * rotSpeed);
        }
        else if(ForceDirectionX != 0)
        {
            // LookRotation of (ForceDirectionX, 0, 0) faces +X or -X; the magnitude does not
            // matter, so 3 and 1 turn the same way.
            transform.localRotation = Quaternion.Slerp(transform.localRotation,
                                                       Quaternion.LookRotation(new Vector3(ForceDirectionX, 0.0f, 0.0f)),
                                                       Time.deltaTime * rotSpeed);

            if(_matchScaleWithDirectionInX)
            {
                Vector3 scale = transform.localScale;

                // The X scale keeps its size and takes the direction's sign, e.g. 1.2 with
                // ForceDirectionX -1 becomes -1.2.
                scale.x = Mathf.Abs(scale.x) * Mathf.Sign(ForceDirectionX);

                if(Math.Abs(scale.x) < 0.01f)
                {

                    GameFlow.LogError("scale.x < 0.01f " + scale.ToString());
                    scale.x = 1.0f;
                }
                else
                    transform.localScale = scale;
            }
        }
    }
    #endregion

    #region Raycast Collision TOP
    public bool IsTopClear(int dir = 1, float offsetY = 0,  float addHeight = 0)
    {
        RaycastHit hit;

        Ray ray = new Ray();

        bool isClear = true;

        // Passed to Physics.Raycast as its layer mask.
        int tagPlatform = 264193;

        // Ray length is the recorded controller height plus 0.1 plus addHeight, e.g. height 2 and
        // addHeight 0.5 give 2.6.
        float maxDist = _originalCCHeight + 0.1f + addHeight;

        // dir 1 casts upward, -1 downward; offsetY shifts every ray origin vertically.
        ray.direction = new Vector3(0.0f, dir * 1.0f, 0.0f);

        // Three parallel rays start at -radius, 0 and +radius along X, scaled by ForceDirectionX;
        // with ForceDirectionX 0, all three start at the same point.
        for(int i = -1; i< 2; i++)
        {
            Vector3 origin  = transform.position;

                    origin.y   += offsetY;
                    origin.x   += i * _originalCCRadius * ForceDirectionX;

            ray.origin = origin;

            if (Physics.Raycast (ray, out hit, maxDist, tagPlatform))
            {
                // A ray whose nearest hit is a trigger counts as clear; any other hit makes the
                // result false and stops the loop.
                if(hit.collider && hit.collider.isTrigger)
                {
                    continue;
                }

                isClear = false;
                break;
            }
        }

        return isClear;
    }

    public bool IsAlignedWithDirection()
    {
        // True when forward.x has the same sign as ForceDirectionX and a size above 0.9, i.e.
        // nearly facing along X. Mathf.Sign treats 0 as positive, so ForceDirectionX 0 matches a
        // +X facing.
        if (Mathf.Sign (transform.forward.x) == Mathf.Sign ((float)ForceDirectionX)) {
            if (Mathf.Abs (this.transform.forward.x) > 0.9f) {
                return true;
            } else
                return false;
        } else
            return false;
    }
    #endregion

    #region Events
    void OnDeactivateVisual(bool deactivate)
    {
        // Deactivating hides the model at once; reactivating only clears the flag and leaves the
        // model hidden until DisplayModel(true) is called.
        DeactivateVisualRendering = deactivate;

        if(DeactivateVisualRendering)
            DisplayModel(false);
    }
    #endregion

    #region Launched projectile list
    protected class LaunchedProjectile
    {
        public ProjectileController         projectileController;
        public int                          projectileId;
    };

    public void AddLaunchedProjectile(ProjectileController projectileController, int projectileId)
    {
        LaunchedProjectile lp = new LaunchedProjectile();

        lp.projectileController = projectileController;
        lp.projectileId = projectileId;
        _launchedProjectiles.Add(lp);
    }

    public void RemoveLaunchedProjectile(int projectileId)
    {
        // Removes only the first entry with this id; an unknown id does nothing.
        for(int i = 0; i < _launchedProjectiles.Count; i++)
        {
            if(_launchedProjectiles[i].projectileId == projectileId)
            {
                _launchedProjectiles.RemoveAt(i);
                break;
            }
        }
    }

    public ProjectileController GetLaunchedProjectile(int projectileId)
    {
        // Returns the controller of the first matching entry, or null when the id is not listed.
        for(int i = 0; i < _launchedProjectiles.Count; i++)
        {
            if(_launchedProjectiles[i].projectileId == projectileId)
            {
                return _launchedProjectiles[i].projectileController;
            }
        }

        return null;
    }
    #endregion

    #region Debug UI
    public void OnDebugUI(string prefabName, System.Object data)
    {
        // When the label prefab is not found in the downloaded assets, nothing is created and
        // _uiDebugDisplay keeps its earlier value.
        GameObject go = (GameObject) GameFlow.SceneData.AssetBundleDownloadManager.GetMainAsset(prefabName);

        if(go != null)
        {
            GameObject instance = (GameObject)Instantiate(go, this.transform.position, Quaternion.identity);
            instance.name = instance.name + "_" + ObjectID;
            _uiDebugDisplay = instance.GetComponent<UILabel>();


            // Z>15 Means this object should be rendered on Plane 1.
            UIContainer ui;
            if (this.transform.position.z > 15.0f)
            {
                ui = GameFlow.HUDWindow.InGameUIPlane1;
            }
            else
            {
                ui = GameFlow.HUDWindow.InGameUIPlane0;
            }

            // The label is parented to the container of the avatar's plane, then the container is
            // refreshed so it picks up the new child.
            instance.transform.parent = ui.transform;
            ui.UpdateChilds();
        }
    }

    #region DebugText
    public void SetBehaviorDebug(string behavior)
    {
        if (GameFlow.GameMode != GameFlow.GameModes.DebugBehavior  && _uiDebugDisplay != null)
        {
            _uiDebugDisplay.SetText(behavior);
        }
    }

    public void SetAnimationDebug(string animation)
    {
        if (GameFlow.GameMode != GameFlow.GameModes.DebugAnim  && _uiDebugDisplay != null)
        {
            _uiDebugDisplay.SetText(animation);
        }

    }

    public void SetCharacterName(string name)
    {
        CharacterName = name;
        // Each call creates a fresh StatusEffectsManager; until the first call the manager is
        // null, and Update skips status effects.
        _statusEffectsManager = new StatusEffectsManager(this);
    }
    #endregion

    public void RemoveDebugUI()
    {
        if(_uiDebugDisplay != null)
        {

            // DestroyImmediate rather than Destroy so the container refresh below no longer sees
            // the label; the container is picked by the avatar's current z, using the same rule as
            // OnDebugUI.
            DestroyImmediate(_uiDebugDisplay.gameObject);
            _uiDebugDisplay = null;

            UIContainer ui;
            // Z>15 Means this object should be rendered on Plane 1.
            if (this.transform.position.z > 15.0f)
            {
                ui = GameFlow.HUDWindow.InGameUIPlane1;
            }
            else
            {
                ui = GameFlow.HUDWindow.InGameUIPlane0;
            }

            ui.UpdateChilds();
        }
    }
    #endregion

    #region VisualOffset
    public Vector3 GetVisualOffset()
    {
        return _visualOffset;
    }

    public void SetVisualOffset(Vector3 offset)
    {
        _visualOffset = offset;
    }
    #endregion


    private void InitializeDebugUI()
    {
    }
}
#endregion

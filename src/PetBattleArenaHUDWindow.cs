/*
 * Runs the pet battle arena's screen UI across three screens: pet selection, the battle HUD and
 * the results panel, and the Enable methods show only one of them at a time. Awake finds every
 * widget by child name and stores it in per-slot arrays of length NUM_PETS * 2. The first NUM_PETS
 * slots belong to player 1, the challenger, and the rest to player 2. Start then opens selection
 * and starts its countdown. During selection, Update runs the countdown, hover inspect and
 * drag-off removal, while drops from the pet bar fill _petSelectionSelectedPets until
 * PetSelectionStartBattle sends the picks. During battle, GameGlobals.PetBattleArena pushes state
 * in through SetTurn, the SetPet setters and the Float methods, and Update animates from per-slot
 * start times that are zero while idle.
 */
using A2m.Server;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class PetBattleArenaHUDWindow : MonoBehaviour
{
    /// <summary>
    /// Ability type keys. GetAbilityIconName, GetAbilityText and the other switches compare the pet
    /// data's abilityType strings against these exactly. A value that differs in spelling or case
    /// falls through to each switch's default.
    /// </summary>
    public const string DIRECT_ATTACK = "direct attack";
    public const string AOE_DAMAGE = "aoe damage";
    public const string DAMAGE_PLUS_STUN = "dmg + stun";
    public const string STUN = "stun";
    public const string AOE_STUN = "aoe stun";
    public const string HIDE = "hide";
    public const string DIRECT_HEAL = "direct heal";
    public const string SHIELD = "shield";
    public const string DAMAGE_SHIELD_AOE = "dmg shield aoe";

    /// <summary>
    /// These are public fields, so the inspector can replace these defaults. FloatNumbers uses the
    /// damage color for negative amounts and the heal color for zero or positive ones.
    /// </summary>
    public Color FLOAT_NUMBER_DAMAGE_COLOR = new Color(0.925f, 0.173f, 0.0f);
    public Color FLOAT_NUMBER_HEAL_COLOR = new Color(0.541f, 1.0f, 0.0f);

    /// <summary>
    /// At zero, the pedestal hover check in Update runs on every frame in which Time.time has
    /// advanced.
    /// </summary>
    public const float TIME_BETWEEN_HOVER_CHECK = 0.0f;
    public const int NUM_SUB_ABILITY_INSPECT_ICONS = 4;
    /// <summary>
    /// Seconds each health-blink frame stays up. Update moves to the next frame of
    /// BattleHUDHealthBlinkFrames once this much time has passed, about thirty frames a second.
    /// </summary>
    public const float HEALTH_BAR_BLINK_TIME_INTERVAL = 0.0333f;
    /// <summary>
    /// Added to a pet bar button's y to place the inspect card below it in
    /// OnPetSelectionMyPetHover.
    /// </summary>
    public const float PET_SELECTION_INSPECT_PET_BAR_OFFSET_Y = 80.0f;
    /// <summary>
    /// CheckForPetSelectionHoverInspect places the card's top this far above the cursor.
    /// CheckForStateToolTips adds the same amount to a tooltip's y.
    /// </summary>
    public const float PET_SELECTION_INSPECT_PEDESTAL_OFFSET_Y = 40.0f;
    /// <summary>
    /// Extra upward shift for the card over pedestal slots 2 and 5. It is applied on top of
    /// PET_SELECTION_INSPECT_PEDESTAL_OFFSET_Y.
    /// </summary>
    public const float PET_SELECTION_INSPECT_PEDESTAL_OFFSET_Y2 = 180.0f;
    /// <summary>
    /// These are layer indices, not masks: each raycast shifts them with 1 &lt;&lt; to build its
    /// mask. PET_RAYCAST_MASK selects pedestal colliders named like challenge_&lt;slot&gt;.
    /// PET_RAYCAST_DRAGOFF_MASK selects the spawn planes resolved by GetIndexFromSpawnPoint.
    /// </summary>
    public const int PET_RAYCAST_MASK = 8;
    public const int PET_RAYCAST_DRAGOFF_MASK = 27;

    /// <summary>
    /// Pet bar button backgrounds, indexed by UpdateMyPets: 0 for IsBananaItem, 1 for member-only,
    /// 2 for IsNcItem, 3 for rental pets and 4 for empty slots.
    /// </summary>
    public UnityEngine.Texture2D[] PetSelectionPetBGs;
    /// <summary>
    /// Frames shown in order, wrapping, while a health bar blinks.
    /// </summary>
    public UnityEngine.Texture2D[] BattleHUDHealthBlinkFrames;
    /// <summary>
    /// Popup positions indexed by the slot passed to SetupAbilityButtons, so the array needs an
    /// entry for each of the NUM_PETS * 2 slots that can be passed.
    /// </summary>
    public Vector2[] AbilityPopupPosArray;
    /// <summary>
    /// Item ids offered on the pet bar after the owned pets. filterRentalPetArray drops the ids
    /// already placed.
    /// </summary>
    public int[] RentalPets;
    /// <summary>
    /// Card backgrounds for tiers 1 to 3, read at tier - 1 in SetupPetSelectionInspect.
    /// </summary>
    public UnityEngine.Texture2D[] TierCardBGs;
    /// <summary>
    /// Indexed 0 to 4 as Earth, Metal, Fire, Water and Wood by SetupPetSelectionInspect. Any other
    /// element also uses entry 0.
    /// </summary>
    public UnityEngine.Texture2D[] ElementalBGs;
    public UnityEngine.Texture2D[] ElementalIcons;

    public GameObject petHighlightPrefab;
    public GameObject petRollOverHighlightPrefab;
    public GameObject petAvailableHighlightPrefab;
    public GameObject targetEnemyPrefab;
    public GameObject targetFriendlyPrefab;
    public GameObject cooldownVFXPrefab;
    public GameObject stunVFXPrefab;
    public GameObject deathVFXPrefab;
    public GameObject shieldVFXPrefab;
    public GameObject dmgShieldVFXPrefab;
    public GameObject petSpawnSmokeVFXPrefab;
    public GameObject EndgameWinningVFX;

    private const string ARENA_AI_NPC_GOID = "6574325";

    /// <summary>
    /// Number of slots on one pet bar page. Awake sizes every pet bar array with it.
    /// </summary>
    public int NUM_MYPET_ICONS = 9;
    /// <summary>
    /// Pets per side. Every per-slot HUD array holds NUM_PETS * 2 entries.
    /// </summary>
    public int NUM_PETS = 3;
    /// <summary>
    /// Full length in seconds of the selection countdown (TIMER_SEC) and of each turn's countdown
    /// (TURN_TIMER_SEC), as counted down in Update.
    /// </summary>
    public int TIMER_SEC = 60;
    public int TURN_TIMER_SEC = 30;
    public float MISS_DELAY = 2.0f;
    /// <summary>
    /// Seconds a floating number or status label takes to move from FLOAT_Y_START to FLOAT_Y_STOP,
    /// after which it hides.
    /// </summary>
    public float FLOAT_NUMBER_DELAY = 2.0f;
    public float FLOAT_Y_START = 70.0f;
    public float FLOAT_Y_STOP = 25.0f;
    /// <summary>
    /// Fraction of max health at or below which a living pet's bar starts blinking.
    /// </summary>
    public float HEALTH_BLINK_THRESHOLD = 0.25f;
    /// <summary>
    /// Distance in screen pixels the mouse must move between press and release on a pedestal before
    /// that pet is removed from its slot.
    /// </summary>
    public float MIN_DRAG_OFF_DIST = 1.0f;
    /// <summary>
    /// Whole seconds the no-moves notice counts down before the turn is skipped automatically.
    /// </summary>
    public int TIME_TO_SKIP_TURN = 3;

    /// <summary>
    /// Read by SelectAIPets. When false, no AI pets are picked and an empty string is sent for
    /// player 2.
    /// </summary>
    public bool IsAIBattle = true;

    private UIContainer _battleUI;
    private UIContainer _selectionUI;
    private UIContainer _resultsUI;

    /// <summary>
    /// Sound that PetBattleResultsGoHome fades out. An empty string skips the fade.
    /// </summary>
    private string _currentEndgameUISound = string.Empty;
    /// <summary>
    /// True while a pedestal inspect card is up. This lets CheckForPetSelectionHoverInspect fill
    /// the card once per hover instead of on every frame.
    /// </summary>
    private bool PetInspectOnHoverShowing = false;
    private float LastPetSelectionHoverCheck = 0.0f;
    /// <summary>
    /// Direction flags for the two sliders. True means the slider is sliding in (or has slid in)
    /// after ShowAbilitySlider. False means it is sliding out after HideAbilitySlider. Update picks
    /// the lerp direction from it.
    /// </summary>
    private bool LeftAbilitySliderHidden = true;
    private bool RightAbilitySliderHidden = true;
    /// <summary>
    /// Seconds WaitForAnimationToEndToCompleteTurn waits before handing the turn back to the arena.
    /// It is reset to zero once used.
    /// </summary>
    private float animationCompleteTimeLeft = 0.0f;

    [SerializeField]
    private UnityEngine.Texture2D _yourTurnTexture;
    [SerializeField]
    private UnityEngine.Texture2D _opponentTurnTexture;

    /// <summary>
    /// Pedestal slot whose pet is being dragged off, or -1 when no drag-off is in progress. Update
    /// uses -1 to tell a fresh press from a held one.
    /// </summary>
    private int _petSelectDragOffIndex = -1;
    /// <summary>
    /// Screen position of the press that began a drag-off. On release it is measured against
    /// MIN_DRAG_OFF_DIST.
    /// </summary>
    private Vector2 _petSelectDragOffMousePos = Vector2.zero;

    private UIContainer _uiPetBattleArenaAbilityInspect;

    private UIContainer _battleHUDBottom;
    private UIButton _battleHUDSkipButton;
    private UILabel _battleHUDTurnStatus;

    private UIContainer _battleHUDTopLeft;
    private UIButton _battleHUDQuitButton;
    private UIButton _battleHUDHelpButton;

    private UIContainer[] _battleHUDPetHUDContainers;
    private UILabel[] _battleHUDPetHUDHealthBar;
    private UILabel[] _battleHUDPetHUDHealthBarText;
    private UILabel[] _battleHUDPetHUDHealthBarBlink;
    private UILabel[] _battleHUDPetHUDHealthBackground;
    private UILabel[] _battleHUDPetHUDPetName;
    private UIContainer _battleHUDTimerBG;
    private UILabel _battleHUDTimerText;

    /// <summary>
    /// Per-slot time of the last blink frame change, with zero meaning the bar is not blinking. The
    /// anim index holds the next frame to show.
    /// </summary>
    private float[] _battleHUDPetHealthBlinkStartTime;
    private int[] _battleHUDPetHealthBlinkAnimIndex;

    /// <summary>
    /// Time.time when the current turn began; zero stops the turn countdown. The delta sums seconds
    /// since the last tick sound, and LastTime keeps the previous frame's elapsed value to build
    /// that sum.
    /// </summary>
    private float _battleHUDTimer = 0.0f;
    private float _battleHUDTimerDelta = 0.0f;
    private float _battleHUDTimerLastTime = 0.0f;

    private UIContainer[] _battleHUDPetHUDTopContainers;
    private UIContainer[] _battleHUDPetHUDAboveContainers;

    private UIContainer[] _battleHUDPetHUDTopCooldownBG;
    private UIContainer[] _battleHUDPetHUDTopDmgShieldBG;
    private UIContainer[] _battleHUDPetHUDTopHideBG;
    private UIContainer[] _battleHUDPetHUDTopShieldBG;
    private UILabel[] _battleHUDPetHUDTopCooldownText;
    private UILabel[] _battleHUDPetHUDTopDmgShieldDamageText;
    private UILabel[] _battleHUDPetHUDTopHideCooldownText;
    private UILabel[] _battleHUDPetHUDTopShieldCooldownText;
    private UILabel[] _battleHUDPetHUDTopShieldMitigationText;
    private UILabel[] _battleHUDPetHUDAboveMiss;
    private UILabel[] _battleHUDPetHUDAboveHide;
    private UILabel[] _battleHUDPetHUDAboveHeal;
    private UILabel[] _battleHUDPetHUDAboveShield;
    private UILabel[] _battleHUDPetHUDAboveStun;
    private UILabel[] _battleHUDPetHUDAboveBlock;
    private UIContainer[] _battleHUDPetHUDTopStun;
    private UILabel[] _battleHUDPetHUDTopStunCooldownText;

    private UIContainer _battleHUDAbilityContainer;
    private UIContainer _battleHUDAbilityButtonBG;
    private UIButton _battleHUDAbility1Button;
    private UIButton _battleHUDAbility2Button;
    private UILabel _battleHUDAbility1ButtonIcon;
    private UILabel _battleHUDAbility2ButtonIcon;
    private UILabel _battleHUDAbility1ButtonText;
    private UILabel _battleHUDAbility2ButtonText;
    private UILabel _battleHUDAbility1ButtonCheckMark;
    private UILabel _battleHUDAbility2ButtonCheckMark;

    private UIContainer _battleHUDLeftAbilitySlider;
    private UILabel _battleHUDLeftAbilityPetIcon;
    private UILabel _battleHUDLeftAbilityText;

    private UIContainer _battleHUDRightAbilitySlider;
    private UILabel _battleHUDRightAbilityPetIcon;
    private UILabel _battleHUDRightAbilityText;

    /// <summary>
    /// Time a slide began, or zero while the slider is at rest. Active is true only after a full
    /// slide in. HideAbilitySlider uses the right slider's flag to choose which side to slide out.
    /// </summary>
    private float LeftAbilitySliderStartTime = 0.0f;
    private bool LeftAbilitySliderActive = false;
    private float RightAbilitySliderStartTime = 0.0f;
    private bool RightAbilitySliderActive = false;

    private UIContainer _battleHUDSkippingTurnBG;
    private UILabel _battleHUDSkippingTurnText;
    /// <summary>
    /// Time.time when the no-moves countdown began. Zero means no automatic skip is pending.
    /// </summary>
    private float skippingTurnStartTime = 0.0f;

    /// <summary>
    /// Per-slot start times for the floating labels. Zero means the label is idle; any other value
    /// drives its rise in Update.
    /// </summary>
    private float[] missStartTime;
    private float[] healStartTime;
    private float[] hideStartTime;
    private float[] stunStartTime;
    private float[] shieldStartTime;
    private float[] blockStartTime;
    private float[] floatNumbersStartTime;

    private UILabel[] _battleHUDFloatNumber;
    private UIContainer _battleHUDHelpScreen;
    private UIButton _battleHUDHelpScreenOKButton;
    private UIButton _battleHUDHelpScreenCloseButton;

    private UIContainer _battleHUDStateToolTip;
    private UIText _battleHUDStateToolTipText10;
    private UIText _battleHUDStateToolTipText12;

    private UIContainer _petSelectionUIBackground;
    private UIButton _petSelectionBeginBattleBtn;
    private UILabel _petSelectionSelectPetsLabel;

    private UIButton _petSelectionArrowLeft;
    private UIButton _petSelectionArrowRight;

    private UIContainer _petSelectionMyPets;
    private UILabel[] _petSelectionMyPet;
    private UIButton[] _petSelectionMyPetButton;
    private UILabel[] _petSelectionMyPetQuantity;
    private UILabel[] _petSelectionMyPetTryMe;
    private UIMouseEventsHandler[] _petSelectionMyPetMouseHandler;
    private UILabel[] _petSelectionP1DragLabels;
    private UILabel[] _petSelectionP2DragLabels;
    private UILabel[] _petSelectionOtherPlayerSelecting;
    /// <summary>
    /// Item id strings of the pets placed on the local side, indexed 0 to NUM_PETS - 1 whichever
    /// player that is. Null marks an empty slot.
    /// </summary>
    private string[] _petSelectionSelectedPets;

    private UILabel _petSelectionTimerText;
    private UIContainer _petSelectionTimerBG;

    private UIContainer _petSelectionPetCardInspect;
    private UIContainer _petSelectionPetCardBG;
    private UILabel _petSelectionPetCardAbility1Name;
    private UILabel[] _petSelectionPetCardAbility1TypeIcon;
    private UILabel[] _petSelectionPetCardAbility1TypeText;
    private UILabel[] _petSelectionPetCardAbility1TypeDurationText;
    private UILabel _petSelectionPetCardAbility2Name;
    private UILabel[] _petSelectionPetCardAbility2TypeIcon;
    private UILabel[] _petSelectionPetCardAbility2TypeText;
    private UILabel[] _petSelectionPetCardAbility2TypeDurationText;
    private UILabel _petSelectionPetCardAbility2TypeOverIconText;
    private UILabel _petSelectionPetCardAccuracy;
    private UILabel _petSelectionPetCardBGColor;
    private UILabel _petSelectionPetCardHP;
    private UILabel _petSelectionPetCardLevel;
    private UILabel _petSelectionPetCardName;
    private UILabel _petSelectionPetCardPetIcon;

    /// <summary>
    /// Time.time when the selection countdown started; zero stops it. The other two fields serve
    /// the same roles as in the turn countdown.
    /// </summary>
    private float _petSelectionTimer = 0.0f;
    private float _petSelectionTimerDelta = 0.0f;
    private float _petSelectionTimerLastTime = 0.0f;

    /// <summary>
    /// petArrayIndex is the pet bar page on screen. maxPetArrayIndex is the last page, as computed
    /// by calculateMaxPetArrayIndex.
    /// </summary>
    private int petArrayIndex;
    private int maxPetArrayIndex;
    /// <summary>
    /// Ids of rental pets currently placed. filterRentalPetArray hides them from the bar, and the
    /// drag-off path in Update releases them again.
    /// </summary>
    private List<int> usedRentalIds;

    private UIContainer _petSelectionDragOffIcon;
    private bool PetSelectionDrag = false;
    /// <summary>
    /// Full width of a health bar, read in Awake before any health change. SetPetHealth scales
    /// every bar from this one value.
    /// </summary>
    private float healthBarWidth;

    /// <summary>
    /// Which ability button the pointer is over. The hover handlers set these before calling
    /// SetupAbilityInspect, so the inspect panel can stay open while the pointer moves between the
    /// two buttons.
    /// </summary>
    bool _isHoveringOnPetAbilityOneInspect;
    bool _isHoveringOnPetAbilityTwoInspect;

    public UIButton AbilityButton1 {
        get { return _battleHUDAbility1Button; }
    }

    public UIButton AbilityButton2 {
        get { return _battleHUDAbility2Button; }
    }

    /// <summary>
    /// Sizes the bar for slot index as amount over the pet's max health from
    /// PetBattlePetsDictionary, then picks one of three looks: blinking when alive and at or under
    /// HEALTH_BLINK_THRESHOLD, the dead texture with no text at zero or below, and the alive
    /// texture otherwise. For a pet with 40 max health, amount 10 gives a ratio of 0.25, a bar a
    /// quarter of healthBarWidth, and starts the blink; amount 11 does not blink.
    /// </summary>
    public void SetPetHealth(int index, int amount)
    {
        PetBattlePetsXML.PetBattlePet itemDesc = GameFlow.PetBattlePetsXML.PetBattlePetsDictionary[GameGlobals.PetBattleArena.PetInformation[index].ItemId];
        // Casting amount to float keeps the ratio fractional. Integer division would give 0 for
        // anything below full health.
        _battleHUDPetHUDHealthBar[index].RenderWindow.WindowParams.width = (float)amount / itemDesc.health * healthBarWidth;
        _battleHUDPetHUDHealthBarText[index].SetText(amount.ToString());
        UIPetBattleHealthBarDisplay display = _battleHUDPetHUDContainers[index].GetComponent<UIPetBattleHealthBarDisplay>();

        if (amount > 0 && (float)amount / itemDesc.health <= HEALTH_BLINK_THRESHOLD)
        {
            _battleHUDPetHUDHealthBarBlink[index].SetDisplay(true);
            // Only starts the blink when it is not already running, so repeated low-health updates
            // do not restart the frames at 0.
            if (_battleHUDPetHealthBlinkStartTime[index] == 0.0f)
            {
                _battleHUDPetHealthBlinkStartTime[index] = Time.time;
                _battleHUDPetHealthBlinkAnimIndex[index] = 0;
            }
        }
        else if(amount <= 0)
        {
            // Zeroing the start time stops Update from cycling blink frames on this slot.
            _battleHUDPetHUDHealthBarBlink[index].SetDisplay(false);
            _battleHUDPetHealthBlinkStartTime[index] = 0.0f;
            _battleHUDPetHUDHealthBackground[index].ChangeNormalBackground(display.PetDeadTexture);
            _battleHUDPetHUDHealthBarText[index].SetText(string.Empty);
        }
        else
        {
            _battleHUDPetHUDHealthBarBlink[index].SetDisplay(false);
            _battleHUDPetHealthBlinkStartTime[index] = 0.0f;
            // The background is replaced only when it differs, which brings a slot back from the
            // dead texture.
            if (_battleHUDPetHUDHealthBackground[index].GetNormalBackground() != display.PetAliveTexture)
            {
                _battleHUDPetHUDHealthBackground[index].ChangeNormalBackground(display.PetAliveTexture);
            }
        }
    }

    /// <summary>
    /// Shows the resting badge with its turn count for a positive amount, and hides the badge
    /// otherwise. CheckForStateToolTips later parses that count back out of the label text.
    /// </summary>
    public void SetPetCooldown(int index, int amount)
    {
        if (amount > 0)
        {
            _battleHUDPetHUDTopCooldownBG[index].SetDisplay(true);
            _battleHUDPetHUDTopCooldownText[index].SetText(amount.ToString());
        }
        else
        {
            _battleHUDPetHUDTopCooldownBG[index].SetDisplay(false);
        }
    }

    /// <summary>
    /// A count of zero or less also tells the arena to end the hide on this slot's pet before the
    /// badge is hidden.
    /// </summary>
    public void SetPetHidden(int index, int amount)
    {
        if (amount <= 0)
        {
            GameGlobals.PetBattleArena.DisableHide(GameGlobals.PetBattleArena.PetInformation[index]);
            _battleHUDPetHUDTopHideBG[index].SetDisplay(false);
        }
        else
        {
            _battleHUDPetHUDTopHideBG[index].SetDisplay(true);
            _battleHUDPetHUDTopHideCooldownText[index].SetText(amount.ToString());
        }
    }

    /// <summary>
    /// Shows or hides the stun badge and its count together. CheckForStateToolTips parses the count
    /// text back when the pointer is on the badge.
    /// </summary>
    public void SetPetStunned(int index, int amount)
    {
        if (amount > 0)
        {
            _battleHUDPetHUDTopStun[index].SetDisplay(true);
            _battleHUDPetHUDTopStunCooldownText[index].SetText(amount.ToString());
            _battleHUDPetHUDTopStunCooldownText[index].SetDisplay(true);
        }
        else
        {
            _battleHUDPetHUDTopStun[index].SetDisplay(false);
            _battleHUDPetHUDTopStunCooldownText[index].SetDisplay(false);
        }
    }

    /// <summary>
    /// Chooses among three badge states. With reflected damage and turns left, both the shield
    /// badge and the damage-shield badge show. With turns left and no damage, only the shield badge
    /// shows. With no turns left, neither shows. CheckForStateToolTips tells the first two apart by
    /// whether the damage-shield badge is displayed.
    /// </summary>
    public void SetPetShielded(int index, int amount, int mitigation, int damage)
    {
        if (damage > 0)
        {
            if (amount > 0)
            {
                _battleHUDPetHUDTopShieldBG[index].SetDisplay(true);
                _battleHUDPetHUDTopShieldCooldownText[index].SetText(amount.ToString());
                _battleHUDPetHUDTopShieldMitigationText[index].SetText(mitigation.ToString());
                _battleHUDPetHUDTopDmgShieldBG[index].SetDisplay(true);
                _battleHUDPetHUDTopDmgShieldDamageText[index].SetText(damage.ToString());
            }
            else
            {
                _battleHUDPetHUDTopDmgShieldBG[index].SetDisplay(false);
                _battleHUDPetHUDTopShieldBG[index].SetDisplay(false);
            }
        }
        else
        {
            if (amount > 0)
            {
                _battleHUDPetHUDTopDmgShieldBG[index].SetDisplay(false);
                _battleHUDPetHUDTopShieldBG[index].SetDisplay(true);
                _battleHUDPetHUDTopShieldCooldownText[index].SetText(amount.ToString());
                _battleHUDPetHUDTopShieldMitigationText[index].SetText(mitigation.ToString());

            }
            else
            {
                _battleHUDPetHUDTopDmgShieldBG[index].SetDisplay(false);
                _battleHUDPetHUDTopShieldBG[index].SetDisplay(false);
            }
        }
    }

    /// <summary>
    /// Entry point for a miss on a target slot. It only starts that slot's floating Miss label.
    /// </summary>
    public void OnMissMessage(int target)
    {
        FloatMiss(target);
    }

    /// <summary>
    /// Runs before Start and before the arena can call any setter. It closes other HUD menus,
    /// registers this instance in the static PetBattleArena.PetBattleArenaHUDWindow, then caches
    /// every widget by child name. If a child is renamed, FindChild returns null and the
    /// GetComponent call on it throws.
    /// </summary>
    void Awake()
    {
        GameFlow.HUDWindow.CloseAllMenus();
        PetBattleArena.PetBattleArenaHUDWindow = this;

        _battleUI = transform.FindChild("BattleUI").GetComponent<UIContainer>();
        _selectionUI = transform.FindChild("SelectionUI").GetComponent<UIContainer>();
        _resultsUI = transform.FindChild("ResultsUI").GetComponent<UIContainer>();

        _battleHUDBottom = _battleUI.transform.FindChild("Bottom").GetComponent<UIContainer>();
        _battleHUDSkipButton = _battleHUDBottom.transform.FindChild("SkipButton").GetComponent<UIButton>();
        _battleHUDTurnStatus = _battleHUDBottom.transform.FindChild("TurnStatus").GetComponent<UILabel>();

        _battleHUDTopLeft = _battleUI.transform.FindChild("TopLeft").GetComponent<UIContainer>();
        _battleHUDQuitButton = _battleHUDTopLeft.transform.FindChild("QuitButton").GetComponent<UIButton>();
        _battleHUDHelpButton = _battleHUDTopLeft.transform.FindChild("HelpButton").GetComponent<UIButton>();

        _battleHUDTimerBG = _battleUI.transform.FindChild("TimerBG").GetComponent<UIContainer>();
        _battleHUDTimerText = _battleHUDTimerBG.transform.FindChild("TimerText").GetComponent<UILabel>();

        _battleHUDSkippingTurnBG = _battleUI.transform.FindChild("SkippingTurnBG").GetComponent<UIContainer>();
        _battleHUDSkippingTurnText = _battleHUDSkippingTurnBG.transform.FindChild("SkippingTurnText").GetComponent<UILabel>();

        // All per-slot arrays share one layout: slots 0 to NUM_PETS - 1 are player 1 and slots
        // NUM_PETS to NUM_PETS * 2 - 1 are player 2.
        _battleHUDPetHUDContainers = new UIContainer[NUM_PETS * 2];
        _battleHUDPetHUDHealthBar = new UILabel[NUM_PETS * 2];
        _battleHUDPetHUDHealthBarBlink = new UILabel[NUM_PETS * 2];
        _battleHUDPetHUDHealthBackground = new UILabel[NUM_PETS * 2];
        _battleHUDPetHUDHealthBarText = new UILabel[NUM_PETS * 2];
        _battleHUDPetHUDPetName = new UILabel[NUM_PETS * 2];

        _battleHUDPetHUDTopContainers = new UIContainer[NUM_PETS * 2];
        _battleHUDPetHUDAboveContainers = new UIContainer[NUM_PETS * 2];

        _battleHUDPetHUDTopCooldownBG = new UIContainer[NUM_PETS * 2];
        _battleHUDPetHUDTopCooldownText = new UILabel[NUM_PETS * 2];
        _battleHUDPetHUDTopHideBG = new UIContainer[NUM_PETS * 2];
        _battleHUDPetHUDTopHideCooldownText = new UILabel[NUM_PETS * 2];
        _battleHUDPetHUDTopDmgShieldBG = new UIContainer[NUM_PETS * 2];
        _battleHUDPetHUDTopDmgShieldDamageText = new UILabel[NUM_PETS * 2];
        _battleHUDPetHUDTopShieldBG = new UIContainer[NUM_PETS * 2];
        _battleHUDPetHUDTopShieldCooldownText = new UILabel[NUM_PETS * 2];
        _battleHUDPetHUDTopShieldMitigationText = new UILabel[NUM_PETS * 2];

        _battleHUDPetHUDAboveMiss = new UILabel[NUM_PETS * 2];
        _battleHUDPetHUDAboveHeal = new UILabel[NUM_PETS * 2];
        _battleHUDPetHUDAboveHide = new UILabel[NUM_PETS * 2];
        _battleHUDPetHUDAboveStun = new UILabel[NUM_PETS * 2];
        _battleHUDPetHUDAboveShield = new UILabel[NUM_PETS * 2];
        _battleHUDPetHUDAboveBlock = new UILabel[NUM_PETS * 2];
        _battleHUDPetHUDTopStun = new UIContainer[NUM_PETS * 2];
        _battleHUDPetHUDTopStunCooldownText = new UILabel[NUM_PETS * 2];

        _battleHUDPetHealthBlinkStartTime = new float[NUM_PETS * 2];
        _battleHUDPetHealthBlinkAnimIndex = new int[NUM_PETS * 2];
        missStartTime = new float[NUM_PETS * 2];
        healStartTime = new float[NUM_PETS * 2];
        hideStartTime = new float[NUM_PETS * 2];
        stunStartTime = new float[NUM_PETS * 2];
        shieldStartTime = new float[NUM_PETS * 2];
        blockStartTime = new float[NUM_PETS * 2];
        floatNumbersStartTime = new float[NUM_PETS * 2];

        _battleHUDFloatNumber = new UILabel[NUM_PETS * 2];

        // offset walks the player 2 slots in step with i. With NUM_PETS at 3, children P1Pet1 to
        // P1Pet3 land in slots 0 to 2 and P2Pet1 to P2Pet3 in slots 3 to 5.
        int offset = NUM_PETS;
        for (int i = 0; i < NUM_PETS; i++)
        {
            _battleHUDPetHUDContainers[i] = _battleUI.transform.FindChild("P1Pet" + (i + 1)).GetComponent<UIContainer>();
            _battleHUDPetHUDHealthBar[i] = _battleHUDPetHUDContainers[i].transform.FindChild("HealthBarFill").GetComponent<UILabel>();
            _battleHUDPetHUDHealthBarBlink[i] = _battleHUDPetHUDContainers[i].transform.FindChild("HealthBarBlink").GetComponent<UILabel>();
            _battleHUDPetHUDHealthBackground[i] = _battleHUDPetHUDContainers[i].transform.FindChild("HealthBar").GetComponent<UILabel>();
            _battleHUDPetHUDHealthBarText[i] = _battleHUDPetHUDContainers[i].transform.FindChild("HealthText").GetComponent<UILabel>();
            _battleHUDPetHUDPetName[i] = _battleHUDPetHUDContainers[i].transform.FindChild("Name").GetComponent<UILabel>();

            _battleHUDPetHUDTopContainers[i] = _battleUI.transform.FindChild("P1Pet" + (i + 1) + "Top").GetComponent<UIContainer>();
            _battleHUDPetHUDAboveContainers[i] = _battleUI.transform.FindChild("P1Pet" + (i + 1) + "Above").GetComponent<UIContainer>();

            _battleHUDPetHUDTopCooldownBG[i] = _battleHUDPetHUDTopContainers[i].transform.FindChild("CooldownBG").GetComponent<UIContainer>();
            _battleHUDPetHUDTopCooldownText[i] = _battleHUDPetHUDTopCooldownBG[i].transform.FindChild("CooldownText").GetComponent<UILabel>();

            _battleHUDPetHUDAboveMiss[i] = _battleHUDPetHUDAboveContainers[i].transform.FindChild("Miss").GetComponent<UILabel>();
            _battleHUDPetHUDAboveHide[i] = _battleHUDPetHUDAboveContainers[i].transform.FindChild("Hide").GetComponent<UILabel>();
            _battleHUDPetHUDAboveHeal[i] = _battleHUDPetHUDAboveContainers[i].transform.FindChild("Heal").GetComponent<UILabel>();
            _battleHUDPetHUDAboveStun[i] = _battleHUDPetHUDAboveContainers[i].transform.FindChild("Stun").GetComponent<UILabel>();
            _battleHUDPetHUDAboveShield[i] = _battleHUDPetHUDAboveContainers[i].transform.FindChild("Shield").GetComponent<UILabel>();
            _battleHUDPetHUDAboveBlock[i] = _battleHUDPetHUDAboveContainers[i].transform.FindChild("Block").GetComponent<UILabel>();
            _battleHUDPetHUDTopStun[i] = _battleHUDPetHUDTopContainers[i].transform.FindChild("Stun").GetComponent<UIContainer>();
            _battleHUDPetHUDTopStunCooldownText[i] = _battleHUDPetHUDTopStun[i].transform.FindChild("CooldownText").GetComponent<UILabel>();
            _battleHUDPetHUDTopDmgShieldBG[i] = _battleHUDPetHUDTopContainers[i].transform.FindChild("DmgShieldBG").GetComponent<UIContainer>();
            _battleHUDPetHUDTopDmgShieldDamageText[i] = _battleHUDPetHUDTopDmgShieldBG[i].transform.FindChild("DamageText").GetComponent<UILabel>();

            _battleHUDPetHUDTopHideBG[i] = _battleHUDPetHUDTopContainers[i].transform.FindChild("HideBG").GetComponent<UIContainer>();
            _battleHUDPetHUDTopHideCooldownText[i] = _battleHUDPetHUDTopHideBG[i].transform.FindChild("CooldownText").GetComponent<UILabel>();

            _battleHUDPetHUDTopShieldBG[i] = _battleHUDPetHUDTopContainers[i].transform.FindChild("ShieldBG").GetComponent<UIContainer>();
            _battleHUDPetHUDTopShieldCooldownText[i] = _battleHUDPetHUDTopShieldBG[i].transform.FindChild("CooldownText").GetComponent<UILabel>();
            _battleHUDPetHUDTopShieldMitigationText[i] = _battleHUDPetHUDTopShieldBG[i].transform.FindChild("MitigationText").GetComponent<UILabel>();

            // Zero marks each floating label idle, so Update leaves it alone until a Float method
            // stamps a start time.
            missStartTime[i] = 0.0f;
            healStartTime[i] = 0.0f;
            hideStartTime[i] = 0.0f;
            blockStartTime[i] = 0.0f;
            shieldStartTime[i] = 0.0f;
            stunStartTime[i] = 0.0f;
            floatNumbersStartTime[i] = 0.0f;
            _battleHUDFloatNumber[i] = _battleHUDPetHUDAboveContainers[i].transform.FindChild("FloatNumber").GetComponent<UILabel>();

            // Health bar blink texture updating
            _battleHUDPetHealthBlinkStartTime[i] = 0.0f;
            _battleHUDPetHealthBlinkAnimIndex[i] = 0;

            _battleHUDPetHUDContainers[offset] = _battleUI.transform.FindChild("P2Pet" + (i + 1)).GetComponent<UIContainer>();
            _battleHUDPetHUDHealthBar[offset] = _battleHUDPetHUDContainers[offset].transform.FindChild("HealthBarFill").GetComponent<UILabel>();
            _battleHUDPetHUDHealthBarBlink[offset] = _battleHUDPetHUDContainers[offset].transform.FindChild("HealthBarBlink").GetComponent<UILabel>();
            _battleHUDPetHUDHealthBackground[offset] = _battleHUDPetHUDContainers[offset].transform.FindChild("HealthBar").GetComponent<UILabel>();
            _battleHUDPetHUDHealthBarText[offset] = _battleHUDPetHUDContainers[offset].transform.FindChild("HealthText").GetComponent<UILabel>();
            _battleHUDPetHUDPetName[offset] = _battleHUDPetHUDContainers[offset].transform.FindChild("Name").GetComponent<UILabel>();

            _battleHUDPetHUDTopContainers[offset] = _battleUI.transform.FindChild("P2Pet" + (i + 1) + "Top").GetComponent<UIContainer>();
            _battleHUDPetHUDAboveContainers[offset] = _battleUI.transform.FindChild("P2Pet" + (i + 1) + "Above").GetComponent<UIContainer>();

            _battleHUDPetHUDTopCooldownBG[offset] = _battleHUDPetHUDTopContainers[offset].transform.FindChild("CooldownBG").GetComponent<UIContainer>();
            _battleHUDPetHUDTopCooldownText[offset] = _battleHUDPetHUDTopCooldownBG[offset].transform.FindChild("CooldownText").GetComponent<UILabel>();

            _battleHUDPetHUDAboveMiss[offset] = _battleHUDPetHUDAboveContainers[offset].transform.FindChild("Miss").GetComponent<UILabel>();
            _battleHUDPetHUDAboveHide[offset] = _battleHUDPetHUDAboveContainers[offset].transform.FindChild("Hide").GetComponent<UILabel>();
            _battleHUDPetHUDAboveHeal[offset] = _battleHUDPetHUDAboveContainers[offset].transform.FindChild("Heal").GetComponent<UILabel>();
            _battleHUDPetHUDAboveStun[offset] = _battleHUDPetHUDAboveContainers[offset].transform.FindChild("Stun").GetComponent<UILabel>();
            _battleHUDPetHUDAboveShield[offset] = _battleHUDPetHUDAboveContainers[offset].transform.FindChild("Shield").GetComponent<UILabel>();
            _battleHUDPetHUDAboveBlock[offset] = _battleHUDPetHUDAboveContainers[offset].transform.FindChild("Block").GetComponent<UILabel>();
            _battleHUDPetHUDTopStun[offset] = _battleHUDPetHUDTopContainers[offset].transform.FindChild("Stun").GetComponent<UIContainer>();
            _battleHUDPetHUDTopStunCooldownText[offset] = _battleHUDPetHUDTopStun[offset].transform.FindChild("CooldownText").GetComponent<UILabel>();
            _battleHUDPetHUDTopDmgShieldBG[offset] = _battleHUDPetHUDTopContainers[offset].transform.FindChild("DmgShieldBG").GetComponent<UIContainer>();
            _battleHUDPetHUDTopDmgShieldDamageText[offset] = _battleHUDPetHUDTopDmgShieldBG[offset].transform.FindChild("DamageText").GetComponent<UILabel>();

            _battleHUDPetHUDTopHideBG[offset] = _battleHUDPetHUDTopContainers[offset].transform.FindChild("HideBG").GetComponent<UIContainer>();
            _battleHUDPetHUDTopHideCooldownText[offset] = _battleHUDPetHUDTopHideBG[offset].transform.FindChild("CooldownText").GetComponent<UILabel>();

            _battleHUDPetHUDTopShieldBG[offset] = _battleHUDPetHUDTopContainers[offset].transform.FindChild("ShieldBG").GetComponent<UIContainer>();
            _battleHUDPetHUDTopShieldCooldownText[offset] = _battleHUDPetHUDTopShieldBG[offset].transform.FindChild("CooldownText").GetComponent<UILabel>();
            _battleHUDPetHUDTopShieldMitigationText[offset] = _battleHUDPetHUDTopShieldBG[offset].transform.FindChild("MitigationText").GetComponent<UILabel>();

            missStartTime[offset] = 0.0f;
            healStartTime[offset] = 0.0f;
            hideStartTime[offset] = 0.0f;
            blockStartTime[offset] = 0.0f;
            shieldStartTime[offset] = 0.0f;
            stunStartTime[offset] = 0.0f;
            floatNumbersStartTime[offset] = 0.0f;
            _battleHUDFloatNumber[offset] = _battleHUDPetHUDAboveContainers[offset].transform.FindChild("FloatNumber").GetComponent<UILabel>();

            // Health bar blink texture updating
            _battleHUDPetHealthBlinkStartTime[offset] = 0.0f;
            _battleHUDPetHealthBlinkAnimIndex[offset] = 0;

            offset++;
        }

        // Read from slot 0 while it is still at full width. Every bar is assumed to share this
        // width.
        healthBarWidth = _battleHUDPetHUDHealthBar[0].RenderWindow.WindowParams.width;

        _battleHUDAbilityContainer = _battleUI.transform.FindChild("AbilityContainer").GetComponent<UIContainer>();
        _battleHUDAbilityButtonBG = _battleHUDAbilityContainer.transform.FindChild("AbilityButtonBG").GetComponent<UIContainer>();
        _battleHUDAbility1Button = _battleHUDAbilityButtonBG.transform.FindChild("Ability1Button").GetComponent<UIButton>();
        _battleHUDAbility2Button = _battleHUDAbilityButtonBG.transform.FindChild("Ability2Button").GetComponent<UIButton>();
        _battleHUDAbility1ButtonIcon = _battleHUDAbilityButtonBG.transform.FindChild("Ability1ButtonIcon").GetComponent<UILabel>();
        _battleHUDAbility2ButtonIcon = _battleHUDAbilityButtonBG.transform.FindChild("Ability2ButtonIcon").GetComponent<UILabel>();
        _battleHUDAbility1ButtonText = _battleHUDAbilityButtonBG.transform.FindChild("Ability1ButtonText").GetComponent<UILabel>();
        _battleHUDAbility2ButtonText = _battleHUDAbilityButtonBG.transform.FindChild("Ability2ButtonText").GetComponent<UILabel>();
        _battleHUDAbility1ButtonCheckMark = _battleHUDAbilityButtonBG.transform.FindChild("Ability1ButtonCheckMark").GetComponent<UILabel>();
        _battleHUDAbility2ButtonCheckMark = _battleHUDAbilityButtonBG.transform.FindChild("Ability2ButtonCheckMark").GetComponent<UILabel>();
        _uiPetBattleArenaAbilityInspect = _battleHUDAbilityContainer.transform.FindChild("AbilityInspectBG").GetComponent<UIContainer>();

        _battleHUDHelpScreen = _battleUI.transform.FindChild("BattleHelp").GetComponent<UIContainer>(); ;
        _battleHUDHelpScreenCloseButton = _battleHUDHelpScreen.transform.FindChild("HelpCloseButton").GetComponent<UIButton>();
        _battleHUDHelpScreenOKButton = _battleHUDHelpScreen.transform.FindChild("HelpOKButton").GetComponent<UIButton>();

        _battleHUDLeftAbilitySlider = _battleUI.transform.FindChild("TopLeftAbilitySlider").GetComponent<UIContainer>(); ;
        _battleHUDLeftAbilityPetIcon = _battleHUDLeftAbilitySlider.transform.FindChild("LeftAbilityPetIcon").GetComponent<UILabel>();
        _battleHUDLeftAbilityText = _battleHUDLeftAbilitySlider.transform.FindChild("LeftAbilityText").GetComponent<UILabel>();

        _battleHUDRightAbilitySlider = _battleUI.transform.FindChild("TopRightAbilitySlider").GetComponent<UIContainer>(); ;
        _battleHUDRightAbilityPetIcon = _battleHUDRightAbilitySlider.transform.FindChild("RightAbilityPetIcon").GetComponent<UILabel>();
        _battleHUDRightAbilityText = _battleHUDRightAbilitySlider.transform.FindChild("RightAbilityText").GetComponent<UILabel>();

        _battleHUDStateToolTip = _battleUI.transform.FindChild("StateTooltip").GetComponent<UIContainer>();
        _battleHUDStateToolTipText10 = _battleHUDStateToolTip.transform.FindChild("TooltipText10").GetComponent<UIText>();
        _battleHUDStateToolTipText12 = _battleHUDStateToolTip.transform.FindChild("TooltipText12").GetComponent<UIText>();
        // Stays hidden until CheckForStateToolTips finds the pointer on a badge.
        _battleHUDStateToolTip.SetDisplay(false);

        _petSelectionMyPet = new UILabel[NUM_MYPET_ICONS];
        _petSelectionMyPetButton = new UIButton[NUM_MYPET_ICONS];
        _petSelectionMyPetQuantity = new UILabel[NUM_MYPET_ICONS];
        _petSelectionMyPetTryMe = new UILabel[NUM_MYPET_ICONS];
        _petSelectionMyPetMouseHandler = new UIMouseEventsHandler[NUM_MYPET_ICONS];
        _petSelectionP1DragLabels = new UILabel[NUM_PETS];
        _petSelectionP2DragLabels = new UILabel[NUM_PETS];
        // Index 0 is player 1's selecting label and index 1 is player 2's. InitPetSelectionUI
        // shows only the opponent's.
        _petSelectionOtherPlayerSelecting = new UILabel[2];
        _petSelectionSelectedPets = new string[NUM_PETS];

        _petSelectionUIBackground = _selectionUI.transform.FindChild("PetSelectionUIBackground").GetComponent<UIContainer>();
        _petSelectionBeginBattleBtn = _selectionUI.transform.FindChild("BattleBtn").GetComponent<UIButton>();
        _petSelectionSelectPetsLabel = _selectionUI.transform.FindChild("SelectPetsLabel").GetComponent<UILabel>();

        _petSelectionArrowLeft = _selectionUI.transform.FindChild("ArrowLeft").GetComponent<UIButton>();
        _petSelectionArrowRight = _selectionUI.transform.FindChild("ArrowRight").GetComponent<UIButton>();

        for (int index = 0; index < NUM_PETS; index++)
        {
            _petSelectionP1DragLabels[index] = _selectionUI.transform.FindChild("PetDragP1P" + (index + 1)).GetComponent<UILabel>();
            _petSelectionP2DragLabels[index] = _selectionUI.transform.FindChild("PetDragP2P" + (index + 1)).GetComponent<UILabel>();
            _petSelectionSelectedPets[index] = null;
        }

        _petSelectionOtherPlayerSelecting[0] = _selectionUI.transform.FindChild("Player1Selecting").GetComponent<UILabel>();
        _petSelectionOtherPlayerSelecting[1] = _selectionUI.transform.FindChild("Player2Selecting").GetComponent<UILabel>();

        _petSelectionMyPets = _petSelectionUIBackground.transform.FindChild("MyPets").GetComponent<UIContainer>();

        for (int index = 0; index < NUM_MYPET_ICONS; index++)
        {
            _petSelectionMyPetButton[index] = _petSelectionMyPets.transform.FindChild("MyPet" + (index + 1) + "Button").GetComponent<UIButton>();
            _petSelectionMyPet[index] = _petSelectionMyPets.transform.FindChild("MyPet" + (index + 1)).GetComponent<UILabel>();
            _petSelectionMyPetQuantity[index] = _petSelectionMyPets.transform.FindChild("MyPet" + (index + 1) + "Quantity").GetComponent<UILabel>();
            _petSelectionMyPetTryMe[index] = _petSelectionMyPets.transform.FindChild("MyPet" + (index + 1) + "TryMe").GetComponent<UILabel>();
            _petSelectionMyPetMouseHandler[index] = _petSelectionMyPetButton[index].GetComponent<UIMouseEventsHandler>();
            // Dragging stays off until UpdateMyPets places a pet in the slot.
            _petSelectionMyPetMouseHandler[index].Drag = false;
        }

        _petSelectionTimerBG = _selectionUI.transform.FindChild("TimerBG").GetComponent<UIContainer>();
        _petSelectionTimerText = _petSelectionTimerBG.transform.FindChild("TimerBGText").GetComponent<UILabel>();

        _petSelectionPetCardInspect = _selectionUI.transform.FindChild("PetCardInspect").GetComponent<UIContainer>();
        _petSelectionPetCardBG = _petSelectionPetCardInspect.transform.FindChild("CardBG").GetComponent<UIContainer>();
        _petSelectionPetCardAbility1Name = _petSelectionPetCardInspect.transform.FindChild("CardAbility1Name").GetComponent<UILabel>();

        // Four rows per ability on the card: main stat, optional second stat, target count and
        // cooldown.
        _petSelectionPetCardAbility1TypeIcon = new UILabel[4];
        _petSelectionPetCardAbility1TypeText = new UILabel[4];
        _petSelectionPetCardAbility1TypeDurationText = new UILabel[4];

        for (int index = 0; index < 4; index++)
        {
            _petSelectionPetCardAbility1TypeIcon[index] = _petSelectionPetCardInspect.transform.FindChild("CardAbility1Type" + (index + 1) + "Icon").GetComponent<UILabel>();
            _petSelectionPetCardAbility1TypeText[index] = _petSelectionPetCardInspect.transform.FindChild("CardAbility1Type" + (index + 1) + "Text").GetComponent<UILabel>();
            _petSelectionPetCardAbility1TypeDurationText[index] = _petSelectionPetCardInspect.transform.FindChild("CardAbility1Type" + (index + 1) + "RoundsText").GetComponent<UILabel>();
        }

        _petSelectionPetCardAbility2Name = _petSelectionPetCardInspect.transform.FindChild("CardAbility2Name").GetComponent<UILabel>();

        _petSelectionPetCardAbility2TypeIcon = new UILabel[4];
        _petSelectionPetCardAbility2TypeText = new UILabel[4];
        _petSelectionPetCardAbility2TypeDurationText = new UILabel[4];

        for (int index = 0; index < 4; index++)
        {
            _petSelectionPetCardAbility2TypeIcon[index] = _petSelectionPetCardInspect.transform.FindChild("CardAbility2Type" + (index + 1) + "Icon").GetComponent<UILabel>();
            _petSelectionPetCardAbility2TypeText[index] = _petSelectionPetCardInspect.transform.FindChild("CardAbility2Type" + (index + 1) + "Text").GetComponent<UILabel>();
            _petSelectionPetCardAbility2TypeDurationText[index] = _petSelectionPetCardInspect.transform.FindChild("CardAbility2Type" + (index + 1) + "RoundsText").GetComponent<UILabel>();
        }

        // Only the second ability has this overlay. SetupPetSelectionInspect uses it for a
        // shield's mitigation.
        _petSelectionPetCardAbility2TypeOverIconText = _petSelectionPetCardInspect.transform.FindChild("CardAbility2Type1OverIconText").GetComponent<UILabel>();
        _petSelectionPetCardAccuracy = _petSelectionPetCardInspect.transform.FindChild("CardAccuracy").GetComponent<UILabel>();
        _petSelectionPetCardBGColor = _petSelectionPetCardInspect.transform.FindChild("CardBGColor").GetComponent<UILabel>();
        _petSelectionPetCardHP = _petSelectionPetCardInspect.transform.FindChild("CardHP").GetComponent<UILabel>();
        _petSelectionPetCardLevel = _petSelectionPetCardInspect.transform.FindChild("CardLevel").GetComponent<UILabel>();
        _petSelectionPetCardName = _petSelectionPetCardInspect.transform.FindChild("CardName").GetComponent<UILabel>();
        _petSelectionPetCardPetIcon = _petSelectionPetCardInspect.transform.FindChild("CardPetIcon").GetComponent<UILabel>();

        _petSelectionDragOffIcon = _selectionUI.transform.FindChild("PetDragOffIcon").GetComponent<UIContainer>();
    }

    /// <summary>
    /// Runs after Awake. It prepares the arena's selection target prefabs, shows both full
    /// countdown values, leaves the turn countdown stopped, starts the selection countdown from now
    /// and opens the selection screen. The challenger's character faces +1 on x and the other
    /// player's faces -1.
    /// </summary>
    void Start()
    {
        GameGlobals.PetBattleArena.SetupSelectionTargetPrefabs();
        _petSelectionTimerText.SetText(TIMER_SEC.ToString());
        _battleHUDTimerText.SetText(TURN_TIMER_SEC.ToString());

        _battleHUDTimer = 0.0f;
        _battleHUDTimerDelta = 0.0f;
        _battleHUDTimerLastTime = 0.0f;

        // A non-zero start time is what switches the selection countdown on in Update.
        _petSelectionTimer = Time.time;
        _petSelectionTimerLastTime = 0.0f;
        _petSelectionTimerDelta = 0.0f;

        // Must exist before InitPetSelectionUI, because filterRentalPetArray reads it while the
        // pet bar is first filled.
        usedRentalIds = new List<int>();

        InitPetSelectionUI();
        EnablePetSelectionUI(true);

        GameFlow.PlayerController.ForceDirectionX = GameGlobals.PetBattleArena.IsChallenger ? 1 : -1;
    }

    /// <summary>
    /// The battle button is moved off screen rather than hidden. These are its on-screen x and its
    /// parking x.
    /// </summary>
    private const float DEFAULT_BATTLE_BTN_X_POSITION = 306f;
    private const float BATTLE_BTN_X_POSITION_OFFSCREEN = 10000.0f;
    /// <summary>
    /// Called on every frame of the selection countdown. When asked to show, it moves the button on
    /// screen and hides the select-pets label, unless the button is already there. Otherwise, if
    /// the button is on screen and a slot is still empty, it parks the button and shows the label.
    /// Checking x first means each move happens on one frame only.
    /// </summary>
    private void ToggleBattleButtonAndSelectPetsLabel(bool showBattleButton)
    {
        if (showBattleButton && _petSelectionBeginBattleBtn.GetPosition().x != DEFAULT_BATTLE_BTN_X_POSITION)
        {
            _petSelectionBeginBattleBtn.SetPosition(DEFAULT_BATTLE_BTN_X_POSITION, _petSelectionBeginBattleBtn.GetPosition().y);
            _petSelectionSelectPetsLabel.SetDisplay(false);
        }
        else if (_petSelectionBeginBattleBtn.GetPosition().x == DEFAULT_BATTLE_BTN_X_POSITION && !checkIfAllPetsAreSelected())
        {
            _petSelectionBeginBattleBtn.SetPosition(BATTLE_BTN_X_POSITION_OFFSCREEN, _petSelectionBeginBattleBtn.GetPosition().y);
            _petSelectionSelectPetsLabel.SetDisplay(true);
        }
    }

    /// <summary>
    /// True when every local slot holds an item id.
    /// </summary>
    private bool checkIfAllPetsAreSelected()
    {
        for (int i = 0; i < NUM_PETS; i++)
        {
            if (_petSelectionSelectedPets[i] == null)
            {
                return false;
            }
        }

        return true;
    }

    /// <summary>
    /// Per-frame driver, in this order: selection countdown, turn countdown, floating labels and
    /// health blink for each slot, selection-screen input (drop highlighting, hover inspect,
    /// drag-off removal), the two ability sliders, the no-moves skip countdown, and finally the
    /// badge tooltips.
    /// </summary>
    void Update()
    {
        if (_petSelectionTimer > 0)
        {
            if (checkIfAllPetsAreSelected())
            {
                ToggleBattleButtonAndSelectPetsLabel(true);
            }
            else
            {
                ToggleBattleButtonAndSelectPetsLabel(false);
            }

            // Shown seconds are TIMER_SEC minus elapsed rounded up. With a start at 10.0 and
            // Time.time at 10.4, elapsed 0.4 rounds up to 1, so the label reads 59 when TIMER_SEC
            // is 60.
            float elapsed = Time.time - _petSelectionTimer;
            int timer = (int)Mathf.Ceil(elapsed);
            // Adds this frame's share of elapsed time, so tick sounds are spaced in real seconds
            // rather than by label changes.
            _petSelectionTimerDelta = _petSelectionTimerDelta + (elapsed - _petSelectionTimerLastTime);

            timer = TIMER_SEC - timer;
            _petSelectionTimerText.SetText(timer.ToString());
            // On expiry, the timer is zeroed first so this block stops. Empty slots are then
            // filled at random, the battle starts, and any open inspect card closes.
            if (timer == 0)
            {
                _petSelectionTimer = 0;
                _petSelectionTimerLastTime = 0;
                _petSelectionTimerDelta = 0;
                GameFlow.HUDWindow.PlayUISound("PetArenaTimerExpired");
                TriggerAutomaticPetSelection();
                SetupPetSelectionInspect(0, false, 0, 0);
            }
            else if (timer <= 10)
            {
                // In the last ten seconds a tick sounds once a second, and twice a second from
                // five down. Even and odd remaining seconds alternate between two sounds.
                float playDelta = 1.0f;
                if (timer <= 5)
                {
                    playDelta = 0.5f;
                }
                if (_petSelectionTimerDelta >= playDelta)
                {
                    if (timer % 2 == 0)
                    {
                        GameFlow.HUDWindow.PlayUISound("PetArenaFinalCountdownEven");
                    }
                    else
                    {
                        GameFlow.HUDWindow.PlayUISound("PetArenaFinalCountdownOdd");
                    }
                    _petSelectionTimerDelta = 0;
                }
            }
            // Kept so the next frame's delta adds only new time.
            _petSelectionTimerLastTime = elapsed;
        }

        if (_battleHUDTimer > 0)
        {
            float elapsed = Time.time - _battleHUDTimer;
            int timer = (int)Mathf.Ceil(elapsed);
            _battleHUDTimerDelta = _battleHUDTimerDelta + (elapsed - _battleHUDTimerLastTime);

            timer = TURN_TIMER_SEC - timer;
            _battleHUDTimerText.SetText(timer.ToString());
            // Expiry skips the local turn. Zeroing the timer first keeps the countdown from
            // calling the skip again.
            if (timer == 0)
            {
                _battleHUDTimer = 0;
                _battleHUDTimerLastTime = 0;
                _battleHUDTimerDelta = 0;
                GameFlow.HUDWindow.PlayUISound("PetArenaTimerExpired");
                PetBattleArenaSkipTurn();
            }
            else if (timer == 15)
            {
                // An emote plays at 15 seconds left.
                GameGlobals.PetBattleArena.PlayEmote("Cheer01");
            }
            else if (timer <= 10)
            {
                float playDelta = 1.0f;
                if (timer <= 5)
                {
                    playDelta = 0.5f;
                }
                if (_battleHUDTimerDelta >= playDelta)
                {
                    if (timer % 2 == 0)
                    {
                        GameFlow.HUDWindow.PlayUISound("PetArenaFinalCountdownEven");
                    }
                    else
                    {
                        GameFlow.HUDWindow.PlayUISound("PetArenaFinalCountdownOdd");
                    }
                    _battleHUDTimerDelta = 0;
                }
            }
            _battleHUDTimerLastTime = elapsed;
        }

        for (int i = 0; i < NUM_PETS * 2; i++)
        {
            // Progress is elapsed time over FLOAT_NUMBER_DELAY, clamped to 1, so the number moves
            // from FLOAT_Y_START toward FLOAT_Y_STOP. One second into a two-second delay with 70
            // and 25 puts y at 47.5. After the full delay the label hides and its start time
            // returns to zero.
            if (floatNumbersStartTime[i] > 0.0f)
            {
                float amount = (Time.time - floatNumbersStartTime[i]) / FLOAT_NUMBER_DELAY;
                float x = 0.0f;
                if (amount > 1.0f)
                {
                    amount = 1.0f;
                }

                x = Mathf.Lerp(FLOAT_Y_START, FLOAT_Y_STOP, amount);
                _battleHUDFloatNumber[i].RenderWindow.WindowParams.y = x;
                if (Time.time - floatNumbersStartTime[i] > FLOAT_NUMBER_DELAY)
                {
                    _battleHUDFloatNumber[i].SetDisplay(false);
                    floatNumbersStartTime[i] = 0.0f;
                }
            }

            CheckFloatImage(ref missStartTime, i, ref _battleHUDPetHUDAboveMiss);
            CheckFloatImage(ref healStartTime, i, ref _battleHUDPetHUDAboveHeal);
            CheckFloatImage(ref hideStartTime, i, ref _battleHUDPetHUDAboveHide);
            CheckFloatImage(ref shieldStartTime, i, ref _battleHUDPetHUDAboveShield);
            CheckFloatImage(ref stunStartTime, i, ref _battleHUDPetHUDAboveStun);
            CheckFloatImage(ref blockStartTime, i, ref _battleHUDPetHUDAboveBlock);

            // Each time the interval passes, the next frame is shown, and the index wraps to 0
            // after the last frame. Stamping the start time to now measures the next interval from
            // this change.
            if (_battleHUDPetHealthBlinkStartTime[i] > 0.0f)
            {
                if (Time.time - _battleHUDPetHealthBlinkStartTime[i] > HEALTH_BAR_BLINK_TIME_INTERVAL)
                {
                    _battleHUDPetHUDHealthBarBlink[i].ChangeNormalBackground(BattleHUDHealthBlinkFrames[_battleHUDPetHealthBlinkAnimIndex[i]]);
                    _battleHUDPetHealthBlinkAnimIndex[i]++;
                    if (_battleHUDPetHealthBlinkAnimIndex[i] >= BattleHUDHealthBlinkFrames.Length)
                    {
                        _battleHUDPetHealthBlinkAnimIndex[i] = 0;
                    }
                    _battleHUDPetHealthBlinkStartTime[i] = Time.time;
                }
            }
        }

        // Selection input runs only while the selection screen and its pet bar are up.
        // PetSelectionStartBattle hides the bar, which ends all of it.
        if (_selectionUI.GetDisplay() && _petSelectionUIBackground.GetDisplay())
        {
            // Set by OnDragObjectNotify while a pet bar icon is dragged, so the slot under the
            // cursor is highlighted on every frame.
            if (PetSelectionDrag)
            {
                OnDraggingPetIcon();
            }
            if (Time.time - LastPetSelectionHoverCheck > TIME_BETWEEN_HOVER_CHECK)
            {
                CheckForPetSelectionHoverInspect();
                LastPetSelectionHoverCheck = Time.time;
            }

            // A drag-off starts when a press hits a pedestal collider named like challenge_4,
            // where the number after the underscore is the slot. The slot and the press position
            // are saved, and the pet's icon is shown centred on the cursor.
            if (Input.GetMouseButtonDown(0) && _petSelectDragOffIndex == -1)
            {
                RaycastHit hit;
                hit = new RaycastHit();
                bool isColliderHit = Physics.Raycast(GameGlobals.PetBattleArena.PetArenaLevelCamera.ScreenPointToRay(Input.mousePosition), out hit, Mathf.Infinity, 1 << PET_RAYCAST_MASK);
                if (isColliderHit)
                {
                    string hitName = hit.transform.gameObject.name;
                    if (hitName.StartsWith("challenge"))
                    {
                        Debug.Log("Found pet select name: " + hitName);
                        string[] names = hitName.Split('_');
                        // int.Parse throws when the part after the underscore is not a number.
                        int index = int.Parse(names[1]);
                        _petSelectDragOffMousePos = new Vector2(Input.mousePosition.x, Input.mousePosition.y);
                        _petSelectDragOffIndex = index;

                        ItemDescription itemDesc = GameGlobals.ItemHandler.GetItemFromId(GameGlobals.PetBattleArena.PetInformation[_petSelectDragOffIndex].ItemId);
                        _petSelectionDragOffIcon.ChangeNormalBackground(GameFlow.IconBankManager.GetItemIcon(itemDesc.PrefabName));

                        float w = _petSelectionDragOffIcon.RenderWindow.WindowParams.width / 2.0f;
                        float h = _petSelectionDragOffIcon.RenderWindow.WindowParams.height / 2.0f;
                        Vector3 guiPos = GameGlobals.ConvertMousePositionToGUISpace(Input.mousePosition);
                        _petSelectionDragOffIcon.RenderWindow.WindowParams.x = guiPos.x - w;
                        // 600 minus the GUI y turns the converted mouse position into the top-down
                        // y this layout uses. Subtracting half the icon's size centres it on the
                        // cursor.
                        _petSelectionDragOffIcon.RenderWindow.WindowParams.y = 600.0f - guiPos.y - h;
                        _petSelectionDragOffIcon.SetDisplay(true);
                    }
                }
            }
            else if (Input.GetMouseButton(0) && _petSelectDragOffIndex > -1)
            {
                // While the button stays down, the icon follows the cursor the same way.
                float w = _petSelectionDragOffIcon.RenderWindow.WindowParams.width / 2.0f;
                float h = _petSelectionDragOffIcon.RenderWindow.WindowParams.height / 2.0f;
                Vector3 guiPos = GameGlobals.ConvertMousePositionToGUISpace(Input.mousePosition);
                _petSelectionDragOffIcon.RenderWindow.WindowParams.x = guiPos.x - w;
                _petSelectionDragOffIcon.RenderWindow.WindowParams.y = 600.0f - guiPos.y - h;
            }
            else if (Input.GetMouseButtonUp(0) && _petSelectDragOffIndex > -1)
            {
                // On release, a move longer than MIN_DRAG_OFF_DIST from a filled slot clears that
                // slot. The rental claim is released, the spawned prefab destroyed, and the arena
                // and local slots emptied. The page bound and bar are then rebuilt so the pet
                // shows on the bar again. A shorter move only hides the icon.
                Vector2 endDragPos = new Vector2(Input.mousePosition.x, Input.mousePosition.y);
                float dragDist = Vector2.Distance(_petSelectDragOffMousePos, endDragPos);
                if (dragDist > MIN_DRAG_OFF_DIST && GameGlobals.PetBattleArena.PetInformation[_petSelectDragOffIndex] != null)
                {
                    RemoveRentalPet(GameGlobals.PetBattleArena.PetInformation[_petSelectDragOffIndex].ItemId);
                    DestroyImmediate(GameGlobals.PetBattleArena.PetInformation[_petSelectDragOffIndex].PrefabObj);
                    GameGlobals.PetBattleArena.PetInformation[_petSelectDragOffIndex] = null;
                    // Maps the arena slot to a local index 0 to NUM_PETS - 1. With NUM_PETS at 3,
                    // slot 4 becomes 1.
                    _petSelectionSelectedPets[_petSelectDragOffIndex < NUM_PETS ? _petSelectDragOffIndex : _petSelectDragOffIndex - NUM_PETS] = null;
                    calculateMaxPetArrayIndex();
                    UpdateMyPets();
                }
                _petSelectionDragOffIcon.SetDisplay(false);
                _petSelectDragOffIndex = -1;
            }
        }

        // Half-second slide. The left slider moves between -width and 0: inward while
        // LeftAbilitySliderHidden is true and outward otherwise. At the end the start time is
        // zeroed, and Active ends true after sliding in and false after sliding out.
        if (LeftAbilitySliderStartTime > 0.0f)
        {
            float amount = (Time.time - LeftAbilitySliderStartTime) / 0.5f;
            float toX = 0.0f - _battleHUDLeftAbilitySlider.RenderWindow.WindowParams.width;

            if (amount > 1.0f)
            {
                amount = 1.0f;
            }

            if (LeftAbilitySliderHidden)
            {
                toX = Mathf.Lerp(toX, 0.0f, amount);
            }
            else
            {
                toX = Mathf.Lerp(0.0f, toX, amount);
            }
            _battleHUDLeftAbilitySlider.RenderWindow.WindowParams.x = toX;

            if (amount == 1.0f)
            {
                LeftAbilitySliderStartTime = 0.0f;

                LeftAbilitySliderActive = true;
                if (!LeftAbilitySliderHidden)
                {
                    LeftAbilitySliderActive = false;
                }
            }
        }

        // Mirrors the left slider, moving between 800, the right edge of the 800-wide layout, and
        // 800 minus its width.
        if (RightAbilitySliderStartTime > 0.0f)
        {
            float amount = (Time.time - RightAbilitySliderStartTime) / 0.5f;
            float toX = 800.0f - _battleHUDRightAbilitySlider.RenderWindow.WindowParams.width;

            if (amount > 1.0f)
            {
                amount = 1.0f;
            }

            if (RightAbilitySliderHidden)
            {
                toX = Mathf.Lerp(800.0f, toX, amount);
            }
            else
            {
                toX = Mathf.Lerp(toX, 800.0f, amount);
            }
            _battleHUDRightAbilitySlider.RenderWindow.WindowParams.x = toX;

            if (amount == 1.0f)
            {
                RightAbilitySliderStartTime = 0.0f;

                RightAbilitySliderActive = true;
                if (!RightAbilitySliderHidden)
                {
                    RightAbilitySliderActive = false;
                }
            }
        }

        // Counts down from TIME_TO_SKIP_TURN in whole elapsed seconds. With 3, elapsed 0.5 shows 3
        // and 1.2 shows 2, and from 3.0 on the turn is skipped. PetBattleArenaSkipTurn zeroes the
        // start time, so the skip fires once.
        if (skippingTurnStartTime > 0.0f)
        {
            int timeLeft = TIME_TO_SKIP_TURN - Mathf.FloorToInt(Time.time - skippingTurnStartTime);
            if (timeLeft > 0)
            {
                UpdateSkippingTurnUI(true, timeLeft);
            }
            else
            {
                PetBattleArenaSkipTurn();
            }
        }

        CheckForStateToolTips();
    }

    /// <summary>
    /// Rise-and-hide animation for one label slot, matching the float-number block in Update. The
    /// arrays are passed by ref, but only their elements change.
    /// </summary>
    private void CheckFloatImage(ref float[] startTime, int i, ref UILabel[] label)
    {
        if (startTime[i] > 0)
        {
            float amount = (Time.time - startTime[i]) / FLOAT_NUMBER_DELAY;
            float x = 0.0f;
            if (amount > 1.0f)
            {
                amount = 1.0f;
            }
            x = Mathf.Lerp(FLOAT_Y_START, FLOAT_Y_STOP, amount);
            label[i].RenderWindow.WindowParams.y = x;

            if (Time.time - startTime[i] > FLOAT_NUMBER_DELAY)
            {
                label[i].SetDisplay(false);
                startTime[i] = 0.0f;
            }
        }
    }

    /// <summary>
    /// Shows at most one tooltip, for the badge under the pointer. Each slot checks its badges in
    /// order: resting, stunned, hidden, shield alone, then shield with damage shield. A match on a
    /// later slot overwrites an earlier one, and the panel shows only if something matched this
    /// frame.
    /// </summary>
    private void CheckForStateToolTips()
    {
        float yOffset = PET_SELECTION_INSPECT_PEDESTAL_OFFSET_Y;
        bool displayed = false;

        for (int i = 0; i < NUM_PETS * 2; i++)
        {
            // Badge positions are relative to their Top container, so the container's position is
            // added to place the tooltip.
            float x = _battleHUDPetHUDTopCooldownBG[i].transform.parent.GetComponent<UIContainer>().RenderWindow.WindowParams.x;
            float y = _battleHUDPetHUDTopCooldownBG[i].transform.parent.GetComponent<UIContainer>().RenderWindow.WindowParams.y;
            if (_battleHUDPetHUDTopCooldownBG[i].GetDisplay() && _battleHUDPetHUDTopCooldownBG[i].MouseInsideUI )
            {
                displayed = true;
                _battleHUDStateToolTipText10.SetText(string.Empty);
                _battleHUDStateToolTipText12.SetDisplay(true);
                string turnString = "Turns";
                // Turn counts are read back from the badge labels written by SetPetCooldown and
                // the other setters. The text says Turn for exactly 1 and Turns otherwise.
                if(int.Parse(_battleHUDPetHUDTopCooldownText[i].GetText()) == 1)
                {
                    turnString = "Turn";
                }
                _battleHUDStateToolTipText12.SetText("<color = 000000>Resting - <color = FF0000>" + _battleHUDPetHUDTopCooldownText[i].GetText() + "<color = 000000> " + turnString);
                // Centred on the badge horizontally, but clamped so it never starts left of x 0.
                _battleHUDStateToolTip.RenderWindow.WindowParams.x = Mathf.Max(0.0f, x + _battleHUDPetHUDTopCooldownBG[i].RenderWindow.WindowParams.x - (_battleHUDStateToolTip.RenderWindow.WindowParams.width / 2.0f));
                _battleHUDStateToolTip.RenderWindow.WindowParams.y = y + _battleHUDPetHUDTopCooldownBG[i].RenderWindow.WindowParams.y + yOffset;
            }
            else if (_battleHUDPetHUDTopStun[i].GetDisplay() && _battleHUDPetHUDTopStun[i].MouseInsideUI)
            {
                displayed = true;
                _battleHUDStateToolTipText10.SetText(string.Empty);
                _battleHUDStateToolTipText12.SetDisplay(true);
                string turnString = "Turns";
                if (int.Parse(_battleHUDPetHUDTopStunCooldownText[i].GetText()) == 1)
                {
                    turnString = "Turn";
                }
                _battleHUDStateToolTipText12.SetText("<color = 000000>Stunned - <color = FF0000>" + _battleHUDPetHUDTopStunCooldownText[i].GetText() + "<color = 000000> " + turnString);
                _battleHUDStateToolTip.RenderWindow.WindowParams.x = Mathf.Max(0.0f, x + _battleHUDPetHUDTopStun[i].RenderWindow.WindowParams.x - (_battleHUDStateToolTip.RenderWindow.WindowParams.width / 2.0f));
                _battleHUDStateToolTip.RenderWindow.WindowParams.y = y + _battleHUDPetHUDTopStun[i].RenderWindow.WindowParams.y + yOffset;
            }
            else if (_battleHUDPetHUDTopHideBG[i].GetDisplay() && _battleHUDPetHUDTopHideBG[i].MouseInsideUI)
            {
                displayed = true;
                _battleHUDStateToolTipText10.SetText(string.Empty);
                _battleHUDStateToolTipText12.SetDisplay(true);
                string turnString = "Turns";
                if (int.Parse(_battleHUDPetHUDTopHideCooldownText[i].GetText()) == 1)
                {
                    turnString = "Turn";
                }
                _battleHUDStateToolTipText12.SetText("<color = 000000>Hidden - <color = FF0000>" + _battleHUDPetHUDTopHideCooldownText[i].GetText() + "<color = 000000> " + turnString);
                _battleHUDStateToolTip.RenderWindow.WindowParams.x = Mathf.Max(0.0f, x + _battleHUDPetHUDTopHideBG[i].RenderWindow.WindowParams.x - (_battleHUDStateToolTip.RenderWindow.WindowParams.width / 2.0f));
                _battleHUDStateToolTip.RenderWindow.WindowParams.y = y + _battleHUDPetHUDTopHideBG[i].RenderWindow.WindowParams.y + yOffset;
            }
            else if (_battleHUDPetHUDTopShieldBG[i].GetDisplay() && !_battleHUDPetHUDTopDmgShieldBG[i].GetDisplay() && _battleHUDPetHUDTopShieldBG[i].MouseInsideUI)
            {
                displayed = true;
                // Shield text is longer and uses the Text10 field, so the Text12 field is blanked
                // instead.
                _battleHUDStateToolTipText10.SetDisplay(true);
                _battleHUDStateToolTipText12.SetText(string.Empty);
                string turnString = "Turns";
                if (int.Parse(_battleHUDPetHUDTopShieldCooldownText[i].GetText()) == 1)
                {
                    turnString = "Turn";
                }
                _battleHUDStateToolTipText10.SetText("<color = 000000>Shields <color = FF0000>" + _battleHUDPetHUDTopShieldMitigationText[i].GetText() + "<color = 000000> Damage - <color = FF0000>" + _battleHUDPetHUDTopShieldCooldownText[i].GetText() + "<color = 000000> " + turnString);
                _battleHUDStateToolTip.RenderWindow.WindowParams.x = Mathf.Max(0.0f, x + _battleHUDPetHUDTopShieldBG[i].RenderWindow.WindowParams.x - (_battleHUDStateToolTip.RenderWindow.WindowParams.width / 2.0f));
                _battleHUDStateToolTip.RenderWindow.WindowParams.y = y + _battleHUDPetHUDTopShieldBG[i].RenderWindow.WindowParams.y + yOffset;
            }
            else if (_battleHUDPetHUDTopShieldBG[i].GetDisplay() && _battleHUDPetHUDTopDmgShieldBG[i].GetDisplay())
            {
                // The combined shield opens its tooltip when the pointer is over either of its two
                // badges.
                if (_battleHUDPetHUDTopShieldBG[i].MouseInsideUI || _battleHUDPetHUDTopDmgShieldBG[i].MouseInsideUI)
                {
                    displayed = true;
                    _battleHUDStateToolTipText10.SetDisplay(true);
                    _battleHUDStateToolTipText12.SetText(string.Empty);
                    string turnString = "Turns";
                    if (int.Parse(_battleHUDPetHUDTopShieldCooldownText[i].GetText()) == 1)
                    {
                        turnString = "Turn";
                    }
                    _battleHUDStateToolTipText10.SetText("<color = 000000>Shields <color = FF0000>" + _battleHUDPetHUDTopShieldMitigationText[i].GetText() + "<color = 000000> Damage, Damages Attacker for <color = FF0000>" + _battleHUDPetHUDTopDmgShieldDamageText[i].GetText() + "<color = 000000> - <color = FF0000>" + _battleHUDPetHUDTopShieldCooldownText[i].GetText() + "<color = 000000> " + turnString);
                    _battleHUDStateToolTip.RenderWindow.WindowParams.x = Mathf.Max(0.0f, x + _battleHUDPetHUDTopShieldBG[i].RenderWindow.WindowParams.x - (_battleHUDStateToolTip.RenderWindow.WindowParams.width / 2.0f));
                    _battleHUDStateToolTip.RenderWindow.WindowParams.y = y + _battleHUDPetHUDTopShieldBG[i].RenderWindow.WindowParams.y + yOffset;
                }
            }
        }
        _battleHUDStateToolTip.SetDisplay(displayed);
    }

    /// <summary>
    /// Prepares the selection screen for the local side. The challenger gets player 1's drop labels
    /// and sees player 2's selecting label; the other player gets the reverse. It then computes the
    /// page bound, fills page 0 of the bar, and has the arena set up NUM_PETS slots per side and
    /// show the selection side.
    /// </summary>
    void InitPetSelectionUI()
    {
        if (GameGlobals.PetBattleArena.IsChallenger)
        {
            for (int i = 0; i < NUM_PETS; i++)
            {
                _petSelectionP1DragLabels[i].SetText("Drag a Pet Here");
                _petSelectionP1DragLabels[i].SetDisplay(true);
                _petSelectionP2DragLabels[i].SetDisplay(false);
            }
            _petSelectionOtherPlayerSelecting[1].SetDisplay(true);
            _petSelectionOtherPlayerSelecting[0].SetDisplay(false);
        }
        else
        {
            for (int i = 0; i < NUM_PETS; i++)
            {
                _petSelectionP2DragLabels[i].SetText("Drag a Pet Here");
                _petSelectionP1DragLabels[i].SetDisplay(false);
                _petSelectionP2DragLabels[i].SetDisplay(true);
            }
            _petSelectionOtherPlayerSelecting[0].SetDisplay(true);
            _petSelectionOtherPlayerSelecting[1].SetDisplay(false);
        }
        _petSelectionPetCardInspect.SetDisplay(false);
        _petSelectionDragOffIcon.SetDisplay(false);
        calculateMaxPetArrayIndex();
        petArrayIndex = 0;

        UpdateMyPets();

        GameGlobals.PetBattleArena.SetupPetInformation(NUM_PETS);
        GameGlobals.PetBattleArena.ShowSelectionSide();
    }

    /// <summary>
    /// The last page index is the ceiling of owned plus rental pets over NUM_MYPET_ICONS, minus
    /// one. Fifteen pets over 9 icons gives 2 pages and a last index of 1. The current page is
    /// pulled back if it now lies past the end.
    /// </summary>
    void calculateMaxPetArrayIndex()
    {
        List<ItemDescription> tryArray = filterPetArray();
        List<ItemDescription> rentalPetArray = filterRentalPetArray();
        // The float division makes CeilToInt round up a partial page.
        maxPetArrayIndex = Mathf.CeilToInt((tryArray.Count + rentalPetArray.Count) / (float)NUM_MYPET_ICONS) - 1;
        if (petArrayIndex > maxPetArrayIndex)
        {
            petArrayIndex = maxPetArrayIndex;
        }
    }

    /// <summary>
    /// Builds the owned part of the pet bar. It takes inventory pets whose sub-category is pet and
    /// drops any whose every copy is already placed, plus member-only pets when the player is not
    /// subscribed. A pet owned twice stays listed with one copy placed and drops out once both are
    /// placed.
    /// </summary>
    private List<ItemDescription> filterPetArray()
    {
        List<ItemDescription> tryArray = new List<ItemDescription>();
        List<ItemDescription> petList = GameFlow.InventoryManager.GetItemsWithKey(ItemFilterCategory.pet);

        foreach (ItemDescription itemDesc in petList)
        {
            if (ItemSubCategory.pet != itemDesc.SubCategoryId)
                continue;

            int numPetSelected = 0;
            for (int i = 0; i < NUM_PETS; i++)
            {
                if (_petSelectionSelectedPets[i] != null)
                {
                    if (_petSelectionSelectedPets[i].Equals(itemDesc.ItemId.ToString()))
                    {
                        numPetSelected++;
                    }
                }
            }

            if (numPetSelected > 0 && numPetSelected >= itemDesc.ItemNumber)
                continue;

            if (itemDesc.MemberOnly && !GameFlow.Subscribe)
                continue;

            tryArray.Add(itemDesc);

        }
        // Sorted with SortPetBattlePet, so page contents and GetRandomPet indexes follow species,
        // name and tier order.
        tryArray.Sort(new SortPetBattlePet());

        return tryArray;
    }

    /// <summary>
    /// Resets the battle HUD for a new battle. The bottom bar, quit and help buttons and timer go
    /// on; the skip button, ability popup, skip notice and help screen go off. Sliders are parked
    /// off screen. Each slot's bar shows starting health from Pets for player 1 or EnemyPets for
    /// player 2, with every badge and floating label hidden.
    /// </summary>
    public void InitPetBattleUI()
    {
        _battleHUDBottom.SetDisplay(true);
        _battleHUDSkipButton.SetDisplay(false);
        _battleHUDTurnStatus.SetDisplay(true);

        _battleHUDTopLeft.SetDisplay(true);
        _battleHUDQuitButton.SetDisplay(true);
        _battleHUDHelpButton.SetDisplay(true);

        _battleHUDTimerBG.SetDisplay(true);
        _battleHUDTimerText.SetDisplay(true);

        _battleHUDAbilityContainer.SetDisplay(false);

        _battleHUDSkippingTurnBG.SetDisplay(false);

        ToggleHelpScreen(false);

        // Parked just past each screen edge, where ShowAbilitySlider starts its slides.
        _battleHUDLeftAbilitySlider.RenderWindow.WindowParams.x = 0.0f - _battleHUDLeftAbilitySlider.RenderWindow.WindowParams.width;
        _battleHUDRightAbilitySlider.RenderWindow.WindowParams.x = 800.0f;

        int offset = NUM_PETS;
        for (int i = 0; i < NUM_PETS; i++)
        {
            _battleHUDPetHUDContainers[i].SetDisplay(true);
            _battleHUDPetHUDHealthBar[i].SetDisplay(true);
            _battleHUDPetHUDHealthBarBlink[i].SetDisplay(false);
            _battleHUDPetHUDHealthBarText[i].SetDisplay(true);
            _battleHUDPetHUDHealthBarText[i].SetText(GameGlobals.PetBattleArena.Pets[i].health.ToString());
            _battleHUDPetHUDPetName[i].SetDisplay(true);
            _battleHUDPetHUDTopContainers[i].SetDisplay(true);
            _battleHUDPetHUDAboveContainers[i].SetDisplay(true);
            _battleHUDPetHUDTopCooldownText[i].SetDisplay(true);
            _battleHUDPetHUDTopCooldownBG[i].SetDisplay(false);
            _battleHUDPetHUDAboveMiss[i].SetDisplay(false);
            _battleHUDPetHUDAboveHide[i].SetDisplay(false);
            _battleHUDPetHUDAboveHeal[i].SetDisplay(false);
            _battleHUDPetHUDAboveStun[i].SetDisplay(false);
            _battleHUDPetHUDAboveShield[i].SetDisplay(false);
            _battleHUDPetHUDAboveBlock[i].SetDisplay(false);
            _battleHUDPetHUDTopStun[i].SetDisplay(false);
            _battleHUDPetHUDTopStunCooldownText[i].SetDisplay(false);
            _battleHUDFloatNumber[i].SetDisplay(false);

            _battleHUDPetHUDTopHideBG[i].SetDisplay(false);
            _battleHUDPetHUDTopShieldBG[i].SetDisplay(false);
            _battleHUDPetHUDTopDmgShieldBG[i].SetDisplay(false);

            _battleHUDPetHUDContainers[offset].SetDisplay(true);
            _battleHUDPetHUDHealthBar[offset].SetDisplay(true);
            _battleHUDPetHUDHealthBarBlink[offset].SetDisplay(false);
            _battleHUDPetHUDHealthBarText[offset].SetDisplay(true);
            _battleHUDPetHUDHealthBarText[offset].SetText(GameGlobals.PetBattleArena.EnemyPets[i].health.ToString());
            _battleHUDPetHUDPetName[offset].SetDisplay(true);
            _battleHUDPetHUDTopContainers[offset].SetDisplay(true);
            _battleHUDPetHUDAboveContainers[offset].SetDisplay(true);
            _battleHUDPetHUDTopCooldownText[offset].SetDisplay(true);
            _battleHUDPetHUDTopCooldownBG[offset].SetDisplay(false);
            _battleHUDPetHUDAboveMiss[offset].SetDisplay(false);
            _battleHUDPetHUDAboveHide[offset].SetDisplay(false);
            _battleHUDPetHUDAboveHeal[offset].SetDisplay(false);
            _battleHUDPetHUDAboveStun[offset].SetDisplay(false);
            _battleHUDPetHUDAboveShield[offset].SetDisplay(false);
            _battleHUDPetHUDAboveBlock[offset].SetDisplay(false);
            _battleHUDPetHUDTopStun[offset].SetDisplay(false);
            _battleHUDPetHUDTopStunCooldownText[offset].SetDisplay(false);
            _battleHUDFloatNumber[offset].SetDisplay(false);

            _battleHUDPetHUDTopHideBG[offset].SetDisplay(false);
            _battleHUDPetHUDTopShieldBG[offset].SetDisplay(false);
            _battleHUDPetHUDTopDmgShieldBG[offset].SetDisplay(false);
            offset++;
        }

        _resultsUI.GetComponent<UIPetBattleResults>().InitTotals();
    }

    /// <summary>
    /// The same per-slot reset as InitPetBattleUI, for one slot, with health taken from the given
    /// list at that slot's index.
    /// </summary>
    private void InitAbilityUIVisibility(int index, List<PetInfoState> currentPetStateArray)
    {
        _battleHUDPetHUDContainers[index].SetDisplay(true);
        _battleHUDPetHUDHealthBar[index].SetDisplay(true);
        _battleHUDPetHUDHealthBarBlink[index].SetDisplay(false);
        _battleHUDPetHUDHealthBarText[index].SetDisplay(true);
        _battleHUDPetHUDHealthBarText[index].SetText(currentPetStateArray[index].health.ToString());
        _battleHUDPetHUDPetName[index].SetDisplay(true);
        _battleHUDPetHUDTopContainers[index].SetDisplay(true);
        _battleHUDPetHUDAboveContainers[index].SetDisplay(true);
        _battleHUDPetHUDTopCooldownText[index].SetDisplay(true);
        _battleHUDPetHUDTopCooldownBG[index].SetDisplay(false);

        _battleHUDPetHUDTopHideBG[index].SetDisplay(false);
        _battleHUDPetHUDTopShieldBG[index].SetDisplay(false);
        _battleHUDPetHUDTopDmgShieldBG[index].SetDisplay(false);

        _battleHUDPetHUDAboveMiss[index].SetDisplay(false);
        _battleHUDPetHUDAboveHide[index].SetDisplay(false);
        _battleHUDPetHUDAboveHeal[index].SetDisplay(false);
        _battleHUDPetHUDAboveStun[index].SetDisplay(false);
        _battleHUDPetHUDAboveShield[index].SetDisplay(false);
        _battleHUDPetHUDAboveBlock[index].SetDisplay(false);
        _battleHUDPetHUDTopStun[index].SetDisplay(false);
        _battleHUDPetHUDTopStunCooldownText[index].SetDisplay(false);
        _battleHUDFloatNumber[index].SetDisplay(false);
    }

    /// <summary>
    /// Runs when the selection countdown ends. Each empty local slot gets a random pet, which is
    /// spawned at its arena slot (shifted by NUM_PETS for player 2). The bar is refreshed after
    /// each pick so the next pick sees the updated list. The battle then starts.
    /// </summary>
    private void TriggerAutomaticPetSelection()
    {
        for (int i = 0; i < NUM_PETS; i++)
        {
            if (_petSelectionSelectedPets[i] == null)
            {
                ItemDescription tempPet = GetRandomPet();
                _petSelectionSelectedPets[i] = tempPet.ItemId.ToString();
                int spawnPointIndex = i;

                if (!GameGlobals.PetBattleArena.IsChallenger)
                {
                    spawnPointIndex = spawnPointIndex + NUM_PETS;
                }

                GameGlobals.PetBattleArena.SpawnPet(tempPet, spawnPointIndex);
                UpdateMyPets();
            }
        }

        PetSelectionStartBattle();
    }

    /// <summary>
    /// Returns a random owned pet from the bar's list, or a random rental when no owned pet is
    /// left.
    /// </summary>
    public ItemDescription GetRandomPet()
    {
        List<ItemDescription> irArray = filterPetArray();
        if (irArray.Count > 0)
        {
            return irArray[Random.Range(0, irArray.Count)];
        }

        List<ItemDescription> rentalPets = filterRentalPetArray();
        return rentalPets[Random.Range(0, rentalPets.Count)];
    }

    /// <summary>
    /// Returns the ids from RentalPets minus those in usedRentalIds, in RentalPets order, resolved
    /// to item descriptions.
    /// </summary>
    private List<ItemDescription> filterRentalPetArray()
    {
        List<ItemDescription> rentalArray = new List<ItemDescription>();
        foreach (int itemId in RentalPets)
        {
            bool used = false;
            foreach (int usedItemIt in usedRentalIds)
            {
                if (itemId == usedItemIt)
                {
                    used = true;
                    break;
                }
            }
            if (used)
            {
                continue;
            }

            ItemDescription itemDes = GameGlobals.ItemHandler.GetItemFromId(itemId);
            rentalArray.Add(itemDes);
        }
        Debug.Log("filterREntalPEtArray: " + rentalArray.Count);
        return rentalArray;
    }

    /// <summary>
    /// True only for rental ids currently placed, because usedRentalIds holds only those.
    /// </summary>
    public bool IsRentalPet(int ItemId)
    {
        foreach (int rentalItemId in usedRentalIds)
        {
            if (ItemId == rentalItemId)
            {
                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// Removes the first matching entry only.
    /// </summary>
    public void RemoveRentalPet(int ItemId)
    {
        for (int i = 0; i < usedRentalIds.Count; i++)
        {
            int rentalItemId = usedRentalIds[i];
            if (ItemId == rentalItemId)
            {
                usedRentalIds.RemoveAt(i);
                break;
            }
        }
    }

    /// <summary>
    /// The page arrows clamp to 0 and maxPetArrayIndex before redrawing the bar.
    /// </summary>
    public void PetSelectionLeftArrow()
    {
        petArrayIndex--;
        if (petArrayIndex < 0)
        {
            petArrayIndex = 0;
        }
        UpdateMyPets();
    }

    public void PetSelectionRightArrow()
    {
        petArrayIndex++;
        if (petArrayIndex > maxPetArrayIndex)
        {
            petArrayIndex = maxPetArrayIndex;
        }
        UpdateMyPets();
    }

    /// <summary>
    /// Fills the nine pet bar slots for the current page. Owned pets start at index 9 times the
    /// page, rentals take the slots left, and blanks fill the rest. On the last page after the
    /// first, rentals already shown on the previous page are skipped.
    /// </summary>
    public void UpdateMyPets()
    {
        List<ItemDescription> tryArray = filterPetArray();
        if (tryArray != null)
        {
            int i = 0;
            // This page size is the literal 9, while calculateMaxPetArrayIndex divides by
            // NUM_MYPET_ICONS. The pages line up only while that field is 9.
            for (int j = 9 * petArrayIndex; j < tryArray.Count; j++)
            {
                ItemDescription itemDesc = tryArray[j];
                // Counts the placed copies of this pet so the quantity badge reflects what is
                // still free.
                int numPetExistInArray = 0;
                for (int p = 0; p < NUM_PETS; p++)
                {
                    if (_petSelectionSelectedPets[p] != null)
                    {
                        if (_petSelectionSelectedPets[p].Equals(itemDesc.ItemId.ToString()))
                        {
                            numPetExistInArray++;
                        }
                    }
                }
                _petSelectionMyPetTryMe[i].SetDisplay(false);
                _petSelectionMyPetButton[i].enabled = true;
                // Member-only takes precedence over the other background checks. A pet matching
                // none of them keeps the slot's previous background.
                if (itemDesc.MemberOnly)
                {
                    _petSelectionMyPetButton[i].ChangeNormalBackground(PetSelectionPetBGs[1]);
                }
                else if (itemDesc.IsBananaItem())
                {
                    _petSelectionMyPetButton[i].ChangeNormalBackground(PetSelectionPetBGs[0]);
                }
                else if (itemDesc.IsNcItem())
                {
                    _petSelectionMyPetButton[i].ChangeNormalBackground(PetSelectionPetBGs[2]);
                }
                // The badge shows only while more than one copy is unplaced, and it displays the
                // total owned count.
                if (itemDesc.ItemNumber - numPetExistInArray > 1)
                {
                    _petSelectionMyPetQuantity[i].SetText(itemDesc.ItemNumber.ToString());
                    _petSelectionMyPetQuantity[i].SetDisplay(true);
                }
                else
                {
                    _petSelectionMyPetQuantity[i].SetDisplay(false);
                }
                _petSelectionMyPet[i].ChangeNormalBackground(GameFlow.IconBankManager.GetItemIcon(itemDesc.PrefabName));
                _petSelectionMyPetMouseHandler[i].enabled = true;
                // The hover handler parses this id to fill the inspect card. Drag and double-click
                // carry the prefab name, which OnDropObjectNotify turns back into an item.
                _petSelectionMyPetButton[i].InfosOnHover = itemDesc.ItemId.ToString();
                string messageData = itemDesc.PrefabName;
                _petSelectionMyPetButton[i].MessageDataOnDoubleClick = messageData;
                _petSelectionMyPetMouseHandler[i].SetDragInfo(GameFlow.IconBankManager.GetItemIcon(itemDesc.PrefabName), messageData);
                _petSelectionMyPetMouseHandler[i].Drag = true;
                i++;
                if (i == 9)
                {
                    break;
                }
            }
            if (i < 9)
            {
                List<ItemDescription> rentalPetArray = filterRentalPetArray();
                int remainingBlanks = 0;
                // Example with 12 owned pets and 8 rentals, giving pages 0 to 2. Page 1 shows
                // owned pets 9 to 11 and rentals 0 to 5. On page 2 the skip is 9 - 12 % 9 = 6, so
                // rentals 6 and 7 fill it. If the skip would reach or pass the rental count, it is
                // reset to 0.
                if (petArrayIndex > 0 && petArrayIndex == maxPetArrayIndex)
                {
                    remainingBlanks = 9 - (tryArray.Count % 9);
                    if (remainingBlanks >= rentalPetArray.Count)
                    {
                        remainingBlanks = 0;
                    }
                }
                Debug.Log("UpdateMYPets i=" + i + " remainingBlank = " + remainingBlanks + " pets = " + tryArray.Count + " rentalPets= " + rentalPetArray.Count);
                for (int j = remainingBlanks; j < rentalPetArray.Count; j++)
                {
                    ItemDescription itemDesc = rentalPetArray[j];
                    _petSelectionMyPetButton[i].enabled = true;
                    _petSelectionMyPetButton[i].ChangeNormalBackground(PetSelectionPetBGs[3]);
                    _petSelectionMyPetQuantity[i].SetDisplay(false);
                    _petSelectionMyPetTryMe[i].SetDisplay(true);
                    _petSelectionMyPet[i].ChangeNormalBackground(GameFlow.IconBankManager.GetItemIcon(itemDesc.PrefabName));
                    _petSelectionMyPetMouseHandler[i].enabled = true;
                    _petSelectionMyPetButton[i].InfosOnHover = itemDesc.ItemId.ToString();
                    string messageData = itemDesc.PrefabName;
                    _petSelectionMyPetButton[i].MessageDataOnDoubleClick = messageData;
                    _petSelectionMyPetMouseHandler[i].SetDragInfo(GameFlow.IconBankManager.GetItemIcon(itemDesc.PrefabName), messageData);
                    _petSelectionMyPetMouseHandler[i].Drag = true;
                    i++;
                    if (i == 9)
                    {
                        break;
                    }
                }
            }
            // Leftover slots get the empty background, drag switched off and an id of "0".
            // SetupPetSelectionInspect treats that id as nothing to show.
            for (int j = i; j < NUM_MYPET_ICONS; j++)
            {
                _petSelectionMyPetButton[j].ChangeNormalBackground(PetSelectionPetBGs[4]);
                _petSelectionMyPetButton[j].enabled = false;
                _petSelectionMyPetButton[j].InfosOnHover = "0";

                _petSelectionMyPet[j].ChangeNormalBackground(null);
                _petSelectionMyPetMouseHandler[j].enabled = false;
                _petSelectionMyPetQuantity[j].SetDisplay(false);
                _petSelectionMyPetTryMe[j].SetDisplay(false);
            }
        }
    }

    /// <summary>
    /// The challenger may only place pets in slots 0 to NUM_PETS - 1, and the other player only in
    /// the rest. Any other slot becomes -1.
    /// </summary>
    private int CheckDraggingIndex(int petIndex)
    {
        if (GameGlobals.PetBattleArena.IsChallenger && petIndex >= NUM_PETS)
        {
            petIndex = -1;
        }
        else if (!GameGlobals.PetBattleArena.IsChallenger && petIndex < NUM_PETS)
        {
            petIndex = -1;
        }
        return petIndex;
    }

    /// <summary>
    /// Called on every frame of a bar drag. A hit spawn plane is looked up by its Plane0/ path and
    /// passed to the arena with its position. The slot is sent as -1 when it belongs to the other
    /// side.
    /// </summary>
    public void OnDraggingPetIcon()
    {
        RaycastHit hit;
        hit = new RaycastHit();
        bool isColliderHit = Physics.Raycast(GameGlobals.PetBattleArena.PetArenaLevelCamera.ScreenPointToRay(Input.mousePosition), out hit, Mathf.Infinity, 1 << PET_RAYCAST_DRAGOFF_MASK);
        if (isColliderHit)
        {
            string hitName = hit.transform.gameObject.name;
            Debug.Log("ONDragObjectNotify name: " + hitName);
            int petIndex = GameGlobals.PetBattleArena.GetIndexFromSpawnPoint("Plane0/" + hitName);
            GameGlobals.PetBattleArena.UpdatePetSelectionDrag(CheckDraggingIndex(petIndex), hit.transform.position);
        }
    }

    public void OnDragObjectNotify(string prefabName)
    {
        PetSelectionDrag = true;
    }

    /// <summary>
    /// Handles a drop from the pet bar. It clears the drag flag first, so Update stops highlighting
    /// even when the drop is ignored. Drops off the selection screen, off any plane, or onto the
    /// other side's slots do nothing. Otherwise the slot label reads Please wait... until
    /// HidePetSelectionDragLabel hides it, the pet spawns, and the slot, page bound and bar are
    /// updated in that order so the bar leaves out the pet just placed.
    /// </summary>
    public void OnDropObjectNotify(string prefabName)
    {
        PetSelectionDrag = false;
        ItemDescription itemDesc = GameGlobals.ItemHandler.GetItemFromPrefabName(prefabName);
        if (!_selectionUI.GetDisplay() || !_petSelectionUIBackground.GetDisplay())
        {
            return;
        }
        RaycastHit hit;
        hit = new RaycastHit();
        bool isColliderHit = Physics.Raycast(GameGlobals.PetBattleArena.PetArenaLevelCamera.ScreenPointToRay(Input.mousePosition), out hit, Mathf.Infinity, 1 << PET_RAYCAST_DRAGOFF_MASK);
        if (isColliderHit)
        {
            string hitName = hit.transform.gameObject.name;
            Debug.Log("####Found petspawn " + hitName + "####");
            int petIndex = GameGlobals.PetBattleArena.GetIndexFromSpawnPoint("Plane0/" + hitName);
            if (petIndex != -1)
            {
                petIndex = CheckDraggingIndex(petIndex);
                if (petIndex == -1)
                {
                    return;
                }

                GameGlobals.PetBattleArena.UpdatePetSelectionDrag(petIndex, hit.transform.position);

                if (GameGlobals.PetBattleArena.IsChallenger)
                {
                    _petSelectionP1DragLabels[petIndex].SetText("Please wait...");
                    _petSelectionP1DragLabels[petIndex].SetDisplay(true);
                }
                else
                {
                    _petSelectionP2DragLabels[petIndex - NUM_PETS].SetText("Please wait...");
                    _petSelectionP2DragLabels[petIndex - NUM_PETS].SetDisplay(true);
                }
                GameGlobals.PetBattleArena.SpawnPet(itemDesc, petIndex);
                SetPetSelected(petIndex, itemDesc);
                calculateMaxPetArrayIndex();
                UpdateMyPets();
            }
        }
    }

    /// <summary>
    /// Must run before the slot is stored. The owned list is taken while the new pet is not yet
    /// counted as placed, so an owned pet with one copy is still found in it. A pet not in that
    /// list is a rental and is claimed in usedRentalIds.
    /// </summary>
    private void SetPetSelected(int petIndex, ItemDescription petItem)
    {
        List<ItemDescription> tryArray = filterPetArray();
        List<ItemDescription> rentalArray = filterRentalPetArray();
        bool newValue = true;
        foreach (ItemDescription item in tryArray)
        {
            if(item.ItemId == petItem.ItemId)
            {
                newValue = false;
            }
        }
        if(newValue) {
            usedRentalIds.Add(petItem.ItemId);
        }

        // Either side's arena slot maps to local index 0 to NUM_PETS - 1.
        if (petIndex < NUM_PETS)
        {
            _petSelectionSelectedPets[petIndex] = petItem.ItemId.ToString();
        }
        else
        {
            _petSelectionSelectedPets[petIndex - NUM_PETS] = petItem.ItemId.ToString();
        }
    }

    /// <summary>
    /// Hides the Please wait... label once a slot is filled, and only for slots on the local side.
    /// </summary>
    public void HidePetSelectionDragLabel(int index)
    {
        if (GameGlobals.PetBattleArena.IsChallenger && index < NUM_PETS)
        {
            _petSelectionP1DragLabels[index].SetDisplay(false);
        }
        else if (!GameGlobals.PetBattleArena.IsChallenger && index >= NUM_PETS)
        {
            _petSelectionP2DragLabels[index - NUM_PETS].SetDisplay(false);
        }
    }

    /// <summary>
    /// Does nothing while any slot is empty. Otherwise it stops the selection countdown, then
    /// records and sends the local picks as comma-joined item ids together with the AI picks. It
    /// then hides the bar, battle button, label, timer and arrows, which also ends selection input
    /// in Update.
    /// </summary>
    private void PetSelectionStartBattle()
    {
        for (int i = 0; i < NUM_PETS; i++)
        {
            if (_petSelectionSelectedPets[i] == null)
            {
                return;
            }
        }

        _petSelectionTimer = 0;
        _petSelectionTimerDelta = 0;
        _petSelectionTimerLastTime = 0;

        string pet1 = string.Join(",", _petSelectionSelectedPets);
        LocalPlayerSessionRegister.GetInstance().RecordPetBattlePetsSelected(pet1);

        string pet2 = string.Empty;
        pet2 = SelectAIPets();

        GameGlobals.PetBattleHandler.SentPetBattleSelectedPets(GameFlow.PlayerController.CharacterName, pet1, pet2);

        _petSelectionUIBackground.SetDisplay(false);
        _petSelectionBeginBattleBtn.SetDisplay(false);
        _petSelectionSelectPetsLabel.SetDisplay(false);
        _petSelectionTimerBG.SetDisplay(false);
        _petSelectionArrowLeft.SetDisplay(false);
        _petSelectionArrowRight.SetDisplay(false);
    }

    /// <summary>
    /// Returns the comma-joined item ids of three AI picks, or an empty string when IsAIBattle is
    /// false. The AI is set as player 1 with offensiveness 100 before it picks. With fewer than
    /// three cards, the missing entries are null and join as empty text.
    /// </summary>
    private string SelectAIPets()
    {
        string retval = string.Empty;
        if (!IsAIBattle)
        {
            return retval;
        }
        GameGlobals.PetBattleArena.AIPlayer.PlayerNumber = 1;
        GameGlobals.PetBattleArena.AIPlayer.DeckOffensiveness = 100;
        GameGlobals.PetBattleArena.AIPlayer.PickThreeCards();

        List<PetBattlePetAICardComponent> petCards = GameGlobals.PetBattleArena.AIPlayer.GetThreeCards();
        int numPetCards = petCards.Count;
        string[] petItemIds = new string[3];
        for (int k = 0; k < numPetCards; k++)
        {
            string itemId = petCards[k].GetPetBattlePet().itemId.ToString();
            petItemIds[k] = itemId;
        }
        retval = string.Join(",", petItemIds);
        return retval;
    }

    /// <summary>
    /// Orders pets by species, then by the sum of the name comparison and the tier comparison. It
    /// returns -1 whenever either pet is missing from PetBattlePetsDictionary. With equal species
    /// and names, tier 1 comes before tier 2.
    /// </summary>
    internal class SortPetBattlePet : IComparer<ItemDescription>
    {
        public int Compare(ItemDescription itemDescriptionA, ItemDescription itemDescriptionB)
        {
            int retval = 0;
            if (!GameFlow.PetBattlePetsXML.PetBattlePetsDictionary.ContainsKey(itemDescriptionA.ItemId) || !GameFlow.PetBattlePetsXML.PetBattlePetsDictionary.ContainsKey(itemDescriptionB.ItemId))
            {
                return -1;
            }
            PetBattlePetsXML.PetBattlePet petDescA = GameFlow.PetBattlePetsXML.PetBattlePetsDictionary[itemDescriptionA.ItemId];
            PetBattlePetsXML.PetBattlePet petDescB = GameFlow.PetBattlePetsXML.PetBattlePetsDictionary[itemDescriptionB.ItemId];

            retval = 0;
            string strA = petDescA.species;
            string strB = petDescB.species;
            retval = string.Compare(strA, strB);
            if (retval == 0)
            {
                // Names are read from the inventory copies of the two pets.
                itemDescriptionA = GameFlow.InventoryManager.GetItemInfoFromInventoryByID(petDescA.itemId);
                itemDescriptionB = GameFlow.InventoryManager.GetItemInfoFromInventoryByID(petDescB.itemId);

                strA = itemDescriptionA.ItemName;
                strB = itemDescriptionB.ItemName;
                retval = string.Compare(strA, strB);
                retval += petDescA.tier.CompareTo(petDescB.tier);
            }
            return retval;
        }
    }

    /// <summary>
    /// Selection, battle HUD and results are exclusive screens, and each Enable method hides the
    /// other two. This one also brings back the widgets PetSelectionStartBattle hid.
    /// </summary>
    public void EnablePetSelectionUI(bool show)
    {
        _battleUI.SetDisplay(false);
        _resultsUI.SetDisplay(false);
        _petSelectionUIBackground.SetDisplay(true);
        _petSelectionBeginBattleBtn.SetDisplay(true);
        _petSelectionTimerBG.SetDisplay(true);
        _petSelectionArrowLeft.SetDisplay(true);
        _petSelectionArrowRight.SetDisplay(true);

        _selectionUI.SetDisplay(show);
    }

    public void EnablePetBattleHud(bool show)
    {
        _selectionUI.SetDisplay(false);
        _resultsUI.SetDisplay(false);
        _battleUI.SetDisplay(show);
        if (_battleHUDQuitButton != null)
        {
            _battleHUDQuitButton.SetDisplay(show);
        }
    }

    public void EnablePetBattleResults(bool show)
    {
        _battleUI.SetDisplay(false);
        _selectionUI.SetDisplay(false);
        _resultsUI.SetDisplay(show);
    }

    public void HideSelectingLabels()
    {
        _petSelectionOtherPlayerSelecting[1].SetDisplay(false);
        _petSelectionOtherPlayerSelecting[0].SetDisplay(false);
    }

    private void PetBattleArenaQuit()
    {
        GameGlobals.PetBattleHandler.SendPetBattleQuit(GameFlow.PlayerController.CharacterName);
    }

    /// <summary>
    /// Fades out the end-of-game sound if one is named, then tells the battle handler the results
    /// screen is finished.
    /// </summary>
    private void PetBattleResultsGoHome()
    {
        if (_currentEndgameUISound != string.Empty)
        {
            SoundScript uiSound = GameFlow.HUDWindow.GetUISound(_currentEndgameUISound);
            if (uiSound != null)
            {
                uiSound.FadeOutSound();
            }
        }
        GameGlobals.PetBattleHandler.SendPetBattleResultsComplete(GameFlow.PlayerController.CharacterName);
    }

    /// <summary>
    /// Selects ability 1 and marks only its button as chosen. The ability 2 handler below mirrors
    /// this.
    /// </summary>
    private void PetBattleArenaAbility1()
    {
        PetBattleArenaAbility(1);
        _battleHUDAbility1Button.SetSelected(true);
        _battleHUDAbility1ButtonCheckMark.SetDisplay(true);
        _battleHUDAbility2Button.SetSelected(false);
        _battleHUDAbility2ButtonCheckMark.SetDisplay(false);
    }

    private void PetBattleArenaAbility2()
    {
        PetBattleArenaAbility(2);
        _battleHUDAbility2Button.SetSelected(true);
        _battleHUDAbility2ButtonCheckMark.SetDisplay(true);
        _battleHUDAbility1Button.SetSelected(false);
        _battleHUDAbility1ButtonCheckMark.SetDisplay(false);
    }

    /// <summary>
    /// With a pet selected, records the chosen attack and acts by ability type. AOE damage and AOE
    /// stun fire at once at all enemies (target -1, friendly false). The damage-shield AOE fires at
    /// all friends (target -1, friendly true). Every other type waits for a target through
    /// UpdateTargetSelection. When no pet is selected (-1), nothing happens.
    /// </summary>
    private void PetBattleArenaAbility(int attack)
    {
        if (GameGlobals.PetBattleArena.SelectedPet != -1)
        {
            var abilityType = GameGlobals.PetBattleArena.GetAbilityType(GameGlobals.PetBattleArena.SelectedPet, attack);
            GameGlobals.PetBattleArena.SelectedAttack = attack;
            if (abilityType.Equals(AOE_DAMAGE) || abilityType.Equals(AOE_STUN))
            {
                _battleHUDAbilityContainer.SetDisplay(false);
                Debug.Log("Enemy AOE attack");
                GameGlobals.PetBattleArena.PerformAbility(-1, false);
            }
            else if (abilityType.Equals(DAMAGE_SHIELD_AOE))
            {
                _battleHUDAbilityContainer.SetDisplay(false);
                Debug.Log("Friendly AOE");
                GameGlobals.PetBattleArena.PerformAbility(-1, true);
            }
            else
            {
                GameGlobals.PetBattleArena.UpdateTargetSelection();
            }
        }
    }

    /// <summary>
    /// Cancels any pending automatic skip and its notice, clears the pet and attack choices, sends
    /// the skip and plays emotes. Both countdowns in Update end here.
    /// </summary>
    private void PetBattleArenaSkipTurn()
    {
        skippingTurnStartTime = 0.0f;
        UpdateSkippingTurnUI(false, 0);
        GameGlobals.PetBattleArena.RemoveAllPetHighlights();
        GameGlobals.PetBattleArena.SelectedAttack = -1;
        GameGlobals.PetBattleArena.SelectedPet = -1;
        GameGlobals.PetBattleHandler.SendPetBattleSkipTurn(GameFlow.PlayerController.CharacterName);
        GameGlobals.PetBattleArena.PlayEmote("Mock");
        GameGlobals.PetBattleArena.PlayEmoteOnAI("Shy");
    }

    private void PetBattleArenaHelpButton()
    {
        ToggleHelpScreen(true);
    }

    private void ToggleHelpScreen(bool show)
    {
        _battleHUDHelpScreen.SetDisplay(show);
        _battleHUDHelpScreenOKButton.SetDisplay(show);
        _battleHUDHelpScreenCloseButton.SetDisplay(show);
    }

    private void PetBattleHelpScreenClose()
    {
        ToggleHelpScreen(false);
    }

    /// <summary>
    /// Hides the ability popup, skip button and timer without changing whose turn it is.
    /// </summary>
    public void HideTurnUI()
    {
        SetupAbilityButtons(false, 0, 0);
        if (_battleHUDSkipButton != null)
        {
            _battleHUDSkipButton.SetDisplay(false);
        }
        _battleHUDTimerBG.SetDisplay(false);
    }

    /// <summary>
    /// Sets up the HUD at the start of a turn. The ability popup closes. The skip button and turn
    /// timer appear only on the local turn, and the banner texture and sound follow. The arena then
    /// updates highlights and status counters; cooldowns get the opposite flag from the others. If
    /// it is the local turn and no pet can act, the automatic skip countdown starts.
    /// </summary>
    public void SetTurn(bool myTurn)
    {
        SetupAbilityButtons(false, 0, 0);
        if (_battleHUDSkipButton != null)
        {
            _battleHUDSkipButton.SetDisplay(myTurn);
        }
        GameGlobals.PetBattleArena.MyTurn = myTurn;
        if (myTurn)
        {
            _battleHUDTimer = Time.time;
            _battleHUDTimerDelta = 0.0f;
            _battleHUDTimerLastTime = 0.0f;

            _battleHUDTimerBG.SetDisplay(true);
            _battleHUDTimerText.SetText(TURN_TIMER_SEC.ToString());
            _battleHUDTurnStatus.ChangeNormalBackground(_yourTurnTexture);
            GameFlow.HUDWindow.PlayUISound("PetArenaYourTurn");
        }
        else
        {
            _battleHUDTimerBG.SetDisplay(false);
            _battleHUDTurnStatus.ChangeNormalBackground(_opponentTurnTexture);
        }

        GameGlobals.PetBattleArena.UpdateArenaHighlights(myTurn);
        GameGlobals.PetBattleArena.UpdateCooldowns(!myTurn);
        GameGlobals.PetBattleArena.UpdateStun(myTurn);
        GameGlobals.PetBattleArena.UpdateHidden(myTurn);
        GameGlobals.PetBattleArena.UpdateShielded(myTurn);
        GameGlobals.PetBattleArena.UpdateAvailableSelection(myTurn);

        if (myTurn && checkforNoAvailableTurnOptions())
        {
            skippingTurnStartTime = Time.time;
            UpdateSkippingTurnUI(true, TIME_TO_SKIP_TURN);
            GameFlow.HUDWindow.PlayUISound("PetArenaNoMoves");
        }
    }

    public void SetPetName(int index, string name)
    {
        _battleHUDPetHUDPetName[index].SetText(name);
    }

    public void SetMonkeyNames(string ChallengerName, string ChallengedName)
    {
    }

    /// <summary>
    /// Fills the results panel and switches to it.
    /// </summary>
    public void DisplayWinner(bool winner, int wins, int losses, bool surrendered, int petEggItemId, int bananas, int xp, int bp, int trophy, int totalTrophy)
    {
        _resultsUI.GetComponent<UIPetBattleResults>().InitPetResultsUI(winner, wins, losses, surrendered, petEggItemId, bananas, xp, bp, trophy, totalTrophy);
        EnablePetBattleResults(true);
    }

    /// <summary>
    /// Stops the turn countdown without changing any display.
    /// </summary>
    public void CancelBattleTimer()
    {
        _battleHUDTimer = 0.0f;
        _battleHUDTimerDelta = 0.0f;
        _battleHUDTimerLastTime = 0.0f;
    }

    /// <summary>
    /// Shows the ability popup for pet itemId at AbilityPopupPosArray[index], or hides it. When
    /// showing, it stores in AbilityInspectBlock the screen rectangle from button 1's top-left to
    /// button 2's bottom-right, built by adding the container, background and button offsets, and
    /// resets SelectedAttack to -1. Hiding sets the rectangle to zero. Both paths clear the check
    /// marks and selection.
    /// </summary>
    public void SetupAbilityButtons(bool show, int index, int itemId)
    {
        if (show)
        {
            _battleHUDAbilityContainer.RenderWindow.WindowParams.x = AbilityPopupPosArray[index].x;
            _battleHUDAbilityContainer.RenderWindow.WindowParams.y = AbilityPopupPosArray[index].y;
            _battleHUDAbility1ButtonText.SetText(GameFlow.PetBattlePetsXML.PetBattlePetsDictionary[itemId].abilities[0].abilityDisplayName);
            _battleHUDAbility2ButtonText.SetText(GameFlow.PetBattlePetsXML.PetBattlePetsDictionary[itemId].abilities[1].abilityDisplayName);
            // The hover handlers parse this id back to look up the pet's abilities.
            _battleHUDAbility1Button.InfosOnHover = itemId.ToString();
            _battleHUDAbility2Button.InfosOnHover = itemId.ToString();

            // Ability icons
            _battleHUDAbility1ButtonIcon.ChangeNormalBackground(GameFlow.IconBankManager.GetItemIcon(GetAbilityIconName(GameFlow.PetBattlePetsXML.PetBattlePetsDictionary[itemId].abilities[0].abilityType)));
            _battleHUDAbility2ButtonIcon.ChangeNormalBackground(GameFlow.IconBankManager.GetItemIcon(GetAbilityIconName(GameFlow.PetBattlePetsXML.PetBattlePetsDictionary[itemId].abilities[1].abilityType)));

            _battleHUDAbilityContainer.SetDisplay(true);
            _battleHUDAbility1Button.SetDisplay(true);
            _battleHUDAbility2Button.SetDisplay(true);
            _uiPetBattleArenaAbilityInspect.SetDisplay(false);

            float minX = _battleHUDAbilityContainer.RenderWindow.WindowParams.x + _battleHUDAbilityButtonBG.RenderWindow.WindowParams.x + _battleHUDAbility1Button.RenderWindow.WindowParams.x;
            float minY = _battleHUDAbilityContainer.RenderWindow.WindowParams.y + _battleHUDAbilityButtonBG.RenderWindow.WindowParams.y + _battleHUDAbility1Button.RenderWindow.WindowParams.y;
            float maxX = _battleHUDAbilityContainer.RenderWindow.WindowParams.x + _battleHUDAbilityButtonBG.RenderWindow.WindowParams.x + _battleHUDAbility2Button.RenderWindow.WindowParams.x + _battleHUDAbility2Button.RenderWindow.WindowParams.width;
            float maxY = _battleHUDAbilityContainer.RenderWindow.WindowParams.y + _battleHUDAbilityButtonBG.RenderWindow.WindowParams.y + _battleHUDAbility2Button.RenderWindow.WindowParams.y + _battleHUDAbility2Button.RenderWindow.WindowParams.height;
            GameGlobals.PetBattleArena.AbilityInspectBlock = new Vector4(minX, minY, maxX, maxY);
            GameGlobals.PetBattleArena.SelectedAttack = -1;
        }
        else
        {
            _battleHUDAbilityContainer.SetDisplay(false);
            GameGlobals.PetBattleArena.AbilityInspectBlock = Vector4.zero;
        }
        _battleHUDAbility1ButtonCheckMark.SetDisplay(false);
        _battleHUDAbility2ButtonCheckMark.SetDisplay(false);
        _battleHUDAbility1Button.SetSelected(false);
        _battleHUDAbility2Button.SetSelected(false);
    }

    /// <summary>
    /// Returns the icon prefab for an ability type's main stat. Unknown types get the damage icon.
    /// </summary>
    private string GetAbilityIconName(string abilityType)
    {
        switch (abilityType)
        {
            case DIRECT_ATTACK:
                return "PF_PET_AbilityType_Damage";
            case AOE_DAMAGE:
                return "PF_PET_AbilityType_Damage";
            case DAMAGE_PLUS_STUN:
                return "PF_PET_AbilityType_Stun";
            case STUN:
                return "PF_PET_AbilityType_Stun";
            case AOE_STUN:
                return "PF_PET_AbilityType_Stun";
            case HIDE:
                return "PF_PET_AbilityType_Hide";
            case DIRECT_HEAL:
                return "PF_PET_AbilityType_Heal";
            case SHIELD:
                return "PF_PET_AbilityType_Shield";
            case DAMAGE_SHIELD_AOE:
                return "PF_PET_AbilityType_Shield";
        }

        return "PF_PET_AbilityType_Damage";
    }

    /// <summary>
    /// Returns the main stat: damage for damage types, rounds for timed types and health for the
    /// heal. Unknown types fall back to damage.
    /// </summary>
    private string GetAbilityText(PetBattlePetsXML.PetBattlePetAbility ability)
    {
        switch (ability.abilityType)
        {
            case DIRECT_ATTACK:
                return ability.damageValue.ToString();
            case AOE_DAMAGE:
                return ability.damageValue.ToString();
            case DAMAGE_PLUS_STUN:
                return ability.durationRounds.ToString();
            case STUN:
                return ability.durationRounds.ToString();
            case AOE_STUN:
                return ability.durationRounds.ToString();
            case HIDE:
                return ability.durationRounds.ToString();
            case DIRECT_HEAL:
                return ability.healthValue.ToString();
            case SHIELD:
                return ability.durationRounds.ToString();
            case DAMAGE_SHIELD_AOE:
                return ability.durationRounds.ToString();
        }

        return ability.damageValue.ToString();
    }

    /// <summary>
    /// True for types whose main number is in rounds. SetupPetSelectionInspect puts those numbers
    /// in the rounds label instead of the plain text label.
    /// </summary>
    private bool GetAbilityHasDuration(PetBattlePetsXML.PetBattlePetAbility ability)
    {
        switch (ability.abilityType)
        {
            case DIRECT_ATTACK:
                return false;
            case AOE_DAMAGE:
                return false;
            case DAMAGE_PLUS_STUN:
                return true;
            case STUN:
                return true;
            case AOE_STUN:
                return true;
            case HIDE:
                return true;
            case DIRECT_HEAL:
                return false;
            case SHIELD:
                return true;
            case DAMAGE_SHIELD_AOE:
                return true;
        }

        return false;
    }

    /// <summary>
    /// Second stat, paired with GetAbilitySecondIconName: the heal amount for a direct attack, the
    /// damage for damage-plus-stun and the damage-shield AOE, and "0" otherwise.
    /// </summary>
    private string GetAbilitySecondText(PetBattlePetsXML.PetBattlePetAbility ability)
    {
        switch (ability.abilityType)
        {
            case DIRECT_ATTACK:
                return ability.healthValue.ToString();
            case AOE_DAMAGE:
                return "0";
            case DAMAGE_PLUS_STUN:
                return ability.damageValue.ToString();
            case STUN:
                return "0";
            case AOE_STUN:
                return "0";
            case HIDE:
                return "0";
            case DIRECT_HEAL:
                return "0";
            case SHIELD:
                return "0";
            case DAMAGE_SHIELD_AOE:
                return ability.damageValue.ToString();
        }

        return "0";
    }

    /// <summary>
    /// True for the three area types. These skip target choice in PetBattleArenaAbility and show
    /// all on the card.
    /// </summary>
    public static bool IsAOE(string abilityType)
    {
        switch (abilityType)
        {
            case (AOE_DAMAGE):
                return true;
            case (AOE_STUN):
                return true;
            case (DAMAGE_SHIELD_AOE):
                return true;
        }

        return false;
    }

    /// <summary>
    /// On a hover-off, keeps the inspect panel open while either button is still hovered; otherwise
    /// the panel follows the hover state. Area abilities preview their targets on hover and clear
    /// them on hover-off, but only while neither button is selected. The panel's contents are
    /// filled only on hover-on.
    /// </summary>
    private void SetupAbilityInspect(int abilityIndex, int itemId, bool hover)
    {
        if ((_isHoveringOnPetAbilityOneInspect || _isHoveringOnPetAbilityTwoInspect) && !hover)
        {
            _uiPetBattleArenaAbilityInspect.SetDisplay(true);
        }
        else
        {
            _uiPetBattleArenaAbilityInspect.SetDisplay(hover);
        }

        PetBattlePetsXML.PetBattlePet petDesc = GameFlow.PetBattlePetsXML.PetBattlePetsDictionary[itemId];
        PetBattlePetsXML.PetBattlePetAbility ability = petDesc.abilities[abilityIndex];

        if (IsAOE(ability.abilityType) && !_battleHUDAbility1Button.IsSelected() && !_battleHUDAbility2Button.IsSelected())
        {
            if (hover)
            {
                GameGlobals.PetBattleArena.ShowAOETargets(ability.abilityType);
            }
            else
            {
                GameGlobals.PetBattleArena.DisableTargetSelection();
            }
        }

        if (!hover)
        {
            return;
        }

        UIPetBattleArenaAbilityInspect abilityInspect = _uiPetBattleArenaAbilityInspect.GetComponent<UIPetBattleArenaAbilityInspect>();
        abilityInspect.SetupAbilityInspect(petDesc, ability);
    }

    /// <summary>
    /// Returns the second icon on an ability card, or "none" to leave that row out. A direct attack
    /// gets the heal icon only when its healthValue is above 0.
    /// </summary>
    private string GetAbilitySecondIconName(PetBattlePetsXML.PetBattlePetAbility ability)
    {
        switch (ability.abilityType)
        {
            case DIRECT_ATTACK: // Damage one. Heal you.
                if (ability.healthValue > 0)
                {
                    return "PF_PET_AbilityType_Heal";
                }
                return "none";
            case AOE_DAMAGE: // Damage all.
                return "none";
            case DAMAGE_PLUS_STUN: // Damage one. Stun one.
                return "PF_PET_AbilityType_Damage";
            case STUN: // Stun one.
                return "none";
            case AOE_STUN: // Stun all.
                return "none";
            case HIDE: // Hide.
                return "none";
            case DIRECT_HEAL: // Heal one.
                return "none";
            case SHIELD: // Shield one.
                return "none";
            case DAMAGE_SHIELD_AOE: // Shield all. Damage attacker.
                return "PF_PET_AbilityType_Damage";
        }
        return "none";
    }

    /// <summary>
    /// Fills the pet card and places it at x, y, or hides it. An itemId of 0 always hides it,
    /// matching the "0" stored on empty bar slots. Tiers outside 1 to 3 keep the previous card
    /// background. The level reads Lvl 1 when the pet is not in the inventory, as with a rental,
    /// and shows the tier otherwise.
    /// </summary>
    private void SetupPetSelectionInspect(int itemId, bool hover, float x, float y)
    {
        if (itemId == 0)
        {
            hover = false;
        }
        _petSelectionPetCardInspect.SetDisplay(hover);

        if (!hover)
        {
            return;
        }
        PetBattlePetsXML.PetBattlePet petDesc = GameFlow.PetBattlePetsXML.PetBattlePetsDictionary[itemId];
        _petSelectionPetCardInspect.RenderWindow.WindowParams.x = x;
        _petSelectionPetCardInspect.RenderWindow.WindowParams.y = y;

        if (petDesc.tier >= 1 && petDesc.tier <= 3)
        {
            _petSelectionPetCardBG.ChangeNormalBackground(TierCardBGs[petDesc.tier - 1]);
        }

        ItemDescription itemDesc = GameGlobals.ItemHandler.GetItemFromId(itemId);
        int elementIndex = 0;

        switch (itemDesc.Elemental)
        {
            case Elemental.Earth:
                elementIndex = 0;
                break;
            case Elemental.Metal:
                elementIndex = 1;
                break;
            case Elemental.Fire:
                elementIndex = 2;
                break;
            case Elemental.Water:
                elementIndex = 3;
                break;
            case Elemental.Wood:
                elementIndex = 4;
                break;
            default:
                break;
        }
        _petSelectionPetCardBGColor.ChangeNormalBackground(ElementalBGs[elementIndex]);
        _petSelectionPetCardPetIcon.ChangeNormalBackground(GameFlow.IconBankManager.GetItemIcon(itemDesc.PrefabName));
        _petSelectionPetCardName.SetText(itemDesc.ItemName);
        _petSelectionPetCardAccuracy.SetText(petDesc.accuracy.ToString() + "%");
        _petSelectionPetCardHP.SetText(petDesc.health.ToString() + "HP");

        // Only an inventory copy decides between the fixed level and the tier.
        ItemDescription inventoryDesc = GameFlow.InventoryManager.GetItemInfoFromInventoryByID(itemDesc.ItemId);
        if (inventoryDesc == null)
        {
            _petSelectionPetCardLevel.SetText("Lvl 1");
        }
        else
        {
            _petSelectionPetCardLevel.SetText("Lvl " + petDesc.tier.ToString());
        }

        // Rows fill from the top: main stat, optional second stat, target count (one or all), then
        // cooldown. For damage-plus-stun that gives stun rounds, damage in the rounds label (the
        // type has a duration), one, and the cooldown, using all four rows.
        int index = 0;
        PetBattlePetsXML.PetBattlePetAbility ability = petDesc.abilities[0];
        _petSelectionPetCardAbility1TypeIcon[index].ChangeNormalBackground(GameFlow.IconBankManager.GetItemIcon(GetAbilityIconName(ability.abilityType)));

        if (GetAbilityHasDuration(ability))
        {
            _petSelectionPetCardAbility1TypeText[index].SetDisplay(false);
            _petSelectionPetCardAbility1TypeDurationText[index].SetDisplay(true);
            _petSelectionPetCardAbility1TypeDurationText[index].SetText(GetAbilityText(ability));
        }
        else
        {
            _petSelectionPetCardAbility1TypeText[index].SetDisplay(true);
            _petSelectionPetCardAbility1TypeDurationText[index].SetDisplay(false);
            _petSelectionPetCardAbility1TypeText[index].SetText(GetAbilityText(ability));
        }

        index++;

        string secondIconName = GetAbilitySecondIconName(ability);
        if (secondIconName != "none")
        {
            _petSelectionPetCardAbility1TypeIcon[index].SetDisplay(true);
            _petSelectionPetCardAbility1TypeIcon[index].ChangeNormalBackground(GameFlow.IconBankManager.GetItemIcon(secondIconName));

            if (GetAbilityHasDuration(ability))
            {
                _petSelectionPetCardAbility1TypeText[index].SetDisplay(false);
                _petSelectionPetCardAbility1TypeDurationText[index].SetDisplay(true);
                _petSelectionPetCardAbility1TypeDurationText[index].SetText(GetAbilitySecondText(ability));
            }
            else
            {
                _petSelectionPetCardAbility1TypeText[index].SetDisplay(true);
                _petSelectionPetCardAbility1TypeDurationText[index].SetDisplay(false);
                _petSelectionPetCardAbility1TypeText[index].SetText(GetAbilitySecondText(ability));
            }
            index++;
        }

        Texture2D tempIcon = null;
        string tempText = string.Empty;
        if (IsAOE(ability.abilityType))
        {
            tempIcon = GameFlow.IconBankManager.GetItemIcon("PF_PET_AbilityType_All");
            tempText = "all";
        }
        else
        {
            tempIcon = GameFlow.IconBankManager.GetItemIcon("PF_PET_AbilityType_Single");
            tempText = "one";
        }
        _petSelectionPetCardAbility1TypeIcon[index].SetDisplay(true);
        _petSelectionPetCardAbility1TypeText[index].SetDisplay(true);
        _petSelectionPetCardAbility1TypeDurationText[index].SetDisplay(false);
        _petSelectionPetCardAbility1TypeIcon[index].ChangeNormalBackground(tempIcon);
        _petSelectionPetCardAbility1TypeText[index].SetText(tempText);
        index++;

        // The cooldown icon and number show only when the ability has a cooldown, but the row
        // still counts toward the four.
        _petSelectionPetCardAbility1TypeIcon[index].SetDisplay(ability.cooldownRounds > 0);
        _petSelectionPetCardAbility1TypeIcon[index].ChangeNormalBackground(GameFlow.IconBankManager.GetItemIcon("PF_PET_AbilityType_Cooldown"));
        _petSelectionPetCardAbility1TypeText[index].SetDisplay(false);
        _petSelectionPetCardAbility1TypeDurationText[index].SetDisplay(ability.cooldownRounds > 0);
        _petSelectionPetCardAbility1TypeDurationText[index].SetText(ability.cooldownRounds.ToString());
        index++;

        for (int i = index; i < 4; i++)
        {
            _petSelectionPetCardAbility1TypeIcon[index].SetDisplay(false);
            _petSelectionPetCardAbility1TypeText[index].SetDisplay(false);
            _petSelectionPetCardAbility1TypeDurationText[index].SetDisplay(false);
        }

        _petSelectionPetCardAbility1Name.SetText(ability.abilityDisplayName);

        ability = petDesc.abilities[1];
        index = 0;
        _petSelectionPetCardAbility2TypeIcon[index].ChangeNormalBackground(GameFlow.IconBankManager.GetItemIcon(GetAbilityIconName(ability.abilityType)));

        if (GetAbilityHasDuration(ability))
        {
            _petSelectionPetCardAbility2TypeText[index].SetDisplay(false);
            _petSelectionPetCardAbility2TypeDurationText[index].SetDisplay(true);
            _petSelectionPetCardAbility2TypeDurationText[index].SetText(GetAbilityText(ability));
        }
        else
        {
            _petSelectionPetCardAbility2TypeText[index].SetDisplay(true);
            _petSelectionPetCardAbility2TypeDurationText[index].SetDisplay(false);
            _petSelectionPetCardAbility2TypeText[index].SetText(GetAbilityText(ability));
        }
        index++;

        // Shield types show their mitigation over the second ability's first icon.
        if (ability.abilityType == SHIELD || ability.abilityType == DAMAGE_SHIELD_AOE)
        {
            _petSelectionPetCardAbility2TypeOverIconText.SetDisplay(true);
            _petSelectionPetCardAbility2TypeOverIconText.SetText(ability.healthMitigation.ToString());
        }
        else
        {
            _petSelectionPetCardAbility2TypeOverIconText.SetDisplay(false);
        }

        secondIconName = GetAbilitySecondIconName(ability);
        if (secondIconName != "none")
        {
            _petSelectionPetCardAbility2TypeIcon[index].SetDisplay(true);
            _petSelectionPetCardAbility2TypeIcon[index].ChangeNormalBackground(GameFlow.IconBankManager.GetItemIcon(secondIconName));

            if (GetAbilityHasDuration(ability))
            {
                _petSelectionPetCardAbility2TypeText[index].SetDisplay(false);
                _petSelectionPetCardAbility2TypeDurationText[index].SetDisplay(true);
                _petSelectionPetCardAbility2TypeDurationText[index].SetText(GetAbilitySecondText(ability));
            }
            else
            {
                _petSelectionPetCardAbility2TypeText[index].SetDisplay(true);
                _petSelectionPetCardAbility2TypeDurationText[index].SetDisplay(false);
                _petSelectionPetCardAbility2TypeText[index].SetText(GetAbilitySecondText(ability));
            }
            index++;
        }
        tempIcon = null;
        tempText = string.Empty;
        if (IsAOE(ability.abilityType))
        {
            tempIcon = GameFlow.IconBankManager.GetItemIcon("PF_PET_AbilityType_All");
            tempText = "all";
        }
        else
        {
            tempIcon = GameFlow.IconBankManager.GetItemIcon("PF_PET_AbilityType_Single");
            tempText = "one";
        }
        _petSelectionPetCardAbility2TypeIcon[index].SetDisplay(true);
        _petSelectionPetCardAbility2TypeText[index].SetDisplay(true);
        _petSelectionPetCardAbility2TypeDurationText[index].SetDisplay(false);
        _petSelectionPetCardAbility2TypeIcon[index].ChangeNormalBackground(tempIcon);
        _petSelectionPetCardAbility2TypeText[index].SetText(tempText);
        index++;

        _petSelectionPetCardAbility2TypeIcon[index].SetDisplay(ability.cooldownRounds > 0);
        _petSelectionPetCardAbility2TypeIcon[index].ChangeNormalBackground(GameFlow.IconBankManager.GetItemIcon("PF_PET_AbilityType_Cooldown"));
        _petSelectionPetCardAbility2TypeText[index].SetDisplay(false);
        _petSelectionPetCardAbility2TypeDurationText[index].SetDisplay(ability.cooldownRounds > 0);
        _petSelectionPetCardAbility2TypeDurationText[index].SetText(ability.cooldownRounds.ToString());
        index++;

        for (int i = index; i < 4; i++)
        {
            _petSelectionPetCardAbility2TypeIcon[index].SetDisplay(false);
            _petSelectionPetCardAbility2TypeText[index].SetDisplay(false);
            _petSelectionPetCardAbility2TypeDurationText[index].SetDisplay(false);
        }

        _petSelectionPetCardAbility2Name.SetText(ability.abilityDisplayName);
    }

    /// <summary>
    /// Stores the hover state before SetupAbilityInspect reads it. The id comes from the
    /// InfosOnHover set in SetupAbilityButtons.
    /// </summary>
    private void PetBattleArenaAbility1Hover(UIButton.MessageHoverChangedData data)
    {
        _isHoveringOnPetAbilityOneInspect = data.HoverOn;
        SetupAbilityInspect(0, int.Parse(data.InfosOnHover), data.HoverOn);
    }

    /// <summary>
    /// Pedestal hover inspect, called from Update. While the pointer is on a pedestal, the card is
    /// filled once and placed above the cursor. Over slots 2 and 5, the last slot of each side with
    /// NUM_PETS at 3, it moves a further 180 up. Any other pointer position hides the card and lets
    /// the next hit fill it again.
    /// </summary>
    private void CheckForPetSelectionHoverInspect()
    {
        Vector3 guiPos = GameGlobals.ConvertMousePositionToGUISpace(Input.mousePosition);
        // A pointer at or below the top of the pet bar is left to the bar's own hover handler.
        if (600.0f - guiPos.y >= _petSelectionUIBackground.RenderWindow.WindowParams.y)
        {
            return;
        }
        RaycastHit hit;
        hit = new RaycastHit();
        bool isColliderHit = Physics.Raycast(GameGlobals.PetBattleArena.PetArenaLevelCamera.ScreenPointToRay(Input.mousePosition), out hit, Mathf.Infinity, 1 << PET_RAYCAST_MASK);
        if (isColliderHit)
        {
            string hitName = hit.transform.gameObject.name;
            if (hitName.StartsWith("challenge"))
            {
                string[] names = hitName.Split('_');
                int index = int.Parse(names[1]);
                int itemId = GameGlobals.PetBattleArena.PetInformation[index].ItemId;
                if (!PetInspectOnHoverShowing)
                {
                    float yOffset2 = 600.0f - guiPos.y - PET_SELECTION_INSPECT_PEDESTAL_OFFSET_Y;
                    if (index == 2 || index == 5)
                    {
                        yOffset2 -= PET_SELECTION_INSPECT_PEDESTAL_OFFSET_Y2;
                    }
                    SetupPetSelectionInspect(itemId, true, guiPos.x, yOffset2);
                    PetInspectOnHoverShowing = true;
                    Debug.Log("CheckForPetSelectionHoverINspect: hit");
                }
                return;
            }
        }
        PetInspectOnHoverShowing = false;
        Debug.Log("CheckForPetSelectionHoverINspect: miss");
        SetupPetSelectionInspect(0, false, 0, 0);
    }

    /// <summary>
    /// Sets the wait that the coroutine reads when it starts.
    /// </summary>
    public void SetAnimationCompleteTimeLeft(float timeLeft)
    {
        animationCompleteTimeLeft = timeLeft;
    }

    /// <summary>
    /// Coroutine that waits out any remaining animation time, clears it, then lets the arena
    /// complete the turn for myturn.
    /// </summary>
    private IEnumerator WaitForAnimationToEndToCompleteTurn(bool myturn)
    {
        if (animationCompleteTimeLeft > 0f)
        {
            Debug.Log("timeLeft: " + animationCompleteTimeLeft);
            yield return new WaitForSeconds(animationCompleteTimeLeft);
        }
        animationCompleteTimeLeft = 0.0f;
        GameGlobals.PetBattleArena.WaitForAnimationToEndToCompleteTurn(myturn);
    }

    private void PetBattleArenaAbility2Hover(UIButton.MessageHoverChangedData data)
    {
        _isHoveringOnPetAbilityTwoInspect = data.HoverOn;
        SetupAbilityInspect(1, int.Parse(data.InfosOnHover), data.HoverOn);
    }

    /// <summary>
    /// Places the card over the hovered bar button, PET_SELECTION_INSPECT_PET_BAR_OFFSET_Y below
    /// its y. A blank slot's "0" id hides the card.
    /// </summary>
    private void OnPetSelectionMyPetHover(UIButton.MessageHoverChangedData data)
    {
        float xOffset = data.Button.RenderWindow.WindowParams.x;
        float yOffset = data.Button.RenderWindow.WindowParams.y + PET_SELECTION_INSPECT_PET_BAR_OFFSET_Y;
        SetupPetSelectionInspect(int.Parse(data.InfosOnHover), data.HoverOn, xOffset, yOffset);
    }

    /// <summary>
    /// Starts one slider sliding in from its parked x with the given icon and text; Update then
    /// moves it. Calling again mid-slide snaps it back to the parked x.
    /// </summary>
    public void ShowAbilitySlider(bool rightSide, string icon, string text)
    {
        UIContainer abilitySlider = _battleHUDLeftAbilitySlider;
        UILabel abilityPetIcon = _battleHUDLeftAbilityPetIcon;
        UILabel abilityText = _battleHUDLeftAbilityText;
        float startX = 0.0f - _battleHUDLeftAbilitySlider.RenderWindow.WindowParams.width;

        if (rightSide)
        {
            abilitySlider = _battleHUDRightAbilitySlider;
            abilityPetIcon = _battleHUDRightAbilityPetIcon;
            abilityText = _battleHUDRightAbilityText;
            startX = 800.0f;

            RightAbilitySliderStartTime = Time.time;
            RightAbilitySliderHidden = true;
            RightAbilitySliderActive = false;
        }
        else
        {
            LeftAbilitySliderStartTime = Time.time;
            LeftAbilitySliderHidden = true;
            LeftAbilitySliderActive = false;
        }
        abilitySlider.RenderWindow.WindowParams.x = startX;

        abilityPetIcon.ChangeNormalBackground(GameFlow.IconBankManager.GetItemIcon(icon));
        if (rightSide)
        {
            // The right icon is mirrored by negating its x scale, but only while that scale is
            // positive, so repeat calls leave it mirrored.
            Vector2 scale = abilityPetIcon.GetScale();
            if (scale.x > 0)
            {
                scale.x = -scale.x;
                abilityPetIcon.SetScale(scale);
            }
        }
        abilityText.SetText(text);
    }

    /// <summary>
    /// Slides out the right slider if it is fully in, otherwise the left one.
    /// </summary>
    public void HideAbilitySlider()
    {
        if (RightAbilitySliderActive)
        {
            RightAbilitySliderStartTime = Time.time;
            RightAbilitySliderHidden = false;
        }
        else
        {
            LeftAbilitySliderStartTime = Time.time;
            LeftAbilitySliderHidden = false;
        }
    }

    public void UpdateSkippingTurnUI(bool show, int timeSec)
    {
        _battleHUDSkippingTurnBG.SetDisplay(show);
        if (show)
        {
            _battleHUDSkippingTurnText.SetText("No moves available. \nSkipping turn in " + timeSec + " seconds.");
        }
    }

    /// <summary>
    /// True when no pet on the local side can act: every pet is resting, stunned or knocked out,
    /// and not all are knocked out. Always false for the non-challenger in an AI battle. The
    /// challenger's list is Pets and the other player's is EnemyPets. With three pets, one stunned
    /// and two knocked out gives true; all three knocked out gives false.
    /// </summary>
    public bool checkforNoAvailableTurnOptions()
    {
        if (GameGlobals.PetBattleArena.IsAIBattle && !GameGlobals.PetBattleArena.IsChallenger)
        {
            return false;
        }

        List<PetInfoState> petList = GameGlobals.PetBattleArena.Pets;
        if (!GameGlobals.PetBattleArena.IsChallenger)
        {
            petList = GameGlobals.PetBattleArena.EnemyPets;
        }

        int numPetsInState = 0;
        int numPetsDead = 0;
        for (int i = 0; i < petList.Count; i++)
        {
            // A knocked-out pet that still has a cooldown or stun counts as in a state, not as
            // dead.
            if (petList[i].cooldown > 0 || petList[i].stunDuration > 0)
            {
                numPetsInState++;
            }
            else if (petList[i].knockedOut)
            {
                numPetsDead++;
            }
        }
        if (numPetsInState + numPetsDead == petList.Count)
        {
            if (numPetsDead == petList.Count)
            {
                return false;
            }
            return true;
        }

        return false;
    }

    /// <summary>
    /// Starts a floating number for a slot. Negative amounts use the damage color and keep their
    /// own minus sign; zero and positive amounts use the heal color with a plus, as in -12 or +8. A
    /// new call restarts the rise from FLOAT_Y_START.
    /// </summary>
    public void FloatNumbers(int pet, int amount)
    {
        floatNumbersStartTime[pet] = Time.time;
        _battleHUDFloatNumber[pet].SetDisplay(true);
        if (amount < 0)
        {
            _battleHUDFloatNumber[pet].SetTextColor(FLOAT_NUMBER_DAMAGE_COLOR);
            _battleHUDFloatNumber[pet].SetText(amount.ToString());
        }
        else
        {
            _battleHUDFloatNumber[pet].SetTextColor(FLOAT_NUMBER_HEAL_COLOR);
            _battleHUDFloatNumber[pet].SetText("+" + amount.ToString());
        }
        _battleHUDFloatNumber[pet].RenderWindow.WindowParams.y = FLOAT_Y_START;
    }

    /// <summary>
    /// Starts the Miss label's rise. The other Float methods below do the same for their own
    /// labels, and a repeat call restarts the rise.
    /// </summary>
    public void FloatMiss(int pet)
    {
        missStartTime[pet] = Time.time;
        _battleHUDPetHUDAboveMiss[pet].SetDisplay(true);
        _battleHUDPetHUDAboveMiss[pet].RenderWindow.WindowParams.y = FLOAT_Y_START;
    }

    public void FloatHide(int pet)
    {
        hideStartTime[pet] = Time.time;
        _battleHUDPetHUDAboveHide[pet].SetDisplay(true);
        _battleHUDPetHUDAboveHide[pet].RenderWindow.WindowParams.y = FLOAT_Y_START;
    }

    public void FloatHeal(int pet)
    {
        healStartTime[pet] = Time.time;
        _battleHUDPetHUDAboveHeal[pet].SetDisplay(true);
        _battleHUDPetHUDAboveHeal[pet].RenderWindow.WindowParams.y = FLOAT_Y_START;
    }

    public void FloatShield(int pet)
    {
        shieldStartTime[pet] = Time.time;
        _battleHUDPetHUDAboveShield[pet].SetDisplay(true);
        _battleHUDPetHUDAboveShield[pet].RenderWindow.WindowParams.y = FLOAT_Y_START;
    }

    public void FloatStun(int pet)
    {
        stunStartTime[pet] = Time.time;
        _battleHUDPetHUDAboveStun[pet].SetDisplay(true);
        _battleHUDPetHUDAboveStun[pet].RenderWindow.WindowParams.y = FLOAT_Y_START;
    }
    public void FloatBlock(int pet)
    {
        blockStartTime[pet] = Time.time;
        _battleHUDPetHUDAboveBlock[pet].SetDisplay(true);
        _battleHUDPetHUDAboveBlock[pet].RenderWindow.WindowParams.y = FLOAT_Y_START;
    }
}

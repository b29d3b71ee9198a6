/*
 * Runs the client side of a turn-based pet battle between two sides of pets. It listens to battle
 * events from a PetBattleHandler, keeps each pet's health and status counters in PetInfoState
 * lists, and turns every change into animations, effects and HUD updates. All pets share one
 * global index: entries below Pets.Count are in Pets, which the slot constants and object names
 * call the challenger side, and the rest are in EnemyPets at index minus Pets.Count;
 * _petInformation holds the spawned scene object for each index. Local clicks are raycast against
 * spawned pets, checked against status rules and sent to the server as a pre-attack, and the
 * server's reply moves the attacker. Effects flagged out of sequence are held back and replayed
 * when the attacker returns through PetBattleInformationSetTargetPosition.
 * SetupSelectionTargetPrefabs and SetupPetInformation must run before the event handlers, because
 * the handlers write into the marker, effect and pet arrays those two create.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using A2m.Server;

public class PetBattleArena
{
    
    /// <summary>
    /// PET BATTLE ARENA
    /// </summary>
    private bool challenger = false;
    
    /// <summary>
    /// Only stored here; OnHudEnabled writes it and IsHudEnabled reads it.
    /// </summary>
    private bool hudEnabled = false;
    
    /// <summary>
    /// CheckUserPetSelection raycasts through this camera, so it must be assigned before the player
    /// can click a pet.
    /// </summary>
    private Camera petArenaLevelCamera;
    
    /// <summary>
    /// Challenger-side pet states at global indexes 0 to Pets.Count - 1. OnPetBattlePets clears and
    /// rebuilds this list.
    /// </summary>
    private List<PetInfoState> pets = new List<PetInfoState>();  
    
    /// <summary>
    /// Challenged-side pet states. Global index i reads EnemyPets[i - Pets.Count], so with three
    /// pets per side index 4 reads EnemyPets[1].
    /// </summary>
    private List<PetInfoState> enemyPets = new List<PetInfoState>();  
    
    /// <summary>
    /// Global index of the pet picked to act, or -1 when none is picked. It is reset to -1 after
    /// every attack is sent.
    /// </summary>
    private int selectedPet = -1;
    
    /// <summary>
    /// Ability number of the picked attack, or -1. It is 1-based: GetAbilityType reads
    /// abilities[selectedAttack - 1].
    /// </summary>
    private int selectedAttack = -1;
    
    /// <summary>
    /// Spawned pet objects by global index. SetupPetInformation sizes the array, and
    /// OnPetBundleDownloadedCB fills a slot when its bundle loads; until then the slot is null.
    /// </summary>
    private PetBattleInformation[] _petInformation;
    
    /// <summary>
    /// True when both names given to OnPetBattleInitBattle are equal. It turns on AI emotes and the
    /// locally computed AI move.
    /// </summary>
    private bool _isAIBattle;

    private bool _isAIPlayerTurn;
    
    /// <summary>
    /// Pet whose attack was sent last. OnPetBattleEndTurn reads its sub-animation time to delay the
    /// turn switch, then resets this to -1.
    /// </summary>
    private int LastPetThatUsedAttackAnim = -1;
    
    /// <summary>
    /// Per-pet running total of float-number values from out-of-sequence damage and heals. The
    /// total is shown when that pet returns to its spot.
    /// </summary>
    private Dictionary<int, int> outOfSequenceMap = new Dictionary<int, int>();
    
    /// <summary>
    /// Pet whose damage-shield animation waits for the pet to return, or -1.
    /// </summary>
    private int petShieldedDelay = -1;
    
    /// <summary>
    /// Pet whose knock-out waits for the pet to return, or -1. There is one slot, so a second
    /// deferred knock-out replaces the first.
    /// </summary>
    private int petKnockedOutDelay = -1;
        
    /// <summary>
    /// Slot layout: challenger pets at 0 to 2 and challenged pets at 3 to 5. The TWO slots are the
    /// middle positions that area moves aim at.
    /// </summary>
    private const int CHALLENGER_PET_ONE_INDEX = 0;
    
    private const int CHALLENGER_PET_TWO_INDEX = 1;
    
    private const int CHALLENGER_PET_THREE_INDEX = 2;
    
    private const int CHALLENGED_PET_ONE_INDEX = 3;
    
    private const int CHALLENGED_PET_TWO_INDEX = 4;
    
    private const int CHALLENGED_PET_THREE_INDEX = 5;
    
    private const float FLOAT_SEC_TO_WAIT = 1f;
    
    /// <summary>
    /// WaitToSpawnFloatNumbers waits this many seconds before showing a number and refreshing the
    /// health bar.
    /// </summary>
    private const float FLOAT_SEC_TO_WAIT_NUMBERS = 2f;
    
    /// <summary>
    /// Scene-object id of the AI opponent's model, looked up through GameFlow.GetSceneObject to
    /// show it or play its emotes.
    /// </summary>
    private const string ARENA_AI_NPC_GOID = "6574325";
    
    private const float EXTRA_WAIT_TIME_BETWEEN_TURNS = 1f;
    
    private const float WAIT_ANIM_TO_COMPLETE_WAIT = 4f;
    
    /// <summary>
    /// CheckUserPetSelection ignores all clicks while this is false. Callers set it through MyTurn.
    /// </summary>
    private bool myTurn = false;
    
    private GameObject petSelectHighlight;
    
    private GameObject petRollOverHighlight;
    
    /// <summary>
    /// One availability ring per slot of the local side, indexed 0 to NUM_PETS - 1 whichever side
    /// is local.
    /// </summary>
    private GameObject[] petAvailableHighlight;
    
    /// <summary>
    /// One marker per slot of the side being targeted, indexed from 0 within that side.
    /// </summary>
    private GameObject[] targetEnemy;
    
    private GameObject[] targetFriendly;
    
    /// <summary>
    /// Status effects indexed by global pet index, so each array holds NUM_PETS * 2 objects. An
    /// effect is hidden by moving it to OFFSCREEN_VECTOR, not by deactivating it.
    /// </summary>
    private GameObject[] cooldownVFX;

    private GameObject[] stunVFX;

    private GameObject[] deathVFX;

    private GameObject[] shieldVFX;
    
    private GameObject[] dmgShieldVFX;
    
    /// <summary>
    /// Turn highlight found in the scene. 01 is lit for the challenger side and 02 for the
    /// challenged side.
    /// </summary>
    private GameObject ArenaTurnHighlight01;
    
    private GameObject ArenaTurnHighlight02;
    
    /// <summary>
    /// Parking spot for every marker and effect; moving an object here is how this class hides it.
    /// </summary>
    private Vector3 OFFSCREEN_VECTOR = new Vector3(400, 400, 400);

    /// <summary>
    /// Counts turns that start for the local player. It is reported as the turn value of the
    /// matchEnd analytic event.
    /// </summary>
    private int turnCount = 0;
    
    /// <summary>
    /// Shared HUD window. This class is not a MonoBehaviour, so every delay and coroutine here runs
    /// on this window.
    /// </summary>
    public static PetBattleArenaHUDWindow _petBattleArenaHudWindow = null;
    
    public static PetBattleArenaHUDWindow PetBattleArenaHUDWindow
    {
        get
        {
            return _petBattleArenaHudWindow;
        }
        set
        {
            _petBattleArenaHudWindow = value;
        }
        
    }
    
    /// <summary>
    /// Decides which side is local: true makes slots 0 to 2 the player's own, false makes 3 to 5
    /// the player's own.
    /// </summary>
    public bool IsChallenger
    {
        get
        {
            return challenger;
        }
        
        set
        {
            challenger = value;
        }
        
    }
    
    public List<PetInfoState> Pets
    {
        get
        {
            return pets;
        }
        
    }
    
    public List<PetInfoState> EnemyPets
    {
        get
        {
            return enemyPets;
        }
        
    }
    
    public bool IsHudEnabled
    {
        get
        {
            return hudEnabled;
        }
        
        set
        {
            hudEnabled = value;
        }
        
    }
    
    public Camera PetArenaLevelCamera
    {
        get
        {
            return petArenaLevelCamera;
        }
        
        set
        {
            petArenaLevelCamera = value;
        }
        
    }
    
    public PetBattleInformation[] PetInformation
    {
        get
        {
            return _petInformation;
        }       
    }
    
    public int SelectedPet
    {
        get
        {
            return selectedPet;
        }
        
        set
        {
            selectedPet = value;
        }
        
    }
    
    public int SelectedAttack
    {
        get
        {
            return selectedAttack;
        }
        
        set
        {
            selectedAttack = value;
        }
        
    }
    
    public bool MyTurn
    {
        get
        {
            return myTurn;
        }
        
        set
        {
            myTurn = value;
        }
        
    }

    public bool IsAIBattle
    {
        get { return _isAIBattle; }
    }
    
    /// <summary>
    /// Rebuilt and loaded from XML at the start of each battle.
    /// </summary>
    private PetBattlePetAICardCreator _petBattlePetAICardCreator;

    /// <summary>
    /// Default labels. OnPetBattleInitBattle replaces both names, and equal names mark an AI
    /// battle.
    /// </summary>
    public string ChallengerName = "Player 1";
    
    public string ChallengedName = "Player 2";
    
    public Difficulty AiDifficulty = Difficulty.EASY;
    
    /// <summary>
    /// Picks the AI side's move in WaitAndSendAIResponse.
    /// </summary>
    public PetBattlPetAIPlayer AIPlayer = new PetBattlPetAIPlayer();
    
    public enum PetBattleAbilityType
    {
        None,
        DirectDamage,
        AOEDamage,
        DamageStun,
        Stun,
        AOEStun,
        Shield,
        Hide,
        DamageShieldAOE,
        Heal,
        HealOverTime
    }
    
    /// <summary>
    /// Keys of the per-ability animation lists that petReadyCB stores on each pet.
    /// </summary>
    public enum PetBattleAbilityIndex
    {
        PetArenaAbility01,
        PetArenaAbility02,
        PetArenaAbility03
    }
    
    /// <summary>
    /// Keys of the general animation lists stored by petReadyCB, and the actions passed to
    /// PlayPetBattleAction.
    /// </summary>
    public enum PetBattleGlobalType
    {
        None,
        Idle,
        ArenaDeathIN,
        ArenaDeathLOOP,
        ArenaDeathOUT,
        ArenaDodge,
        ArenaHeal,
        ArenaHideIN,
        ArenaHideLOOP,
        ArenaHideOUT,
        ArenaHitSmall,
        ArenaHitLarge,
        ArenaShield,
        ArenaStun,
        ArenaTaunt,
        ArenaWin,
    }
    
    /// <summary>
    /// Screen rectangle where clicks are ignored, in a GUI space 600 units high. x and z are its
    /// left and right edges, y and w its top and bottom measured from the top. All zeros turns the
    /// check off.
    /// </summary>
    private Vector4 _abilityInspectBlock = Vector4.zero;
    
    public Vector4 AbilityInspectBlock
    {
        get
        {
            return _abilityInspectBlock;
        }
        
        set
        {
            _abilityInspectBlock = value;
        }
        
    }
    
    /// <summary>
    /// END -- PET BATTLE ARENA
    /// </summary>
    
    public PetBattleArena(PetBattleHandler handler)
    {
        // Every server battle event enters this object through these subscriptions. Each handler
        // below runs once per event the handler raises.
        handler.OnPetBattleInitBattle += OnPetBattleInitBattle;
        handler.OnPetBattleEndBattle += OnPetBattleEndBattle;
        handler.OnPetBattleEndTurn += OnPetBattleEndTurn;
        handler.OnPetBattlePets += OnPetBattlePets;
        handler.OnPetBattlePetDamaged += OnPetBattleDamaged;
        handler.OnPetBattlePetKnockedOut += OnPetBattleKnockedOut;
        handler.OnPetBattleComplete += OnPetBattleComplete;
        handler.OnPetBattleCooldown += OnPetBattleCooldown;
        handler.OnPetBattleMissed += OnPetBattleMissed;
        handler.OnPetBattlePetHealed += OnPetBattleHealed;
        handler.OnPetBattlePetHide += OnPetBattleHide;
        handler.OnPetBattlePetShielded += OnPetBattlePetShielded;
        handler.OnPetBattlePetPreAttackResponse += OnPetBattlePreAttackResponse;
    }
    
    public void SetupSelectionTargetPrefabs()
    {
        // Needs PetBattleArenaHUDWindow set first, since every marker comes from its prefabs.
        // Everything is created at OFFSCREEN_VECTOR, so it starts out hidden.
        petSelectHighlight = UnityEngine.Object.Instantiate(PetBattleArenaHUDWindow.petHighlightPrefab, OFFSCREEN_VECTOR, Quaternion.identity) as GameObject;
        
        petRollOverHighlight = UnityEngine.Object.Instantiate(PetBattleArenaHUDWindow.petRollOverHighlightPrefab, OFFSCREEN_VECTOR, Quaternion.identity) as GameObject;
        
        petAvailableHighlight = new GameObject[PetBattleArenaHUDWindow.NUM_PETS];
        
        targetEnemy = new GameObject[PetBattleArenaHUDWindow.NUM_PETS];
        
        targetFriendly = new GameObject[PetBattleArenaHUDWindow.NUM_PETS];
        
        // Effect arrays span both sides (NUM_PETS * 2) because they are indexed by global pet
        // index, while the marker arrays above span one side.
        cooldownVFX = new GameObject[PetBattleArenaHUDWindow.NUM_PETS * 2];
        
        stunVFX = new GameObject[PetBattleArenaHUDWindow.NUM_PETS * 2];
        
        deathVFX = new GameObject[PetBattleArenaHUDWindow.NUM_PETS * 2];

        shieldVFX = new GameObject[PetBattleArenaHUDWindow.NUM_PETS * 2];
        
        dmgShieldVFX = new GameObject[PetBattleArenaHUDWindow.NUM_PETS * 2];
        
        for (int i = 0; i < PetBattleArenaHUDWindow.NUM_PETS; ++i)
        {
            petAvailableHighlight[i] = UnityEngine.Object.Instantiate(PetBattleArenaHUDWindow.petAvailableHighlightPrefab, OFFSCREEN_VECTOR, Quaternion.identity) as GameObject;
            targetEnemy[i] = UnityEngine.Object.Instantiate(PetBattleArenaHUDWindow.targetEnemyPrefab, OFFSCREEN_VECTOR, Quaternion.identity) as GameObject;
            targetFriendly[i] = UnityEngine.Object.Instantiate(PetBattleArenaHUDWindow.targetFriendlyPrefab, OFFSCREEN_VECTOR, Quaternion.identity) as GameObject;
        }
        
        for (int i = 0; i < PetBattleArenaHUDWindow.NUM_PETS * 2; ++i)
        {
            cooldownVFX[i] = UnityEngine.Object.Instantiate(PetBattleArenaHUDWindow.cooldownVFXPrefab, OFFSCREEN_VECTOR, Quaternion.identity) as GameObject;
            stunVFX[i] = UnityEngine.Object.Instantiate(PetBattleArenaHUDWindow.stunVFXPrefab, OFFSCREEN_VECTOR, Quaternion.identity) as GameObject;
            deathVFX[i] = UnityEngine.Object.Instantiate(PetBattleArenaHUDWindow.deathVFXPrefab, OFFSCREEN_VECTOR, Quaternion.identity) as GameObject;
            // Death particles start with emission off. WaitForDeathAnimToFinish turns emission on
            // at the knocked-out pet.
            deathVFX[i].gameObject.GetComponentInChildren<ParticleEmitter>().emit = false;
            shieldVFX[i] = UnityEngine.Object.Instantiate(PetBattleArenaHUDWindow.shieldVFXPrefab, OFFSCREEN_VECTOR, Quaternion.identity) as GameObject;
            dmgShieldVFX[i] = UnityEngine.Object.Instantiate(PetBattleArenaHUDWindow.dmgShieldVFXPrefab, OFFSCREEN_VECTOR, Quaternion.identity) as GameObject;
        }
        
        // Turn highlights are existing scene objects found by path. They start inactive until
        // ShowSelectionSide or UpdateArenaHighlights lights one.
        ArenaTurnHighlight01 = GameObject.Find("Plane0/PF_GE_FX_PetArena_PlayerHighlight01_6574345");
        
        ArenaTurnHighlight02 = GameObject.Find("Plane0/PF_GE_FX_PetArena_PlayerHighlight02_6574346");
        
        ArenaTurnHighlight01.SetActiveRecursively(false);
        
        ArenaTurnHighlight02.SetActiveRecursively(false);
    }
    
    private void EnablePetBattleGUI(bool show)
    {    
        // One switch for the general game HUD: false when a battle starts, true when it ends.
        // HideTracking takes the opposite sense, hence !show.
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
        
        GameFlow.HUDWindow.ShowSideBar(show);
        
        GameFlow.HUDWindow.ShowFullscreenButton(show);
        
        GameFlow.HUDWindow.ShowSettingsButton(show);
    }
    
    public void OnPetBattleInitBattle(bool isChallenger, string challengerName, string challengedName)
    {
        // Starts a battle: loads AI card data, decides AI mode, hides the normal HUD and the
        // follow camera, blocks input and opens the arena menu. OnPetBattleEndBattle undoes each
        // of these steps.
        _petBattlePetAICardCreator = new PetBattlePetAICardCreator();
        _petBattlePetAICardCreator.LoadXMLAndCreateCardObjects();

        GameObject ai = GameFlow.GetSceneObject(ARENA_AI_NPC_GOID);
        SkinnedMeshRenderer smr = ai.GetComponentInChildren<SkinnedMeshRenderer>();

        // Equal challenger and challenged names are the only test for an AI battle here.
        _isAIBattle = challengerName == challengedName;

        // The AI opponent's model is shown only in AI battles.
        smr.gameObject.active = _isAIBattle;
        smr.enabled = _isAIBattle;

        IsChallenger = isChallenger;

        ChallengerName = challengerName;

        ChallengedName = challengedName;

        EnablePetBattleGUI(false);

        // Input is blocked with this object as owner; OnPetBattleEndBattle releases it with the
        // same owner.
        GameFlow.InputController.BlockInput(true, this);

        // One-shot listener: OnMenuInstantiateDone removes itself once the arena menu reports it
        // has been built.
        GameFlow.HUDWindow.MenuInstantiateDone += OnMenuInstantiateDone;

        GameFlow.CameraManager.GetFollowCamGO().active = false;

        GameFlow.HUDWindow.OpenMenu(GameFlow.HUDWindow.PetBattleArena);

        SendAnalyticEvent("startMatch", string.Empty, 0);
    }

    public void OnPetBattleComplete(bool winner, int wins, int losses, bool surrendered, int petEggItemId, int bananas, int xp, int bp, int trophy, int totalTrophy )
    {
        // Sends matchEnd with detail "Complete" or "Quit" and the trophy count. SendAnalyticEvent
        // uses the detail as the event name.
        if(!surrendered)
            SendAnalyticEvent("matchEnd", "Complete", trophy);
        else
            SendAnalyticEvent("matchEnd", "Quit", trophy);

        // The result screen is shown by a coroutine on the HUD window, so it can be delayed.
        _petBattleArenaHudWindow.StartCoroutine(WaitForAnimationToEndToCompleteGame(winner, wins, losses, surrendered, petEggItemId, bananas, xp, bp, trophy, totalTrophy));
    }


    private IEnumerator  WaitForAnimationToEndToCompleteGame(bool winner, int wins, int losses, bool surrendered, int petEggItemId, int bananas, int xp, int bp, int trophy, int totalTrophy) 
    {
        // A surrender shows the result at once. Otherwise the result waits 4 seconds for the last
        // animations.
        if (!surrendered)
        {
            yield return new WaitForSeconds(4f);
        }

        _petBattleArenaHudWindow.DisplayWinner(winner, wins, losses, surrendered, petEggItemId, bananas, xp, bp, trophy, totalTrophy);
    }

    public void OnPetBattleEndBattle()
    {
        // Reverses OnPetBattleInitBattle: closes the arena menu, releases the input block,
        // restores the HUD and turns the follow camera back on.
        GameFlow.HUDWindow.QuitMenu(GameFlow.HUDWindow.PetBattleArena);
        
        GameFlow.InputController.BlockInput(false, this);

        EnablePetBattleGUI(true);

        GameFlow.CameraManager.GetFollowCamGO().active = true;
    }
    /// <summary>
    /// True from the end of a turn until the turn switch is applied. CheckUserPetSelection ignores
    /// clicks meanwhile.
    /// </summary>
    bool BlockTargetting = false;
    public void OnPetBattleEndTurn(bool myturn)
    {
        // Cancels a turn switch still pending from an earlier end-turn, so only the latest one is
        // applied.
        _petBattleArenaHudWindow.StopCoroutine("WaitForAnimationToEndToCompleteTurn");
        float timeLeft = 0; 
        if (LastPetThatUsedAttackAnim != -1)
        {
            // The delay covers the last attacker's sub-animation. For example, 1.5 s becomes 2.5 s
            // once the extra second below is added.
            timeLeft = _petInformation[LastPetThatUsedAttackAnim].GetAttackSubAnimationTime();
            LastPetThatUsedAttackAnim = -1;
        }
        else
        {
            Debug.Log("OnPetBattleEndTurn: lastPetUsedAttackAnim is Invalid");
        }
        
        BlockTargetting = true;
        _petBattleArenaHudWindow.HideTurnUI();

        timeLeft += 1f;
        PetBattleArenaHUDWindow.SetAnimationCompleteTimeLeft(timeLeft);

        // Starts the HUD window's coroutine of this name by string, which the StopCoroutine call
        // above can cancel on the next end-turn.
        PetBattleArenaHUDWindow.StartCoroutine("WaitForAnimationToEndToCompleteTurn", myturn);

        // In AI battles the opponent's move is computed on this client whenever the turn passes
        // away from the local player.
        if (!myturn && IsAIBattle)
        {
            PetBattleArenaHUDWindow.StartCoroutine(WaitAndSendAIResponse(timeLeft));
        }
    }
    
    public void WaitForAnimationToEndToCompleteTurn(bool myturn)
    {
        // Applied once the end-turn delay has passed: the HUD switches turns, local turns are
        // counted for analytics, and clicking is allowed again.
        _petBattleArenaHudWindow.SetTurn(myturn);
        
        if (myturn)
        {
            turnCount ++;
        }

        BlockTargetting = false;

        _isAIPlayerTurn = !myturn;
    }
    
    private IEnumerator WaitAndSendAIResponse(float timeLeft)
    {
        // Waits 2 s plus the end-turn delay. With timeLeft 2.5, the AI acts 4.5 s after the turn
        // ends.
        yield return new WaitForSeconds(2f + timeLeft);

        PlayEmoteOnAI("Thinking");

        PetBattleArenaHUDWindow.StopCoroutine("WaitAndSendAIResponse");

       // The AI plays EnemyPets, the challenged side, against Pets. A null result means no move
       // was chosen, so the AI skips its turn.
       PetBattlPetAIPlayer.ArenaPetAbilityWeight weight = AIPlayer.EvaluateAIStrategyInArena(EnemyPets, Pets);

        if(weight == null)
        {
            GameGlobals.PetBattleHandler.SendPetBattleSkipTurn(GameFlow.PlayerController.CharacterName);
            selectedPet = -1;
            yield return null;
            yield break;
        }

        selectedPet = weight.AIPetIndex;
        
        selectedAttack = weight.AbilityIndex;

        int target = weight.PlayerPetIndex;
        bool team = false;

        // An AI pet index equal to the player pet index is sent as a friendly-side target.
        if(weight.AIPetIndex == weight.PlayerPetIndex)
        {
            team = true;
        }
            
        // Area abilities replace the chosen target with -1, which OnPetBattlePreAttackResponse
        // turns into the middle slot of a side. team picks the side: the AI's own side only for
        // dmg shield aoe.
        string abilityType = GetAbilityType(selectedPet, selectedAttack);

        if(abilityType.Equals("aoe damage") || abilityType.Equals("aoe stun"))
        {
            target = -1;
            team = false;
        }
        else if(abilityType.Equals("dmg shield aoe"))
        {
            target = -1;
            team = true;
        }

        // Goes through the same pre-attack message as a human move, so the server's reply drives
        // the animation in both cases.
        PlayAttackAnimation(selectedPet, selectedAttack, target, team);

        selectedPet = -1;
        
        selectedAttack = -1;  
    }
    
    private void OnPetBattlePets(bool challengerTurn, int mypet1, int mypet2, int mypet3, int enemypet1, int enemypet2, int enemypet3 )
    {
        // Rebuilds both lists from the server's six item ids. Each pet starts at the health listed
        // for its item in the battle XML.
        _petBattleArenaHudWindow.HideSelectingLabels();
        
        Pets.Clear();
        
        EnemyPets.Clear();
        
        ItemDescription description = GameGlobals.ItemHandler.GetItemFromId(mypet1);
        
        PetBattlePetsXML.PetBattlePet petbattlepet = GameFlow.PetBattlePetsXML.PetBattlePetsDictionary[description.ItemId];
        
        // The third argument is the global index: 0 to 2 for these entries, 3 to 5 for the enemy
        // entries below.
        Pets.Add(new PetInfoState(description, petbattlepet.health, 0));
        
        description = GameGlobals.ItemHandler.GetItemFromId(mypet2);
        
        petbattlepet = GameFlow.PetBattlePetsXML.PetBattlePetsDictionary[description.ItemId];
        
        Pets.Add(new PetInfoState(description, petbattlepet.health, 1));
        
        description = GameGlobals.ItemHandler.GetItemFromId(mypet3);
        
        petbattlepet = GameFlow.PetBattlePetsXML.PetBattlePetsDictionary[description.ItemId];
        
        Pets.Add(new PetInfoState(description, petbattlepet.health, 2));
        
        description = GameGlobals.ItemHandler.GetItemFromId(enemypet1);
        
        petbattlepet = GameFlow.PetBattlePetsXML.PetBattlePetsDictionary[description.ItemId];
        
        EnemyPets.Add(new PetInfoState(description, petbattlepet.health, 3));
        
        description = GameGlobals.ItemHandler.GetItemFromId(enemypet2);
        
        petbattlepet = GameFlow.PetBattlePetsXML.PetBattlePetsDictionary[description.ItemId];
        
        EnemyPets.Add(new PetInfoState(description, petbattlepet.health, 4));
        
        description = GameGlobals.ItemHandler.GetItemFromId(enemypet3);
        
        petbattlepet = GameFlow.PetBattlePetsXML.PetBattlePetsDictionary[description.ItemId];
        
        EnemyPets.Add(new PetInfoState(description, petbattlepet.health, 5));
        
        // Needs both lists filled, since it reads names and item data for every slot.
        SpawnPets();

        //Delay for 1 second before unlocking the arena screen. 
        GameFlow.HUDWindow.Countdown.StartCountdown(1f, () => 
        {                                                  
            _petBattleArenaHudWindow.EnablePetBattleHud(true);
            _petBattleArenaHudWindow.InitPetBattleUI();

            // Runs after the one-second countdown. The turn is local when IsChallenger and
            // challengerTurn agree; for example, a challenged player gets the first move when
            // challengerTurn is false.
            if (IsChallenger)
            {
                _petBattleArenaHudWindow.SetTurn(challengerTurn);
            }
            else
            {
                _petBattleArenaHudWindow.SetTurn(!challengerTurn);
            }
        });
        
        // Logs one selection event per local slot. SendAnalyticEvent adds pet details only for
        // slots whose object has already loaded into _petInformation.
        if (IsChallenger)
        {
            SendAnalyticEvent("PetSelect", 0);
            
            SendAnalyticEvent("PetSelect", 1);
            
            SendAnalyticEvent("PetSelect", 2);
        }
        else
        {
            SendAnalyticEvent("PetSelect", 3);
            
            SendAnalyticEvent("PetSelect", 4);
            
            SendAnalyticEvent("PetSelect", 5);
        }
    }
    
    private void OnPetBattleDamaged(int pet, int damage, int health, int stunDuration, bool outOfSequence)
    {
        // Routes the global index to a list. Health is stored now, but the HUD bar only changes
        // when the delayed number appears.
        if(pet < Pets.Count)
        {
            Pets[pet].health = health;

            if(stunDuration > 0)
            {
                // The initiated flag makes the next stun countdown pass clear the flag instead of
                // counting down. A stun of 2 therefore lasts through that pass, then drops to 1
                // and then to 0.
                Pets[pet].stunDuration = stunDuration;

                Pets[pet].stunDurationInitiated = true;
            }

            // Emotes depend on which side was hit: one pair for a challenger-side pet, another for
            // a challenged-side pet. AI emotes play only in AI battles.
            PlayEmote("HeadbuttDizzy");

            PlayEmoteOnAI("Gleeful");
        }
        else
        {
            EnemyPets[pet - Pets.Count].health = health;

            if(stunDuration > 0)
            {
                EnemyPets[pet - Pets.Count].stunDuration = stunDuration;

                EnemyPets[pet - Pets.Count].stunDurationInitiated = true;
            }

            PlayEmote("Mock");

            PlayEmoteOnAI("Shy");
        }
        
        if(stunDuration > 0)
        {
            // Plays the stun action now and passes Idle with playNow false. Every reaction in this
            // class uses this action-then-Idle pair.
            PlayPetBattleAction(pet, PetBattleGlobalType.ArenaStun, true);

            PlayPetBattleAction(pet, PetBattleGlobalType.Idle, false);
            
            PetBattleArenaHUDWindow.SetPetStunned(pet, stunDuration);
            
            // The stun effect is parked on the pet until its stun counts down to 0.
            stunVFX[pet].transform.position = _petInformation[pet].PrefabObj.transform.position;

            _petBattleArenaHudWindow.FloatStun(pet);
        }
        
        if(damage > 0)
        {
            // Out-of-sequence hits skip the hit animation. Their number is added to
            // outOfSequenceMap and shown when the pet returns.
            if(!outOfSequence)
            {
                // Hit size threshold: 39 damage plays the small hit, 40 or more plays the large
                // one.
                if(damage < 40)
                {
                    PlayPetBattleAction(pet, PetBattleGlobalType.ArenaHitSmall, true);
                    
                    PlayPetBattleAction(pet, PetBattleGlobalType.Idle, false);
                }
                else
                {
                    PlayPetBattleAction(pet, PetBattleGlobalType.ArenaHitLarge, true);
                    
                    PlayPetBattleAction(pet, PetBattleGlobalType.Idle, false);
                }
            }
            
            //Spawn Float Numbers, after delay
            if(!outOfSequence)
            {
                // Damage is shown as a negative number after FLOAT_SEC_TO_WAIT_NUMBERS seconds.
                PetBattleArenaHUDWindow.StartCoroutine(WaitToSpawnFloatNumbers(pet, -damage));
            }
            else
            {
                AddOutOfSequence(pet, -damage);
            }
        }
        
        if(stunDuration > 0  || damage > 0)
        {
            // Any stun or damage flashes the pet red, in or out of sequence.
            _petInformation[pet].PlayPetFlashRed();
        }
    }
    
    private IEnumerator WaitToSpawnFloatNumbers(int pet, int val)
    {
        // Health is read after the wait, so the bar shows the latest value even if more events
        // arrived during it.
        yield return new WaitForSeconds(FLOAT_SEC_TO_WAIT_NUMBERS);
        _petBattleArenaHudWindow.FloatNumbers(pet, val);

        // Positive values are heals, which also get the heal label.
        if(val > 0)
        {
            _petBattleArenaHudWindow.FloatHeal(pet);
        }

        int health = 0;

        if(pet < Pets.Count)
        {
            health = Pets[pet].health;
        }
        else
        {
            health = EnemyPets[pet - Pets.Count].health;
        }

        PetBattleArenaHUDWindow.SetPetHealth(pet, health);
    }

    private void AddOutOfSequence(int pet, int val)
    {
        // Sums values per pet. For example, a -30 hit and then a +10 heal on the same pet leave
        // -20 to show.
        outOfSequenceMap[pet] = outOfSequenceMap.ContainsKey(pet) ? outOfSequenceMap[pet] + val : val;
    }
    
    private void OnPetBattleCooldown(int pet, int target, int cooldownRounds)
    {
        // Records a cooldown. The initiated flag makes the first following countdown pass skip it,
        // and cooldownShowIcon lets checkForApplyCooldownUI show the icon once.
        if(pet < Pets.Count)
        {
            Pets[pet].cooldown = cooldownRounds;
            
            Pets[pet].cooldownInitiated = true;

            Pets[pet].cooldownShowIcon = true;
        }
        else
        {
            EnemyPets[pet - Pets.Count].cooldown = cooldownRounds;

            EnemyPets[pet - Pets.Count].cooldownInitiated = true;

            EnemyPets[pet - Pets.Count].cooldownShowIcon = true;

        }
        
        // The effect and HUD timer appear now only when the pet targeted itself. Otherwise they
        // wait for checkForApplyCooldownUI when the pet returns.
        if(cooldownRounds > 0 && pet == target)
        {
            cooldownVFX[pet].transform.position = _petInformation[pet].PrefabObj.transform.position;
            //Cooldown Animation
            PetBattleArenaHUDWindow.SetPetCooldown(pet, cooldownRounds);
        }
    }
    
    private PetInfoState GetPetInfoState(int pet)
    {
        // Same routing as elsewhere: below Pets.Count reads Pets, anything else reads EnemyPets at
        // index minus Pets.Count.
        PetInfoState info = null;

        if (pet < Pets.Count)
        {
            info = Pets[pet];
        }
        else
        {
            info = EnemyPets[pet - Pets.Count];
        }
        
        return info;
    }
    
    private void MakePetInactive(int pet)
    {
        // Shifts the model by the item's InInventoryOffset in its own local space (Translate's
        // default) and flags it inactive. Only checkForPetInactiveState calls this, after testing
        // the flag, so the offset is applied at most once.
        PetInfoState info = GetPetInfoState(pet);
        
        info.inactive = true;
        Vector3 offset = info.itemDescription.InInventoryOffset;
        _petInformation[pet].PrefabObj.transform.Translate(new Vector3(offset.x,offset.y,offset.z));
    }
    
    private void MakePetActive(int pet)
    {
        PetInfoState info = GetPetInfoState(pet);
        // Returns early when the pet is not inactive, so an unshifted model is never moved back.
        // When inactive, the exact negative offset is applied.
        if(!info.inactive)
        {
            return;
        }
        info.inactive = false;
        Vector3 offset = info.itemDescription.InInventoryOffset;
        _petInformation[pet].PrefabObj.transform.Translate(new Vector3(-offset.x,-offset.y,-offset.z));
    }
    
    private void OnPetBattleKnockedOut(int pet, bool outOfSequence)
    {
        // Out-of-sequence knock-outs are held in petKnockedOutDelay. checkForApplyKnockedOutDelay
        // later calls this again with false.
        if(outOfSequence)
        {
            petKnockedOutDelay = pet;
            return;
        }
        
        string name = null;

        if (pet < Pets.Count)
        {
            Pets[pet].SetKnockedOut();
            // The health lost is shown as a negative number and health is set to 0. For example,
            // 35 remaining shows -35.
            int currHealth = Pets[pet].health;
            Pets[pet].health = 0;

            PetBattleArenaHUDWindow.StartCoroutine(WaitToSpawnFloatNumbers(pet, -currHealth));

            name = "challenger_" + pet;
            
            PlayEmote("Angry");

            PlayEmoteOnAI("Laughing");
        }
        else
        {
            EnemyPets[pet - Pets.Count].SetKnockedOut();
            int currHealth = EnemyPets[pet - Pets.Count].health;
            EnemyPets[pet - Pets.Count].health = 0;
            PetBattleArenaHUDWindow.StartCoroutine(WaitToSpawnFloatNumbers(pet, -currHealth));

            name = "challenged_" + pet;

            PlayEmote("Cheer01");

            PlayEmoteOnAI("Sad");

        }
        // Logged through the shared GameGlobals instance, with the pet index as the detail used to
        // look up pet data.
        GameGlobals.PetBattleArena.SendAnalyticEvent("KnockedOut", string.Empty, pet);

        PlayPetBattleAction(pet, PetBattleGlobalType.ArenaDeathIN, true);
        
        // The death effect waits for the length of the death animation just started, read from the
        // pet now.
        PetBattleArenaHUDWindow.StartCoroutine(WaitForDeathAnimToFinish(_petInformation[pet].CurrentPayingAnimationLength, pet));
        
        // A knocked-out pet loses every status effect and HUD timer.
        cooldownVFX[pet].transform.position = OFFSCREEN_VECTOR;
        
        stunVFX[pet].transform.position = OFFSCREEN_VECTOR;

        shieldVFX[pet].transform.position = OFFSCREEN_VECTOR;

        dmgShieldVFX[pet].transform.position = OFFSCREEN_VECTOR;
        
        PetBattleArenaHUDWindow.SetPetCooldown(pet, 0);
        
        PetBattleArenaHUDWindow.SetPetStunned(pet, 0);

        // Called once with damage 0 and once with damage 1, matching the two shield kinds the
        // shield handlers tell apart by damage > 0.
        PetBattleArenaHUDWindow.SetPetShielded(pet, 0, 0, 0);

        PetBattleArenaHUDWindow.SetPetShielded(pet, 0, 0, 1);

        Debug.Log("Pet Knocked Out: Index=" + pet);
    }
    
    private IEnumerator WaitForDeathAnimToFinish(float time, int pet)
    {
        // After the death animation, places the death particles at the pet, starts their emission
        // and hides the pet's mesh.
        yield return new WaitForSeconds(time);
        deathVFX[pet].transform.position = _petInformation[pet].PrefabObj.transform.position;
        deathVFX[pet].gameObject.GetComponentInChildren<ParticleEmitter>().emit = true;
        _petInformation[pet].GetComponentInChildren<SkinnedMeshRenderer>().enabled = false;
    }
    
    private void OnPetBattleMissed(int pet, int target)
    {
        bool same = false;

        // NUM_PETS marks the side boundary: attacker and target are on the same side when both are
        // below it or both are at or above it.
        if(pet < PetBattleArenaHUDWindow.NUM_PETS && target < PetBattleArenaHUDWindow.NUM_PETS)
        {
            same = true;
        }
        else if(pet >= PetBattleArenaHUDWindow.NUM_PETS && target >= PetBattleArenaHUDWindow.NUM_PETS)
        {
            same = true;
        }

        // Only a miss by the other side makes the target taunt.
        if(!same)
        {
            PlayPetBattleAction(target, PetBattleGlobalType.ArenaTaunt, true);

            PlayPetBattleAction(target, PetBattleGlobalType.Idle, false);
        }
        
        // The miss label appears after FLOAT_SEC_TO_WAIT seconds.
        PetBattleArenaHUDWindow.StartCoroutine(WaitToSpawnFloatingMiss(target));

        PlayEmote("Angry");

        PlayEmoteOnAI("Cheer");
    }
    
    private IEnumerator WaitToSpawnFloatingMiss(int target)
    {
        yield return new WaitForSeconds(FLOAT_SEC_TO_WAIT);
        _petBattleArenaHudWindow.OnMissMessage(target);
    }
    private void OnPetBattleHealed(int pet, int healed, int health, bool outOfSequence)
    {
        // Health comes from the server. healed is only the amount shown as a positive number.
        if(pet < Pets.Count)
        {
            Pets[pet].health = health;
        }
        else
        {
            EnemyPets[pet - Pets.Count].health = health;
        }
        
        // Out-of-sequence heals add to outOfSequenceMap and skip the heal animation. In-sequence
        // heals show after the usual delay.
        if(!outOfSequence)
        {
            PetBattleArenaHUDWindow.StartCoroutine(WaitToSpawnFloatNumbers(pet, healed));
        }
        else
        {
            AddOutOfSequence(pet, healed);
        }
        
        if(!outOfSequence)
        {
            PlayPetBattleAction(pet, PetBattleGlobalType.ArenaHeal, true);
            
            PlayPetBattleAction(pet, PetBattleGlobalType.Idle, false);
        }

        Debug.Log("Pet Healed: Index=" + pet + " healed:" + healed + " health:" + health);
    }
    
    private void OnPetBattleHide(int pet, int duration)
    {
        if(pet < Pets.Count)
        {
            // Stores the hide duration. A duration of 0 still reaches the HUD update at the end.
            Pets[pet].hidden = duration;

            if(duration > 0)
            {
                // Cleared rather than set, so the first following UpdateHidden pass already counts
                // this hide down.
                Pets[pet].hiddenInitiated = false;

                PlayEmote("MiniGameScore");

                PlayEmoteOnAI("Gangster");
            }
        }
        else
        {
            EnemyPets[pet - Pets.Count].hidden = duration;

            if(duration > 0)
            {
                EnemyPets[pet - Pets.Count].hiddenInitiated = false;

                PlayEmote("Angry");

                PlayEmoteOnAI("Cheer");
            }
        }

        if(duration > 0)
        {
            // A hide swaps the pet to the invisibility material and shows the hide label.
            EnableHide(_petInformation[pet]);

            _petBattleArenaHudWindow.FloatHide(pet);
        }
        
        PetBattleArenaHUDWindow.SetPetHidden(pet, duration);
    }
    
    public void EnableHide(PetBattleInformation petBattleInfo)
    {
        // Without a skinned mesh renderer in the pet, nothing changes.
        SkinnedMeshRenderer smr = petBattleInfo.GetComponentInChildren<SkinnedMeshRenderer>();
        
        if(smr == null)
        {
            Debug.Log("EnableHide: Failed to find renderer");

            return;
        }
        
        // Only the first original material is kept, so hiding an already hidden pet never saves
        // the invisibility material as original.
        if(petBattleInfo.OriginalMaterial == null)
        {
            petBattleInfo.OriginalMaterial = smr.material;
        }
        
        smr.material = GameFlow.InvisibilityManager.InvisibilityMaterial;
    }
    
    public void DisableHide(PetBattleInformation petBattleInfo)
    {
        // Puts back the material EnableHide saved.
        SkinnedMeshRenderer smr = petBattleInfo.GetComponentInChildren<SkinnedMeshRenderer>();
        
        if(smr == null)
        {
            Debug.Log("DisableHide: Failed to find renderer");

            return;
        }
        
        smr.material = petBattleInfo.OriginalMaterial;
    }
    
    private void OnPetBattlePetShielded(int pet, int duration, int mitigation, int damage, int castingPet, bool damageBlocked)
    {
        // Stores the shield state. Cleared initiated means the next UpdateShielded pass counts it
        // down at once.
        if(pet < Pets.Count)
        {
            Pets[pet].shielded = duration;

            Pets[pet].shieldedInitiated = false;

            Pets[pet].shieldedMitigation = mitigation;

            Pets[pet].shieldedDamage = damage;

            PlayEmote("MiniGameScore");
        }
        else
        {
            EnemyPets[pet - Pets.Count].shielded = duration;

            EnemyPets[pet - Pets.Count].shieldedInitiated = false;

            EnemyPets[pet - Pets.Count].shieldedMitigation = mitigation;

            EnemyPets[pet - Pets.Count].shieldedDamage = damage;

            PlayEmote("MiniGameScore");

            PlayEmoteOnAI("Talk01");

        }

        // A blocked hit shows the block label. It also suppresses the shield label below.
        if(damageBlocked)
        {
            _petBattleArenaHudWindow.FloatBlock(pet);
        }

        // damage > 0 marks a damage shield (dmgShieldVFX), otherwise a plain shield (shieldVFX). A
        // duration of 0 parks the matching effect.
        if(damage > 0)
        {
            if(duration > 0)
            {
                // A damage shield the caster put on itself waits in petShieldedDelay until the pet
                // returns, except in middle slots 1 and 4. For example, caster 0 on itself waits,
                // while caster 4 on itself plays now.
                if(pet == castingPet && pet != 1 && pet != 4)
                {
                    petShieldedDelay = pet;
                }
                else
                {
                    PlayPetBattleAction(pet, PetBattleGlobalType.ArenaShield, true);
                    
                    dmgShieldVFX[pet].transform.position = _petInformation[pet].PrefabObj.transform.position;
                    
                    if(!damageBlocked)
                    {
                        _petBattleArenaHudWindow.FloatShield(pet);
                    }
                    
                    // A damage shield replaces any plain shield effect on the pet.
                    shieldVFX[pet].transform.position = OFFSCREEN_VECTOR;
                }
            }
            else
            {
                dmgShieldVFX[pet].transform.position = OFFSCREEN_VECTOR;
            }
        }
        else if(duration > 0)
        {
            PlayPetBattleAction(pet, PetBattleGlobalType.ArenaShield, true);

            shieldVFX[pet].transform.position = _petInformation[pet].PrefabObj.transform.position;

            if(!damageBlocked)
            {
                _petBattleArenaHudWindow.FloatShield(pet);
            }

            dmgShieldVFX[pet].transform.position = OFFSCREEN_VECTOR;
        }
        else
        {
            shieldVFX[pet].transform.position = OFFSCREEN_VECTOR;
        }

        PetBattleArenaHUDWindow.SetPetShielded(pet, duration, mitigation, damage);
    }
    
    private void OnMenuInstantiateDone(string menuName, object data)
    {
        // Unsubscribes only when the arena menu reports, so other menus pass through without
        // effect.
        if (menuName == GameFlow.HUDWindow.PetBattleArena.MenuName)
        {
            
            GameFlow.HUDWindow.MenuInstantiateDone -= OnMenuInstantiateDone;
        }
        
    }
    
    public void OnHudEnabled(bool enabled)
    {
        // Called from outside to record whether the arena HUD is showing.
        IsHudEnabled = enabled;
    }
    
    public void SetupPetInformation(int numPets)
    {
        // Two sides, so 3 pets per side gives 6 slots. Must run before any pet spawns or any
        // handler indexes _petInformation.
        _petInformation = new PetBattleInformation[numPets * 2];
    }
    
    private void SpawnPets()
    {
        // Sets HUD names for every slot. Models are downloaded only for the side that is not
        // local: challenged entries when IsChallenger, challenger entries otherwise.
        PetBattleArenaHUDWindow.SetMonkeyNames(ChallengerName, ChallengedName);
        
        ItemDescription petDescription = null;
        
        for(int i = 0; i < (Pets.Count + EnemyPets.Count); ++i)
        {
            if(i < Pets.Count)
            {
                petDescription = Pets[i].itemDescription;
            }
            else
            {
                petDescription = EnemyPets[i - Pets.Count].itemDescription;
            }
            
            PetBattleArenaHUDWindow.SetPetName( i, petDescription.ItemName);
            
            bool canLoad = false;

            if(IsChallenger)
            {
                if(i >= Pets.Count)
                {
                    canLoad = true;
                }
            }
            else
            {
                if(i < Pets.Count)
                {
                    canLoad = true;
                }
            }
            
            if(petDescription != null && canLoad)
            {
                // The "itemId index" string travels as callback data and tells
                // OnPetBundleDownloadedCB which slot to fill.
                GameFlow.SceneData.AssetBundleDownloadManager.StartDownloadOfThisBundle(OnPetBundleDownloadedCB, petDescription.ItemId + " " + i, petDescription.PrefabName, false);
            }
        }
    }
    
    public void SpawnPet(ItemDescription petItem, int petIndex)
    {
        // Replacing a pet first drops the old one from the rental list, destroys its object and
        // clears the slot. The new object fills the slot when its bundle arrives.
        if(_petInformation[petIndex] != null)
        {
            _petBattleArenaHudWindow.RemoveRentalPet(_petInformation[petIndex].ItemId);
            GameObject.DestroyImmediate(_petInformation[petIndex].PrefabObj);
            _petInformation[petIndex] = null;
        }
        
        GameFlow.SceneData.AssetBundleDownloadManager.StartDownloadOfThisBundle(OnPetBundleDownloadedCB, 
                                                                                petItem.ItemId + " " + petIndex, 
                                                                                petItem.PrefabName,
                                                                                false);
    }

    public void UpdateCooldowns(bool myTurn)
    {
        // Counts down one side per call: the local side when myTurn is true, the other side
        // otherwise, with IsChallenger deciding which list that is. A cooldown of 2 set this turn
        // stays 2 on the first pass, then goes to 1 and then 0, reactivating the pet.
        if(myTurn)
        {
            if(IsChallenger)
            {
                int index = 0;
                
                foreach(PetInfoState info in Pets)
                {
                    if(info.cooldown > 0 && !info.cooldownInitiated)
                    {
                        --info.cooldown;
                        
                        // Reaching 0 undoes the inactive offset and removes the cooldown effect.
                        // MakePetActive only undoes an offset applied by an earlier
                        // MakePetInactive.
                        if(info.cooldown == 0)
                        {
                            MakePetActive(index);
                            
                            cooldownVFX[index].transform.position = OFFSCREEN_VECTOR;
                        }

                        PetBattleArenaHUDWindow.SetPetCooldown(index, info.cooldown);
                    }
                    else
                    {
                        // Also reached when the cooldown is already 0; clearing the flag then
                        // changes nothing else.
                        info.cooldownInitiated = false;
                    }
                    
                    ++index;
                }
            }
            else
            {
                // The challenged side's global indexes start at Pets.Count, so the HUD and effect
                // arrays line up.
                int index = Pets.Count;
                
                foreach(PetInfoState info in EnemyPets)
                {
                    if(info.cooldown > 0 && !info.cooldownInitiated)
                    {
                        --info.cooldown;
                        
                        if(info.cooldown == 0)
                        {
                            MakePetActive(index);
                            
                            cooldownVFX[index].transform.position = OFFSCREEN_VECTOR;
                        }

                        PetBattleArenaHUDWindow.SetPetCooldown(index, info.cooldown);
                    }
                    else
                    {
                        info.cooldownInitiated = false;
                    }
                    
                    ++index;
                }
            }
        }
        else
        {
            // On the other player's turn, the side that is not local counts down.
            if(IsChallenger)
            {
                int index = Pets.Count;
                
                foreach(PetInfoState info in EnemyPets)
                {
                    if(info.cooldown > 0 && !info.cooldownInitiated)
                    {
                        --info.cooldown;
                        
                        if(info.cooldown == 0)
                        {
                            MakePetActive(index);
                            
                            cooldownVFX[index].transform.position = OFFSCREEN_VECTOR;
                        }

                        PetBattleArenaHUDWindow.SetPetCooldown(index, info.cooldown);
                    }
                    else
                    {
                        info.cooldownInitiated = false;
                    }
                    
                    ++index;
                }
            }
            else
            {
                int index = 0;
                
                foreach(PetInfoState info in Pets)
                {
                    if(info.cooldown > 0 && !info.cooldownInitiated)
                    {
                        --info.cooldown;
                        
                        if(info.cooldown == 0)
                        {
                            MakePetActive(index);
                            
                            cooldownVFX[index].transform.position = OFFSCREEN_VECTOR;
                        }

                        PetBattleArenaHUDWindow.SetPetCooldown(index, info.cooldown);
                    }
                    else
                    {
                        info.cooldownInitiated = false;
                    }
                    
                    ++index;
                }
            }
        }
    }
    
    public void UpdateHidden(bool myTurn)
    {
        // Same side selection and initiated rule as UpdateCooldowns. Only the HUD count changes
        // here; the pet's material is left as it is.
        if(myTurn)
        {
            if(IsChallenger)
            {
                int index = 0;
                
                foreach(PetInfoState info in Pets)
                {
                    if(info.hidden > 0 && !info.hiddenInitiated)
                    {
                        --info.hidden;
                        
                        PetBattleArenaHUDWindow.SetPetHidden(index, info.hidden);
                    }
                    else
                    {
                        info.hiddenInitiated = false;
                    }
                    
                    ++index;
                }
            }
            else
            {
                int index = Pets.Count;
                
                foreach(PetInfoState info in EnemyPets)
                {
                    if(info.hidden > 0 && !info.hiddenInitiated)
                    {
                        --info.hidden;
                        
                        PetBattleArenaHUDWindow.SetPetHidden(index, info.hidden);
                    }
                    else
                    {
                        info.hiddenInitiated = false;
                    }
                    
                    ++index;
                }
            }
        }
        else
        {
            if(IsChallenger)
            {
                int index = Pets.Count;
                
                foreach(PetInfoState info in EnemyPets)
                {
                    if(info.hidden > 0 && !info.hiddenInitiated)
                    {
                        --info.hidden;
                        
                        PetBattleArenaHUDWindow.SetPetHidden(index, info.hidden);
                    }
                    else
                    {
                        info.hiddenInitiated = false;
                    }
                    
                    ++index;
                }
            }
            else
            {
                int index = 0;
                
                foreach(PetInfoState info in Pets)
                {
                    if(info.hidden > 0 && !info.hiddenInitiated)
                    {
                        --info.hidden;
                        
                        PetBattleArenaHUDWindow.SetPetHidden(index, info.hidden);
                    }
                    else
                    {
                        info.hiddenInitiated = false;
                    }
                    
                    ++index;
                }
            }
        }
    }
    
    private void UpdatePetsStun()
    {
        // Challenger-side stun countdown. At 0 the pet returns to idle, its stun effect is parked,
        // and any inactive offset is undone.
        int index = 0;
        
        foreach(PetInfoState info in Pets)
        {
            if(info.stunDuration > 0 && !info.stunDurationInitiated)
            {
                --info.stunDuration;
                
                if(info.stunDuration == 0)
                {
                    PlayPetBattleAction(index, PetBattleGlobalType.Idle, true);
                    
                    stunVFX[index].transform.position = OFFSCREEN_VECTOR;
                    MakePetActive(index);
                }
                
                PetBattleArenaHUDWindow.SetPetStunned(index, info.stunDuration);
            }
            else
            {
                info.stunDurationInitiated = false;
            }
            
            ++index;
        }
    }
    
    private void UpdateEnemyPetsStun()
    {
        // Challenged-side version, starting at global index Pets.Count.
        int index = Pets.Count;
        
        foreach(PetInfoState info in EnemyPets)
        {
            if(info.stunDuration > 0 && !info.stunDurationInitiated)
            {
                --info.stunDuration;
                
                if(info.stunDuration == 0)
                {
                    PlayPetBattleAction(index, PetBattleGlobalType.Idle, true);
                    MakePetActive(index);
                    
                    stunVFX[index].transform.position = OFFSCREEN_VECTOR;
                }
                
                PetBattleArenaHUDWindow.SetPetStunned(index, info.stunDuration);
            }
            else
            {
                info.stunDurationInitiated = false;
            }
            
            ++index;
        }
    }
    
    public void UpdateStun(bool myTurn)
    {
        // Local challenger on its own turn counts Pets; local challenged on its own turn counts
        // EnemyPets. The other player's turn counts the opposite list.
        if(myTurn)
        {
            if(IsChallenger)
            {
                UpdatePetsStun();
            }
            else
            {
                UpdateEnemyPetsStun();
            }
        }
        else
        {
            if(IsChallenger)
            {
                UpdateEnemyPetsStun();
            }
            else
            {
                UpdatePetsStun();
            }
        }
        
    }
    
    public void UpdateShielded(bool myTurn)
    {
        // The HUD is updated on every decrement. At 0 only the effect of the shield's kind is
        // parked: the damage shield when shieldedDamage > 0, the plain shield otherwise.
        if(myTurn)
        {
            if(IsChallenger)
            {
                int index = 0;
                
                foreach(PetInfoState info in Pets)
                {
                    if(info.shielded > 0 && !info.shieldedInitiated)
                    {
                        info.shielded--;
                        
                        PetBattleArenaHUDWindow.SetPetShielded(index, info.shielded, info.shieldedMitigation, info.shieldedDamage);
                        
                        if(info.shielded == 0)
                        {
                            if(info.shieldedDamage > 0)
                            {
                                dmgShieldVFX[index].transform.position = OFFSCREEN_VECTOR;
                            }
                            else
                            {
                                shieldVFX[index].transform.position = OFFSCREEN_VECTOR;
                            }
                        }
                    }
                    else
                    {
                        info.shieldedInitiated = false;
                    }
                    
                    ++index;
                }
            }
            else
            {
                int index = Pets.Count;
                
                foreach(PetInfoState info in EnemyPets)
                {
                    if(info.shielded > 0 && !info.shieldedInitiated)
                    {
                        info.shielded--;
                        
                        PetBattleArenaHUDWindow.SetPetShielded(index, info.shielded, info.shieldedMitigation, info.shieldedDamage);
                        
                        if(info.shielded == 0)
                        {
                            if(info.shieldedDamage > 0)
                            {
                                dmgShieldVFX[index].transform.position = OFFSCREEN_VECTOR;
                            }
                            else
                            {
                                shieldVFX[index].transform.position = OFFSCREEN_VECTOR;
                            }
                        }
                    }
                    else
                    {
                        info.shieldedInitiated = false;
                    }
                    
                    ++index;
                }
            }
        }
        else
        {
            if(IsChallenger)
            {
                int index = Pets.Count;
                
                foreach(PetInfoState info in EnemyPets)
                {
                    if(info.shielded > 0 && !info.shieldedInitiated)
                    {
                        info.shielded--;
                        
                        PetBattleArenaHUDWindow.SetPetShielded(index, info.shielded, info.shieldedMitigation, info.shieldedDamage);
                        
                        if(info.shielded == 0)
                        {
                            if(info.shieldedDamage > 0)
                            {
                                dmgShieldVFX[index].transform.position = OFFSCREEN_VECTOR;
                            }
                            else
                            {
                                shieldVFX[index].transform.position = OFFSCREEN_VECTOR;
                            }
                        }
                    }
                    else
                    {
                        info.shieldedInitiated = false;
                    }
                    
                    ++index;
                }
            }
            else
            {
                int index = 0;
                
                foreach(PetInfoState info in Pets)
                {
                    if(info.shielded > 0 && !info.shieldedInitiated)
                    {
                        info.shielded--;
                        
                        PetBattleArenaHUDWindow.SetPetShielded(index, info.shielded, info.shieldedMitigation, info.shieldedDamage);
                        
                        if(info.shielded == 0)
                        {
                            if(info.shieldedDamage > 0)
                            {
                                dmgShieldVFX[index].transform.position = OFFSCREEN_VECTOR;
                            }
                            else
                            {
                                shieldVFX[index].transform.position = OFFSCREEN_VECTOR;
                            }
                        }
                    }
                    else
                    {
                        info.shieldedInitiated = false;
                    }
                    
                    ++index;
                }
            }
        }
        
    }
    
    public void ShowWinningPetVFX()
    {
        // Spawned at a fixed world position and not kept by this class.
        UnityEngine.Object.Instantiate(PetBattleArenaHUDWindow.EndgameWinningVFX, new Vector3(-0.16f, -0.51f, -7.21f), Quaternion.identity);
        
    }
    
    public void OnPetBundleDownloadedCB(string assetName, object data)
    {
        // Builds one pet from a finished bundle, instantiating a copy of the bundle's main asset.
        PrefabInfo prefabInfo = GameFlow.SceneData.LevelData.PrefabLibs.GetPrefabByName(assetName);
        
        AssetBundleDownload download = GameFlow.SceneData.AssetBundleObjects[prefabInfo.Name];
        
        GameObject petObject = (GameObject)download.GetMainAsset();
        
        petObject = (GameObject)UnityEngine.Object.Instantiate(petObject);

        petObject.GetComponent<PetInformation>().enabled = false;
        
        PetBattleInformation info = petObject.GetComponent<PetBattleInformation>();
        
        string theData = (string)data;
        
        // data is the "itemId index" string, split on whitespace. For example, "1234 4" gives item
        // 1234 in slot 4, named challenged_4.
        string[] tokens = theData.Split();
        
        info.ItemId = System.Int32.Parse(tokens[0]);
        
        int index = System.Int32.Parse(tokens[1]);
        
        info.Index = index;
        
        if(index < Pets.Count)
        {
            petObject.name = "challenger_" + index;
        }
        else
        {
            petObject.name = "challenged_" + index;
        }
        
        
        // Layer 8 is the only layer CheckUserPetSelection raycasts against.
        petObject.layer = 8;
        
        info.PrefabObj = petObject;
        
        // The name is registered only if free, so a later copy in the same slot leaves the first
        // registration in place.
        if(GameFlow.SceneObjects.ContainsKey(petObject.name) == false)
        {    
            GameFlow.SceneObjects.Add(petObject.name, petObject);
        }
        
        _petInformation[index] = info;
        
        // The trigger box, 1.1 by 2 by 1 and raised 0.7 above the pivot, is what the click raycast
        // hits.
        BoxCollider boxCollider = petObject.AddComponent<BoxCollider>();
        
        if(boxCollider != null)
        {
            boxCollider.size = new Vector3(1.1f, 2f, 1f);
            boxCollider.isTrigger = true;
            boxCollider.center = new Vector3(0, 0.7f, 0);
        }
        
        // The builder reports back through petReadyCB.
        PetBattleBuilder petBuilder = new PetBattleBuilder(petObject, info, petReadyCB);
    }
    
    private void petReadyCB(bool success, PetBattleInformation petInfo, 
                            Dictionary<PetBattleArena.PetBattleGlobalType, List<PetAnimInfo>> globalDict, 
                            Dictionary<PetBattleArena.PetBattleAbilityIndex, List<PetAnimInfo>> abilityDict)
    {
        Debug.Log("petReadyCB: success=" + success + " petInfo=" + petInfo);
        
        // On success the animation tables are stored before any action is played, since
        // PlayPetBattleAction looks them up on the pet.
        if(success)
        {
            petInfo.AnimGlobalInfoByName = globalDict;
            petInfo.AnimAbilityInfoByName = abilityDict;
            
            Debug.Log("petReadyCB: Before Set");   

            PetBattleInformationSetPetPosition(petInfo);
            PetBattleInformationSetTargetPosition(petInfo, false);

            // Challenged-side pets get SetXScale applied.
            if(petInfo.Index >= PetBattleArenaHUDWindow.NUM_PETS)
            {
                petInfo.SetXScale();
            }

            Debug.Log("petReadyCB: After Set");   

            PlayPetBattleAction(petInfo.Index, PetBattleGlobalType.Idle, true);
            
            _petBattleArenaHudWindow.HidePetSelectionDragLabel(petInfo.Index);
            
            // -1 parks every drag highlight.
            UpdatePetSelectionDrag(-1, petInfo.transform.position);
            
            GameObject spawnCloud = UnityEngine.Object.Instantiate(_petBattleArenaHudWindow.petSpawnSmokeVFXPrefab, petInfo.transform.position, Quaternion.identity) as GameObject;
        }
        else
        {
            // A failed build destroys the new object.
            UnityEngine.Object.DestroyImmediate(petInfo.gameObject);
        }
    }
    
    public string GetSpawnPointFromIndex(int index)
    {
        // Maps a slot index to its spawn point path; GetIndexFromSpawnPoint is the inverse. An
        // out-of-range index gives null, and an unknown path gives -1.
        switch(index)
        {
        case 0:
            {
                return "Plane0/PetSpawnPoint_3546";
            }
            
        case 1:
            {
                return "Plane0/PetSpawnPoint_6574259";
            }
            
        case 2:
            {
                return "Plane0/PetSpawnPoint_6574260";
            }
            
        case 3:
            {
                return "Plane0/PetSpawnPoint_6574257";
            }
            
        case 4:
            {
                return "Plane0/PetSpawnPoint_6574258";
            }
            
        case 5:
            {
                return "Plane0/PetSpawnPoint_3547";
            }
            
            default:
            {
                return null;
            }
        }
    }
    
    public int GetIndexFromSpawnPoint(string spawn)
    {
        if(spawn.Equals("Plane0/PetSpawnPoint_3546"))
        {
            return 0;
        }
        else if(spawn.Equals("Plane0/PetSpawnPoint_6574259"))
        {
            return 1;
        }
        else if(spawn.Equals("Plane0/PetSpawnPoint_6574260"))
        {
            return 2;
        }
        else if(spawn.Equals("Plane0/PetSpawnPoint_6574257"))
        {
            return 3;
        }
        else if(spawn.Equals("Plane0/PetSpawnPoint_6574258"))
        {
            return 4;
        }
        else if(spawn.Equals("Plane0/PetSpawnPoint_3547"))
        {
            return 5;
        }
        else {
            return -1;
        }
    }
    
    public void PetBattleInformationSetTargetPosition(PetBattleInformation petInformation, bool petReturnCall)
    {
        // Turns the pet to face across the arena. The aim point is its spawn point plus Plane0's
        // position, moved 6 units along +x for slots 0 to 2 and -x for 3 to 5, at the pet's own
        // height so the turn stays level.
        int index = petInformation.Index;
        
        GameObject spawn = null;
        
        GameObject plane0 = GameObject.Find("Plane0");
        
        Vector3 spawnPos = Vector3.zero;
        
        switch(index)
        {
        case 0:
            {
                spawn = GameObject.Find("Plane0/PetSpawnPoint_3546");
                spawnPos = spawn.transform.position;
                spawnPos += plane0.transform.position;
                spawnPos.x += 6.0f;
                
                break;
            }

        case 1:
            {
                spawn = GameObject.Find("Plane0/PetSpawnPoint_6574259");
                spawnPos = spawn.transform.position;
                spawnPos += plane0.transform.position;
                spawnPos.x += 6.0f;
                
                break;
            }
            
        case 2:
            {
                spawn = GameObject.Find("Plane0/PetSpawnPoint_6574260");
                spawnPos = spawn.transform.position;
                spawnPos += plane0.transform.position;
                spawnPos.x += 6.0f;
                
                break;
            }
            
        case 3:
            {
                spawn = GameObject.Find("Plane0/PetSpawnPoint_6574257");
                spawnPos = spawn.transform.position;
                spawnPos += plane0.transform.position;
                spawnPos.x -= 6.0f;
                
                break;
            }
            
        case 4:
            {
                spawn = GameObject.Find("Plane0/PetSpawnPoint_6574258");
                spawnPos = spawn.transform.position;
                spawnPos += plane0.transform.position;
                spawnPos.x -= 6.0f;
                
                break;
            }
            
        case 5:
            {
                spawn = GameObject.Find("Plane0/PetSpawnPoint_3547");
                spawnPos = spawn.transform.position;
                spawnPos += plane0.transform.position;
                spawnPos.x -= 6.0f;
                
                break;
            }
            
        default:
            {
                // An unknown index aims at the origin, at the pet's height.
                spawnPos = Vector3.zero;
                break;
            }
        }
        
        spawnPos.y = petInformation.transform.position.y;
        
        petInformation.transform.LookAt(spawnPos);
        
        if(petReturnCall)
        {
            // When the pet returns, held effects replay in this order: knock-out, banked numbers,
            // shield, cooldown display, then the inactive offset.
            checkForApplyKnockedOutDelay(index);
            checkForApplyOutOfSequence(index);
            checkForApplyShieldDelay(index);

            checkForApplyCooldownUI(index);
            checkForPetInactiveState(index);
        }
    }

    public void checkForApplyOutOfSequence(int index)
    {
        // Shows this pet's banked total, then clears the whole map, including other pets' entries.
        if(outOfSequenceMap.ContainsKey(index))
        {
            PetBattleArenaHUDWindow.StartCoroutine(WaitToSpawnFloatNumbers(index, outOfSequenceMap[index]));
            outOfSequenceMap.Clear();
        }
    }
    
    private void checkForApplyShieldDelay(int pet)
    {
        // Plays the damage shield held by OnPetBattlePetShielded, but only for the pet that was
        // held.
        if(petShieldedDelay > -1)
        {
            if(petShieldedDelay == pet)
            {
                PlayPetBattleAction(pet, PetBattleGlobalType.ArenaShield, true);
                
                dmgShieldVFX[pet].transform.position = _petInformation[pet].PrefabObj.transform.position;
                
                _petBattleArenaHudWindow.FloatShield(pet);
                
                petShieldedDelay = -1;
            }
        }
    }

    private void checkForApplyKnockedOutDelay(int pet)
    {
        // Replays the held knock-out in sequence, then frees the slot.
        if(petKnockedOutDelay > -1)
        {
            if(petKnockedOutDelay == pet)
            {
                OnPetBattleKnockedOut(pet, false);

                petKnockedOutDelay = -1;
            }
        }
    }
    
    private void checkForApplyCooldownUI(int index)
    {
        PetInfoState pis = null;

        if (index < Pets.Count)
        {
            pis = Pets[index];
        }
        else
        {
            pis = EnemyPets[index - Pets.Count];
        }
        
        // Shows a deferred cooldown once: clearing cooldownShowIcon stops it from showing again on
        // the next return.
        if(pis.cooldownShowIcon && pis.cooldown > 0)
        {
            pis.cooldownShowIcon = false;
            cooldownVFX[index].transform.position = _petInformation[index].PrefabObj.transform.position;
            PetBattleArenaHUDWindow.SetPetCooldown(index, pis.cooldown);
        }
    }
    
    private void checkForPetInactiveState(int index)
    {
        PetInfoState pis = GetPetInfoState(index);
        
        // A pet still on cooldown or stunned gets the inactive offset when it returns, and only if
        // it has not got it already.
        if(pis.inactive == false)
        {
            if(pis.cooldown > 0)
            {
                MakePetInactive(index);
            }
            else if(pis.stunDuration > 0)
            {
                MakePetInactive(index);
            }
        }
    }
    
    public void PetBattleInformationSetPetPosition(PetBattleInformation petInformation)
    {
        // Places the pet on its spawn point plus Plane0's position. That position is kept as
        // InitialPetPositionOnPedestal.
        int index = petInformation.Index;
        
        GameObject spawn = null;
        
        GameObject plane0 = GameObject.Find("Plane0");
        
        Vector3 spawnPos = Vector3.zero;
        
        switch(index)
        {
        case 0:
            {
                spawn = GameObject.Find("Plane0/PetSpawnPoint_3546");
                spawnPos = spawn.transform.position;
                spawnPos += plane0.transform.position;
                break;
            }
            
        case 1:
            {
                spawn = GameObject.Find("Plane0/PetSpawnPoint_6574259");
                spawnPos = spawn.transform.position;
                spawnPos += plane0.transform.position;
                break;
            }
            
        case 2:
            {
                spawn = GameObject.Find("Plane0/PetSpawnPoint_6574260");
                spawnPos = spawn.transform.position;
                spawnPos += plane0.transform.position;
                break;
            }
            
        case 3:
            {
                spawn = GameObject.Find("Plane0/PetSpawnPoint_6574257");
                spawnPos = spawn.transform.position;
                spawnPos += plane0.transform.position;
                break;
            }
            
        case 4:
            {
                spawn = GameObject.Find("Plane0/PetSpawnPoint_6574258");
                spawnPos = spawn.transform.position;
                spawnPos += plane0.transform.position;
                break;
            }
            
        case 5:
            {
                spawn = GameObject.Find("Plane0/PetSpawnPoint_3547");
                spawnPos = spawn.transform.position;
                spawnPos += plane0.transform.position;
                break;
            }
            
        default:
            {
                spawnPos = Vector3.zero;
                break;
            }
        }
        
        petInformation.transform.position = spawnPos;
        
        petInformation.InitialPetPositionOnPedestal = spawnPos;
    }
    
    public string GetAbilityType(int petIndex, int selectedAttack)
    {
        // attack is 1-based, so attack 1 reads abilities[0]. The result is the XML type string
        // compared elsewhere, such as "aoe damage", "shield" or "dmg shield aoe".
        int itemId = 0;

        if(petIndex < Pets.Count)
        {
            itemId = Pets[petIndex].itemDescription.ItemId;
        }
        else
        {
            itemId = EnemyPets[petIndex - Pets.Count].itemDescription.ItemId;
        }

        return GameFlow.PetBattlePetsXML.PetBattlePetsDictionary[itemId].abilities[selectedAttack - 1].abilityType;
    }
    
    public void PerformAbility(int target, bool team)
    {
        // Sends the picked attack at a target. Passing false moves every availability ring and the
        // select ring offscreen, and the selection and ability buttons are reset once the message
        // is sent.
        GameFlow.HUDWindow.PlayUISound("PetArenaOnTargetSelect");

        UpdateAvailableSelection(false);

        _petBattleArenaHudWindow.CancelBattleTimer();

        PlayAttackAnimation(selectedPet, selectedAttack, target, team);
        selectedPet = -1;
        selectedAttack = -1;
        _petBattleArenaHudWindow.SetupAbilityButtons(false, 0, 0);
    }
    
    public void CheckUserPetSelection()
    {
        // Clicks count only on the local turn and outside the end-turn block.
        if(!myTurn)
        {
            return;
        }
        
        if(BlockTargetting)
        {
            return;
        }
        
        if(Input.GetMouseButtonDown(0))
        {
            // A click inside AbilityInspectBlock is ignored so it does not also pick a pet.
            if(!AbilityInspectBlock.Equals(Vector4.zero))
            {
                Vector3 resizedMousePosition = GameGlobals.ConvertMousePositionToGUISpace(Input.mousePosition);
                
                if(resizedMousePosition.x >= AbilityInspectBlock.x)
                {
                    if(resizedMousePosition.x <= AbilityInspectBlock.z)
                    {
                        // GUI y is flipped against a 600-unit height. For example, y 100 becomes
                        // 500 measured from the top.
                        float transformedY = 600f - resizedMousePosition.y;
                        
                        if(transformedY >= AbilityInspectBlock.y)
                        {
                            if(transformedY <= AbilityInspectBlock.w)
                            {
                                return;
                            }
                        }
                    }
                }
            }
            
            RaycastHit hitInfo;
            hitInfo = new RaycastHit();
            // The mask 1 << 8 limits hits to layer 8, where spawned pets are placed.
            bool hit = Physics.Raycast(GameGlobals.PetBattleArena.PetArenaLevelCamera.ScreenPointToRay(Input.mousePosition), out hitInfo, 
                                       Mathf.Infinity, 1 << 8);
            
            if(hit)
            {
                string name = hitInfo.transform.gameObject.name;
                
                // Matches both challenger_ and challenged_. The number after the underscore is the
                // global index.
                if(name.StartsWith("challenge"))
                {             
                    string[] tokens = name.Split(new char[] {'_'});
                    
                    int index = System.Int32.Parse(tokens[1]);
                    
                    // The click counts as targeting only when both a pet and an attack are picked.
                    bool target = false;
                    
                    if(selectedPet != -1 && selectedAttack != -1)
                    {
                        target = true;
                    }
                    
                    // With nothing picked IsFriendlyTarget returns true, so a plain click is
                    // checked as a friendly selection.
                    bool friendly = IsFriendlyTarget(target);
                    
                    bool status = CheckTargetAvailability(index, target, friendly);
                    
                    if(!status)
                    {
                        GameFlow.HUDWindow.PlayUISound("PetArenaOnInactiveSelect");

                        return;
                    }
                    
                    // Own-side clicks pick a pet unless a friendly ability is ready, which is then
                    // cast on it. Other-side clicks only cast a hostile ability.
                    if(index < Pets.Count)
                    {
                        if(IsChallenger)
                        {                            
                            if(friendly && selectedPet != -1 && selectedAttack != -1)
                            {
                                //perform ability
                                PerformAbility(index, true);
                            }
                            else
                            {                                
                                SelectPet(index, true, hitInfo);
                            }
                        }
                        else
                        {
                            if(selectedPet != -1 && selectedAttack != -1 && !friendly)
                            {
                                //perform ability
                                PerformAbility(index, false);
                            }
                        }
                    }
                    else
                    {                        
                        if(GameGlobals.PetBattleArena.IsChallenger)
                        {
                            if(selectedPet != -1 && selectedAttack != -1 && !friendly)
                            {
                                //perform ability
                                PerformAbility(index, false);
                            }
                        }
                        else
                        {
                            if(friendly && selectedPet != -1 && selectedAttack != -1)
                            {
                                //perform ability
                                PerformAbility(index, true);
                            }
                            else
                            {
                                SelectPet(index, false, hitInfo);
                            }
                        }
                    }
                }
            }
        }
    }
    
    private void SelectPet(int index, bool isChallenger, RaycastHit hitInfo)
    {
        // Clears target markers, stores the pick, rings the clicked pet and fills the ability
        // buttons for its item.
        GameFlow.HUDWindow.PlayUISound("PetArenaOnPetSelect");

        DisableTargetSelection();
        
        selectedPet = index;
        
        petSelectHighlight.transform.position = hitInfo.transform.position;
        
        int itemId = 0;

        if(isChallenger)
        {
            itemId = GameGlobals.PetBattleArena.Pets[index].itemDescription.ItemId;
        }
        else
        {
            itemId = GameGlobals.PetBattleArena.EnemyPets[index - Pets.Count].itemDescription.ItemId;
        }

        _petBattleArenaHudWindow.SetupAbilityButtons(true, index, itemId);
    }
    
    public bool IsFriendlyTarget(bool target)
    {
        // Only hide, direct heal and shield aim at one's own side. Without a target pick the
        // answer is true.
        if(target)
        {               
            string abilityType = GetAbilityType(selectedPet, selectedAttack);
            
            if(abilityType.Equals("hide") || abilityType.Equals("direct heal") || abilityType.Equals("shield"))
            {
                return true;
            }
            else
            {
                return false;
            }
        }
        else
        {
            return true;
        }
    }

    public bool CheckTargetHighlightAvailability(int index, bool friendly)
    {
        // The marker rule: knocked-out pets are never marked, and hidden pets only for friendly
        // abilities. Cooldown and stun do not matter here.
        PetInfoState pis = null;
        
        if(index < Pets.Count)
        {
            pis = Pets[index];
        }
        else
        {
            pis = EnemyPets[index - Pets.Count];
        }
        
        if(pis.knockedOut)
        {
            return false;
        }
        
        if(pis.hidden > 0 && !friendly)
        {
            return false;
        }

        return true;
    }
    
    public bool CheckTargetAvailability(int index, bool target, bool friendly) 
    {
        if(selectedAttack != -1)
        {
            // A hostile ability pointed at the picker's own side counts as a plain selection, so a
            // pet there on cooldown or stunned is refused.
            if(selectedPet < Pets.Count)
            {
                if(index < Pets.Count)
                {
                    if(!friendly)
                    {
                        target = false;
                    }
                }
            }
            else
            {
                if(index >= Pets.Count)
                {
                    if(!friendly)
                    {
                        target = false;
                    }
                }
            }
        }
        
        PetInfoState pis = null;
        
        if(index < Pets.Count)
        {
            pis = Pets[index];
        }
        else
        {
            pis = EnemyPets[index - Pets.Count];
        }

        if(pis.knockedOut)
        {
            return false;
        }

        // Cooldown and stun block only plain selections. A picked attack may still target such a
        // pet.
        if(pis.cooldown > 0 && !target)
        {
            return false;
        }

        if(pis.stunDuration > 0 && !target)
        {
            return false;
        }

        if(pis.hidden > 0 && !friendly)
        {
            return false;
        }

        return true;
    }
    
    public bool isFriendlyAOE(int pet, int attack)
    {
        // True only for dmg shield aoe, the single area ability aimed at one's own side.
        string abilityType = GameGlobals.PetBattleArena.GetAbilityType(pet, attack);
        
        if(abilityType.Equals("dmg shield aoe"))
        {
            return true;
        }
        else
        {
            return false;
        }
    }
    
    private void PlayAttackAnimation(int pet, int attack, int target, bool team)
    {
        Debug.Log("PlayAttackAnimation: pet = " + pet + " attack " + attack + " target= " + target);
        
        // Only sends; the animation waits for OnPetBattlePreAttackResponse. The stored pet lets
        // OnPetBattleEndTurn size its delay.
        LastPetThatUsedAttackAnim = pet;
        
        GameGlobals.PetBattleHandler.SendPetBattlePreAttack(GameFlow.PlayerController.CharacterName, pet, attack, target, team);
    }
    
    private IEnumerator WaitForSelfAbilityToFinish()
    {
        // Hides the ability slider 1.5 seconds after it starts.
        yield return new WaitForSeconds(FLOAT_SEC_TO_WAIT + 0.5f);
        PetBattleArenaHUDWindow.HideAbilitySlider();
    }
    
    public void OnPetBattlePreAttackResponse(int pet, int attack, int target, bool team)
    {
        Debug.Log("#$#$#$#$#$#$#$OnPetBattlePreAttackResponse: pet=" + pet + " attack= " + attack + " target= " + target + "team=" + team);
        
        bool self = false;
        
        // The slider's self flag is true for challenged-side attackers.
        if(pet >= PetBattleArenaHUDWindow.NUM_PETS)
        {
            self = true;
        }
        
        ItemDescription itemDescription = null;
        
        if(pet < PetBattleArenaHUDWindow.NUM_PETS)
        {
            itemDescription = Pets[pet].itemDescription;
        }
        else
        {
            itemDescription = EnemyPets[pet - Pets.Count].itemDescription;
        }
        
        string nmId = itemDescription.PrefabName;
        
        // Looks up the ability's display name with the same 1-based rule as GetAbilityType.
        string abilityName = GameFlow.PetBattlePetsXML.PetBattlePetsDictionary[itemDescription.ItemId].abilities[attack-1].abilityDisplayName;
        
        _petBattleArenaHudWindow.ShowAbilitySlider(self, nmId, abilityName);
        
        bool petOwner = false;
        
        if(pet < Pets.Count)
        {
            if(IsChallenger)
            {
                petOwner = true;
            }
        }
        else
        {
            // In AI battles this client drives the challenged side, so its pets count as owned
            // here too.
            if(!IsChallenger || IsAIBattle)
            {
                petOwner = true;
            }
        }


        DisableTargetSelection();
        
        // The attacker stops 1.2 units short of the target position.
        float LENGTH_TOWARDS_TARGET = 1.2f;
        
        _petInformation[pet].PlayPetBattleAttack(attack, true);
        
        Vector3 targetPos = Vector3.zero;
        
        int petMovingTowardsTarget = target;
        
        // For an area move, -1 aims at a side's middle slot. For example, pet 0 with a hostile
        // area ability moves toward slot 4.
        if(target == -1)
        {
            if(team)
            {
                //target friendly side
                if(pet < Pets.Count)
                {
                    targetPos = _petInformation[CHALLENGER_PET_TWO_INDEX].transform.position;
                    petMovingTowardsTarget = CHALLENGER_PET_TWO_INDEX;
                }
                else
                {
                    targetPos = _petInformation[CHALLENGED_PET_TWO_INDEX].transform.position;
                    petMovingTowardsTarget = CHALLENGED_PET_TWO_INDEX;
                }
            }
            else
            {
                //target enemy side
                if(pet < Pets.Count)
                {
                    targetPos = _petInformation[CHALLENGED_PET_TWO_INDEX].transform.position;
                    petMovingTowardsTarget = CHALLENGED_PET_TWO_INDEX;
                }
                else
                {
                    targetPos = _petInformation[CHALLENGER_PET_TWO_INDEX].transform.position;
                    petMovingTowardsTarget = CHALLENGER_PET_TWO_INDEX;
                }
            }
        }
        else
        {
            //perform targeting on actual target
            targetPos = _petInformation[target].transform.position;
        }
        
        _petInformation[pet].MovePetToTarget(targetPos, LENGTH_TOWARDS_TARGET, petOwner, attack, pet, target, petMovingTowardsTarget);
    }
    
    public void PlayPetBattleAction(int pet, PetBattleGlobalType animType, bool playNow)
    {
        // Passes the action to the pet's own player, which needs the animation tables from
        // petReadyCB.
        _petInformation[pet].PlayPetBattleAction(animType, playNow);
    }
    
    public void UpdateAvailableSelection(bool myTurn)
    {
        // Covers the local side only. availableHighlightIndex maps each slot to a ring from 0; for
        // example, challenged slot 4 uses ring 1.
        int start = 0;
        
        int end = PetBattleArenaHUDWindow.NUM_PETS;
        
        int availableHighlightIndex = 0;
        
        if(!IsChallenger)
        {
            start = PetBattleArenaHUDWindow.NUM_PETS;
            
            end = start * 2;
        }
        
        for(int i = start; i < end; ++i)
        {
            // Each slot is checked as a plain friendly selection. Any unavailable slot also parks
            // the select ring.
            if(myTurn && CheckTargetAvailability(i, false, true))
            {
                petAvailableHighlight[availableHighlightIndex].transform.position = _petInformation[i].PrefabObj.transform.position;
            }
            else
            {
                petAvailableHighlight[availableHighlightIndex].transform.position = OFFSCREEN_VECTOR;
                
                petSelectHighlight.transform.position = OFFSCREEN_VECTOR;
            }
            
            ++availableHighlightIndex;
        }
    }
    
    public void DisableTargetSelection()
    {
        // Parks every friendly and enemy target marker.
        for(int i = 0; i < PetBattleArenaHUDWindow.NUM_PETS; ++i)
        {
            targetFriendly[i].transform.position = OFFSCREEN_VECTOR;
            
            targetEnemy[i].transform.position = OFFSCREEN_VECTOR; 
        }
    }
    
    public void RemoveAllPetHighlights() {
        
        // Parks the select ring and every target marker.
        petSelectHighlight.transform.position = OFFSCREEN_VECTOR;
        
        DisableTargetSelection();
    }
    
    public void ShowAOETargets(string abilityType)
    {
        // The range of slots to mark depends on the local side and the ability. A local challenger
        // marks 0 to 2 for dmg shield aoe and 3 to 5 otherwise; a local challenged player marks
        // the reverse.
        bool friendly = false;
        
        if(abilityType.Equals("dmg shield aoe"))
        {
            friendly = true;
        }
        
        int start = 0;
        
        int end = PetBattleArenaHUDWindow.NUM_PETS;
        
        int index = 0;
        
        if(IsChallenger)
        {
            if(!friendly)
            {
                start = PetBattleArenaHUDWindow.NUM_PETS;
                
                end = start * 2;
            }
        }
        else
        {
            if(friendly)
            {
                start = PetBattleArenaHUDWindow.NUM_PETS;

                end = start * 2;
            }
        }
        
        for(int i = start; i < end; ++i)
        {
            targetFriendly[index].transform.position = OFFSCREEN_VECTOR;
            
            targetEnemy[index].transform.position = OFFSCREEN_VECTOR;

            if(CheckTargetHighlightAvailability(i, friendly))
            {
                if(friendly)
                {
                    targetFriendly[index].transform.position = _petInformation[i].PrefabObj.transform.position;
                    
                }
                else
                {
                    targetEnemy[index].transform.position = _petInformation[i].PrefabObj.transform.position;
                }
            }
            
            ++index;
        }
    }
    
    public void UpdateTargetSelection()
    {
        // Same marking as ShowAOETargets, but friendliness comes from the picked attack.
        bool friendly = IsFriendlyTarget(true);
        
        int start = 0;
        
        int end = PetBattleArenaHUDWindow.NUM_PETS;
        
        int index = 0;
        
        if(IsChallenger)
        {
            if(!friendly)
            {
                start = PetBattleArenaHUDWindow.NUM_PETS;
                
                end = start * 2;
            }
        }
        else
        {
            if(friendly)
            {
                start = PetBattleArenaHUDWindow.NUM_PETS;
                
                end = start * 2;
            }
        }
        
        for(int i = start; i < end; ++i)
        {
            targetFriendly[index].transform.position = OFFSCREEN_VECTOR;
            
            targetEnemy[index].transform.position = OFFSCREEN_VECTOR;
            
            if(CheckTargetHighlightAvailability(i, friendly))
            {
                if(friendly)
                {
                    targetFriendly[index].transform.position = _petInformation[i].PrefabObj.transform.position;
                }
                else
                {
                    targetEnemy[index].transform.position = _petInformation[i].PrefabObj.transform.position;
                }
            }
            
            ++index;
        }
    }
    
    //EMOTE
    
    public void PlayEmote(string emoteName)
    {
        // Plays the emote on the local avatar and sends a sync event for it.
        GameFlow.StateActEmote.SetEmoteChosen(emoteName, -1.0f);
        
        AvatarSyncEventGenerator gen = GameFlow.Player.GetComponent<AvatarSyncEventGenerator>();
        
        gen.GenerateEmoteEvent(emoteName, true);
    }

    public void PlayEmoteOnAI(string emoteName)
    {
        // Only AI battles have an AI opponent model to animate.
        if(!IsAIBattle)
        {
            return;
        }
        
        GameObject ai = GameFlow.GetSceneObject(ARENA_AI_NPC_GOID);

        EmotionController ec = ai.GetComponent<EmotionController>();

        ec.PlaySpecificAnimation(emoteName);
    }
    
    //Drag UPDATE
    
    public void UpdatePetSelectionDrag(int petIndex, Vector3 pos)
    {
        // Parks every availability ring, then places the one for petIndex at pos. An index above
        // NUM_PETS is shifted down by NUM_PETS, and -1 leaves all rings parked.
        if(petIndex > PetBattleArenaHUDWindow.NUM_PETS)
        {
            petIndex -= PetBattleArenaHUDWindow.NUM_PETS;
        }
        
        for(int i = 0; i < PetBattleArenaHUDWindow.NUM_PETS; ++i)
        {
            petAvailableHighlight[i].transform.position = OFFSCREEN_VECTOR;
            
            
            
            if(i == petIndex)
            {
                petAvailableHighlight[i].transform.position = pos;
            }
        }
    }
    
    //ARENA HIGHLIGHTS

    public void ShowSelectionSide()
    {
        // Lights the local side's highlight: 01 for the challenger, 02 for the challenged.
        if(IsChallenger)
        {
            ArenaTurnHighlight01.SetActiveRecursively(true);
            
            ArenaTurnHighlight02.SetActiveRecursively(false);
        }
        else
        {
            ArenaTurnHighlight01.SetActiveRecursively(false);
            
            ArenaTurnHighlight02.SetActiveRecursively(true);
        }
    }

    public void UpdateArenaHighlights(bool myTurn)
    {
        // Lights the highlight of the side whose turn it is: 01 for the challenger side, 02 for
        // the challenged side.
        if(IsChallenger)
        {
            if(myTurn)
            {
                ArenaTurnHighlight01.SetActiveRecursively(true);
                
                ArenaTurnHighlight02.SetActiveRecursively(false);
            }
            else
            {
                ArenaTurnHighlight01.SetActiveRecursively(false);
                
                ArenaTurnHighlight02.SetActiveRecursively(true); 
            }
        }
        else
        {
            if(myTurn)
            {
                ArenaTurnHighlight01.SetActiveRecursively(false);
                
                ArenaTurnHighlight02.SetActiveRecursively(true);
            }
            else
            {
                ArenaTurnHighlight01.SetActiveRecursively(true);
                
                ArenaTurnHighlight02.SetActiveRecursively(false); 
            }
        }
    }
    //KontagentFunctions

    public void SendAnalyticEvent(string pageName)
    {
        // Short form with no detail text and a detail number of 0.
        SendAnalyticEvent(pageName, string.Empty, 0);
    }
    
    public void SendAnalyticEvent(string pageName, int detail)
    {
        // Short form with a number detail only.
        SendAnalyticEvent(pageName, string.Empty, detail);
    }
    
    public void SendAnalyticEvent(string eventName, string detail1, int detail2 = 0)
    {
        // Defaults: the subtype is the match type from GetMatchType, turn is 0, and level is the
        // player's global level. The cases below rewrite these per event.
        string pageName = "PetMasters";
        string subType1 = "MGPlay";
        string subType2 = GetMatchType();
        string subType3 = eventName;
        int turn = 0;
        ushort level = (ushort)(GameGlobals.CharacterInfos.PlayerInfos.Character).GlobalLevel;

        switch(eventName)
        {
            case "KnockedOut":
            case "PetSelect":

                // For these two events detail2 is a global slot index. An unloaded slot keeps the
                // default subtypes.
                PetBattleInformation info = _petInformation[detail2];

                if(info != null)
                {
                    subType1 = eventName;

                    PetBattlePetsXML.PetBattlePet petbattlepet = GameFlow.PetBattlePetsXML.PetBattlePetsDictionary[info.ItemId];
                    if(petbattlepet != null)
                    {
                        subType2 = petbattlepet.species;
                        // For example, species cat at tier 2 becomes event cat_2Selected with
                        // subtype cat_own, or cat_rent for a rental pet.
                        eventName = subType2 + "_" + petbattlepet.tier + "Selected";
                    }
                    else
                    {
                        subType2 = info.name;
                    }
                    if(PetBattleArenaHUDWindow.IsRentalPet(info.ItemId))
                    {
                        subType2 += "_rent";
                    }
                    else
                    {
                        subType2 += "_own";
                    }
                }

                break;
            case "matchNotFound":
                subType1 = eventName;

                // matchNotFound sends Configuration.LoginHost as the event name, the current hour
                // (0 to 23) as the level, and detail1 as the subtype.
                eventName = Configuration.LoginHost;
                level = (ushort) System.DateTime.Now.Hour;
                subType2 = detail1;
            break;
            
            case "matchInvite":
                //detail 1 is type of prefilled message
                eventName = detail1;
                // matchInvite sends detail1 as the event name under the ChallengeSelect subtype.
                subType1 = "ChallengeSelect";
            break;

            case "startMatch":
                // For example, a hard AI match gives subtype matchStartHard.
                subType2 = "matchStart" + subType2;
                break;

            case "matchEnd":

                 // matchEnd uses detail1 (Complete or Quit) as the event name, a subtype such as
                 // matchEndChallenge, and the local turn count.
                 eventName = detail1;

                 subType2 = "matchEnd" + subType2;
                 turn = turnCount;

                break;
        }

        // Every event goes to the same analytics page name; a case above may have changed any of
        // the values.
        Analytics.Kontagent.TrackCustomEvent(eventName, pageName, subType1, subType2, turn, level, null);
    }

    private string GetMatchType()
    {
        // AI battles report their difficulty and player matches report Challenge. Any other
        // difficulty value gives an empty string.
        string subType = string.Empty;
        
        if(_isAIBattle)
        {
            switch(AiDifficulty)
            {
            case Difficulty.EASY:
                {
                    subType = "Easy";
                    break;
                }
                
            case Difficulty.MED:
                {
                    subType = "Medium";
                    break;
                }
                
            case Difficulty.HARD:
                {
                    subType = "Hard";
                    break;
                }
            default:
                break;
            }
        }
        else
        {
            Debug.Log("------->>>>>> GetMatchType 4");
            subType = "Challenge";
        }
        
        
        return subType;
    }
}

/*
 * Drives one arena pet's on-screen behaviour each frame. It plays queued animation clips one after
 * another, slides the pet between its pedestal and an attack spot over PET_MOVE_TIME_SEC, and
 * briefly tints its mesh red. PlayPetBattleAttack and PlayPetBattleAction pick clip names from the
 * two lookup dictionaries and either play them at once or queue them; an attack's follow-up clips
 * go in a separate sub-queue. MovePetToTarget stores the move and attack arguments that Update
 * then acts on. When the outbound move ends, Update sends the attack to the battle handler and
 * plays follow-up clips from the sub-queue, then moves the pet back to the pedestal, where it
 * switches to Idle.
 */
using System.Collections.Generic;

using UnityEngine;

public class PetBattleInformation : MonoBehaviour
{
    /// <summary>
    /// Seconds the mesh stays red after PlayPetFlashRed before Update resets it to white.
    /// </summary>
    public const float RED_FLASH_TIME_DURATION = 0.5f;
    /// <summary>
    /// Duration in seconds of each lerp started by MovePetToTarget. It is also subtracted from the
    /// out clip's length so that the trip home ends as that clip ends.
    /// </summary>
    public const float PET_MOVE_TIME_SEC = 0.3f;

    #region Properties

    /// <summary>
    /// Item Id (not instance id)
    /// </summary>
    private int _itemId = -1;
    public int ItemId
    {
        get { return _itemId; }
        set { _itemId = value; }
    }

    // Index of pet in the arena, 0 - PET_NUMBERS
    private int _index = -1;
    public int Index
    {
        get { return _index; }
        set { _index = value; }
    }

    // Pet asset prefab
    private GameObject _prefabObj;
    public GameObject PrefabObj
    {
        get { return _prefabObj; }
        set { _prefabObj = value; }
    }

    private AnimationController _petBattleAnimController;
    /// <summary>
    /// Current pet animation controller
    /// </summary>
    public AnimationController PetBattleAnimController
    {
        get { return _petBattleAnimController; }
        set { _petBattleAnimController = value; }
    }

    private SoundController _petBattleSoundController;
    /// <summary>
    /// Current pet sound controller
    /// </summary>
    public SoundController PetBattleSoundController
    {
        get { return _petBattleSoundController; }
        set { _petBattleSoundController = value; }
    }

    private ParticlesController _petBattleParticlesController;
    /// <summary>
    /// Current pet particles controller
    /// </summary>
    public ParticlesController PetBattleParticlesController
    {
        get { return _petBattleParticlesController; }
        set { _petBattleParticlesController = value; }
    }

    /// <summary>
    /// Gets the current paying animation length.
    /// </summary>
    /// <value>The length of the current paying animation</value>
    public float CurrentPayingAnimationLength
    {
        get
        {
            // Length in seconds of the clip started last, as stored by whichever play path ran
            // last. For a single-clip attack played now, it is that length less 0.6, floored at 0.
            return nextAnimationChangeDelay;
        }
    }

    /// <summary>
    /// Clip lists per global action; PlayPetBattleAction uses only the first entry's Type name as
    /// the clip name.
    /// </summary>
    private Dictionary<PetBattleArena.PetBattleGlobalType, List<PetAnimInfo>> _animGlobalInfoByName;
    public Dictionary<PetBattleArena.PetBattleGlobalType, List<PetAnimInfo>> AnimGlobalInfoByName
    {
        get { return _animGlobalInfoByName; }
        set { _animGlobalInfoByName = value; }
    }

    /// <summary>
    /// Clip lists per ability slot. PlayPetBattleAttack prefixes each entry's Type name with the
    /// slot name: the first entry is the main clip and later entries become follow-up clips.
    /// </summary>
    private Dictionary<PetBattleArena.PetBattleAbilityIndex, List<PetAnimInfo>> _animAbilityInfoByName;
    public Dictionary<PetBattleArena.PetBattleAbilityIndex, List<PetAnimInfo>> AnimAbilityInfoByName
    {
        get { return _animAbilityInfoByName; }
        set { _animAbilityInfoByName = value; }
    }

    public string AnimBankNameGlobal = string.Empty;
    public string AnimBankNameAbility = string.Empty;
    public string SkinMeshBankName = string.Empty;
    public string SkinMeshName = string.Empty;
    public string VFXBankNameAbility = string.Empty;
    public string SFXBankNameGlobal = string.Empty;
    public string SFXBankNameAbility = string.Empty;

    #endregion

    /// <summary>
    /// Pet LOCAL initial position on the center of the pedestal (NOT World, NOT UI position)
    /// </summary>
    public Vector3 InitialPetPositionOnPedestal = Vector3.zero;

    /// <summary>
    /// Time.time when the current clip started; with nextAnimationChangeDelay it decides when the
    /// next queued or follow-up clip may start.
    /// </summary>
    private float lastAnimChangeTime;
    private float nextAnimationChangeDelay;
    /// <summary>
    /// Sum of the main attack clip and all its follow-up clip lengths; with firstAnimChangeTime it
    /// lets GetAttackSubAnimationTime report the time left in the whole chain.
    /// </summary>
    private float totalAnimationChangeDelay;
    private float firstAnimChangeTime;
    /// <summary>
    /// True while Update is lerping the pet. It is cleared when the lerp is done and any pending
    /// first follow-up clip has started.
    /// </summary>
    private bool startPetMove;
    private float startPetMoveTime;
    /// <summary>
    /// Seconds after the move starts at which the return logic may begin. Above 0 marks an outbound
    /// attack trip, during which PlayPetBattleAction is ignored; 0 marks a trip home or a plain
    /// move.
    /// </summary>
    private float petReturnStartTime;
    /// <summary>
    /// Seconds after the out clip started at which the pet heads home; 0 means no such return is
    /// scheduled.
    /// </summary>
    private float waitToReturnForOutAnimation;
    /// <summary>
    /// Arguments saved by MovePetToTarget for the attack send and for FixOrientation.
    /// </summary>
    private bool petMoveSendAttack;
    private int petMoveAttack;
    private int petMovePet;
    private int petMoveTarget;
    private int petMoveOrientTarget;
    /// <summary>
    /// Set when the attack is sent and cleared when the move home starts; GetAttackSubAnimationTime
    /// returns 0 while it is false.
    /// </summary>
    private bool waitForAnimationActive = false;
    /// <summary>
    /// Clips waiting to play in order once the current one ends; filled only when playNow is false.
    /// </summary>
    private List<string> animationsQueued = new List<string>();
    /// <summary>
    /// Follow-up clips of an attack chain; while any remain, the normal queue is held back.
    /// </summary>
    private List<string> subAnimationsQueued = new List<string>();

    /// <summary>
    /// LOCAL position of pet for attack animation
    /// </summary>
    private Vector3 startPetLocation = Vector3.zero;
    /// <summary>
    /// LOCAL position of pet to move to attack target
    /// </summary>
    private Vector3 targetPetLocation = Vector3.zero;

    /// <summary>
    /// Time.time when the red flash began; 0 means no flash is pending.
    /// </summary>
    private float redColorFlashStartTime;

    // Use this for initialization
    void Start()
    {

    }

    // Update is called once per frame
    void Update()
    {
        // Motion
        lock (animationsQueued)
        {
            // A queued clip starts only when no follow-up clips are pending and the current clip's
            // full length has passed. For example, a 1.2 s clip started at t=10 lets the next one
            // start on the first frame after t=11.2.
            if (animationsQueued.Count > 0 && subAnimationsQueued.Count == 0 && Time.time - lastAnimChangeTime > nextAnimationChangeDelay)
            {
                string animName = animationsQueued[0];
                animationsQueued.RemoveAt(0);
                // Rewinding first makes the clip start from its beginning even if it is already
                // playing.
                PetBattleAnimController.Rewind(animName);
                PetBattleAnimController.CrossFade(animName, 0.25f);
                lastAnimChangeTime = Time.time;

                nextAnimationChangeDelay = PetBattleAnimController.GetLength(animName);
            }
        }

        if (startPetMove)
        {
            // Fraction of the move done: 0.15 s in gives 0.5. It is clamped at 1 so the pet stops
            // exactly on the target.
            float lerpDelta = (Time.time - startPetMoveTime) / PET_MOVE_TIME_SEC;
            if (lerpDelta >= 1f)
            {
                lerpDelta = 1f;
                // A move with no return time is the trip home. Arriving ends the move, tells the
                // arena the pet is back, and switches to Idle at once.
                if (petReturnStartTime == 0f)
                {
                    startPetMove = false;
                    PetBattleParticlesController.StopAllParticles();
                    GameGlobals.PetBattleArena.PetBattleInformationSetTargetPosition(this, true);
					// This call plays because petReturnStartTime is 0 here; PlayPetBattleAction
					// returns early otherwise.
					PlayPetBattleAction(PetBattleArena.PetBattleGlobalType.Idle, true);
                }
                else
                {
                    lock (subAnimationsQueued)
                    {
						// On an attack trip, the pet holds at the target until the main clip's
						// length has passed since the move began. The first follow-up clip then
						// replaces it and is removed from the sub-queue.
						if (subAnimationsQueued.Count > 0)
						{
	                        if (Time.time - startPetMoveTime > nextAnimationChangeDelay)
	                        {
	                            startPetMove = false;
	                            // Turns the pet sideways toward its orient target before the
	                            // follow-up clip plays.
	                            FixOrientation();
	                            PetBattleParticlesController.StopAllParticles();
	                            string animName = subAnimationsQueued[0];
	                            subAnimationsQueued.RemoveAt(0);
	                            PetBattleAnimController.CrossFade(animName, 0.25f);
	                            lastAnimChangeTime = Time.time;

	                            nextAnimationChangeDelay = PetBattleAnimController.GetLength(animName);
	                        }
						}
						else
						{
							// With no follow-up clips, the move ends at once and the pet only
							// turns to face sideways.
							startPetMove = false;
							FixOrientation();
						}
                    }
                    // Runs once, on the first frame the lerp reaches its end, even if the
                    // follow-up clip is still waiting. waitForAnimationActive then lets
                    // GetAttackSubAnimationTime report the time left.
                    if (petMoveSendAttack)
                    {
                        petMoveSendAttack = false;
                        waitForAnimationActive = true;
                        GameGlobals.PetBattleHandler.SendPetBattleAttack(GameFlow.PlayerController.CharacterName, petMoveAttack, petMovePet, petMoveTarget);
                    }
                }

            }
            // Lerps the world position from the recorded start; at delta 1 this keeps the pet on
            // the target while it waits.
            transform.position = Vector3.Lerp(startPetLocation, targetPetLocation, lerpDelta);
        }

        // Starts the way home on an attack trip once petReturnStartTime seconds have passed since
        // the move began and the current clip has ended. Requiring waitToReturnForOutAnimation to
        // be 0 stops this from firing again after an out clip is scheduled.
        if (petReturnStartTime > 0f && waitToReturnForOutAnimation == 0f && (Time.time - startPetMoveTime > petReturnStartTime && Time.time - lastAnimChangeTime >= nextAnimationChangeDelay))
        {
            lock (subAnimationsQueued)
            {
                // If a follow-up clip is left, it plays as the out clip and the return is delayed
                // so the 0.3 s move ends with it. A 1.0 s clip gives a wait of 0.7 s; a 0.25 s
                // clip gives -0.05, which is raised to 0.1.
                if (subAnimationsQueued.Count > 0)
                {
                    PetBattleParticlesController.StopAllParticles();
                    string animName = subAnimationsQueued[0];
                    PetBattleAnimController.CrossFade(animName, 0.25f);
                    lastAnimChangeTime = Time.time;
                    nextAnimationChangeDelay = PetBattleAnimController.GetLength(animName);
                    waitToReturnForOutAnimation = nextAnimationChangeDelay - PET_MOVE_TIME_SEC;
                    if (waitToReturnForOutAnimation <= 0f)
                    {
                        waitToReturnForOutAnimation = 0.1f;
                    }
                    // Zeroing this ends the attack trip, so this block stops matching and global
                    // actions may play again.
                    petReturnStartTime = 0f;
                }
                else
                {
                    waitForAnimationActive = false;
                    PetBattleArena.PetBattleArenaHUDWindow.HideAbilitySlider();
                    // With nothing left to play, the pet goes home now; a return time of 0 makes
                    // the lerp end run the arrival path.
                    MovePetToTarget(InitialPetPositionOnPedestal, 0f, false, 0, 0, 0, 0);
                }
                // Empties the sub-queue in both branches, so the normal queue can run again.
                subAnimationsQueued.Clear();
            }
        }

        //move back to position
        if (waitToReturnForOutAnimation > 0f && Time.time - lastAnimChangeTime >= waitToReturnForOutAnimation)
        {
            // Fires once the out clip has run for waitToReturnForOutAnimation seconds.
            // MovePetToTarget resets that value to 0, so the move home starts only once.
            waitForAnimationActive = false;
            PetBattleArena.PetBattleArenaHUDWindow.HideAbilitySlider();
            MovePetToTarget(InitialPetPositionOnPedestal, 0f, false, 0, 0, 0, 0);
        }

        // Restores white once RED_FLASH_TIME_DURATION has passed; a flash at t=4.0 clears on the
        // first frame after t=4.5.
        if (redColorFlashStartTime > 0f && Time.time - redColorFlashStartTime > RED_FLASH_TIME_DURATION)
        {
			// Uses the first skinned mesh under this object, the same one PlayPetFlashRed tinted.
			SkinnedMeshRenderer petBody = GetComponentInChildren<SkinnedMeshRenderer>();
			petBody.material.color = Color.white;
			redColorFlashStartTime = 0f;
        }
    }

    /// <summary>
    /// Turns the pet to look 12 units along world x from its own position, so it faces left or
    /// right without tilting. Indices below NUM_PETS form one side. A pet on that side looks toward
    /// -x if its orient target is on the same side and +x otherwise; a pet on the other side does
    /// the opposite. For example, a pet below NUM_PETS whose orient target is at or above NUM_PETS
    /// looks toward +x.
    /// </summary>
    void FixOrientation()
    {
        Vector3 petTargetLook = transform.position;
        float amount = 12f;
        if (petMovePet < PetBattleArena.PetBattleArenaHUDWindow.NUM_PETS)
        {
            if (petMoveOrientTarget < PetBattleArena.PetBattleArenaHUDWindow.NUM_PETS)
            {
                petTargetLook.x -= amount;
            }
            else
            {
                petTargetLook.x += amount;
            }
        }
        else
        {
            if (petMoveOrientTarget >= PetBattleArena.PetBattleArenaHUDWindow.NUM_PETS)
            {
                petTargetLook.x += amount;
            }
            else
            {
                petTargetLook.x -= amount;
            }
        }
        transform.LookAt(petTargetLook);
    }

    /// <summary>
    /// Gets the attack sub animation time.
    /// </summary>
    /// <returns>Attack animation execution time</returns>
    public float GetAttackSubAnimationTime()
    {
        // Returns the time left in the attack chain: the chain total minus the time since the main
        // clip started, floored at 0. A 2.5 s chain checked 1.0 s in returns 1.5; it returns 0
        // before the attack is sent and after the move home starts.
        if (!waitForAnimationActive)
        {
            return 0f;
        }

        float remainingAnimTime = totalAnimationChangeDelay - (Time.time - firstAnimChangeTime);
        if (remainingAnimTime < 0f)
        {
            remainingAnimTime = 0f;
        }
        return remainingAnimTime;
    }

    /// <summary>
    /// Plays the pet battle attack.
    /// </summary>
    /// <returns>The pet battle attack.</returns>
    /// <param name="attack">Attack.</param>
    public float PlayPetBattleAttack(int attack, bool playNow)
    {
        // Attack 2 and 3 pick slots two and three; any other value, including 0 or 1, falls back
        // to slot one.
        PetBattleArena.PetBattleAbilityIndex abilityIndex = PetBattleArena.PetBattleAbilityIndex.PetArenaAbility01;
        if(attack == 2)
            abilityIndex = PetBattleArena.PetBattleAbilityIndex.PetArenaAbility02;
        else if(attack == 3)
            abilityIndex = PetBattleArena.PetBattleAbilityIndex.PetArenaAbility03;
        // A missing slot or an empty list plays nothing and returns 0.
        List<PetAnimInfo> animActions = AnimAbilityInfoByName.ContainsKey(abilityIndex) ? AnimAbilityInfoByName[abilityIndex] : null;
        if (animActions != null && animActions.Count > 0)
        {
            string anim = animActions[0].Type.ToString();
			anim = abilityIndex.ToString() + anim;
            if (!string.IsNullOrEmpty(anim))
            {
                // Drops follow-up clips of any earlier attack chain before queuing or playing this
                // one.
                subAnimationsQueued.Clear();
                lock (animationsQueued)
                {
                    if (playNow)
                    {
                        // Playing now discards queued clips and restarts the timing fields from
                        // this clip.
                        animationsQueued.Clear();
                        PetBattleAnimController.CrossFade(anim, 0.25f);
                        lastAnimChangeTime = Time.time;

                        nextAnimationChangeDelay = PetBattleAnimController.GetLength(anim);
                        totalAnimationChangeDelay = nextAnimationChangeDelay;
                        firstAnimChangeTime = Time.time;
                        Debug.Log("TotalAnimChange: " + totalAnimationChangeDelay);

                        // Later entries become follow-up clips, each adding its length to the
                        // chain total.
                        if (animActions.Count > 1)
                        {
                            for (int i = 1; i < animActions.Count; i++)
                            {
                                anim = animActions[i].Type.ToString();
								anim = abilityIndex.ToString() + anim;
                                lock (subAnimationsQueued)
                                {
                                    subAnimationsQueued.Add(anim);
                                    totalAnimationChangeDelay += PetBattleAnimController.GetLength(anim);
                                    Debug.Log("TotalAnimChange: sub " + i + ": " + totalAnimationChangeDelay);
                                }
                            }
                        }
                        else
                        {
                            // A lone clip reports 0.6 s less than its length, floored at 0: a 1.0
                            // s clip returns 0.4 and a 0.5 s clip returns 0.
                            nextAnimationChangeDelay -= 0.6f;
                            if (nextAnimationChangeDelay < 0f)
                            {
                                nextAnimationChangeDelay = 0f;
                            }
                        }

                        // With follow-up clips, this is the full length of the main clip.
                        return nextAnimationChangeDelay;
                    }
                    else
                    {
                        // A queued attack takes only the main clip, queues no follow-ups, and
                        // returns 0.
                        animationsQueued.Add(anim);
                    }
                }
            }
        }
        return 0f;
    }

    /// <summary>
    /// Moves the pet to target.
    /// </summary>
    /// <param name="_targetLocation">Target position</param>
    /// <param name="returnTime">Time to interpolate between current and target position</param>
    /// <param name="sendAttack">Sends actual attack ability to the server when achieve target position if true</param>
    /// <param name="attack">Attack (if must send)</param>
    /// <param name="pet">Index of pet that use ability (if must send attack)</param>
    /// <param name="target">Attack target (if must send attack)</param>
    /// <param name="orientTarget">Attack orient target (if must send attack)</param>
    public void MovePetToTarget(Vector3 _targetLocation, float returnTime, bool sendAttack, int attack, int pet, int target, int orientTarget)
    {
        PetBattleParticlesController.StopAllParticles();

        // Records the current world position as the lerp start and turns the pet to face the
        // target at once; Update does the rest each frame.
        startPetMove = true;
        startPetMoveTime = Time.time;
        startPetLocation = transform.position;
        targetPetLocation = _targetLocation;
        transform.LookAt(targetPetLocation);
        // A returnTime above 0 makes this an attack trip; 0 makes the lerp end run the
        // arrival-home path.
        petReturnStartTime = returnTime;
        petMoveSendAttack = sendAttack;
        petMoveAttack = attack;
        petMovePet = pet;
        petMoveTarget = target;
        petMoveOrientTarget = orientTarget;
        // Cancels any scheduled out-clip return so the check in Update cannot start a second move.
        waitToReturnForOutAnimation = 0f;
    }

    /// <summary>
    /// Plays the pet battle action.
    /// </summary>
    /// <param name="animType">Animation type</param>
    public void PlayPetBattleAction(PetBattleArena.PetBattleGlobalType animType, bool playNow)
    {
        // Ignored during an attack trip so global clips cannot interrupt the attack.
        if (petReturnStartTime > 0f)
        {
            return;
        }
        List<PetAnimInfo> animActions = AnimGlobalInfoByName.ContainsKey(animType) ? AnimGlobalInfoByName[animType] : null;
        if (animActions != null && animActions.Count > 0)
        {
            string anim = animActions[0].Type.ToString();
            if (!string.IsNullOrEmpty(anim))
            {
                // Any pending follow-up clips are dropped, which also lets the normal queue run.
                subAnimationsQueued.Clear();
                lock (animationsQueued)
                {
                    if (playNow)
                    {
                        // Playing now discards queued clips; otherwise the clip waits its turn in
                        // Update.
                        animationsQueued.Clear();
                        PetBattleAnimController.CrossFade(anim, 0.25f);
                        lastAnimChangeTime = Time.time;

                        nextAnimationChangeDelay = PetBattleAnimController.GetLength(anim);
                    }
                    else
                    {
                        animationsQueued.Add(anim);
                    }
                }
            }
        }
    }

    /// <summary>
    /// Sets the local scale on X axis to negative, to flip pet by X
    /// </summary>
    public void SetXScale()
    {
        // Flips only when x is not already negative, so repeated calls keep the pet mirrored
        // rather than flipping it back.
        if (transform.localScale.x >= 0f)
        {
            transform.localScale = new Vector3(-transform.localScale.x, transform.localScale.y, transform.localScale.z);
        }
    }

    /// <summary>
    /// Plays the pet flash red.
    /// </summary>
    public void PlayPetFlashRed()
    {
		// Update turns the tint back to white RED_FLASH_TIME_DURATION seconds after the time
		// stored here; a new flash restarts that timer.
		SkinnedMeshRenderer petBody = GetComponentInChildren<SkinnedMeshRenderer>();
		petBody.material.color = Color.red;
        redColorFlashStartTime = Time.time;
    }

    public Material OriginalMaterial;

}

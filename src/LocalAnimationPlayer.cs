/*
 * Plays an object's interaction animation sequence alongside the player, with Start registering an
 * idle loop and the start, loop and end clips with the AnimationController. PlayStart moves the
 * player next to the object, optionally blocks input and forces the player's direction, sets a
 * follow camera, and plays the start clip with the loop queued after it. On the first frame the
 * loop is current, Update pushes a sync event for TargetLevel01Id and, if a companion event
 * matches this object, opens the companion dialog, whose close handler calls PlayEnd. Once the end
 * clip stops, Update restores input, camera, shadow and any replaced object, and activates
 * TargetToActivate.
 */
using System;
using UnityEngine;

using CompanionDefines;

[AddComponentMenu("GameObjects/Misc/LocalAnimationPlayer")]
public class LocalAnimationPlayer : DataComponentAccessor
{
    /////////////////////////////////////////////////////////
    // Variables
    /////////////////////////////////////////////////////////

    // PUBLIC FIELDS

    // Settings from editor
    [MQ]
    public bool BlockInputWhileAnimation = false;

    [MQ]
    public bool ForcePlayerDirection = false;

    public AnimationClip IdleAnimation;

    /// <summary>
    /// PlayStart and PlayEnd skip whichever of these three clips is null.
    /// </summary>
    public AnimationClip InteractionStart;
    public AnimationClip InteractionLoop;
    public AnimationClip InteractionEnd;

    // Monkey events to be played by the player's avatar

    public string MonkeyInteractionEmote;
    public string MonkeyInteractionEmoteEnd;

    // Settings from the lua script
    [MQ]
    public int ReplacingObjectId = -1;

    [MQ]
    public string TargetLevel01Id = string.Empty;

    /// <summary>
    /// Passed unchanged to the player controller's ForceDirectionX when ForcePlayerDirection is
    /// set.
    /// </summary>
    [MQ]
    public int ForcedDirection = -1;

    /// <summary>
    /// Only x is used, as an offset from this object's x position.
    /// </summary>
    [MQ]
    public Vector2 PlayerOffset = Vector2.zero;

    [MQ]
    public int TargetToActivate = -1;

    // PRIVATE FIELDS

    // Companion event reference (to track the active event data for use after dialog closes
    private CompanionEvent _activeCompanionEvent;

    // Animation control reference
    private AnimationController _animationController;

    // Feedback variables
    private bool _dialogLaunched = false;
    /// <summary>
    /// Starts true and is cleared once the end clip finishes, so the end handling in Update runs at
    /// most once.
    /// </summary>
    private bool _activated = true;
    
    /////////////////////////////////////////////////////////
    // Start
    /////////////////////////////////////////////////////////
    private void Start()
    {
        _animationController = GetComponent<AnimationController>();
        if (_animationController != null)
        {
            _animationController.RegisterAnimation(base.gameObject.animation);

            // Idle plays at once only when AddAnim reports success for it.
            if (_animationController.AddAnim(IdleAnimation, "Idle", WrapMode.Loop))
            {
                _animationController.Play("Idle");
            }

            // ClampForever holds the start and end clips on their last frame instead of wrapping.
            _animationController.AddAnim(InteractionStart, "InteractionStart", WrapMode.ClampForever);

            _animationController.AddAnim(InteractionLoop, "InteractionLoop", WrapMode.Loop);

            _animationController.AddAnim(InteractionEnd, "InteractionEnd", WrapMode.ClampForever);
        }

        // -1 means no replaced object; otherwise this object's model stays hidden until PlayStart
        // swaps it in for the object with that id.
        if (ReplacingObjectId != -1)
        {
            SkinnedMeshRenderer tmpRenderer = GetComponentInChildren<SkinnedMeshRenderer>();
            tmpRenderer.enabled = false;
        }
    }

    /////////////////////////////////////////////////////////
    // Update
    /////////////////////////////////////////////////////////
    
    private void Update()
    {
        // End of animation
        if (_activated && _animationController.IsCurrentlyPlayingName("InteractionEnd") && !_animationController.IsPlaying("InteractionEnd"))
        {
            _activated = false;

            if (ReplacingObjectId != -1)
            {
                SkinnedMeshRenderer tmpRenderer = GetComponentInChildren<SkinnedMeshRenderer>();
                tmpRenderer.enabled = false;

                // The replaced object is shown again and this one hidden, undoing the swap made in
                // PlayStart.
                GameObject tmpReplaced = GameFlow.GetSceneObject(ReplacingObjectId.ToString());
                tmpReplaced.GetComponentInChildren<SkinnedMeshRenderer>().enabled = true;
            }

            if (GameFlow.CameraManager != null)
            {
                // Remove Slave Follow Cam
                GameFlow.CameraManager.RemoveFollowCamInfo(this);
            }

            // Releases the tutorial focus and the input block taken in PlayStart, with this as the
            // same owner.
            if (BlockInputWhileAnimation)
            {
                TutorialData.ResetTutorialFocus();
                GameFlow.InputController.BlockInput(false, this);
            }

            if (TargetToActivate != -1)
            {
                GameObject tmpObject = GameFlow.GetSceneObject(TargetToActivate.ToString());
                if (tmpObject != null)
                {
                    tmpObject.active = true;

                    tmpObject.SendMessage("ActivateObject", null, SendMessageOptions.DontRequireReceiver);
                }
            }

            GameFlow.SlaveController.ForceHideShadow(false);
        }

        // Companion event
        if (!_dialogLaunched && _animationController.IsCurrentlyPlayingName("InteractionLoop"))
        {
            // Set dialog sequence as started
            _dialogLaunched = true;

            // Activate trigger
            Trigger_SyncEvent tmpEvent = new Trigger_SyncEvent(TargetLevel01Id, Clock.time, false, string.Empty, true);
            // _dialogLaunched makes this block run once; the sync event fires as soon as the loop
            // starts, whether or not a dialog follows.
            GameFlow.RoomManager.PushEvent(tmpEvent);

            // Check for companion events
            ObjectUniqueId tmpUniqueId = gameObject.GetComponent<ObjectUniqueId>();

            // Companion events are keyed by level index and object id joined with an underscore,
            // so level 3 with id "42" gives "3_42".
            int tmpCurrentLevelIndex = GameFlow.WorldGraph.LevelIDFromName(GameFlow.SceneData.LevelNameInLevelEditor);
            _activeCompanionEvent = GameFlow.CompanionEvents.CompanionEventValidation(tmpCurrentLevelIndex.ToString() + "_" + tmpUniqueId.ObjectId);

            // If there's a companion event, open the text dialog for it (the dialog box manages the subsequent firing of the concluding animation)
            if (_activeCompanionEvent != null)
            {
                // Removing before adding keeps the handler subscribed only once, even if this
                // block runs again.
                GameFlow.HUDWindow.MenuInstantiateDone -= OpenMenuLoadedCompanionDialog;

                GameFlow.HUDWindow.MenuInstantiateDone += OpenMenuLoadedCompanionDialog;

                GameFlow.HUDWindow.OpenMenu(GameFlow.HUDWindow.CompanionDialog);
            }
        }
    }

    /////////////////////////////////////////////////////////
    // Animations
    /////////////////////////////////////////////////////////
    public void PlayStart()
    {
        // The Idle clip is set to the replaced object's "activated" time before the two models
        // swap visibility.
        if (ReplacingObjectId != -1)
        {
            GameObject tmpObject = GameFlow.GetSceneObject(ReplacingObjectId.ToString());

            AnimationController tmpController = tmpObject.GetComponent<AnimationController>();
            float tmpTime = tmpController.GetTime("activated");

            _animationController.SetTime("Idle", tmpTime);

            SkinnedMeshRenderer tmpRenderer = tmpObject.GetComponentInChildren<SkinnedMeshRenderer>();
            tmpRenderer.enabled = false;

            tmpRenderer = GetComponentInChildren<SkinnedMeshRenderer>();
            tmpRenderer.enabled = true;
        }

        if (BlockInputWhileAnimation)
        {
            TutorialData.SetTutorialFocus(base.gameObject);
            GameFlow.InputController.BlockInput(true, this);
        }

        // The follow cam is registered with this as owner and removed in Update after the end
        // clip.
        if (GameFlow.CameraManager)
        {
            // Add Slave Follow Cam
            GameFlow.CameraManager.GetFollowCam().SetCamSetting(FollowCamDefines.FollowCamModes.NPC, FollowCamDefines.FollowCamPriority.Low, GameFlow.Player.transform, 0.5f, this);
        }

        if (ForcePlayerDirection)
        {
            GameFlow.PlayerController.ForceDirectionX = ForcedDirection;
        }

        // The shadow stays hidden until the end handling in Update turns it back on.
        GameFlow.SlaveController.ForceHideShadow(true);

        GameFlow.SlaveController.GetComponent<ParticlesController>().StopAllParticles();

        GameFlow.PlayerController.AvatarPhys.StopVelocity();
        // Velocity is stopped first, and then only x changes: an object at x 10 with an offset of
        // 1.5 puts the player at 11.5, keeping its y and z.
        GameFlow.PlayerController.transform.position = new Vector3(transform.position.x + PlayerOffset.x,
                                                                   GameFlow.PlayerController.transform.position.y, 
                                                                   GameFlow.PlayerController.transform.position.z);

        // HACK - because the player is moved it may land on its own marker
        GameFlow.PlayerController.GetComponent<MovingPlatformClient>().ResetOnPlatform();

        if (InteractionStart != null)
        {
            _animationController.Play("InteractionStart");
        }

        if (InteractionLoop != null)
        {
            // PlayQueued starts the loop after the start clip ends, and reaching the loop is what
            // triggers the dialog step in Update.
            _animationController.PlayQueued("InteractionLoop");
        }

        // Play the emote through the player avatar
        if (!string.IsNullOrEmpty(MonkeyInteractionEmote))
        {
            // Emotes are skipped when the name is null or empty.
            GameFlow.StateActEmote.SetEmoteChosen(MonkeyInteractionEmote, -1f);
        }
    }

    public void PlayEnd()
    {
        // The end clip finishing is what Update waits for before completing the interaction.
        if (InteractionEnd != null)
        {
            _animationController.Play("InteractionEnd");
        }

        // Play the emote through the player avatar
        if (!string.IsNullOrEmpty(MonkeyInteractionEmoteEnd))
        {
            GameFlow.StateActEmote.SetEmoteChosen(MonkeyInteractionEmoteEnd, -1f);
        }
    }

    /////////////////////////////////////////////////////////
    // Companion event helpers
    /////////////////////////////////////////////////////////
    public void OpenMenuLoadedCompanionDialog(string menuOpened, object data)
    {
        // MenuInstantiateDone fires for every menu that finishes loading, so only the companion
        // dialog is handled, and the handler unsubscribes after the first match.
        if (menuOpened == GameFlow.HUDWindow.CompanionDialog.MenuName)
        {
            GameFlow.HUDWindow.Target = gameObject.transform;

            // Unregister delegates
            GameFlow.HUDWindow.MenuInstantiateDone -= OpenMenuLoadedCompanionDialog;
            
            // Remove enter keystroke returns
            _activeCompanionEvent.EventMessage = _activeCompanionEvent.EventMessage.Replace(Environment.NewLine, string.Empty);

            // The dialog is initialized with this object, the message with its line breaks
            // removed, and the event id under the companion voice-over context.
            GameFlow.HUDWindow.CompanionDialog.Menu.GetComponent<UIDialogBox>().
                InitializeDialogBox(gameObject, null, _activeCompanionEvent.EventMessage, true, VoiceOverController.VOContext.comp, _activeCompanionEvent.EventId);

            TutorialData.SetDialogFocus();
        }
    }

    public void OnDialogBoxClose(string context)
    {
        // Input is blocked again before the end clip plays, and Update releases it once
        // InteractionEnd stops.
        GameFlow.HUDWindow.QuitMenu(GameFlow.HUDWindow.CompanionDialog.MenuName);

        if (BlockInputWhileAnimation)
        {
            GameFlow.InputController.BlockInput(true, this);
        }

        PlayEnd();
    }
}

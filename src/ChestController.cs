/// <summary>
/// Pemet les gameObjects de type chestes
/// </summary>
using System.Collections.Generic;
using UnityEngine;

[AddComponentMenu("GameObjects/Items/ChestController")]
public class ChestController : BaseChestController, IInspectable
{
    public AnimationClip AnimationClosed;
    public AnimationClip AnimationOpening;
    public AnimationClip AnimationOpened;
    AnimationController _animationController;

    string _bananaFX = "FX_CRS_Chests_Bananas";

    /// <summary>
    /// Needs an AnimationController on this object and an Animation in its children. It registers
    /// the closed clip looping and the opening and opened clips playing once.
    /// </summary>
    protected override void Start()
    {
        base.Start();
            
        _animationController = GetComponent<AnimationController>();

        Animation anim = GetComponentInChildren<Animation>();
        _animationController.RegisterAnimation(anim);
        _animationController.AddAnim(AnimationClosed, "closed", WrapMode.Loop);
        _animationController.AddAnim(AnimationOpening, "opening", WrapMode.Once);
        _animationController.AddAnim(AnimationOpened, "opened", WrapMode.Once);
    }

    protected override void Update()
    {
        base.Update();

        // Once the opening clip has finished, switches to the opened pose and stops all particles.
        if (_animationController.IsCurrentlyPlayingName("opening") && !_animationController.IsPlaying("opening"))
        {
            _animationController.Play("opened");
            _particleController.StopAllParticles();
        }
    }

    public override void ResetChest()
    {
        base.ResetChest();

        _animationController.Play("closed");
    }

    /// <summary>
    /// Shows the loaded state without the opening animation: a collected chest jumps straight to
    /// opened with its particles stopped.
    /// </summary>
    public override void OnInitData(List<string> args)
    {
        base.OnInitData(args);

        if (_state == CollectibleState.Collected)
        {
            _animationController.Play("opened");
            _particleController.StopAllParticles();           
        }
        else
        {
            _animationController.Play("closed");
        }
    }

    protected override void ProcessPartyChestEvent(Trigger_SyncEvent syncEvent)
    {
        base.ProcessPartyChestEvent(syncEvent);
    }

    protected override void ProcessTriggerEvent(Trigger_SyncEvent syncEvent)
    {
        base.ProcessTriggerEvent(syncEvent);

        // Opening runs only if it is not already playing, so a repeated Collected event does not
        // restart it. Playing effects are faded from a copy of the key list, and a banana count
        // above zero shows an overhead banana stat with its effect.
        if (_state == CollectibleState.Collected)
        {
            if (!_animationController.IsCurrentlyPlayingName("opening"))
            {
                List<string> currFXInPlay = new List<string>();
                currFXInPlay.AddRange(_particleController.PlayingFx.Keys);
                foreach (string fx in currFXInPlay)
                {
                    _particleController.FadeParticles(fx);
                }

                if (syncEvent.Bananas > 0)
                {
                    GameFlow.HUDWindow.UseOverheadStats(transform, OverheadStatsDefines.OverheadStatsTypes.OverheadStats_Banana, syncEvent.Bananas, 0.5f, 0.0f);
                    _particleController.PlayParticles(_bananaFX, transform, -1, transform.position);
                }
                _animationController.Play("opening");
                if (!string.IsNullOrEmpty(OpenChestSound))
                {
                    _soundController.PlaySound(OpenChestSound);
                }
            }
        }
        else
        {
            // Any state other than Collected returns to the closed loop unless it is already
            // playing.
            if (!_animationController.IsCurrentlyPlayingName("closed"))
            {
                _animationController.Play("closed");
            }
        }
    }
}

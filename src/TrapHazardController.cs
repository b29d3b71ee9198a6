/*
 * Extends the hazard with an inner hit zone and with transition clips into and out of Hit.
 * Collision notifications with the message HitDamageZone fill the hit list, and all others fill
 * the base colliding list. Every Update recomputes the state from both lists: Hit if any avatar in
 * the hit zone is visible, else Warning if any colliding avatar is visible, else Idle. The
 * overridden ChangeState plays hitIn before hit, and hitOut before warning or idle when leaving
 * Hit. Update and OnSyncEvent replace the base versions without calling them, so the timed cycle,
 * the visibility handler updates and sync events play no part here.
 */
using System.Collections.Generic;

using UnityEngine;

[AddComponentMenu("GameObjects/Hazards/TrapHazardController")]
public class TrapHazardController : HazardController
{
    public AnimationClip AnimationHitIn;
    public AnimationClip AnimationHitOut;

    public override void Start()
    {
        base.Start();

        _animationController.AddAnim(AnimationHitIn, "hitIn", WrapMode.ClampForever);
        _animationController.AddAnim(AnimationHitOut, "hitOut", WrapMode.ClampForever);
        
        // No call requests Count, so the ChangeState(Idle) below is not skipped and sets up the
        // idle animation and particles.
        _currentState = HazardState.Count;
        ChangeState(HazardState.Idle);
    }

    public override void ChangeState(HazardState state)
    {
        if (_currentState == state) {
            return;
        }

        // Kept so that leaving Hit can play hitOut before the next loop starts.
        HazardState previousState = _currentState;

        _currentState = state;

        if (_currentState == HazardState.Warning &&
            AnimationWarning != null) {

            if (previousState == HazardState.Hit) {
                _animationController.CrossFade("hitOut", 0.1f);
                // Queued so that warning begins after hitOut instead of cutting it off.
                _animationController.CrossFadeQueued("warning", 0.1f);
            } else {
                _animationController.CrossFade("warning", 0.1f);
            }

            ResetParticles();
            _particlesController.PlayParticles(PrefabCloseFX, transform, -1, transform.position);
        } else if (_currentState == HazardState.Hit &&
                AnimationHit != null) {

            // Hit is entered through hitIn with the looping hit queued after it. Unlike the base
            // class, no particles change here.
            _animationController.CrossFade("hitIn", 0.1f);
            _animationController.CrossFadeQueued("hit", 0.1f);
                
        } else if (_currentState == HazardState.Idle &&
              AnimationIdle != null ) {

            if (previousState == HazardState.Hit) {
                _animationController.CrossFade("hitOut", 0.1f);
                _animationController.CrossFadeQueued("idle", 0.1f);
            } else {
                _animationController.CrossFade("idle", 0.1f);
            }

            ResetParticles();

            // Unlike the base class, an empty PrefabFarFX is not passed to PlayParticles.
            if(!string.IsNullOrEmpty(PrefabFarFX))
            { 
                _particlesController.PlayParticles(PrefabFarFX, transform, -1, transform.position);
            }
        }
    }

    /// <summary>
    /// Left empty, so TriggerReceiver events do not drive this hazard; the state comes only from
    /// the collision lists.
    /// </summary>
    public override void OnSyncEvent(SyncEvent receivedEvent)
    {

    }

    public override void NotifyCollisionIn(NotifyCollision_SyncEvent syncEvent)
    {
        GameObject theOtherGO = GameFlow.GetSceneObject(syncEvent.TargetID);

        if (_isActive &&
            theOtherGO != null) {

            AvatarController avController = theOtherGO.GetComponent<AvatarController>();

            if (avController != null) {

                if (syncEvent.Message == "HitDamageZone") {
                    SetCollisionHitIn(avController);
                } else {
                    SetCollisionIn(avController);
                }
            }
        }
    }

    public override void NotifyCollisionOut(NotifyCollision_SyncEvent syncEvent)
    {
        GameObject theOtherGO = GameFlow.GetSceneObject(syncEvent.TargetID);

        // Unlike the base class, exits are ignored while the hazard is inactive.
        if (_isActive &&
            theOtherGO != null) {

            AvatarController avController = theOtherGO.GetComponent<AvatarController>();
            if (avController != null) {

                if (syncEvent.Message == "HitDamageZone") {
                    SetCollisionHitOut(avController);
                } else {
                    SetCollisionOut(avController);
                }
            }
        }
    }

    /// <summary>
    /// An invisible avatar counts as absent, so it can stand in either zone without triggering
    /// anything. Hit takes priority over Warning.
    /// </summary>
    protected override void Update()
    {
        bool goingToHit = false;
        bool goingToWarning = false;

        if (_listCollidingID.Count > 0) {
            foreach(AvatarController avController in _listCollidingID) {
                if (!avController.StatusEffectsManager.IsEffectRunning(A2m.Server.ItemEffectType.Invisibility)) {
                    goingToWarning = true;
                }
            }
        }

        if (_listCollidingHitID.Count > 0) {
            foreach (AvatarController avController in _listCollidingHitID) {
                if (!avController.StatusEffectsManager.IsEffectRunning(A2m.Server.ItemEffectType.Invisibility)) {
                    goingToHit = true;
                }
            }
        }
        
        if (goingToHit) {
            ChangeState(HazardState.Hit);
        } else if (goingToWarning) {
            ChangeState(HazardState.Warning);
        } else {
            ChangeState(HazardState.Idle);
        }
    }

    protected void SetCollisionHitIn(AvatarController playerHitten)
    {
        // Each avatar is listed once, so repeated entries need only one exit.
        if (!_listCollidingHitID.Contains(playerHitten)) {
            _listCollidingHitID.Add(playerHitten);
        }
    }

    protected void SetCollisionHitOut(AvatarController playerHitten)
    {
        if (_listCollidingHitID.Contains(playerHitten)) {
            _listCollidingHitID.Remove(playerHitten);
        }
    }
}

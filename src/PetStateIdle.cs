/*
 * Runs the pet's default state: it hands off to other states, plays emotes and cycles between
 * stand and idle animations. LateExecute checks exits first, in a fixed order: vanish, coop jump,
 * coop switch, then the ability state. Next come any queued or running emote, and then the
 * stand/idle cycle. PlayEmote queues an emote through _nextPlayingEmote, and LateExecute starts it
 * on the next frame. Both emote fields are cleared in Out.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

public class PetStateIdle : PetState
{
    public enum Emotes
    {
        MonkeyLevelUp,
        DraraRexCompleted,
        MonkeySleep,
        MonkeyAttack,
        MonkeyHurt,
        MonkeySuperStomp,
        PetFeeding,
        PetLowEnergy,
        NONE
    }

    private PetStateCoopJump _petStateCoopJump;
    private PetStateCoopSwitch _petStateCoopSwitch;
    private PetStateVanish _petStateVanish;

    /// <summary>
    /// Animation is the clip type to play. IsLooping makes the emote re-queue itself every frame.
    /// IsOverridingPetPos is copied to OverridePositioning. Priority decides whether a later
    /// PlayEmote may replace it.
    /// </summary>
    private class EmoteInfo
    {
        public PetAnimInfo.AnimType Animation;
        public bool IsLooping;
        public bool IsOverridingPetPos;
        public int Priority;

        public EmoteInfo(PetAnimInfo.AnimType animation, bool isLooping, bool isOverridingPetPos, int priority)
        {
            Animation = animation;
            IsLooping = isLooping;
            IsOverridingPetPos = isOverridingPetPos;
            Priority = priority;
        }

    }
    private Dictionary<Emotes, EmoteInfo> EmoteInfoDict = new Dictionary<Emotes, EmoteInfo>();

    /// <summary>
    /// Seconds left before an idle variation may replace the looping stand animation. It is only
    /// counted down while the pet is not moving.
    /// </summary>
    private float _standAnimTimeLeft;

    private Emotes _currentPlayingEmote = Emotes.NONE;
    private Emotes _nextPlayingEmote = Emotes.NONE;

    private enum States
    {
        InitialState,
        PlayingStandAnimLOOP,
        PlayingIdleAnim,
    }
    /// <summary>
    /// Only matters once no emote is queued or running.
    /// </summary>
    private States _currentState;

    protected override void DoInit()
    {
        _petStateCoopJump = GetComponent<PetStateCoopJump>();
        _petStateCoopSwitch = GetComponent<PetStateCoopSwitch>();
        _petStateVanish = GetComponent<PetStateVanish>();

        // Only MonkeySleep loops. PetLowEnergy has the highest priority (2). NONE has 0, so any
        // real emote may replace it.
        EmoteInfoDict.Add(Emotes.MonkeySleep, new EmoteInfo(PetAnimInfo.AnimType.MonkeySleep, true, true, 1));
        EmoteInfoDict.Add(Emotes.MonkeyLevelUp, new EmoteInfo(PetAnimInfo.AnimType.MonkeyLevelUp, false, true, 1));
        EmoteInfoDict.Add(Emotes.DraraRexCompleted, new EmoteInfo(PetAnimInfo.AnimType.DraraRexCompleted, false, true, 1));
        EmoteInfoDict.Add(Emotes.MonkeyAttack, new EmoteInfo(PetAnimInfo.AnimType.MonkeyAttack, false, false, 1));
        EmoteInfoDict.Add(Emotes.MonkeyHurt, new EmoteInfo(PetAnimInfo.AnimType.MonkeyHurt, false, true, 1));
        EmoteInfoDict.Add(Emotes.MonkeySuperStomp, new EmoteInfo(PetAnimInfo.AnimType.MonkeySuperStomp, false, true, 1));
        EmoteInfoDict.Add(Emotes.PetFeeding, new EmoteInfo(PetAnimInfo.AnimType.PetFeeding, false, true, 1));
        EmoteInfoDict.Add(Emotes.PetLowEnergy, new EmoteInfo(PetAnimInfo.AnimType.PetLowEnergy, false, false, 2));
        // NONE needs an entry because PlayEmote looks up the queued and current emotes even when
        // they are NONE.
        EmoteInfoDict.Add(Emotes.NONE, new EmoteInfo(PetAnimInfo.AnimType.NONE, false, false, 0));
    }

    public override void In()
    {
        base.In();
        _currentState = States.InitialState;
    }

    public override void LateExecute()
    {
        if (_petStateVanish.ShouldTransit())
        {
            GetSM().ChangeState(typeof(PetStateVanish));
            return;
        }
        else if (_petStateCoopJump.ShouldTransit())
        {
            GetSM().ChangeState(typeof(PetStateCoopJump));
            return;
        }
        else if (_petStateCoopSwitch.ShouldTransit())
        {
            GetSM().ChangeState(typeof(PetStateCoopSwitch));
            return;
        }
        else if (_petInformation.AbilityState != null && _petInformation.AbilityState.ShouldTransit())
        {
            GetSM().ChangeState(_petInformation.AbilityState.GetType());
            return;
        }
        else if(_nextPlayingEmote != Emotes.NONE)
        {
            _currentPlayingEmote = _nextPlayingEmote;

            _petInformation.OverridePositioning = EmoteInfoDict[_currentPlayingEmote].IsOverridingPetPos;

            if(PetStateHelper.PlayAnimIfValid(EmoteInfoDict[_currentPlayingEmote].Animation, ref _lastAnimChangeTime, ref _nextAnimationChangeDelay, _petInformation, _animationController, true))
            {
                // These three emotes also snap the pet to its center position. This is repeated
                // every frame while sleep loops, because the call returns true even when the clip
                // is already playing.
                if(_currentPlayingEmote == Emotes.MonkeySuperStomp || _currentPlayingEmote == Emotes.MonkeySleep || _currentPlayingEmote == Emotes.PetFeeding)
                {
                    _petInformation.SetToCenterPosition();
                }
            }
           
            _nextPlayingEmote = EmoteInfoDict[_currentPlayingEmote].IsLooping ? _currentPlayingEmote : Emotes.NONE;
            return;
        }
        else if(_currentPlayingEmote != Emotes.NONE && !PetStateHelper.PreviousAnimDone(_lastAnimChangeTime, _nextAnimationChangeDelay) && _currentPlayingEmote != Emotes.MonkeySleep )
        {
            _currentState = States.InitialState;
            return;
        }
        else
        {
            // The emote has finished, so it no longer blocks lower-priority emotes in PlayEmote.
            _currentPlayingEmote = Emotes.NONE;
        }

        // This is reached only during the stand/idle cycle. Emote frames return before it.
        _petInformation.TargetPosition = Vector3.zero;
        switch (_currentState)
        {
            case States.InitialState:
                PetStateHelper.PlayAnimIfValid(PetAnimInfo.AnimType.Stand, ref _lastAnimChangeTime, ref _nextAnimationChangeDelay, _petInformation, _animationController, true);
                GenerateNewTimeLeft();
                _currentState = States.PlayingStandAnimLOOP;
                break;

            case States.PlayingStandAnimLOOP:
                PetAnimInfo.AnimType animType = PetAnimInfo.AnimType.Stand;

                // While the pet is moving it plays Travel and keeps resetting the timer, so an
                // idle variation can only begin after the pet has stood still for the full random
                // time.
                if (_petInformation.SlaveInMovement)
                {
                    animType = PetAnimInfo.AnimType.Travel;
                    GenerateNewTimeLeft();
                }
                else
                {
                    _standAnimTimeLeft -= Time.deltaTime;
                }

                // Both the current clip and the stand timer must be done. The Idle request is not
                // forced, but it still plays at once because the clip is already done.
                if (PetStateHelper.PreviousAnimDone(_lastAnimChangeTime, _nextAnimationChangeDelay) && _standAnimTimeLeft <= 0f)
                {                       
                    PetStateHelper.PlayAnimIfValid(PetAnimInfo.AnimType.Idle, ref _lastAnimChangeTime, ref _nextAnimationChangeDelay, _petInformation, _animationController, false);
                    _currentState = States.PlayingIdleAnim;                    
                }
                else
                {
                    PetStateHelper.PlayAnimIfValid(animType, ref _lastAnimChangeTime, ref _nextAnimationChangeDelay, _petInformation, _animationController, true);
                }
                break;

            case States.PlayingIdleAnim:
                // Stand comes back only after the idle clip has fully played, and a fresh timer is
                // drawn.
                if (PetStateHelper.PreviousAnimDone(_lastAnimChangeTime, _nextAnimationChangeDelay))
                {                                       
                    PetStateHelper.PlayAnimIfValid(PetAnimInfo.AnimType.Stand, ref _lastAnimChangeTime, ref _nextAnimationChangeDelay, _petInformation, _animationController, false);
                    _currentState = States.PlayingStandAnimLOOP;
                    GenerateNewTimeLeft();
                }
                break;
        }
    }

    public override void Out()
    {
        base.Out();
        // Clearing both fields means an emote queued before leaving is not replayed on the next
        // entry.
        _currentPlayingEmote = Emotes.NONE;
        _nextPlayingEmote = Emotes.NONE;
    }

    private void GenerateNewTimeLeft()
    {
        // Draws a new random stand duration between the pet's configured minimum and maximum.
        _standAnimTimeLeft = UnityEngine.Random.Range(_petInformation.MinTimeOfLoopingStandAnim, _petInformation.MaxTimeOfLoopingStandAnim);
    }


    /// <summary>
    /// Queues an emote only if its priority is at least that of both the queued and the running
    /// emote. For example, MonkeyHurt (1) is ignored while PetLowEnergy (2) is running. Asking
    /// again for the emote already running does nothing.
    /// </summary>
    public void PlayEmote(Emotes emote)
    {  
        if(_currentPlayingEmote != emote)
        {
            if (EmoteInfoDict.ContainsKey(emote) && emote != Emotes.NONE)
            {                
                EmoteInfo currentNextPlayingEmote = EmoteInfoDict[_nextPlayingEmote];
                EmoteInfo currentPlayingEmote = EmoteInfoDict[_currentPlayingEmote];
                EmoteInfo newPlayingEmote = EmoteInfoDict[emote];

                if (newPlayingEmote.Priority >= currentNextPlayingEmote.Priority && newPlayingEmote.Priority >= currentPlayingEmote.Priority)
                {
                    _nextPlayingEmote = emote;
                }
            }
            else
            {               
                // Reached for NONE, or for any emote with no entry. It clears the queue, which is
                // how a looping sleep is stopped.
                _nextPlayingEmote = Emotes.NONE;
            }
        }       
    }
}

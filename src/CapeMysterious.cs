/*
 * Registers the object's Animation component and seven optional clips with the AnimationController
 * on the same object, once at Start, and plays them by name. Only names whose AddAnim call
 * returned true are recorded, so PlayAnimationWow and PlayQueueWow quietly ignore any other name.
 */
using UnityEngine;
using System.Collections.Generic;

[AddComponentMenu("GameObjects/WowMoment/CapeMysterious")]
public class CapeMysterious: MonoBehaviour
{
    public AnimationClip AnimationJump;
    public AnimationClip AnimationJumpIn;
    public AnimationClip AnimationAttackLoop;
    public AnimationClip AnimationHitLoop;
    public AnimationClip AnimationHurt;
    public AnimationClip AnimationLeave;
    public AnimationClip AnimationLeft;
    
    private AnimationController _animationController;
    private List<string> _animations = new List<string>();
    public string ManagerID;
    private bool _init;
    
    private void Start()
	{
        Init();
    }

    private void Init()
    {
        // With no Animation component, setup is skipped and _init stays false; since Start runs
        // only once, nothing is registered later.
        if (!_init && this.gameObject.animation != null)
        {
            _animationController = GetComponent<AnimationController>();

            _animationController.RegisterAnimation(gameObject.animation);

            AddAnim(AnimationJump,           "jump",   WrapMode.Once);
            AddAnim(AnimationJumpIn,         "jumpIn", WrapMode.Once);
            AddAnim(AnimationAttackLoop,     "attack", WrapMode.Loop);
            AddAnim(AnimationHitLoop,        "tickle", WrapMode.Loop);
            AddAnim(AnimationHurt,           "hurt",   WrapMode.Once);
            AddAnim(AnimationLeave,          "leave",  WrapMode.ClampForever);
            AddAnim(AnimationLeft,           "left",   WrapMode.Loop);

            _init = true;
        }
    }

    public void PlayAnimationWow(string name)
    {
        // Names not in _animations, such as those whose clip AddAnim refused, are dropped rather
        // than passed on with the 0.1 second fade.
        if ( _animations.Contains(name) )
        {
            _animationController.CrossFade(name, 0.1f );
        }
    }    

    public void PlayQueueWow(string name)
    {
        if ( _animations.Contains(name) )
        {
            _animationController.CrossFadeQueued(name, 0.1f );
        }
    }

    private void AddAnim(AnimationClip animClip , string animName,  WrapMode wrapMode)
    {
        if( _animationController.AddAnim(animClip, animName, wrapMode ))
        {
            _animations.Add(animName);            
        }
    }  
}

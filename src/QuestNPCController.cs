/*
 * Registers the four pose clips on the object's AnimationController on first use and cross-fades
 * to the pose named by the enum.
 */
using UnityEngine;

// Plays the pose of a quest NPC that the player protects (idle, in peril, freed, failed).
public class QuestNPCController : MonoBehaviour
{
	public enum Animation
	{
		Idle,
		Peril,
		Free,
		Fail
	}

	public AnimationClip AnimationIdle;
	public AnimationClip AnimationPeril;
	public AnimationClip AnimationFree;
	public AnimationClip AnimationFail;

	private AnimationController _animationController;

	private void Init()
	{
		// Once a controller is found the clips are added only once; with no controller, every
		// PlayAnimation tries GetComponent again and plays nothing.
		if (_animationController != null)
			return;

		_animationController = GetComponent<AnimationController>();
		if (_animationController == null)
			return;

		// Clips are registered under the enum names, which is what PlayAnimation passes to
		// CrossFade; Free and Fail use ClampForever, which in Unity holds the last frame.
		_animationController.AddAnim(AnimationIdle, Animation.Idle.ToString(), WrapMode.Loop);
		_animationController.AddAnim(AnimationPeril, Animation.Peril.ToString(), WrapMode.Loop);
		_animationController.AddAnim(AnimationFree, Animation.Free.ToString(), WrapMode.ClampForever);
		_animationController.AddAnim(AnimationFail, Animation.Fail.ToString(), WrapMode.ClampForever);
	}

	public void PlayAnimation(Animation anim)
	{
		Init();
		if (_animationController != null)
			_animationController.CrossFade(anim.ToString(), 0.2f);
	}
}

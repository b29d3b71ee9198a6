/*
 * Cross-fades the attached Animation component to randomly chosen clips, waiting each clip's
 * length before picking again; Awake collects the clips before Start runs this endless loop.
 */
using UnityEngine;
using System.Collections;

public class RandomAnimationController : MonoBehaviour {
	
	public Animation animationController;
	
	public AnimationClip[] clips;
	public AnimationClip current;
	
	public void Awake () {
		
		animationController.wrapMode = WrapMode.Loop;
		
		clips = new AnimationClip[animationController.GetClipCount()];
		
		short i=0;
		foreach (AnimationState state in animationController)
		{
	        clips[i++] = state.clip;
		} 
	}
	
	public void Start () {
		StartCoroutine(DoRandomAnimation());
	}
	
	public IEnumerator DoRandomAnimation () {
		while (true) {
			// Integer Random.Range excludes its maximum, so indices stay within the array.
			current = clips[Random.Range(0,clips.Length)];
			if (current==null)
				continue;
			float duration = current.length;
			animationController.CrossFade(current.name,0.3f);
			yield return new WaitForSeconds(duration);
		}
	}
}

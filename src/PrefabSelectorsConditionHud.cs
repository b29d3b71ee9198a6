/*
 * Subclass that inherits all minigame limiter behavior, passing constructor arguments straight
 * through.
 */
using UnityEngine;

public class PrefabSelectorsConditionHud : PrefabSelectorsConditionMinigameLimiter {
	public PrefabSelectorsConditionHud(string type, string value ) : base (type, value) {}
}

// The start: the clips of the animation banks, and the local player's avatar states that name them. Each state names, in an inspector
// value, the bank clip that it adds to the avatar's AnimationController under an animation name (the names that the sync events
// send). The banks hold blank placeholders (no animation data): an entry's name is the name that the code asks the banks for, its
// clip's name the animation name that the clip is played under (a use clip USE_X plays as X, the emote EM1_X as X).
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

static partial class Host
{
	// the use clips (bank names) that StateUse adds, each under its name without "USE_": the quick slots' items play USE_UseItem; a use
	// lasts until its clip ends, so a use clip is one second long (a quick slot's click stays registered for a quarter of it)
	static readonly List<string> UseClips = new List<string> { "USE_UseItem" };

	// the states' clip fields and the animation names they are added under (each field names the main bank's clip of that name;
	// StateKnockBack holds its clip itself)
	static readonly Dictionary<string, object[]> StateClips = new Dictionary<string, object[]>
	{
		{ "StateSpawn", new[] { "AnimationSpawn", "spawn" } },
		{ "StateIdle", new[] { "AnimationIdle01", "idle01" } },
		{ "StateWalk", new[] { "AnimationWalk", "walk", "AnimationRun", "run" } },
		{ "StateJump", new[] { "AnimationJump", "jump" } },
		{ "StateFall", new[] { "AnimationFall", "fall" } },
		{ "StateLand", new[] { "AnimationLand", "land" } },
		{ "StateHurt", new[] { "AnimationGenericHurt", "genericHurt" } },
		{ "StateKnockBack", new object[] { "AnimationKnockBack", new AnimationClip { name = "knockBack" } } },
		{ "StateDead", new[] { "AnimationDead", "genericDeath", "AnimationIsDying", "isDying", "AnimationWaitingRevive", "waitingRevive" } },
		{ "StateUse", new object[] { "Animations", UseClips } },
	};

	// a state of the local player's avatar with its clip fields set
	static Comp StateComp(string state)
	{
		object[] clips;
		return C(state, StateClips.TryGetValue(state, out clips) ? clips : new object[0]);
	}

	// a bank's clips: the main bank's idle (the profiler's clones play it) and the states' clips, the use bank's, and the chicken
	// emotes that StateActEmote and a morphed avatar ask for
	static List<picoLib.AnimInfo> BankClips(string bank)
	{
		switch (bank)
		{
			case "AnimationBank_Main":
				return new[] { BankClip("Idles01", "") }.Concat(StateClips.Values.SelectMany(v => v.Where((s, i) => i % 2 == 1).OfType<string>()).Select(n => BankClip(n, n))).ToList();
			case "AnimationBank_Use":
				return UseClips.Select(n => BankClip(n, n.Replace("USE_", ""), 1f)).ToList();
			case "AnimationBank_Emote_Chicken01":
				return new List<picoLib.AnimInfo> { BankClip("EM1_ChickenShake01", "ChickenShake01"), BankClip("EM1_Crow01", "Crow01"), BankClip("EM1_MusclePose01", "MusclePose01") };
			default:
				return new List<picoLib.AnimInfo>();
		}
	}

	static picoLib.AnimInfo BankClip(string bankName, string animName, float length = 0f)
	{
		return new picoLib.AnimInfo { Name = bankName, Animation = new AnimationClip { name = animName, length = length } };
	}
}

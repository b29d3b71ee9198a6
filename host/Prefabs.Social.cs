// The start: the social parts that are not HUD menus: the studio's gift window of the character
// selection screen (in its PlayerSelection bundle), and the town square's social event (a level object).
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.StandIn;

static partial class Host
{
	// The gift window (UISpecialGifting, found by UISelectionPlayer among its children): the parts it finds by name; its accept button sends AcceptGift up to it.
	static IEnumerable<Obj> SpecialGifting()
	{
		const string p = "PlayerSelection/SpecialGifting/";
		yield return O(p.TrimEnd('/'), W("UIContainer", 200, 100, 400, 320, "Display", false), C("UISpecialGifting"));
		yield return O(p + "Title", W("UILabel", 20, 10, 360, 30));
		yield return O(p + "ItemIcon", W("UILabel", 170, 50, 60, 60));
		yield return O(p + "Message", W("UILabel", 20, 120, 360, 60));
		for (int i = 1; i <= 3; i++) yield return O(p + "Addressee_Line" + i, W("UILabel", 20, 170 + 30 * i, 360, 25));
		yield return O(p + "AcceptButton", W("UIButton", 150, 280, 100, 30, "MessageOnClick", "AcceptGift", "Content", new GUIContent("Accept")));
	}

	// The social event of a level (a global interaction): the server drives its state machine (inactive, active, done, and how much of
	// it is done); its visual (GlobalEventsManager and its phases) hears each state and plays the phase's clips (placeholders).
	static void AddSocialEventPrefab()
	{
		string[] clips = { "SocialEvent_In", "SocialEvent_Loop", "SocialEvent_Out" };
		var bank = new[] { new SocialEventAnimationBank { InAnimationClip = clips[0], LoopAnimationClip = clips[1], OutAnimationClip = clips[2] } };
		Player.AddResource("Level/SOC_GlobalEvent", Player.CreatePrefab("SOC_GlobalEvent", go =>
		{
			foreach (Comp c in new[] { C("Animation"), C("SoundController"), C("ParticlesController"), C("GlobalInteractionAnimationState"), C("GlobalEventsInactiveState", "SocialEventAnimations", bank),
				C("GlobalEventsActiveState", "SocialEventAnimations", bank), C("GlobalEventsDoneState", "SocialEventAnimations", bank), C("GlobalEventsManager"),
				C("AIStateGlobalInteractionInactive"), C("AIStateGlobalInteractionActive"), C("AIStateGlobalInteractionDone"), C("GlobalInteractionController") })
			{
				Component added = Add(go, c, "prefab SOC_GlobalEvent");
				if (added != null) Set(added, c.Values, null);
			}
			foreach (string clip in clips) go.GetComponent<Animation>().AddClip(new AnimationClip(), clip);
			PrefabLevelEditorInfo info = go.AddComponent<PrefabLevelEditorInfo>();
			info.Name = "Social event";
			info.Tribe = TribeFilters.TribeType.General;
		}));
	}
}

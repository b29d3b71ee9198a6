/*
 * Plays arena-state animations on up to two protected NPCs. After the player is instantiated, both
 * NPCs are looked up by numeric ID, those found are kept, and Idle is played. Activation, success
 * and death map to Peril, Free and Fail. OnHurt sends OnFlash to each NPC.
 */
using System.Collections.Generic;
using UnityEngine;
using A2m.Server;

[AddComponentMenu("GameObjects/Quest/ProtectionArenaBreakable")]
public class ProtectionArenaBreakable : DataComponentAccessor
{
	protected List<GameObject>	models = new List<GameObject>();

	[MQ]
	public int ProtectNPC1ID;
	[MQ]
	public int ProtectNPC2ID;

	public void Start()
	{
		GameFlow.PlayerInstantiated += PlayerInstantiated;
	}

	private void PlayerInstantiated(bool isIntantiated)
	{
		if (isIntantiated)
		{
			GameFlow.PlayerInstantiated -= PlayerInstantiated;
			
			GameObject	npcProtect1 = GameFlow.GetSceneObject(ProtectNPC1ID.ToString());
			GameObject	npcProtect2 = GameFlow.GetSceneObject(ProtectNPC2ID.ToString());
			// Clearing first makes the list hold only the NPCs found in this lookup.
			models.Clear();
			if (npcProtect1 != null)
			{
				models.Add(npcProtect1);
			}
			if (npcProtect2 != null)
			{
				models.Add(npcProtect2);
			}
			
			PlayAnimation(QuestNPCController.Animation.Idle);
		}
	}
	
	private void PlayAnimation(QuestNPCController.Animation anim)
	{
		foreach (var model in models)
		{
			// Models without a QuestNPCController are skipped.
			var controller = model.GetComponent<QuestNPCController>();
			if (controller != null)
			{
				controller.PlayAnimation(anim);
			}
		}
	}
	
	public void OnHurt()
	{
		foreach (var model in models)
			model.SendMessage("OnFlash", null, SendMessageOptions.DontRequireReceiver);
	}
	
	public void OnObjectDeath()
	{
		PlayAnimation(QuestNPCController.Animation.Fail);
	}
	
	public void OnArenaActivate()
	{
		PlayAnimation(QuestNPCController.Animation.Peril);
	}
	
	public void OnArenaSuccess()
	{
		PlayAnimation(QuestNPCController.Animation.Free);
	}
}

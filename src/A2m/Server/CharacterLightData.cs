using System;
using System.Collections;
using System.Collections.Generic;

namespace A2m.Server
{
	// What every player sees of a character: name, level, tribe, looks and interaction flags.
	public class CharacterLightData
	{
		public enum InteractionStatus
		{
			ACTIVITY_INVITABLE = 0,
			ADVENTURE = 1,
			BLOCK_SPELLS = 2,
			BOT = 3,
			DND = 4,
			DO_NOT_DISTURB = 5,
			DO_NO_MORPH = 6,
			DoNotDisturb = 7,
			DoNotMorph = 8,
			EMOTE = 9,
			FRIEND_REQUEST = 10,
			Fall = 11,
			HIDE_CHAT_BUBBLE = 12,
			HideChatBubble = 13,
			LFG = 14,
			LOG = 15,
			LOOKING_FOR_GROUP = 16,
			LookingForGroup = 17,
			PREMIUM_ACTIVE = 18,
			PremiumDisplay = 19,
			STATUS_BUSY = 20,
			TYPE_INTERACTION_00 = 21
		}
		public string Name = string.Empty;
		public int CharacterId;
		public string UserUuid = string.Empty;
		public string GoId = string.Empty;
		public int GlobalLevel = 1;
		public TribeType Allegiance;
		public int Gender;
		public int CurrentLife;
		public int MaxLife;
		public int PetItemId = -1;
		public bool ForceTribeSelection;
		public string Avatar = string.Empty;
		private int _interactionStatus;

		public CharacterLightData()
		{
		}

		internal CharacterLightData(IDictionary d)
		{
			Read(d);
		}

		internal virtual void Read(IDictionary d)
		{
			Name = Fields.Str(d, "name");
			CharacterId = Fields.Int(d, "id");
			UserUuid = Fields.Str(d, "uuid");
			GoId = Fields.Str(d, "goId", Name);
			GlobalLevel = Fields.Int(d, "level", 1);
			Allegiance = Fields.Enum<TribeType>(d, "tribe");
			Gender = Fields.Int(d, "sex");
			MaxLife = Fields.Int(d, "maxHp");
			CurrentLife = Fields.Int(d, "hp", MaxLife);
			PetItemId = Fields.Int(d, "pet", -1);
			ForceTribeSelection = Fields.Bool(d, "forceTribe");
			Avatar = Fields.Str(d, "avatar");
			_interactionStatus = Fields.Int(d, "status");
		}

		public static bool IsInteractionActive(InteractionStatus flag, int interactionStatus)
		{
			return (interactionStatus & (1 << (int)flag)) != 0;
		}

		public bool IsInteractionActive(InteractionStatus flag)
		{
			return IsInteractionActive(flag, _interactionStatus);
		}

		public int GetInteractionStatus()
		{
			return _interactionStatus;
		}

		public void SetInteractionStatus(int interactionStatus)
		{
			_interactionStatus = interactionStatus;
		}

		public void SetInteractionStatus(InteractionStatus flag, bool active)
		{
			_interactionStatus = active ? _interactionStatus | (1 << (int)flag) : _interactionStatus & ~(1 << (int)flag);
		}

		public virtual void ApplyLevelUpData(LevelUpData levelUpData)
		{
			GlobalLevel = levelUpData.Level;
			MaxLife = levelUpData.MaxLife;
			CurrentLife = levelUpData.MaxLife;
		}
	}
}

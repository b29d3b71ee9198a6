/*
 * Holds the part of a character shown to every player and reads it from a server dictionary. Read
 * fills every field from the data, with defaults for missing keys, and the interaction flags live
 * as bits of one int, set and tested by position.
 */
using System;
using System.Collections;
using System.Collections.Generic;

namespace A2m.Server
{
	// What every player sees of a character: name, level, tribe, looks and interaction flags.
	public class CharacterLightData
	{
		/// <summary>
		/// Each value is a bit position in the status int, so 1 &lt;&lt; value is its mask;
		/// OnTrading and Trading share position 22 and test the same bit.
		/// </summary>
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
			TYPE_INTERACTION_00 = 21,
			OnTrading = 22,
			Trading = 22,
			TAKING_AVATAR_TEST = 23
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
		/// <summary>
		/// -1 when the character has no pet; Read uses the same default.
		/// </summary>
		public int PetItemId = -1;
		public bool ForceTribeSelection;
		public string Avatar = string.Empty;
		public bool Registered;
		// Worn items (filled by the item side of the library) and the looks chosen at creation.
		public Equipment Equipment = new Equipment();
		public CharacterCustomData Customization = new CharacterCustomData();
		private int _interactionStatus;

		public CharacterLightData()
		{
		}

		// A copy that can be changed without touching the original (its looks are copied too).
		public CharacterLightData(CharacterLightData other)
		{
			Name = other.Name;
			CharacterId = other.CharacterId;
			UserUuid = other.UserUuid;
			GoId = other.GoId;
			GlobalLevel = other.GlobalLevel;
			Allegiance = other.Allegiance;
			Gender = other.Gender;
			CurrentLife = other.CurrentLife;
			MaxLife = other.MaxLife;
			PetItemId = other.PetItemId;
			ForceTribeSelection = other.ForceTribeSelection;
			Avatar = other.Avatar;
			Registered = other.Registered;
			// Equipment is assigned by reference, so the copy and the original share one Equipment
			// object; only Customization is newly built.
			Equipment = other.Equipment;
			Customization = new CharacterCustomData(other.Customization);
			_interactionStatus = other._interactionStatus;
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
			// GoId falls back to the name read just above, and CurrentLife to MaxLife, which is
			// why maxHp is read before hp.
			GoId = Fields.Str(d, "goId", Name);
			GlobalLevel = Fields.Int(d, "level", 1);
			Allegiance = Fields.Enum<TribeType>(d, "tribe");
			Gender = Fields.Int(d, "sex");
			MaxLife = Fields.Int(d, "maxHp");
			CurrentLife = Fields.Int(d, "hp", MaxLife);
			PetItemId = Fields.Int(d, "pet", -1);
			ForceTribeSelection = Fields.Bool(d, "forceTribe");
			Avatar = Fields.Str(d, "avatar");
			Registered = Fields.Bool(d, "registered");
			Customization = new CharacterCustomData(Fields.Obj(d, "custom"));
			_interactionStatus = Fields.Int(d, "status");
		}

		public static bool IsInteractionActive(InteractionStatus flag, int interactionStatus)
		{
			// Tests one bit: with status 20 (16 + 4), DND at position 4 and BLOCK_SPELLS at 2 are
			// active, while BOT at 3 is not.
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
			// Sets or clears only the flag's bit: status 0 with DND turned on gives 16, and
			// turning BLOCK_SPELLS off from 20 gives 16.
			_interactionStatus = active ? _interactionStatus | (1 << (int)flag) : _interactionStatus & ~(1 << (int)flag);
		}

		public virtual void ApplyLevelUpData(LevelUpData levelUpData)
		{
			// A level up also heals fully: CurrentLife is set to the new MaxLife.
			GlobalLevel = levelUpData.Level;
			MaxLife = levelUpData.MaxLife;
			CurrentLife = levelUpData.MaxLife;
		}
	}
}

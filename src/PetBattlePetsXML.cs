using System.Collections.Generic;
using System.Xml;
using UnityEngine;

// The pet battle pets and their abilities, keyed by the pet's item id. The data is the
// PetBattlePets XML that the battle AI reads too (Resources/PetBattlePets):
// <petBattlePets><petBattlePet id itemId health accuracy tier species petName
//   [next_tier_item_id next_tier_battle_points_needed]><abilities id index cooldownRounds durationRounds
//   abilityTarget abilityTargetId abilityType abilityTypeId healthMitigation [damageValue healthValue
//   displayName description]/>...</petBattlePet>...</petBattlePets>
public class PetBattlePetsXML : BundledXML
{
	public class PetBattlePet
	{
		public int id;
		public int itemId;
		public int health;
		public int accuracy;
		public int tier;
		public int nextTierItemId;
		public int nextTierBattlePointsNeeded;
		public string petName = string.Empty;
		public string species = string.Empty;
		public List<PetBattlePetAbility> abilities = new List<PetBattlePetAbility>();
	}

	public class PetBattlePetAbility
	{
		public int abilityId;
		public int index;
		public int cooldownRounds;
		public int damageValue;
		public int durationRounds;
		public int healthValue;
		public int healthMitigation;
		public string abilityTarget = string.Empty;
		public int abilityTargetId;
		public string abilityType = string.Empty;
		public int abilityTypeId;
		public string abilityDisplayName = string.Empty;
		public string description = string.Empty;
	}

	public Dictionary<int, PetBattlePet> PetBattlePetsDictionary = new Dictionary<int, PetBattlePet>();

	protected override void Awake()
	{
		_rootXmlName = "PetBattlePets";
		_hasLocalizationDict = false;
		DownloadingMode = DownloadMode.XML;
		GameFlow.PetBattlePetsXML = this;
		// The shipped copy is read at once; without it the file is downloaded like the other catalogues.
		TextAsset shipped = (TextAsset)Resources.Load(_rootXmlName);
		if (shipped != null)
		{
			AttachToParent();
			ReadDescriptionXml(shipped.text);
			_descriptionDownloadedAndParsed = true;
			return;
		}
		base.Awake();
	}

	public override void ReadDescriptionXml(string filestr)
	{
		XmlDocument dom = new XmlDocument();
		dom.XmlResolver = null;
		dom.LoadXml(filestr);
		PetBattlePetsDictionary.Clear();
		foreach (XmlElement element in dom.GetElementsByTagName("petBattlePet"))
		{
			PetBattlePet pet = new PetBattlePet();
			pet.id = IntAttribute(element, "id");
			pet.itemId = IntAttribute(element, "itemId");
			pet.health = IntAttribute(element, "health");
			pet.accuracy = IntAttribute(element, "accuracy");
			pet.tier = IntAttribute(element, "tier");
			pet.nextTierItemId = IntAttribute(element, "next_tier_item_id");
			pet.nextTierBattlePointsNeeded = IntAttribute(element, "next_tier_battle_points_needed");
			pet.petName = element.GetAttribute("petName");
			pet.species = element.GetAttribute("species");
			foreach (XmlElement abilityElement in element.GetElementsByTagName("abilities"))
			{
				PetBattlePetAbility ability = new PetBattlePetAbility();
				ability.abilityId = IntAttribute(abilityElement, "id");
				ability.index = IntAttribute(abilityElement, "index");
				ability.cooldownRounds = IntAttribute(abilityElement, "cooldownRounds");
				ability.damageValue = IntAttribute(abilityElement, "damageValue");
				ability.durationRounds = IntAttribute(abilityElement, "durationRounds");
				ability.healthValue = IntAttribute(abilityElement, "healthValue");
				ability.healthMitigation = IntAttribute(abilityElement, "healthMitigation");
				ability.abilityTarget = abilityElement.GetAttribute("abilityTarget");
				ability.abilityTargetId = IntAttribute(abilityElement, "abilityTargetId");
				ability.abilityType = abilityElement.GetAttribute("abilityType");
				ability.abilityTypeId = IntAttribute(abilityElement, "abilityTypeId");
				ability.abilityDisplayName = abilityElement.GetAttribute("displayName");
				ability.description = abilityElement.GetAttribute("description");
				pet.abilities.Add(ability);
			}
			pet.abilities.Sort((a, b) => a.index.CompareTo(b.index));
			// The first pet of an item id is kept.
			if (!PetBattlePetsDictionary.ContainsKey(pet.itemId))
			{
				PetBattlePetsDictionary.Add(pet.itemId, pet);
			}
		}
	}

	// The evolution line of a pet, lowest tier first: the pets whose next tier leads to it, the pet,
	// and the pets it evolves into.
	public List<PetBattlePet> GetPetEvolutionFamily(int itemId)
	{
		List<PetBattlePet> family = new List<PetBattlePet>();
		PetBattlePet pet;
		if (!PetBattlePetsDictionary.TryGetValue(itemId, out pet))
		{
			return family;
		}
		for (PetBattlePet lower = pet; lower != null && !family.Contains(lower); lower = GetPreviousTier(lower.itemId))
		{
			family.Insert(0, lower);
		}
		for (PetBattlePet higher = NextTier(pet); higher != null && !family.Contains(higher); higher = NextTier(higher))
		{
			family.Add(higher);
		}
		return family;
	}

	private PetBattlePet NextTier(PetBattlePet pet)
	{
		PetBattlePet next;
		return pet.nextTierItemId != 0 && PetBattlePetsDictionary.TryGetValue(pet.nextTierItemId, out next) ? next : null;
	}

	private PetBattlePet GetPreviousTier(int itemId)
	{
		foreach (PetBattlePet candidate in PetBattlePetsDictionary.Values)
		{
			if (candidate.nextTierItemId == itemId)
			{
				return candidate;
			}
		}
		return null;
	}

	private static int IntAttribute(XmlElement element, string name)
	{
		return element.HasAttribute(name) ? ParseInt(element.GetAttribute(name)) : 0;
	}
}

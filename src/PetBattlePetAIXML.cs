/*
 * Holds the pet and ability data the AI battle code draws on, parsed from the PetBattlePets text
 * asset in Resources. Each petBattlePet element becomes a PetBattlePet with its abilities, and
 * PetBattlePetAICardWeight scores each ability and the pet's total offensiveness. Every pet goes
 * into the full list and the dictionary keyed by item id. It also goes into the offensive list
 * when that total is positive, or the defensive list otherwise. The two split lists are then
 * sorted by ascending total offensiveness.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.Xml;

public class PetBattlePetAIXML
{
    public enum PetBattlePetSpeed
    {
        SLOW,
        NORMAL,
        FAST
    }

    /// <summary>
    /// Static pet data plus per-battle state: health, the duration counters and isDead.
    /// </summary>
    [System.Serializable]
    public class PetBattlePet
    {
        public int id;
        public int itemId;
        public int maxHealth;
        public int health;
        public int accuracy;
        public int tier;
        public int nextTierItemId;
        public int nextTierBattlePointsNeeded;
        public string petName;
        public PetBattlePetSpeed speed;
        public List<PetBattlePetAbility> abilities;

        public int totalOffensiveness;          // This is the aggregate offensiveness value for all abilities of this petBattle pet

        public int shieldOnDuration;
        public int damageShieldOnDuration;
        public int hidingDuration;
        public int stunnedDuration;
        public int cooldownRoundsLeft;

        public bool isDead;


        public PetBattlePet()
        {

        }

        /// <summary>
        /// Copy for use in a battle. Values are copied, but the abilities list and its ability
        /// objects are shared with the source, so an ability's durationRoundsLeft changed through
        /// one copy is seen through all. maxHealth is taken from the source's current health, and
        /// the copy starts alive with all battle counters at zero.
        /// </summary>
        public PetBattlePet(PetBattlePet petBattlePet)
        {
            this.id = petBattlePet.id;
            this.itemId = petBattlePet.itemId;
            this.health = petBattlePet.health;
            this.accuracy = petBattlePet.accuracy;
            this.tier = petBattlePet.tier;
            this.nextTierItemId = petBattlePet.nextTierItemId;
            this.nextTierBattlePointsNeeded = petBattlePet.nextTierBattlePointsNeeded;
            this.petName = petBattlePet.petName;
            this.speed = petBattlePet.speed;
            this.abilities = petBattlePet.abilities;
            this.totalOffensiveness = petBattlePet.totalOffensiveness;
            this.maxHealth = petBattlePet.health;


            this.shieldOnDuration = 0;
            this.damageShieldOnDuration = 0;
            this.hidingDuration = 0;
            this.stunnedDuration = 0;
            this.cooldownRoundsLeft = 0;

            this.isDead = false;
        }


        /// <summary>
        /// Ticks each counter down one round, flooring at zero; for example 1 becomes 0 and 0 stays
        /// 0.
        /// </summary>
        public void DecrementDurations()
        {
            this.shieldOnDuration--;
            this.damageShieldOnDuration--;
            this.hidingDuration--;
            this.stunnedDuration--;
            this.cooldownRoundsLeft--;

            if (this.shieldOnDuration < 0)
            {
                this.shieldOnDuration = 0;
            }

            if (this.damageShieldOnDuration < 0)
            {
                this.damageShieldOnDuration = 0;
            }

            if (this.hidingDuration < 0)
            {
                this.hidingDuration = 0;
            }

            if (this.stunnedDuration < 0)
            {
                this.stunnedDuration = 0;
            }

            if (this.cooldownRoundsLeft < 0)
            {
                this.cooldownRoundsLeft = 0;
            }
        }

    }

    /// <summary>
    /// One ability as read from XML; cooldownRounds already includes the extra round added during
    /// parsing.
    /// </summary>
    [System.Serializable]
    public class PetBattlePetAbility
    {
        public int abilityId;
        public int index;

        public int cooldownRounds;
        public int damageValue;

        public int durationRounds;
        public int healthValue;

        public string abilityTarget;
        public int abilityTargetId;
        public string abilityType;
        public string abilityDisplayName;
        public int abilityTypeId;
        public int healthMitigation;
        public int offensiveness;           // This is used to tell the AI whether an ability is offensive or not

        /// <summary>
        /// Remaining rounds of an active effect, set to 0 at parse time and floored at 0 by
        /// DecrementDurations.
        /// </summary>
        public int durationRoundsLeft;

        public PetBattlePetAbility()
        {

        }

        public void DecrementDurations()
        {
            this.durationRoundsLeft--;

            if (this.durationRoundsLeft < 0)
            {
                this.durationRoundsLeft = 0;
            }
        }
    }


    /// <summary>
    /// Orders ascending by totalOffensiveness, so the least offensive pet comes first.
    /// </summary>
    internal class SortOffensiveness : IComparer<PetBattlePetAIXML.PetBattlePet>
    {
        public virtual int Compare(PetBattlePetAIXML.PetBattlePet a, PetBattlePetAIXML.PetBattlePet b)
        {
            float aValue = a.totalOffensiveness;
            float bValue = b.totalOffensiveness;
            int returnValue = aValue.CompareTo(bValue);
            return returnValue;
        }
    }


    /// <summary>
    /// Keyed by itemId; on duplicate item ids the first pet parsed is kept, while later ones still
    /// enter the lists.
    /// </summary>
    public Dictionary<int, PetBattlePet> PetBattlePetsDictionary = new Dictionary<int, PetBattlePet>();
    public List<PetBattlePet> PetBattlePetList = new List<PetBattlePet>();

    public List<PetBattlePet> OffensivePetBattlePets = new List<PetBattlePet>();
    public List<PetBattlePet> DefensivePetBattlePets = new List<PetBattlePet>();


    /// <summary>
    /// Loads and parses the asset, then sorts the split lists. If the asset is missing it logs and
    /// returns with the lists left as they were. Nothing is cleared first, so a second call appends
    /// another set of pets to the lists.
    /// </summary>
    public void LoadAndParseXML()
    {
        TextAsset petBattlePetsAITextAsset = (TextAsset)Resources.Load("PetBattlePets");
        if (petBattlePetsAITextAsset == null)
        {
            UnityEngine.Debug.Log("Could not load pet stats AI XML");
            return;
        }


        ReadDescriptionXml(petBattlePetsAITextAsset.text);


        OffensivePetBattlePets.Sort(new SortOffensiveness());
        DefensivePetBattlePets.Sort(new SortOffensiveness());

    }

    private void ReadDescriptionXml(string filestr)
    {
        if (UnityEngine.Debug.isDebugBuild)
        {
            UnityEngine.Debug.Log("filestr : \n" + filestr);
        }

        XmlDocument dom = new XmlDocument();
        // With no resolver, external resources referenced by the XML are not fetched.
        dom.XmlResolver = null;
        dom.LoadXml(filestr);

        // Attributes read without a null check are required, and a missing one makes parsing
        // throw. Only next_tier_item_id, which then requires next_tier_battle_points_needed, plus
        // damageValue, healthValue and displayName are optional.
        XmlNodeList petBattlePetList = dom.GetElementsByTagName("petBattlePet");
        foreach (XmlElement element in petBattlePetList)
        {
            PetBattlePet petBattlePet = new PetBattlePet();
            petBattlePet.id = int.Parse(element.Attributes["id"].Value);
            petBattlePet.itemId = int.Parse(element.Attributes["itemId"].Value);
            petBattlePet.health = int.Parse(element.Attributes["health"].Value);
            petBattlePet.maxHealth = petBattlePet.health;
            petBattlePet.accuracy = int.Parse(element.Attributes["accuracy"].Value);
            petBattlePet.tier = int.Parse(element.Attributes["tier"].Value);
            if (element.Attributes["next_tier_item_id"] != null)
            {
                petBattlePet.nextTierItemId = int.Parse(element.Attributes["next_tier_item_id"].Value);
                petBattlePet.nextTierBattlePointsNeeded = int.Parse(element.Attributes["next_tier_battle_points_needed"].Value);
            }
            // The speed attribute must match an enum name exactly, such as FAST.
            petBattlePet.speed = (PetBattlePetSpeed)System.Enum.Parse(typeof(PetBattlePetSpeed), element.Attributes["speed"].Value);
            petBattlePet.petName = element.Attributes["petName"].Value;


            List<PetBattlePetAbility> abilities = new List<PetBattlePetAbility>();
            // Each descendant element named abilities is read as one ability.
            XmlNodeList petAbilityList = element.GetElementsByTagName("abilities");
            foreach (XmlElement abilityElement in petAbilityList)
            {
                PetBattlePetAbility ability = new PetBattlePetAbility();
                ability.abilityId = int.Parse(abilityElement.Attributes["id"].Value);
                ability.index = int.Parse(abilityElement.Attributes["index"].Value);
                ability.cooldownRounds = int.Parse(abilityElement.Attributes["cooldownRounds"].Value);
                // For example, a value of 2 in the XML is stored as 3.
                ability.cooldownRounds += 1;            // The cooldown originally started at the start of the next turn, instead of after the current turn

                petBattlePet.cooldownRoundsLeft = 0;

                if (abilityElement.Attributes["damageValue"] != null)
                {
                    ability.damageValue = int.Parse(abilityElement.Attributes["damageValue"].Value);
                }

                ability.durationRounds = int.Parse(abilityElement.Attributes["durationRounds"].Value);
                ability.durationRoundsLeft = 0;
                if (abilityElement.Attributes["healthValue"] != null)
                {
                    ability.healthValue = int.Parse(abilityElement.Attributes["healthValue"].Value);
                }

                if (abilityElement.Attributes["displayName"] != null)
                {
                    ability.abilityDisplayName = abilityElement.Attributes["displayName"].Value;
                }

                ability.abilityTarget = abilityElement.Attributes["abilityTarget"].Value;
                ability.abilityTargetId = int.Parse(abilityElement.Attributes["abilityTargetId"].Value);
                ability.abilityType = abilityElement.Attributes["abilityType"].Value;
                ability.abilityTypeId = int.Parse(abilityElement.Attributes["abilityTypeId"].Value);
                ability.healthMitigation = int.Parse(abilityElement.Attributes["healthMitigation"].Value);


                ability.offensiveness = PetBattlePetAICardWeight.CalculateAbilityOffensiveness(ability);
                abilities.Add(ability);
            }

            petBattlePet.abilities = abilities;
            petBattlePet.totalOffensiveness = PetBattlePetAICardWeight.CalculateAllAbilitiesOffensiveness(petBattlePet);

            PetBattlePetList.Add(petBattlePet);
            // A total of zero or less counts as defensive.
            if (petBattlePet.totalOffensiveness > 0)
            {
                OffensivePetBattlePets.Add(petBattlePet);
            }
            else
            {
                DefensivePetBattlePets.Add(petBattlePet);
            }

            if (!PetBattlePetsDictionary.ContainsKey(petBattlePet.itemId))
            {
                PetBattlePetsDictionary.Add(petBattlePet.itemId, petBattlePet);
            }
        }
    }
}

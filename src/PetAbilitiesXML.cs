/*
 * Parses an XML string into one PetAbilityParams per itemId and serves them by item id.
 * ReadDescriptionXml clears the table and refills it from every ability element. Number and Vector
 * turn optional attributes into floats and vectors, using 0 for a missing one. GetAbilityData only
 * finds entries after a read has run.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using A2m.Server;
using PetDefines;
using UnityEngine;

// The ability of each pet item: <PetAbilities><ability itemId="..." AbilityType="eATTACK"
// CooldownTime="..." DamageAreaX="..." DamageAreaY="..." .../>...</PetAbilities>. Attributes are
// named as the fields of PetAbilityParams; a Vector2 field takes an X and a Y attribute.
public class PetAbilitiesXML
{
	/// <summary>
	/// Keyed by the parsed itemId; a later ability element with the same itemId replaces the
	/// earlier one.
	/// </summary>
	private Dictionary<int, PetAbilityParams> _abilities = new Dictionary<int, PetAbilityParams>();

	public void ReadDescriptionXml(string filestr)
	{
		XmlDocument doc = new XmlDocument();
		// With no resolver, external entities and DTDs named in the text are not fetched.
		doc.XmlResolver = null;
		doc.LoadXml(filestr);
		// Clearing first makes a second call replace the table rather than merge into it.
		_abilities.Clear();
		foreach (XmlElement element in doc.GetElementsByTagName("ability"))
		{
			PetAbilityParams ability = new PetAbilityParams();
			if (element.HasAttribute("AbilityType"))
			{
				// Enum.Parse is case-sensitive here and throws on a name that PetAbilityType
				// lacks; a missing attribute leaves the value a new PetAbilityParams starts with.
				ability.AbilityType = (PetAbilityType)Enum.Parse(typeof(PetAbilityType), element.GetAttribute("AbilityType"));
			}
			if (element.HasAttribute("Elemental"))
			{
				ability.Elemental = (Elemental)Enum.Parse(typeof(Elemental), element.GetAttribute("Elemental"));
			}
			// The float is truncated toward zero, so HitCount="2.9" gives 2.
			ability.HitCount = (int)Number(element, "HitCount");
			ability.UseCount = (int)Number(element, "UseCount");
			ability.InitialDelayBeforeUse = Number(element, "InitialDelayBeforeUse");
			ability.ItemEffectStatRatio = Number(element, "ItemEffectStatRatio");
			ability.Duration = Number(element, "Duration");
			ability.Frequency = Number(element, "Frequency");
			ability.CooldownTime = Number(element, "CooldownTime");
			ability.ApplyOnHealthRatio = Number(element, "ApplyOnHealthRatio");
			ability.DefensiveBonusRatio = Number(element, "DefensiveBonusRatio");
			// Reads DamageAreaX and DamageAreaY; either one missing gives 0 for that component
			// only.
			ability.DamageArea = Vector(element, "DamageArea");
			ability.DamageAreaOffset = Vector(element, "DamageAreaOffset");
			ability.DetectionZone = Vector(element, "DetectionZone");
			ability.DetectionZoneOffset = Vector(element, "DetectionZoneOffset");
			_abilities[BundledXML.ParseInt(element.GetAttribute("itemId"))] = ability;
		}
	}

	private static float Number(XmlElement element, string name)
	{
		return element.HasAttribute(name) ? BundledXML.ParseFloat(element.GetAttribute(name)) : 0f;
	}

	private static Vector2 Vector(XmlElement element, string name)
	{
		return new Vector2(Number(element, name + "X"), Number(element, name + "Y"));
	}

	// Null for an item with no ability.
	public PetAbilityParams GetAbilityData(int itemId)
	{
		PetAbilityParams ability;
		// Gives the stored object itself, so a caller that changes its fields changes what later
		// calls return.
		return _abilities.TryGetValue(itemId, out ability) ? ability : null;
	}
}

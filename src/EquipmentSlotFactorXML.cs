/*
 * Reads a scale percentage for each equipment slot from XML into a cache of fractional factors,
 * and answers lookups by slot. Awake marks the file as having no localization dictionary, selects
 * the UNITY3D download mode, parents the object under the permanent XML folder, and registers it
 * as GameFlow.EquipmentSlotFactorXML before the base setup runs. Each call to ReadDescriptionXml
 * clears the cache and rebuilds it from the given text.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using A2m;
using A2m.Server;

public class EquipmentSlotFactorXML : BundledXML 
{
    private Dictionary<A2m.Server.ItemSubCategory, float> _slotFactorCache = new Dictionary<A2m.Server.ItemSubCategory, float>();
    public Dictionary<A2m.Server.ItemSubCategory, float> SlotFactorCache { get { return _slotFactorCache; } }

	protected override void Awake()
    {
		_rootXmlName = "WearableSlotFactor";
		_hasLocalizationDict = false;
		DownloadingMode = DownloadMode.UNITY3D;
		this.gameObject.transform.parent = RoomManager.GetPermanentXMLFolder().transform;
		GameFlow.EquipmentSlotFactorXML = this;
        base.Awake();
    }
	
	public override void ReadDescriptionXml(string filestr)
    {
		_slotFactorCache.Clear();
		
        XmlDocument xmlDoc = new XmlDocument();
        xmlDoc.LoadXml(filestr);
 
        foreach (XmlNode node1 in xmlDoc.ChildNodes)
        {
            if (node1.Name == "WearableSlots")
            {
                foreach(XmlNode node2 in node1)
                {
					if(node2.Name == "WearableSlot")
	               	{
	                	try
		               	{
							// A missing or out-of-range id leaves the slot at _MAX, so such a row
							// is stored under _MAX. The range check accepts _MAX itself.
							A2m.Server.ItemSubCategory slot = A2m.Server.ItemSubCategory._MAX;
							float factor = 0;
							foreach(XmlAttribute attr in node2.Attributes)
		                	{
								if(attr.Name == "id")
								{
									int subCategoryId = ParseInt(attr.Value);
									if(subCategoryId >= 0 && subCategoryId <= (int)A2m.Server.ItemSubCategory._MAX)
                                    {
										slot = (A2m.Server.ItemSubCategory)subCategoryId;
									}
								}
								else if(attr.Name == "scale")
								{
									 factor = ParseFloat(attr.Value);
								}
		                	}
							// scale is a percentage: 150 becomes 1.5, and a missing scale gives 0.
							// A later row for the same slot overwrites the earlier one.
							_slotFactorCache[slot] = factor / 100f;
		                }
		                catch (Exception)
		                {
		                	// An exception in a row is logged with the row's XML before the store
		                	// step runs, so that row adds nothing and parsing moves on to the next
		                	// row.
		                	UnityEngine.Debug.LogError("A problem occured while parsing the row <"+node2.OuterXml+">");
		                }
		            }
		        }
            }
        }
		
		
    }
	
	/// <summary>
	/// Slots absent from the file give 0.
	/// </summary>
	public float GetModifierValueFromEquipementSlot(A2m.Server.ItemSubCategory slot)
	{
		if(_slotFactorCache.ContainsKey(slot))
		{
			return _slotFactorCache[slot];
		}
		return 0;
	}
}

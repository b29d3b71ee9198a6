/*
 * Collects the distinct, non-empty prefab names from its XML into a public list in first-seen
 * order, and registers itself on GameFlow at Awake.
 */
using System.Collections.Generic;
using System.Xml;

// The names of the wearable prefabs: <WearablePrefabs><prefab name="..."/>...</WearablePrefabs>.
public class WearablePrefabsXML : BundledXML
{
	public List<string> WearablePrefabNames = new List<string>();

	protected override void Awake()
	{
		_rootXmlName = "WearablePrefabs";
		_hasLocalizationDict = false;
		GameFlow.WearablePrefabsXML = this;
		base.Awake();
	}

	private void OnApplicationQuit()
	{
		GameFlow.WearablePrefabsXML = null;
	}

	public override void ReadDescriptionXml(string filestr)
	{
		XmlDocument doc = new XmlDocument();
		doc.XmlResolver = null;
		doc.LoadXml(filestr);
		// The same list is cleared and refilled, so a caller holding a reference to it sees the
		// new names.
		WearablePrefabNames.Clear();
		foreach (XmlElement element in doc.GetElementsByTagName("prefab"))
		{
			string prefabName = element.GetAttribute("name");
			if (prefabName.Length > 0 && !WearablePrefabNames.Contains(prefabName))
			{
				WearablePrefabNames.Add(prefabName);
			}
		}
	}
}

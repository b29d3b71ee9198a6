using System.Collections.Generic;
using System.Xml;

// The sub-conditions that a level's use condition points at:
// <UseSubConditionInfo><subCondition id="3" premium="true"/>...</UseSubConditionInfo>.
public class UseSubConditionInfoXML : BundledXML
{
	public class UseSubConditionInfo
	{
		public int Id;
		public bool Premium;

		public UseSubConditionInfo(int id, bool premium)
		{
			Id = id;
			Premium = premium;
		}

		// True when only paying members meet the condition.
		public bool IsPremiumCondition()
		{
			return Premium;
		}
	}

	private Dictionary<int, UseSubConditionInfo> _subConditions = new Dictionary<int, UseSubConditionInfo>();

	protected override void Awake()
	{
		_rootXmlName = "UseSubConditionInfo";
		_hasLocalizationDict = false;
		GameFlow.UseSubConditionInfoXML = this;
		base.Awake();
	}

	private void OnApplicationQuit()
	{
		GameFlow.UseSubConditionInfoXML = null;
	}

	public override void ReadDescriptionXml(string filestr)
	{
		XmlDocument doc = new XmlDocument();
		doc.XmlResolver = null;
		doc.LoadXml(filestr);
		_subConditions.Clear();
		foreach (XmlElement element in doc.GetElementsByTagName("subCondition"))
		{
			int id = ParseInt(element.GetAttribute("id"));
			bool premium = element.GetAttribute("premium").ToLower() == "true" || element.GetAttribute("premium") == "1";
			// The first entry of an id is kept.
			if (!_subConditions.ContainsKey(id))
			{
				_subConditions.Add(id, new UseSubConditionInfo(id, premium));
			}
		}
	}

	// Null for an unknown id.
	public UseSubConditionInfo GetUseSubConditionInfo(int id)
	{
		UseSubConditionInfo info;
		return _subConditions.TryGetValue(id, out info) ? info : null;
	}
}

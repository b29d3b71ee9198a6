/*
 * Loads tutorial messages from XML and serves them by name. ReadDescriptionXml maps each
 * "tutorial" element's name to its id and to the localized text found under its textid. For
 * unknown names the getters return null or an empty string. Awake and OnEnable publish the
 * instance as GameFlow.TutorialMessageXML, and OnApplicationQuit clears it.
 */
using System.Collections.Generic;
using System.Xml;

public class TutorialMessageXML : BundledXML
{
	public TutorialMessageXML()
	{
	}

	protected override void Awake()
	{
		this._rootXmlName = "TutorialMessage";
		this._hasLocalizationDict = true;
		GameFlow.TutorialMessageXML = this;
		base.Awake();
	}

	private void OnEnable()
	{
		GameFlow.TutorialMessageXML = this;
	}

	private void OnApplicationQuit()
	{
		GameFlow.TutorialMessageXML = null;
	}

	public override void ReadDescriptionXml(string filestr)
	{
		this._tutorialMessages.Clear();
		XmlDocument xmlDocument = new XmlDocument();
		xmlDocument.XmlResolver = null;
		xmlDocument.LoadXml(filestr);
		foreach (XmlNode xmlNode in xmlDocument.ChildNodes)
		{
			if (xmlNode.Name == "tutorials")
			{
				foreach (XmlNode xmlNode2 in xmlNode.ChildNodes)
				{
					if (xmlNode2.Name == "tutorial")
					{
						int id = -1;
						string key = string.Empty;
						int key2 = -1;
						// Missing attributes leave id at -1, name empty and textid at -1. A
						// non-numeric id or textid makes int.Parse throw, which ends the whole
						// read because nothing here catches it.
						foreach (XmlAttribute xmlAttribute in xmlNode2.Attributes)
						{
							if (xmlAttribute.Name == "id")
							{
								id = int.Parse(xmlAttribute.Value);
							}
							else if (xmlAttribute.Name == "name")
							{
								key = xmlAttribute.Value;
							}
							else if (xmlAttribute.Name == "textid")
							{
								key2 = int.Parse(xmlAttribute.Value);
							}
						}
						// The first element with a given name wins. Later duplicates are skipped,
						// and so are elements whose textid has no localized text. Elements without
						// a name share the empty-string key, so at most one of them is kept.
						if (!this._tutorialMessages.ContainsKey(key))
						{
							if (this._localizationDict.ContainsKey(key2))
							{
								this._tutorialMessages.Add(key, new TutorialMessageXML.TutorialMessageInfos(id, this._localizationDict[key2]));
							}
						}
					}
				}
			}
		}
	}

	public TutorialMessageXML.TutorialMessageInfos GetTutorialMessageInfos(string key)
	{
		// Returns null for an unknown key; GetTutorialMessageLocalization returns an empty string
		// in the same case.
		return (!this._tutorialMessages.ContainsKey(key)) ? null : this._tutorialMessages[key];
	}

	public string GetTutorialMessageLocalization(string key)
	{
		return (!this._tutorialMessages.ContainsKey(key)) ? string.Empty : this._tutorialMessages[key].LocalizedText;
	}

	private Dictionary<string, TutorialMessageXML.TutorialMessageInfos> _tutorialMessages = new Dictionary<string, TutorialMessageXML.TutorialMessageInfos>();

	public class TutorialMessageInfos
	{
		public TutorialMessageInfos(int id, string localizedText)
		{
			this.Id = id;
			this.LocalizedText = localizedText;
		}

		public int Id;

		public string LocalizedText;
	}
}

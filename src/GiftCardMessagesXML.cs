/*
 * Builds, per card template id, lists of localized subject and body texts for gift card messages.
 * The localization dictionary must already be read, since each message refers to its texts by
 * numeric id, and only card messages of type User Gift or Monthly Collectible are kept. The
 * getters return the stored lists or, for unknown ids, a fresh empty list.
 */
using System;
using System.Xml;
using System.Collections.Generic;

public class GiftCardMessagesXML : BundledXML
{
	private Dictionary<int, List<string>> _giftSubjects = new Dictionary<int, List<string>>();
	private Dictionary<int, List<string>> _giftMessages = new Dictionary<int, List<string>>();

	protected override void Awake()
	{
		_rootXmlName = "UserGiftMessage";
		_hasLocalizationDict = true;
		DownloadingMode = DownloadMode.XML;
		GameFlow.GiftCardMessages = this;
		base.Awake();
	}

	private void OnApplicationQuit () 
	{
		// Clears the GameFlow reference when the application quits.
		GameFlow.GiftCardMessages = null;
	}

	public override void ReadDescriptionXml(string filestr)
	{
		// An empty localization dictionary is taken to mean it has not been read, and the
		// description is skipped.
		if(_localizationDict.Count == 0)
		{
			UnityEngine.Debug.LogError("Localization dictionary xml must be read before description xml");
			return;
		}

		// Clearing here makes a second read start from scratch.
		_giftSubjects.Clear();
		_giftMessages.Clear();

		XmlDocument xmlDoc = new XmlDocument();
		xmlDoc.XmlResolver = null;
		xmlDoc.LoadXml(filestr);
		foreach (XmlNode node in xmlDoc.ChildNodes)
		{
			if (node.Name == "gift_messages")
			{
				foreach (XmlNode cardTypeNode in node.ChildNodes)
				{
					if (cardTypeNode.Name == "card_type")
					{
						// -1 marks a card type with no template_id, whose messages are skipped.
						int templateId = -1;
						foreach (XmlAttribute attr in cardTypeNode.Attributes)
						{
							if (attr.Name == "template_id")
							{
								// Int32.Parse throws on a non-numeric id; a repeated id starts its
								// lists over.
								templateId = Int32.Parse(attr.Value);
								_giftSubjects[templateId] = new List<string>();
								_giftMessages[templateId] = new List<string>();
							}
						}

						if (templateId != -1)
						{
							foreach (XmlNode cardMessageNode in cardTypeNode.ChildNodes)
							{
								if (cardMessageNode.Name == "card_message")
								{
									XmlNode typeNode = cardMessageNode.Attributes.GetNamedItem("type");
									if (typeNode.Value == "User Gift" || typeNode.Value == "Monthly Collectible")
									{
										XmlNode bodyIdAttributes = cardMessageNode.Attributes.GetNamedItem("body_id");
										// Body and subject are added independently, and ids
										// missing from the localization dictionary are dropped, so
										// a template's two lists can differ in length and index.
										if(bodyIdAttributes != null)
										{
											int messageId = Int32.Parse(bodyIdAttributes.Value);
											if(_localizationDict.ContainsKey(messageId))
											{
												_giftMessages[templateId].Add(_localizationDict[messageId]);
											}
										}

										XmlNode subjectIdAttributes = cardMessageNode.Attributes.GetNamedItem("subject_id");
										if(subjectIdAttributes != null)
										{
											int subjectId = Int32.Parse(subjectIdAttributes.Value);
											if(_localizationDict.ContainsKey(subjectId))
											{
												_giftSubjects[templateId].Add(_localizationDict[subjectId]);
											}
										}
									}
								}
							}
						}
					}
				}
			}
		}
	}

	public string GetCardMessage(int messageId)
	{
		return _localizationDict.ContainsKey (messageId)? _localizationDict[messageId]:String.Empty;
	}

	/// <summary>
	/// Returns the stored list itself, so changes by the caller persist; an unknown id gives a new
	/// empty list.
	/// </summary>
	public List<string> GetCardMessages(int templateId)
	{
		return _giftMessages.ContainsKey (templateId)? _giftMessages[templateId]:new List<string>();
	}

	public List<string> GetCardSubjects(int templateId)
	{
		return _giftSubjects.ContainsKey (templateId)? _giftSubjects[templateId]:new List<string>();
	}

}

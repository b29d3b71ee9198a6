/*
 * Turns the BadgeRewards description file into a lookup from tribe and badge number to a localized
 * title. Awake names the root before the BundledXML start-up runs, so the base loads the
 * dictionary file into _localizationDict before the description. ReadDescriptionXml then uses that
 * dictionary to turn each titleID into text. OnEnable publishes the component as
 * GameFlow.BadgeRewardsXML and OnApplicationQuit withdraws it; GetBadgeRewardInfo reads the
 * finished map.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using A2m.Server;

public class BadgeRewardsXML : BundledXML {
    public class BadgeRewardInfo
    {
        public string TitleName = string.Empty;        
        public BadgeRewardInfo(string titleName)
        {
            TitleName = titleName;
        }
    }

	/// <summary>
	/// Outer key is the tribe, inner key the badge number.
	/// </summary>
	private Dictionary<TribeType, Dictionary<int, BadgeRewardInfo> > _badgeRewardsXMLDict = new Dictionary<TribeType, Dictionary<int, BadgeRewardInfo> >();

	public BadgeRewardsXML(){}
	
	protected override void Awake(){
		// Must precede base.Awake, which may start downloading at once and builds both file names
		// from _rootXmlName.
		_rootXmlName = "BadgeRewards";
		base.Awake();
	}
	
	void OnEnable(){
		GameFlow.BadgeRewardsXML = this;		
	}
	
	void OnApplicationQuit(){
		GameFlow.BadgeRewardsXML = null;		
	}
	

	public override void ReadDescriptionXml(string filestr) {
		XmlDocument d = new XmlDocument();
		// With no resolver, external DTDs and entities referenced by the file are not fetched.
		d.XmlResolver = null;
		d.LoadXml(filestr);


        foreach (XmlNode l in d.ChildNodes)
        {            
            if (l.Name == "BadgeRewards")
            {
                foreach (XmlNode rootNode in l.ChildNodes)
                {
                    if (rootNode.Name == "Tribe")
                    {
                        foreach (XmlAttribute attribute in rootNode.Attributes)
                        {
                            if (attribute.Name == "ID")
                            {
                                TribeType tribeType = TribeType.Unknown;
                                int tribeValue = -1;
                                // Only an integer ID from 0 to 10 becomes a tribe: "3" maps to
                                // (TribeType)3, while "11" or "x" leaves Unknown and that tribe's
                                // badges are skipped.
                                if (Int32.TryParse(attribute.Value, out tribeValue) && tribeValue >= 0 && tribeValue <= 10)
                                {
                                    tribeType = (TribeType)tribeValue;
                                }

                                if (tribeType != TribeType.Unknown)
                                {
                                    foreach (XmlNode badgesNode in rootNode.ChildNodes)
                                    {
                                        if (badgesNode.Name == "badgeRewards")
                                        {
                                            int badgeNumber = -1;
                                            string titleName = string.Empty;

                                            foreach (XmlAttribute result in badgesNode.Attributes)
                                            {
                                                if (result.Name == "badgeNumber")
                                                {
                                                    badgeNumber = ParseInt(result.Value);
                                                }
                                                else if (result.Name == "titleID")
                                                {
                                                    // A title id missing from the dictionary leaves
                                                    // titleName empty, which drops the badge below.
                                                    if (_localizationDict.ContainsKey(ParseInt(result.Value)))
                                                    {
                                                        titleName = _localizationDict[ParseInt(result.Value)];
                                                    }
                                                }
                                            }

                                            // -1 marks a missing badgeNumber, so a badge lacking
                                            // either its number or a resolved title is ignored.
                                            if (badgeNumber != -1 && titleName != string.Empty)
                                            {
                                                // The tribe's badges are gathered in a dictionary
                                                // made with its first badge.
                                                if (!_badgeRewardsXMLDict.ContainsKey(tribeType))
                                                {
                                                    _badgeRewardsXMLDict.Add(tribeType, new Dictionary<int, BadgeRewardInfo>());
                                                }
                                                // A repeated badge number within a tribe keeps its
                                                // first title.
                                                if (!_badgeRewardsXMLDict[tribeType].ContainsKey(badgeNumber))
                                                {
                                                    _badgeRewardsXMLDict[tribeType].Add(badgeNumber, new BadgeRewardInfo(titleName));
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
	}    

    /// <summary>
    /// Returns null for an unknown badge, as for a tribe that the file lists no badge for.
    /// </summary>
    public BadgeRewardInfo GetBadgeRewardInfo(TribeType tribeType, int badgeNumber)
    {
        // Both keys are checked before indexing, so an absent tribe or badge yields null rather
        // than an exception.
        return (_badgeRewardsXMLDict.ContainsKey(tribeType) && _badgeRewardsXMLDict[tribeType].ContainsKey(badgeNumber)) ? 
            _badgeRewardsXMLDict[tribeType][badgeNumber] : null;
    }	
}

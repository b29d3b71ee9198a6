/*
 * Loads syllable lists from an XML string into a dictionary keyed by each element's integer
 * "number" attribute, then hands out one list for a key derived from a name slot index and gender.
 * ReadDescriptionXml must run first; before that, GetSyllables returns null.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Xml;

public class NamegenSyllablesXML
{    
    /// <summary>
    /// A list of lists of name syllables. The dictionary index contains the number of syllables per name, 
    /// the list contains all avaliable syllables for this number.
    /// </summary>
    private Dictionary<int, List<string>> _nameSyllables = new Dictionary<int, List<string>>();
	
	public NamegenSyllablesXML() 
	{
	}
	public void ReadDescriptionXml(string filestr)
    {
        // Clearing first means each load replaces earlier data rather than merging with it.
        _nameSyllables.Clear();
        XmlDocument doc = new XmlDocument();
        // A null resolver keeps the parser from fetching external DTDs or entities.
        doc.XmlResolver = null;

        doc.LoadXml(filestr);
		
		foreach( XmlNode nodelvl1 in doc.ChildNodes ) {
			if(nodelvl1.Name=="NameGeneratorSyllabes") {
				foreach( XmlNode nodelvl2 in nodelvl1.ChildNodes ) {
					if(nodelvl2.NodeType != XmlNodeType.Element) continue;
					int numberSyllables = 0;
					foreach( XmlAttribute att in nodelvl2.Attributes ) {
						if(att.Name=="number") {
							numberSyllables = int.Parse(att.Value);
							// A repeated number reuses the existing list, so its syllables are
							// appended.
							if(!_nameSyllables.ContainsKey(numberSyllables)) {
								_nameSyllables.Add(numberSyllables, new List<string>() );
							}
						}
					}
					foreach( XmlNode nodelvl3 in nodelvl2.ChildNodes ) {
						if(nodelvl3.NodeType != XmlNodeType.Element) continue;
						foreach( XmlAttribute att in nodelvl3.Attributes ) {
							if(att.Name=="name") {
								// Syllables go into the list for the number read above; values are
								// stored as given, duplicates included.
								_nameSyllables[numberSyllables].Add(att.Value);
							}
						}
					}
				}
			}
		}
    }
    public List<string> GetSyllables(int index, bool genderMale)
    {
        int counter = 0;
        // Slot 0 splits by gender into keys 0 (male) and 1 (female), so later slots shift up by
        // one: index 2 reads key 3.
        if (index == 0)
        {
            if (!genderMale) counter = 1;
        }
        else
        {
            counter = index + 1;
        }

        if (_nameSyllables.ContainsKey(counter))
        {
            // This returns the stored list itself, so changes made by a caller alter the loaded
            // data.
            return _nameSyllables[counter];
        }
        else
        {
            return null;
        }
    }
}

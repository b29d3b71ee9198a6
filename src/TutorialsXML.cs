/*
 * Loads the tutorial list from its XML and answers lookups by id, by category and for the tutorial
 * navigator. Awake sets the root name and registers the instance on GameFlow before base.Awake.
 * ReadDescriptionXml rebuilds the list in file order, and every query scans that list, so the
 * results follow file order.
 */
using System.Collections.Generic;
using System.Xml;
using TutorialDefines;

// The tutorials by category:
// <Tutorials><tutorial id="1" category="..." name="..." navigator="true"/>...</Tutorials>.
// Tutorials with navigator="true" are listed in the tutorial navigator.
public class TutorialsXML : BundledXML
{
	private List<TutorialInfos> _tutorials = new List<TutorialInfos>();

	protected override void Awake()
	{
		_rootXmlName = "Tutorials";
		_hasLocalizationDict = false;
		// Set before base.Awake runs; OnApplicationQuit sets it back to null.
		GameFlow.TutorialsXML = this;
		base.Awake();
	}

	private void OnApplicationQuit()
	{
		GameFlow.TutorialsXML = null;
	}

	public override void ReadDescriptionXml(string filestr)
	{
		XmlDocument doc = new XmlDocument();
		doc.XmlResolver = null;
		doc.LoadXml(filestr);
		_tutorials.Clear();
		foreach (XmlElement element in doc.GetElementsByTagName("tutorial"))
		{
			TutorialInfos infos = new TutorialInfos();
			infos.Id = ParseInt(element.GetAttribute("id"));
			infos.CategoryName = element.GetAttribute("category");
			infos.Name = element.GetAttribute("name");
			// A missing attribute reads as an empty string, so only "true" in any letter case
			// lists the tutorial.
			infos.AvailableInNavigator = element.GetAttribute("navigator").ToLower() == "true";
			_tutorials.Add(infos);
		}
	}

	public bool GetTutorialInfos(int tutorialId, ref TutorialInfos tutorialInfos)
	{
		// Linear scan: with duplicate ids the first in file order wins, and tutorialInfos is left
		// untouched when none matches.
		foreach (TutorialInfos infos in _tutorials)
		{
			if (infos.Id == tutorialId)
			{
				tutorialInfos = infos;
				return true;
			}
		}
		return false;
	}

	public List<TutorialInfos> GetTutorials(string categoryName)
	{
		// Includes tutorials kept out of the navigator, unlike GetAvailableTutorialNames.
		return _tutorials.FindAll(infos => infos.CategoryName == categoryName);
	}

	// The categories that have a tutorial in the navigator, in file order.
	public List<string> GetTutorialCategories()
	{
		List<string> categories = new List<string>();
		foreach (TutorialInfos infos in _tutorials)
		{
			if (infos.AvailableInNavigator && !categories.Contains(infos.CategoryName))
			{
				categories.Add(infos.CategoryName);
			}
		}
		return categories;
	}

	public List<string> GetAvailableTutorialNames(string categoryName)
	{
		List<string> names = new List<string>();
		foreach (TutorialInfos infos in _tutorials)
		{
			if (infos.AvailableInNavigator && infos.CategoryName == categoryName)
			{
				names.Add(infos.Name);
			}
		}
		return names;
	}
}

/*
 * Holds the achievement definitions that come from the web service. ReadDescriptionXml maps the
 * JSON text onto StaticJson, keeps the achievement list, rebuilds an id-keyed dictionary from it
 * and stores the categories. The getters then look achievements up through the dictionary and
 * categories by scanning their list. Before any read they return null, or an empty list for
 * GetAllStaticData.
 */
using System.Collections.Generic;
using Achievement.Categories;
using Achievement.StaticData;
using LitJson;

// The static achievement data, as JSON from the game's web service:
// {"categories":[{"id":..,"title":..,"iconName":..,"sortOrder":..}],
//  "achievements":[{"id":..,"title":..,"description":..,"icon":..,"points":..,"categoryId":..,"sortOrder":..,
//    "totalForCompletion":..,"conditions":[{"id":..,"title":..}],"rewards":{"RewardIcon":..,"Quantity":..,"Bananas":..,"Xp":..,"Title":..}}]}
public class AchievementStaticJson : BundledXML
{
	public const string URL = "achievements/api/static";

	/// <summary>
	/// Target type for JsonMapper: the field names match the JSON keys, and a key that is absent
	/// leaves its list null.
	/// </summary>
	public class StaticJson
	{
		public List<AchievementCategoryType> categories;
		public List<AchievementStaticData> achievements;
	}

	private List<AchievementCategoryType> _categoryTypes;
	private List<AchievementStaticData> _staticData = new List<AchievementStaticData>();
	private Dictionary<int, AchievementStaticData> _staticDataById = new Dictionary<int, AchievementStaticData>();

	protected override void Awake()
	{
		_rootXmlName = URL;
		_hasLocalizationDict = false;
		DownloadingMode = DownloadMode.JBOSSSERVER;
		// Registers itself with GameFlow and creates the shared AchievementProxy only when there
		// is none, so an existing proxy is kept.
		GameFlow.AchievementStaticJson = this;
		if (GameFlow.AchievementProxy == null)
		{
			GameFlow.AchievementProxy = new AchievementProxy();
		}
		base.Awake();
	}

	public override void ReadDescriptionXml(string json)
	{
		StaticJson data = JsonMapper.ToObject<StaticJson>(json);
		// Missing lists become empty. The dictionary is rebuilt from scratch, and on a duplicate
		// id the later achievement wins there while the list keeps both.
		_staticData = data.achievements ?? new List<AchievementStaticData>();
		_staticDataById.Clear();
		foreach (AchievementStaticData achievement in _staticData)
		{
			_staticDataById[achievement.id] = achievement;
		}
		_categoryTypes = data.categories ?? new List<AchievementCategoryType>();
	}

	// Null until the data has been read.
	public List<AchievementCategoryType> GetAllCategoryTypes()
	{
		// Returns a copy, so callers cannot change the stored list; GetAllStaticData hands out the
		// stored list itself.
		return _categoryTypes == null ? null : new List<AchievementCategoryType>(_categoryTypes);
	}

	public List<AchievementStaticData> GetAllStaticData()
	{
		return _staticData;
	}

	public AchievementStaticData GetStaticDataOfAchievementId(int achievementId)
	{
		AchievementStaticData data;
		return _staticDataById.TryGetValue(achievementId, out data) ? data : null;
	}

	public AchievementCategoryType GetCategoryTypeFromId(int categoryId)
	{
		// Linear scan in which the first matching id wins; null when nothing has been read yet or
		// the id is absent.
		if (_categoryTypes != null)
		{
			foreach (AchievementCategoryType categoryType in _categoryTypes)
			{
				if (categoryType.id == categoryId)
				{
					return categoryType;
				}
			}
		}
		return null;
	}
}

/*
 * A MonoBehaviour holding named textures. Awake turns the serialized Icons list into a
 * case-insensitive lookup and empties the list, Start registers the bank with the global
 * IconBankManager when LoadAtStart is set, and GetIcon serves lookups.
 */
using System.Collections.Generic;
using UnityEngine;

public class IconBank : MonoBehaviour
{
	public List<IconInfo> Icons = new List<IconInfo>();

	public string Name;

	public bool LoadAtStart;

	private Dictionary<string, Texture2D> m_IconMap = new Dictionary<string, Texture2D>();

	private void Awake()
	{
		base.gameObject.transform.parent = RoomManager.GetPermanentBankFolder().transform;
		m_IconMap.Clear();
		foreach (IconInfo icon in Icons)
		{
			// Keys are lowercased and trimmed; when names repeat, the first entry wins.
			string key = icon.Name.ToLower().Trim();
			if (!m_IconMap.ContainsKey(key))
			{
				m_IconMap.Add(key, icon.Texture);
			}
		}
		Icons.Clear();
	}

	private void Start()
	{
		if (GameFlow.IconBankManager != null && LoadAtStart)
		{
			GameFlow.IconBankManager.RegisterBank(this);
		}
	}

	public Texture2D GetIcon(string prefabName)
	{
		Texture2D result = null;
		if (prefabName != null)
		{
			// Lowercased but not trimmed, so the name must match a stored key apart from case.
			string key = prefabName.ToLower();
			result = ((!m_IconMap.ContainsKey(key)) ? null : m_IconMap[key]);
		}
		return result;
	}

	/// <summary>
	/// Returns true if the name was already in the map or the list. BinarySearch needs Icons sorted
	/// by IconSorter, which is why each add re-sorts; the list search uses the name as given, not
	/// lowercased.
	/// </summary>
	public bool AddIcon(string iconName, Texture2D iconTexture)
	{
		bool replaced = false;
		IconInfo item = new IconInfo(iconName, iconTexture);
		if (m_IconMap.ContainsKey(iconName.ToLower()))
		{
			replaced = true;
			m_IconMap.Remove(iconName.ToLower());
		}
		int index = Icons.BinarySearch(item, new IconSorter());
		if (index >= 0)
		{
			replaced = true;
			Icons.RemoveAt(index);
		}
		m_IconMap.Add(iconName.ToLower(), iconTexture);
		Icons.Add(item);
		Icons.Sort(new IconSorter());
		return replaced;
	}

	/// <summary>
	/// Invoked by name through IconBankManager's BroadcastMessage; does nothing without a live
	/// manager.
	/// </summary>
	public void DestroyIfNotLoadedAtStartup()
	{
		if (!LoadAtStart && GameFlow.IconBankManager != null)
		{
			GameFlow.IconBankManager.UnregisterBank(this);
			Object.DestroyImmediate(base.gameObject);
		}
	}

	public void Clear()
	{
		Icons.Clear();
		m_IconMap.Clear();
	}

	public void sortBank()
	{
		Icons.Sort();
	}
}

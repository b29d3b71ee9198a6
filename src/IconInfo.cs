/*
 * A serializable name and texture pair that orders by Name, used by IconBank's list and its
 * default sort.
 */
using System;
using UnityEngine;

[Serializable]
public class IconInfo : IComparable
{
	public string Name;

	public Texture2D Texture;

	public IconInfo()
	{
	}

	public IconInfo(string name, Texture2D texture)
	{
		Name = name;
		Texture = texture;
	}

	public int CompareTo(object obj)
	{
		// Any instance sorts after null; an argument that isn't an IconInfo throws.
		if (obj == null)
		{
			return 1;
		}
		IconInfo iconInfo = obj as IconInfo;
		if (iconInfo != null)
		{
			return Name.CompareTo(iconInfo.Name);
		}
		throw new ArgumentException("Object is not a IconInfo");
	}
}

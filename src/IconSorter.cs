/*
 * Orders IconInfo entries by Name with string.Compare for both generic and non-generic sorting;
 * IconBank uses it for its binary search and re-sort.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class IconSorter : IComparer<IconInfo>, IComparer
{
	public int Compare(IconInfo a, IconInfo b)
	{
		return string.Compare(a.Name, b.Name);
	}

	int IComparer.Compare(object a, object b)
	{
		return Compare(a as IconInfo, b as IconInfo);
	}

	public static IComparer sortIcon()
	{
		return new IconSorter();
	}
}

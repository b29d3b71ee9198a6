/*
 * Orders UIContainer rows by the text of one of their labels, chosen by SortType, for both generic
 * and non-generic sorting. Text keys sort ascending, while numeric keys sort descending so that
 * larger values come first.
 */
using UnityEngine;
using System.Collections.Generic;

public class InstanceSorter : IComparer<UIContainer>, System.Collections.IComparer
{
	/// <summary>
	/// Selects the key: "name", "count", "friend" or "group". Any other value leaves both texts
	/// empty, so every pair compares equal.
	/// </summary>
	public string SortType = string.Empty;

	public int Compare(UIContainer a, UIContainer b)
	{
		bool numericCompare = false;
		string textA = string.Empty;
		string textB = string.Empty;
		int valueA = 0;
		int valueB = 0;

		switch(SortType)
		{
		case "name":
			textA = a.transform.FindChild("ShardInfos01").GetComponent<UILabel>().GetText();
			textB = b.transform.FindChild("ShardInfos01").GetComponent<UILabel>().GetText();
			numericCompare = false;
			break;
		case "count":
			textA = a.transform.FindChild("ShardInfos02").GetComponent<UILabel>().GetText();
			if(textA.Contains("/"))
			{
				// Only the part before the slash counts, so "3/10" gives 3. Text without a slash
				// becomes -1 and sorts below any count of zero or more.
				valueA = int.Parse(textA.Split(new char[]{'/'})[0]);
			}
			else
			{
				valueA = -1;
			}
			textB = b.transform.FindChild("ShardInfos02").GetComponent<UILabel>().GetText();
			if(textB.Contains("/"))
			{
				valueB = int.Parse(textB.Split(new char[]{'/'})[0]);
			}
			else
			{
				valueB = -1;
			}
			numericCompare = true;
			break;
		case "friend":
			textA = a.transform.FindChild("ShardInfos03").GetComponent<UILabel>().GetText();
			valueA = int.Parse(textA);
			textB = b.transform.FindChild("ShardInfos03").GetComponent<UILabel>().GetText();
			valueB = int.Parse(textB);
			numericCompare = true;
			break;
		case "group":
			textA = a.transform.FindChild("ShardInfos04").GetComponent<UILabel>().GetText();
			valueA = int.Parse(textA);
			textB = b.transform.FindChild("ShardInfos04").GetComponent<UILabel>().GetText();
			valueB = int.Parse(textB);
			numericCompare = true;
			break;
		}

		// The returns are inverted so that the higher value sorts first.
		if(numericCompare)
		{
			if(valueA > valueB)
			{
				return -1;
			}
			if(valueA < valueB)
			{
				return 1;
			}
			return 0;
		}
		return string.Compare(textA, textB);
	}

	int System.Collections.IComparer.Compare(object a, object b)
	{
		// An argument that is not a UIContainer becomes null here.
		return Compare(a as UIContainer, b as UIContainer);
	}

	public static System.Collections.IComparer sortInstanceOrder()
	{
		return new InstanceSorter();
	}
}

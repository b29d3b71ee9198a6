/*
 * Orders items by release date, newest first, then by ascending stock priority, then by the
 * inherited vendor comparison.
 */
using UnityEngine;
using A2m.Server;

public class CashShopNewTabItemSorterOld : Trade2NPCVendorItemSorter
{
    public CashShopNewTabItemSorterOld()
	{
	}

    public override int Compare(ItemDescription a, ItemDescription b)
    {
        // Comparing b to a reverses the order, so later release seconds sort earlier.
        int value = b.ConvertReleaseDateToSeconds().CompareTo(a.ConvertReleaseDateToSeconds());

        if (value == 0)
        {
            value = a.StockPriority.CompareTo(b.StockPriority);

            if (value == 0)
            {
                value = base.Compare(a, b);
            }
        }

        return value;
    }
}

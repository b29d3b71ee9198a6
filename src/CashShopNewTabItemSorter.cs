/// <summary>
/// Sorter for the New item tab in the cash shop with rules:
/// - Sort items descending release date
/// - break ties with stock priority
/// - break ties with inherited rules
/// </summary>
using System;
using A2m.Server;

public class CashShopNewTabItemSorter : Trade2NPCVendorItemSorter
{
    public CashShopNewTabItemSorter()
        : base()
    {
    }

    /// <summary>
    /// Newer items come first. Ties go to the lower StockPriority first, and then to the base
    /// sorter's rules.
    /// </summary>
    public override int Compare(ItemDescription a, ItemDescription b) 
    {
        int result;
        // sort descending by release date
        result = b.ConvertReleaseDateToSeconds().CompareTo(a.ConvertReleaseDateToSeconds());
        if (result == 0)
        {
            // sort ascending by stock priority
            result = a.StockPriority.CompareTo(b.StockPriority);
            if (result == 0)
            {
                // use normal rules for tie breaks
                result = base.Compare(a, b);
            }
        }
        return result;
    }
}

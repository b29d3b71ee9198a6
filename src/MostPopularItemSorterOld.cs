using A2m.Server;

/// <summary>
/// Sorts by sell count, highest first; ties go to the lower stock priority, then to the base
/// comparison. This is the one used to build the popular tab.
/// </summary>
public class MostPopularItemSorterOld : Trade2NPCVendorItemSorter
{

	/// <summary>
	/// When this function is called multiple times, it sorts the items from most popular to less popular.
	/// </summary>
	/// <param name="a">Item to compare</param>
	/// <param name="b">Item to compare against</param>
	public override int Compare(ItemDescription a, ItemDescription b)
	{
        int value = b.SellCount.CompareTo(a.SellCount);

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

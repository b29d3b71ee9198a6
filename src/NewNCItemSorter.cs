/*
 * Orders items by ascending price, falling back to the inherited vendor-item comparison when two
 * prices are equal.
 */
using A2m.Server;
using A2m;


public class NewNCItemSorter : Trade2NPCVendorItemSorter
{
    public override int Compare(ItemDescription a, ItemDescription b)
    {
        int result = a.GetPrice().CompareTo(b.GetPrice());

        if (result == 0)
        {
            result = base.Compare(a, b);
        }

        return result;
    }
}

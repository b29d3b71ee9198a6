using UnityEngine;
using A2m.Server;

/// <summary>
/// Same ordering as TrailKeyTabItemSorter. This is the one the Trail Passes tab uses.
/// </summary>
public class TrailKeyTabItemSorterOld : Trade2NPCVendorItemSorter
{
    public TrailKeyTabItemSorterOld()
    {
    }

    /// <summary>
    /// Two items that are neither kits nor trails are ordered by the base comparison.
    /// </summary>
    public override int Compare(ItemDescription a, ItemDescription b)
    {
        int compareValue = 0;

        // We make sure that Welcome Kits are at the beginning of the list
        string welcomeKitPrefabId = "Welcome_and_Keys";
        if (a.PrefabName.Contains(welcomeKitPrefabId) && b.PrefabName.Contains(welcomeKitPrefabId))
        {
            // If both are Welcome Kits, the base comparison decides.
            compareValue = base.Compare(a, b);
        }
        else if (a.PrefabName.Contains(welcomeKitPrefabId))
        {
            // Item A is a Welcome Kit, so it goes first
            compareValue = -1;
        }
        else if (b.PrefabName.Contains(welcomeKitPrefabId))
        {
            // Item B is a Welcome Kit, so it goes first
            compareValue = 1;
        }
        // We make sure that all trails come before the other items
        else if (a.SubCategoryId != ItemSubCategory.TRAIL_ACCESS && b.SubCategoryId != ItemSubCategory.TRAIL_ACCESS)
        {
            // None of the items are trails, the base comparison decides.
            compareValue = base.Compare(a, b);
        }
        else if (a.SubCategoryId != ItemSubCategory.TRAIL_ACCESS)
        {
            // Item A is not a trail, return 1
            compareValue = 1;
        }
        else if (b.SubCategoryId != ItemSubCategory.TRAIL_ACCESS)
        {
            // Item B is not a trail, return -1
            compareValue = -1;
        }
        else
        {
            // Both are trails, the base comparison decides.
            compareValue = base.Compare(a, b);
        }

        return compareValue;
    }
}

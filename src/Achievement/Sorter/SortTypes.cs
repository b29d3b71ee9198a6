/*
 * Achievement sort orders, with explicit values 0 to 5 pinning each member's integer.
 */
using UnityEngine;

namespace Achievement.Sorter
{
    public enum SortTypes
    {
        PROGRESS = 0,
        ALPHA_ASC = 1,
        ALPHA_DESC = 2,
        POINTS = 3,
        COMPLETED = 4,
        CUSTOM_SORT_ORDER = 5
    }
}

/*
 * Holds one pending roll as a pending loot id, the item to win and the list of droppable items;
 * UILootZone reads all three fields when it drains its roll queue.
 */
using System.Collections.Generic;
using A2m.Server;

namespace LootDefines
{
    public struct Loot
    {
        public int pendingLootId;
        public ItemDescription itemToWin;
        public List<ItemDescription> itemDroppable;

        public Loot(int pendingLootId, ItemDescription itemToWin, List<ItemDescription> itemDroppable)
        {
            this.pendingLootId = pendingLootId;
            this.itemToWin = itemToWin;
            this.itemDroppable = itemDroppable;
        }
    }
}

/*
 * Shows a vertical stack of loot-roll elements, one per roll. Rolls come in through a queue that
 * Update drains each frame, passing each entry to OnStartRoll. OnStartRoll creates an element from
 * the LootElement prefab under this zone and offsets it below the ones already shown.
 * RemoveLootItem destroys a named element and closes the gap. Whenever the list is empty, the HUD
 * is told to close the zone.
 */
using System.Collections.Generic;
using LootDefines;
using UnityEngine;
using A2m.Server;

[AddComponentMenu("UI/HUD/Windows/Others/UILootZone")]
public class UILootZone : MonoBehaviour
{
    public GameObject LootElement;

    private UIContainer _lootZoneContainer;
    private List<UIContainer> _lootElements = new List<UIContainer>();
    private float _spaceBetweenElements = 5; // pixels
    private Queue<Loot> _itemRollQueue;

    public void SetRollQueue(Queue<Loot> queue)
    {
        _itemRollQueue = queue;
    }
    
    void Awake()
    {
    }
    
    void Update()
    {
        // Each entry's fields go to OnStartRoll, and the queue is then cleared, so every queued
        // roll is shown once.
        if(_itemRollQueue != null)
        {
            foreach(Loot queuedItem in _itemRollQueue)
            {
                OnStartRoll(queuedItem.pendingLootId, queuedItem.itemToWin, queuedItem.itemDroppable);
            }
            _itemRollQueue.Clear();
        }

        // This also runs before any roll arrives, so the zone closes itself on any frame with no
        // elements.
        if (_lootElements.Count <= 0)
            GameFlow.HUDWindow.QuitMenu(GameFlow.HUDWindow.LootZone);
    }
    
    public void OnStartRoll(int pendingLootId, ItemDescription itemDropped, List<ItemDescription> itemDroppable)
    {
        // The container is fetched here, and RemoveLootItem uses it. Any element RemoveLootItem
        // can find was made by this method, so the field is set by then.
        _lootZoneContainer = GetComponent<UIContainer>();
        
        GameObject element = (GameObject)Instantiate(LootElement, Vector3.zero, Quaternion.identity);
        // Names take the instance id as a suffix so each element keeps a distinct name, which
        // RemoveLootItem matches on.
        element.name = name+element.GetInstanceID();
        element.transform.parent = transform;
        
        UIContainer container = element.GetComponent<UIContainer>();
        UILootElement lootElement = element.GetComponent<UILootElement>();
        lootElement.LootZone = gameObject;
        // The index passed is the count before this element is added, so the first element gets 0.
        lootElement.InitializeInfos(pendingLootId, itemDropped, _lootElements.Count, itemDroppable);
        
        // Each element is pushed down by its own height plus the spacing for every element already
        // present: with two shown, height 40 and spacing 5, y grows by 2 * 45 = 90.
        container.RenderWindow.WindowParams.y += _lootElements.Count*(container.RenderWindow.WindowParams.height+_spaceBetweenElements);
        
        _lootElements.Add(container);

        _lootZoneContainer.UpdateChilds();
    }

    public void RemoveLootItem(string lootItemName)
    {
        UIContainer lootElement = null;
        foreach(UIContainer element in _lootElements)
        {
            if(element.name == lootItemName)
            {
                lootElement = element;
                break;
            }
        }

        if (lootElement == null)
            return;

        // The removed element's y is kept because only elements lower than it, with a greater y,
        // move up to close the gap.
        float elementHeight = lootElement.RenderWindow.WindowParams.y;


        Destroy(lootElement.gameObject);
        _lootElements.Remove(lootElement);

        foreach (UIContainer element in _lootElements)
        {
            // An element shifts up by its own height plus the spacing, the amount OnStartRoll
            // stepped down by.
            if (element.RenderWindow.WindowParams.y > elementHeight)
                element.RenderWindow.WindowParams.y -= element.RenderWindow.WindowParams.height + _spaceBetweenElements;
        }

        _lootZoneContainer.UpdateChilds();
    }
}

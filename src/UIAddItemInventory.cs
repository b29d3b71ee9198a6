/*
 * Queues received items and shows them one at a time as an icon over a rarity background, animated
 * by three transition handlers. Init fills the queue, and each time a phase expires Update
 * alternates between replaying the transitions (ResetTransitions) and loading the next item
 * (ChangePicture). The _state, _transitionTime and _init fields carry this cycle across frames.
 * The rectangles captured in Start let every item begin from the same layout.
 */
using UnityEngine;
using System.Collections.Generic;

[AddComponentMenu ( "UI/HUD/Windows/Others/UIAddItemInventory" )]
public class UIAddItemInventory : MonoBehaviour
{
    /// <summary>
    /// Both offsets are zero, so the test placement in ChangePicture puts the container exactly at
    /// the projected player position.
    /// </summary>
    private const float ITEM_RECEIVE_GUI_OFFSET_X = 0.0f;
    private const float ITEM_RECEIVE_GUI_OFFSET_Y = 0.0f;

    private UILabel _itemImage;
    private UILabel _rarityImage;

    private UITransitionHandler _itemTransition;
    private UITransitionHandler _rarityTransition;
    private UITransitionHandler _transitionContainer;

    private UIContainer _container;

    private List<A2m.Server.Item> _items = new List<A2m.Server.Item>();

    /// <summary>
    /// Copies of the layout taken in Start. ChangePicture restores them before each item, so every
    /// item starts from the original rectangles whatever the previous one left there.
    /// </summary>
    private Rect _initialPositionImage;
    private Rect _initialPositionContainer;
    private Rect _initialPositionRarity;

    private bool _init;
    private int _state; // 0 = Transition to open (show item), 1 = Transition to close (show item rarity background)
    private float _transitionTime;

    // Use this for initialization
    void Start()
    {
        _container = gameObject.GetComponent<UIContainer>();
        _itemImage = transform.FindChild("Item").GetComponent<UILabel>();
        _rarityImage = transform.FindChild("Rarity").GetComponent<UILabel>();

        _itemTransition = _itemImage.GetComponent<UITransitionHandler>();
        _rarityTransition = _rarityImage.GetComponent<UITransitionHandler>();
        _transitionContainer = gameObject.GetComponent<UITransitionHandler>();

        _initialPositionImage = new Rect(_itemImage.RenderWindow.WindowParams);
        _initialPositionRarity = new Rect(_rarityImage.RenderWindow.WindowParams);
        _initialPositionContainer = new Rect(_container.RenderWindow.WindowParams);
    }

    /// <summary>
    /// The y offset depends on depth. With the camera at z = -10 and the point at z = 2, it is
    /// -(-10 - 2) / 4 = 3, while x stays at -0.5. Only the x and y of the result are kept.
    /// </summary>
    public Vector2 WorldToUIPosition(Vector3 worldPosition)
    {
        Vector3 cameraPos = GameFlow.SceneCamera.transform.position;
        Vector3 localPos = UIUtilities.CalculateScreenPosition(worldPosition, new Vector3(-0.5f, -(cameraPos.z - worldPosition.z) / 4, 0));

        return new Vector2(localPos.x, localPos.y);
    }

    /// <summary>
    /// New items are added to whatever is still queued. Items already present by List.Contains
    /// equality, and items with a Count of zero or less, are skipped.
    /// </summary>
    public void Init(List<A2m.Server.Item> itemsAdded)
    {
        foreach (A2m.Server.Item t in itemsAdded)
        {
            A2m.Server.Item tempItem = t;

            // Verify if we already have this item queued or the queue count is 0, then we don't want to show it
            if (!_items.Contains(tempItem) && tempItem.Count > 0)
                _items.Add(tempItem);
        }

        // Display and _init turn on only when the queue ends up non-empty.
        if (_items.Count > 0)
        {
            _container.SetDisplay(true);
            _init = true;
        }
    }

    // Update is called once per frame
    void Update()
    {
        // In these two level kinds the panel is hidden every frame and the queue does not advance.
        if (null != GameFlow.InfoLevel && 
            (GameFlow.InfoLevel.IsMonkeyBlast() || GameFlow.InfoLevel.IsPetMastersArena()) )
        {
            _container.SetDisplay(false);
            return;
        }

        if (_init && null != GameFlow.SlashCommands && null != GameFlow.InputController)
        {
            // With the item-receive test flag on, the cycle pauses while input is blocked.
            if (GameFlow.SlashCommands.ItemReceiveTestEnabled && GameFlow.InputController.IsInputBlocked())
                return;

            // A phase ends 0.1 s after its duration plus offset. When ChangePicture sets the
            // offset to 0.75 and ResetTransitions has set a 0.75 duration, this gives 0.75 + 0.75
            // + 0.1 = 1.6 s. After ResetTransitions sets the offset to 0, the next phase lasts
            // 0.85 s.
            if ((_transitionTime + _itemTransition.Duration + _itemTransition.OffsetDuration + 0.1f) < Time.time)
            {
                if (_state == 0)
                {
                    ResetTransitions();
                    _state = 1;
                    _transitionTime = Time.time;
                }
                else if (_state == 1)
                {
                    ChangePicture();
                }
            }
        }
    }

    /// <summary>
    /// Change the picture in the container
    /// </summary>
    private void ChangePicture()
    {
        _itemImage.RenderWindow.WindowParams = new Rect(_initialPositionImage);
        _rarityImage.RenderWindow.WindowParams = new Rect(_initialPositionRarity);

        _container.RenderWindow.WindowParams = new Rect(_initialPositionContainer);

        if (null != GameFlow.Player && GameFlow.SlashCommands.ItemReceiveTestEnabled)
        {
            Vector2 mousePosition = WorldToUIPosition(GameFlow.Player.transform.position);

            mousePosition.x += ITEM_RECEIVE_GUI_OFFSET_X;
            mousePosition.y += ITEM_RECEIVE_GUI_OFFSET_Y;

            _container.RenderWindow.WindowParams = new Rect(mousePosition.x, mousePosition.y, _container.RenderWindow.WindowParams.width, _container.RenderWindow.WindowParams.height);
        }

        // Takes items from the front until one yields an icon. Items with no description or no
        // icon are dropped without being shown.
        while (_items.Count > 0)
        {
            Texture2D textureTemp = null;
            int rarityId = 0;
            if (_items[0].ItemDescription != null)
            {
                textureTemp = GameFlow.IconBankManager.GetItemIcon(_items[0].ItemDescription.PrefabName);
                rarityId = _items[0].ItemDescription.RarityId;
            }
            else
            {
                Debug.Log(string.Format("ERROR : UIAddItemInventory.cs : ChangePicture() : The item with the ID = {0}, has no ItemDescription, it is most likely missing in the Item XML.", _items[0].ItemId));
            }
            _items.RemoveAt(0);

            if (null != textureTemp)
            {
                _itemImage.Content.image = textureTemp;
                // Rarity ids are used one-based, so rarityId 1 picks element 0 of
                // ItemRarityBackground.
                _rarityImage.Style.normal.background = GameFlow.HUDWindow.ItemRarityBackground[rarityId - 1];

                _itemImage.SetDisplay(true);
                _rarityImage.SetDisplay(true);

                _transitionTime = Time.time;
                _itemTransition.OffsetDuration = 0.75f;
                _rarityTransition.OffsetDuration = 0.75f;

                // Returning to state 0 makes the next expiry replay the transitions through
                // ResetTransitions.
                _state = 0;
                return;
            }
        }

        // The queue is exhausted. Setting _transitionTime to 0 and _state to 1 lets the first
        // Update after the next Init call ChangePicture at once.
        _init = false;
        _items.Clear();
        _container.SetDisplay(false);
        _transitionTime = 0.0f;
        _state = 1;
    }

    private void ResetTransitions()
    {
        //Texture Transition
        _itemTransition.ResetTransitionsType();
        _itemTransition.ResetTransition();
        _itemTransition.ScaleFromZero = true;
        _itemTransition.Duration = 0.75f;
        _itemTransition.OffsetDuration = 0.0f;
        _itemTransition.SetTransition(false);

        //Rarity Background Transition
        _rarityTransition.ResetTransitionsType();
        _rarityTransition.ResetTransition();
        _rarityTransition.Slide = true;
        // The slide starts offset by minus twice the width and minus half the height. For a 64 x
        // 32 background that offset is (-128, -16, 0).
        _rarityTransition.InitialOffset = new Vector3((-_initialPositionRarity.width * 2.0f), (-_initialPositionRarity.height / 2.0f), 0.0f);
        _rarityTransition.ScaleX = true;
        _rarityTransition.ScaleY = true;
        _rarityTransition.Duration = 0.75f;
        _rarityTransition.OffsetDuration = 0.0f;
        _rarityTransition.SetScaleXTransition(_initialPositionRarity.width, 1.0f, 0.0f);
        _rarityTransition.SetScaleYTransition(_initialPositionRarity.height, 1.0f, 0.0f);
        _rarityTransition.SetTransition(false);

        //Container Transition
        _transitionContainer.ResetTransitionsType();
        _transitionContainer.ResetTransition();
        _transitionContainer.Slide = true;
        _transitionContainer.Duration = 0.75f;
        _transitionContainer.OffsetDuration = 0.0f;
        _transitionContainer.InitialOffset = new Vector3(15.0f, -50.0f, 0.0f);
        _transitionContainer.SetTransition(false);
    }
}

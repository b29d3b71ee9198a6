using UnityEngine;

/// <summary>
/// Loyalty Menu day
/// </summary>
public class LoyaltyDayInfo : MonoBehaviour
{
    /// <summary>
    /// Framework UILabel
    /// </summary>
    private UILabel _backgroundLabel;
    /// <summary>
    /// Framework UILabel
    /// </summary>
    private UILabel _categoryLabel;
    /// <summary>
    /// Framework UILabel
    /// </summary>
    private UILabel _checkMarkLabel;
    /// <summary>
    /// Framework UILabel
    /// </summary>
    private UILabel _itemLabel;
    /// <summary>
    /// Inspector for items
    /// </summary>
    private UIItemInspector _itemInspect;
    /// <summary>
    /// Framework UILabel
    /// </summary>
    private UILabel _timeLabel;
    /// <summary>
    /// To know if the script has been initialized
    /// </summary>
    private bool _init;
    /// <summary>
    /// Initializes the child references of LoyaltyDayInfo
    /// </summary>
    private void Init()
    {
        // Child lookups run once; every public entry calls Init so either can be hit first.
        // Missing children leave their field null and each use below checks for that.
        if(!_init)
        {
            // Init background
            Transform childTransform = transform.FindChild("Background");
            if(childTransform != null)
            {
                _backgroundLabel = childTransform.GetComponent<UILabel>();
            }
            // Init category label
            childTransform = transform.FindChild("Category");
            if(childTransform != null)
            {
                _categoryLabel = childTransform.GetComponent<UILabel>();
            }
            // Init check mark
            childTransform = transform.FindChild("CheckMark");
            if(childTransform != null)
            {
                _checkMarkLabel = childTransform.GetComponent<UILabel>();
            }
            // Init item label
            childTransform = transform.FindChild("Item");
            if(childTransform != null)
            {
                _itemLabel = childTransform.GetComponent<UILabel>();
            }
            // Init item inspect
            if(childTransform != null)
            {
                // Reuses the "Item" transform: the inspector is expected on the same child as the
                // item label.
                _itemInspect = childTransform.GetComponent<UIItemInspector>();
            }
            // Init time label
            childTransform = transform.FindChild("Time");
            if(childTransform != null)
            {
                _timeLabel = childTransform.GetComponent<UILabel>();
            }
            // Set ready
            _init = true;
        }
    }
    /// <summary>
    /// Set info in this day
    /// </summary>
    /// <param name="itemDescription"></param>
    /// <param name="category"></param>
    /// <param name="time"></param>
    /// <param name="isCurrentLootedItem"></param>
    public void SetInfo(A2m.Server.ItemDescription itemDescription, string category, string time, bool isCurrentLootedItem)
    {
        Init();
        // Check
        bool check = (itemDescription != null);
        // Only today's slot shows its highlighted background.
        if(_backgroundLabel != null)
        {
            _backgroundLabel.SetDisplay(isCurrentLootedItem);
        }
        // Category label
        if(_categoryLabel != null)
        {
            _categoryLabel.SetText(category);
        }
        // Item label
        if(_itemLabel != null)
        {
            // The item slot is always shown, but icon and inspector are only refreshed when there
            // is an item; a non-item day keeps whatever icon it had before.
            _itemLabel.SetDisplay(true);
            if(itemDescription != null)
            {
                _itemLabel.SetText(string.Empty);
                _itemLabel.ChangeNormalBackground(GameFlow.IconBankManager.GetItemIcon(itemDescription.PrefabName));
                // Only today's item is enabled; other days appear disabled.
                _itemLabel.SetEnableUI(isCurrentLootedItem);
                if(_itemInspect != null)
                {
                    _itemInspect.SetItem(itemDescription);
                }
            }
        }
        // Time label
        float width = float.MaxValue;
        // width stays float.MaxValue when there is no time label, which skips the check mark
        // repositioning below.
        if(_timeLabel != null)
        {
            _timeLabel.SetText(time);
            float minWidth = float.MinValue;
            _timeLabel.Style.CalcMinMaxWidth(new GUIContent(_timeLabel.GetText()), out minWidth, out width);
        }
        // Check mark label
        if(_checkMarkLabel != null)
        {
            _checkMarkLabel.SetDisplay(check);
            // The check mark offsets are larger for today's slot, presumably because its
            // background is bigger; both are relative to the background label, which must exist
            // here.
            if(width != float.MaxValue)
            {
                float xOffset = 41f;
                float yOffset = 35f;
                if(isCurrentLootedItem)
                {
                    xOffset = 51f;
                    yOffset = 40f;
                }
                _checkMarkLabel.RenderWindow.WindowParams.x = _backgroundLabel.RenderWindow.WindowParams.x + xOffset;
                _checkMarkLabel.RenderWindow.WindowParams.y = _backgroundLabel.RenderWindow.WindowParams.y + yOffset;
            }
        }
    }
    /// <summary>
    /// Get item center position
    /// </summary>
    /// <returns>Vector2</returns>
    public Vector2 GetItemCenterPosition()
    {
        // Returns zero when there is no item label, so callers get the origin rather than an
        // error.
        Vector2 position = Vector2.zero;
        if(_itemLabel != null)
        {
            position = _itemLabel.GetPosition();
            // Moves from the top-left corner to the center: a label at (100, 50) scaled 64x64
            // gives (132, 82).
            position.x = position.x + _itemLabel.GetScale().x / 2f;
            position.y = position.y + _itemLabel.GetScale().y / 2f;
        }
        return position;
    }
}

using UnityEngine ;
using A2m.Server ;

public partial class BadgeCompletedPopup
{
    /// <summary>
    /// Finds the popup's widgets and localizes its texts, once; SetPopupData may call it before
    /// Start.
    /// </summary>
    private void Init()
    {
        if (_init)
            return;

        _mainContainer = GetComponent<UIContainer>();
        _windowTitle = transform.FindChild("Title").GetComponent<UIText>();
        _badgeIcon = transform.FindChild("BadgeIcon").GetComponent<UILabel>();
        _damageIconLabel = transform.FindChild("DamageIcon").GetComponent<UILabel>();
        _damageTextLabel = transform.FindChild("DamageText").GetComponent<UILabel>();
        _damageValueLabel = transform.FindChild("DamageValue").GetComponent<UILabel>();
        _resistanceIconLabel = transform.FindChild("ResistanceIcon").GetComponent<UILabel>();
        _resistanceTextLabel = transform.FindChild("ResistanceText").GetComponent<UILabel>();
        _resistanceValueLabel = transform.FindChild("ResistanceValue").GetComponent<UILabel>();

        // The title key becomes its localized format, with {0} the tribe name and {1} the level.
        GameGlobals.LocalizationHandler.GetUIText(_badgeCompletionTitle, out _badgeCompletionTitle);
        foreach (TribeType tribeType in System.Enum.GetValues(typeof(TribeType)))
        {
            string tribeName;
            GameGlobals.LocalizationHandler.GetUIText(tribeType + "_TRIBE_NAME_SINGULAR", out tribeName);
            _localizedTribeName[tribeType] = tribeName;
        }

        _init = true;
    }
}

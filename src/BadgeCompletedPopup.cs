/*
 * Shows a queue of completed-badge rewards one page at a time. SetPopupData(list) copies the
 * incoming list and pops its first entry. Each entry sets the tribe background, the title, the
 * badge icon, and the power and resistance bonuses for that badge level. Entries with no reward
 * info are skipped straight to the next one. ExitButtonClicked also pops the next entry, so the
 * popup quits only once the queue is empty.
 */
using System ;
using UnityEngine ;
using System.Collections.Generic ;
using A2m.Server ;

public partial class BadgeCompletedPopup : MonoBehaviour {
    
    /// <summary>
    /// One icon set per tribe, indexed by (int)TribeType, just like Backgrounds.
    /// </summary>
    public List<BadgeIcons> CompletedBadges ;
    public Texture2D[] Backgrounds ;
    
    private bool _init = false ;
	private UIContainer _mainContainer ;
    private UIText _windowTitle;
    private UILabel _badgeIcon ;
    private UILabel _damageIconLabel ;
    private UILabel _damageTextLabel ;
    private UILabel _damageValueLabel ;
    private UILabel _resistanceIconLabel ;
    private UILabel _resistanceTextLabel ;
    private UILabel _resistanceValueLabel ;
    private List<BadgeCompletedPopupData> _dataList ;
    
    private Dictionary<TribeType, string> _localizedTribeName = new Dictionary<TribeType, string>();
    private string _badgeCompletionTitle = "PJ_BadgeCompletionTitle" ;
	
	// Use this for initialization
	void Start ()
	{
		Init();
	}
	
	public void SetPopupData( List<BadgeCompletedPopupData> dataList )
	{
        // Copied so the caller's list is not consumed by the RemoveAt calls in DeQueueNextData.
        _dataList = new List<BadgeCompletedPopupData>(dataList);
        DeQueueNextData();
	}
    
    private void DeQueueNextData()
    {
        // First in, first out: the front entry is removed before it is shown, and when nothing is
        // left the popup closes itself.
        if (_dataList.Count > 0)
        {
            BadgeCompletedPopupData next = _dataList[0];
            _dataList.RemoveAt(0);
            SetPopupData(next);
        }
        else
        {
            GameFlow.HUDWindow.QuitMenu(GameFlow.HUDWindow.BadgeCompletedPopup);
        }
    }

    private void SetPopupData(BadgeCompletedPopupData data)
    {
        Init();
        _mainContainer.ChangeNormalBackground(Backgrounds[(int)data.TribeType]);

        // A null reward info means this tribe and level have nothing to show, so the entry is
        // skipped; the recursion through DeQueueNextData is bounded by the queue length.
        BadgeRewardsXML.BadgeRewardInfo rewardInfo = GameFlow.BadgeRewardsXML.GetBadgeRewardInfo(data.TribeType, data.BadgeLevel);
        if (rewardInfo != null)
        {
            _windowTitle.SetText(string.Format(_badgeCompletionTitle, _localizedTribeName[data.TribeType], data.BadgeLevel.ToString()));
            // Badge levels are one-based: level 1 uses BadgeIconList[0] and level 3 uses
            // BadgeIconList[2].
            _badgeIcon.ChangeNormalBackground(CompletedBadges[(int)(data.TribeType)].BadgeIconList[data.BadgeLevel - 1]);

            Elemental elemental = StatusEffects.GetTribeAssociatedElement(data.TribeType);
            ItemEffectType itemEffect = GameFlow.StatusEffects.GetEffect(elemental, ItemEffectCategory.Power);

            // The index from ConvertEffectTypeToIconIndex is one-based here, so an index of 1
            // picks EffectIconList[0].
            int index = GameFlow.HUDWindow.ConvertEffectTypeToIconIndex(itemEffect) - 1;
            _damageIconLabel.ChangeNormalBackground((Texture2D)GameFlow.HUDWindow.EffectIconList[index]);
            _damageTextLabel.SetText(GameFlow.StatusEffects.GetEffectLocalizedName(itemEffect));
            // The bonus is looked up by effect and badge level in the badge stats group and shown
            // with a leading plus.
            _damageValueLabel.SetText("+" + GameFlow.StatisticData.GetValue(itemEffect, WorldStatisticsGroup.Badge_Stats, data.BadgeLevel).ToString());

            itemEffect = GameFlow.StatusEffects.GetEffect(elemental, ItemEffectCategory.Resistance);

            index = GameFlow.HUDWindow.ConvertEffectTypeToIconIndex(itemEffect) - 1;
            _resistanceIconLabel.ChangeNormalBackground((Texture2D)GameFlow.HUDWindow.EffectIconList[index]);
            _resistanceTextLabel.SetText(GameFlow.StatusEffects.GetEffectLocalizedName(itemEffect));
            _resistanceValueLabel.SetText("+" + GameFlow.StatisticData.GetValue(itemEffect, WorldStatisticsGroup.Badge_Stats, data.BadgeLevel).ToString());
        }
        else
        {
            DeQueueNextData();
        }
    }
    
    private void ExitButtonClicked()
    {
        DeQueueNextData();
    }
    
    #region Classes
    public class BadgeCompletedPopupData
    {
        public TribeType TribeType ;
        public int BadgeLevel ;
        
        public BadgeCompletedPopupData( TribeType tribeType, int badgeLevel )
        {
            TribeType = tribeType ;
            BadgeLevel = badgeLevel ;
        }
    }

    [Serializable]
    public class BadgeIcons
    {
        public Texture2D[] BadgeIconList ;
    }
    #endregion
}

/*
 * Shows one quest as a row in a list. It finds its child widgets by name once, lazily, then lets
 * callers set the title, the quest-type label, icons, the background and the button highlight
 * textures, choosing premium or normal variants by array index. Initialize runs on Start and at
 * the top of several setters, so those setters work even if called before Start. SetTitleColor,
 * SetActivateButton and SetHighlight do not call it. SetBackground branches on the current
 * background, so it should run after SetNewQuestTypeBackground.
 */
using UnityEngine;
using System;

public class UIQuestItem : UIContainer
{
  [NonSerialized]
  public UIButton DetailsButton = null;
  public UIButton ActivateButton;
  public UILabel DetailIcon;
  public UILabel HighlightLabel;
  public Texture2D[] QuestItemBackground;
  public Texture2D[] ActivateButtonHighlight;
  public Texture2D[] DetailHighlight;
  public Texture2D[] Highlight;

  private UILabel _title;
  private bool _selected = false;
  private UILabel _monkeysNeeded;
  private UILabel _questType;
  /// <summary>
  /// Guards Initialize so the child lookups by name happen only once.
  /// </summary>
  private bool _initQuestItem = false;

  /// <summary>
  /// These values index QuestItemBackground, so that array needs four textures in this order.
  /// </summary>
  private enum QuestItemBackgrounds
  {
    Normal,
    Premium,
    NewQuestTypeNormal, 
    NewQuestTypePremium
  }
  private QuestDescription _questInfos;
  public QuestDescription QuestInfos
  {
    get { return _questInfos; }
    set { _questInfos = value; }
  }
  private QuestLineDescription _questLineInfos;
  public QuestLineDescription QuestLineInfos
  {
    get { return _questLineInfos; }
    set { _questLineInfos = value; }
  }


    /// <summary>
    /// Called by Unity3D when everything is instantiated and initialized
    /// </summary>
  public override void Start()
  {
    base.Start();

    Initialize();
  }

  private void Initialize()
  {
    if (!_initQuestItem)
    {
      _title = transform.FindChild("3_QI_Title").GetComponent<UILabel>();
      DetailsButton = transform.FindChild("5_QI_ViewDetails").GetComponent<UIButton>();
      ActivateButton = transform.FindChild("2_QI_Activate").GetComponent<UIButton>();
      _monkeysNeeded = transform.FindChild("7_QI_MonkeysNeeded").GetComponent<UILabel>();
      _questType = transform.FindChild("3_QI_QuestType").GetComponent<UILabel>();
      _initQuestItem = true;
    }
  }

  public void SetActiveQuest(bool active)
  {
    HighlightLabel.SetDisplay(active);
  }

  public void SetDetailIcon(Texture2D icon)
  {
    DetailIcon.Style.normal.background = icon;
  }

  public void SetNewQuestTypeBackground(A2m.Server.QuestType questType)
  {
    Initialize();
    string sQuestType = questType.ToString();
    GameGlobals.LocalizationHandler.GetUIText(sQuestType, out sQuestType);
    _questType.SetText(sQuestType);
    _questType.SetTextColor(GameFlow.HUDWindow.GetQuestTypeColor(questType));
    // The NewQuestTypeNormal texture set here is what SetBackground later swaps for
    // NewQuestTypePremium.
    Style.normal.background = QuestItemBackground[(int)QuestItemBackgrounds.NewQuestTypeNormal];
    Style.overflow = new RectOffset(0, 0, 0, 0);
  }

  public void SetTitle(string title, A2m.Server.QuestType questType)
  {
    Initialize();
    _title.SetText(title);
    _title.SetColor(GameFlow.HUDWindow.GetQuestTypeColor(questType));
  }

  public void SetMonkeyNeeded(Texture2D monkeysNeeded)
  {
    Initialize();
    _monkeysNeeded.Style.normal.background = monkeysNeeded;
  }

  public void SetTitleColor(bool aIsPremium)
  {
    _title.SetTextColor(aIsPremium ? Color.yellow : Color.green);
  }

  public void SetSelectStatus(bool status)
  {
    _selected = status;
  }

  public bool GetSelectStatus()
  {
    return _selected;
  }

  public void SetBackground(bool aIsPremium)
  {
    if (aIsPremium)
    {
      // Matches the current texture by reference: Normal becomes Premium, and any other texture
      // becomes NewQuestTypePremium. When aIsPremium is false, the background is left as it is.
      if (Style.normal.background == QuestItemBackground[(int)QuestItemBackgrounds.Normal])
        Style.normal.background = QuestItemBackground[(int)QuestItemBackgrounds.Premium];
      else
        Style.normal.background = QuestItemBackground[(int)QuestItemBackgrounds.NewQuestTypePremium];
    }

  }

  public void SetViewDetailHighlight(bool aIsPremium)
  {
    Initialize();
    // The array is laid out as 0 and 1 for normal flash and hover, then 2 and 3 for premium flash
    // and hover. For example, premium picks 2 for the flash and 3 for the hover.
    DetailsButton.FlashOnClick = DetailHighlight[aIsPremium ? 2 : 0];
    DetailsButton.HoverFX = DetailHighlight[aIsPremium ? 3 : 1];
  }

  public void SetActivateButton(bool aIsPremium)
  {
    // Uses the same four-slot layout as DetailHighlight.
    ActivateButton.FlashOnClick = ActivateButtonHighlight[aIsPremium ? 2 : 0];
    ActivateButton.HoverFX = ActivateButtonHighlight[aIsPremium ? 3 : 1];
  }

  public void SetHighlight(bool aIsPremium)
  {
    // Index 0 is the normal highlight and 1 is the premium one.
    HighlightLabel.Style.normal.background = Highlight[aIsPremium ? 1 : 0];
  }
}

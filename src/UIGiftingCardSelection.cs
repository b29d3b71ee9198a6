/*
 * Lets the player pick a gift card design: it downloads the asset bundle named by
 * CardBackgroundsPrefabName, reads the card list from its GiftingPostcardSettings, and previews a
 * card background with its first message. Arrows step through cards, skipping any that players
 * cannot gift; CardTypeSelected hands the card's list index and background to
 * UIGiftingCard.SetCardType, and the same index keys GameFlow.GiftCardMessages.
 */
using UnityEngine;
using System.Collections.Generic;

[AddComponentMenu("UI/HUD/Windows/Others/UIGiftingCardSelection")]
public class UIGiftingCardSelection : MonoBehaviour
{	
	#region Public members
		
	public string CardBackgroundsPrefabName = string.Empty;
	#endregion
	
	#region Private members
	
	private List<GiftCardSettings> _cardSettings = new List<GiftCardSettings>();
	
	private UIContainer _mainContainer;
	UILabel _uiCardPreview;
	UILabel _uiCardTextPreview;
	/// <summary>
	/// Index into _cardSettings; it starts at 0, the card the download callback previews.
	/// </summary>
	private int _currentCardType = 0;	
	
	#endregion
	
	#region MonoBehavior functions
	
	void Awake()
	{	
	}
	
	// Use this for initialization
	void Start () 
	{
		_mainContainer = GetComponent<UIContainer>();
		_uiCardTextPreview = transform.FindChild("CardTextPreview").GetComponent<UILabel>();
		
		GameFlow.SceneData.AssetBundleDownloadManager.StartDownloadOfThisBundle(OnCardBackgroundsDownloaded, null, CardBackgroundsPrefabName, false);
		
		
	}	

	#endregion

	#region Public Methods
	
	/// <summary>
	/// Steps at most once per card, wrapping at both ends, and stops at the first card players may
	/// gift. With 4 cards, at 1, going Next past an ungiftable card 2 lands on 3; if none is
	/// giftable it ends back at 1.
	/// </summary>
	public void GiftCardTypeUpdate(string action)
	{
		if (_cardSettings.Count > 0)
		{
			int index = 0;
	
			while (index < _cardSettings.Count)
			{
				if (action == "Previous")
				{
					_currentCardType--;
				}
				else
				{
					_currentCardType++;
				}
				index++;
				
				if (_currentCardType < 0)
				{
					_currentCardType = _cardSettings.Count - 1;
				}
				else if (_currentCardType >= _cardSettings.Count)
				{
					_currentCardType = 0;
				}
				
				if (_cardSettings[_currentCardType].CanBeGiftedByPlayers == true)
				{
					//found the right one
					break;
				}
			}
			// The preview label is only found once the download finishes, so earlier presses move
			// the index without redrawing.
			if (_uiCardPreview != null)
			{
				_uiCardPreview.Style.normal.background = _cardSettings[_currentCardType].BackgroundImage;
				_uiCardTextPreview.SetText(GameFlow.GiftCardMessages.GetCardMessages(_currentCardType)[0]);
			}
		}
	}
	
	public void PreviousMenu()
	{
		_mainContainer.SetDisplay(false);
		
		UIGiftingCard uiGiftCard = GameFlow.HUDWindow.GiftCardMenu.Menu.GetComponent<UIGiftingCard>();
		
		uiGiftCard.OpenFriendSelection();
	}
	
	public void CardTypeSelected()
	{	
		UIGiftingCard uiGiftCard = GameFlow.HUDWindow.GiftCardMenu.Menu.GetComponent<UIGiftingCard>();
		uiGiftCard.SetCardType(_currentCardType, _cardSettings[_currentCardType].BackgroundImage);
		
		_mainContainer.SetDisplay(false);
	}
	
	#endregion

	#region Delegates

	public void OnCardBackgroundsDownloaded(string name, object data) 
	{
		GameObject prefab = (GameObject) GameFlow.SceneData.AssetBundleDownloadManager.GetMainAsset(name);
		GiftingPostcardSettings settings = prefab.GetComponent<GiftingPostcardSettings>();
		
		_cardSettings = settings.PostcardSettings;
		
		// Looking up the preview here is what lets GiftCardTypeUpdate refresh it from now on.
		_uiCardPreview = transform.FindChild("CardPreview").GetComponent<UILabel>();
		
		_uiCardPreview.ChangeNormalBackground(_cardSettings[0].BackgroundImage);
		_uiCardTextPreview.SetText(GameFlow.GiftCardMessages.GetCardMessages(0)[0]);

	}
	#endregion
}

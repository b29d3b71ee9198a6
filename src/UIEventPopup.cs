/*
 * A popup tied to an event id. Awake fits the container to its background and, if EventId is 0,
 * takes the id from the prefab name. Update then localizes the labels once. The accept button
 * opens membership, the shopping grid or the games board if one is flagged, otherwise it goes to
 * the event, and in every case it closes the popup.
 */
using A2m.Server;
using UnityEngine;

public class UIEventPopup : MonoBehaviour
{
	public int EventId;
	public bool OpenMembershipPage;
	public bool OpenShoppingGrid;
	public bool OpenGamesBoard;

	private Transform _acceptButton;
	private Transform _descriptionLabel;
	private Transform _titleLabel;

	/// <summary>
	/// Key prefixes, completed with EventId. For example, id 12 gives "EVENT_TITLE_12". Each field
	/// is then overwritten with the localized text.
	/// </summary>
	private string _acceptButtonText = "EVENT_ACCEPT_BUTTON_";
	private string _descriptionText = "EVENT_DESCRIPTION_";
	private string _titleText = "EVENT_TITLE_";

	private bool _instanciatedCorrectly;

	// Use this for initialization
	void Awake()
	{
		// Set the background size to fit the background image.
		UIContainer mainContainer = GetComponent<UIContainer>();
		if (mainContainer != null && mainContainer.GetNormalBackground() != null)
		{
			mainContainer.SetScale(mainContainer.GetNormalBackground().width,
			                       mainContainer.GetNormalBackground().height);
		}

		if (EventId == 0)
		{
			if (Debug.isDebugBuild)
			{
				Debug.Log("gameObject.name : " + gameObject.name);
			}
			EventId = GameFlow.EventPrefabsXML.GetEventFromPrefabName(gameObject.name);
		}
	}

	void Update()
	{
		// Runs only once, and only after a nonzero id is known. Missing children are skipped.
		if (EventId != 0 && !_instanciatedCorrectly)
		{
			_instanciatedCorrectly = true;

			_acceptButton = transform.FindChild("AcceptButton");
			if (_acceptButton != null)
			{
				GameGlobals.LocalizationHandler.GetUIText(_acceptButtonText + EventId, out _acceptButtonText);
				_acceptButton.GetComponent<UIButton>().SetText(_acceptButtonText);
			}

			_descriptionLabel = transform.FindChild("DescriptionText");
			if (_descriptionLabel != null)
			{
				GameGlobals.LocalizationHandler.GetUIText(_descriptionText + EventId, out _descriptionText);
				_descriptionLabel.GetComponent<UIText>().SetText(_descriptionText);
			}

			_titleLabel = transform.FindChild("TitleText");
			if (_titleLabel != null)
			{
				GameGlobals.LocalizationHandler.GetUIText(_titleText + EventId, out _titleText);
				_titleLabel.GetComponent<UIText>().SetText(_titleText);
			}

			Omniture.LogOmniture("MQStats.adContent", EventId, "Event popup");
		}
	}

	public virtual void AcceptButtonClick()
	{
		GameFlow.HUDWindow.PlayUISound("OnAccept");

		if (GameFlow.AcessibilityPointLogger != null)
		{
			GameFlow.AcessibilityPointLogger.ScrapRecord = true;
		}

		// The flags are checked in order, and only the first one that is set takes effect.
		if(OpenMembershipPage)
		{
			GameFlow.HUDWindow.BecomeAMember(string.Empty);
		}else if(OpenShoppingGrid)
		{
			GameFlow.HUDWindow.OpenMenu(GameFlow.HUDWindow.ShoppingGridMenu);
		}else if(OpenGamesBoard)
		{
			GameFlow.HUDWindow.OpenMenu(GameFlow.HUDWindow.GameBoard);
		}else
		{
			GameGlobals.ExtLevelEditor.GoToEvent(EventId);
		}

		GameFlow.HUDWindow.QuitMenu(GameFlow.HUDWindow.EventPopupMenu);
		
		// Also closes the social events notification if it is open.
		if(GameFlow.HUDWindow.IsMenuOpen(GameFlow.HUDWindow.SocialEventsNotificationMenu))
		{
			GameFlow.HUDWindow.QuitMenu(GameFlow.HUDWindow.SocialEventsNotificationMenu);
		}
	}
}

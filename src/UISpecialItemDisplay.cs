/*
 * Plays a reward sequence above the player, then opens a downloaded showcase menu for the item.
 * Init resets everything, then either arms a download (when an icon exists and the prefab is a
 * known asset) or grants the item to inventory immediately. Update drives a state machine. Waiting
 * needs an armed download plus half a second of unblocked input. MonkeyAnim starts the effects and
 * sets a 3.8 s pause. GiveItemToPlayer, after another unblocked half second, starts the bundle
 * download and grants the item. The download callback opens the SpecialItemDisplay menu and fills
 * a copy of the prefab inside it. Start must run before Init, because ResetParams uses the cached
 * container and glow label.
 */
using System;
using UnityEngine;

public class UISpecialItemDisplay : MonoBehaviour
{
	private enum currentState
	{
		Waiting,
		MonkeyAnim,
		GiveItemToPlayer
	}

	public string Fx = "FX_LevelUp";

	public string AnimationEmote = "VictoryLoot";

	/// <summary>
	/// Seconds of consecutive unblocked input. Any failing frame resets it to zero, so the count
	/// restarts.
	/// </summary>
	private float _unblockTime;

	/// <summary>
	/// Update skips the state machine until Time.time passes this value.
	/// </summary>
	private float _waitingTime;

	private A2m.Server.ItemDescription _itemToDisplay;

	/// <summary>
	/// Before Init, this state finds nothing armed, so its download and grant calls do nothing, and
	/// it then settles into Waiting.
	/// </summary>
	private UISpecialItemDisplay.currentState _currentState = UISpecialItemDisplay.currentState.GiveItemToPlayer;

	/// <summary>
	/// An empty value means no download is armed. It is cleared as soon as the download starts, so
	/// the bundle is requested once.
	/// </summary>
	private string _prefabToDownload = string.Empty;

	/// <summary>
	/// Holds the downloaded asset, then its instantiated copy. It is nulled once the copy is set
	/// up.
	/// </summary>
	private GameObject _downloadedSpecialDisplayContent;

	private Texture2D _itemIconTexture;

	private UIContainer _mainContainer;

	private UILabel _itemIconLabel;

	private UILabel _itemGlowLabel;

	private Action _close;

	private void Start()
	{
		this._mainContainer = base.transform.GetComponent<UIContainer>();
		this._itemIconLabel = base.transform.FindChild("ItemIcon").GetComponent<UILabel>();
		this._itemGlowLabel = base.transform.FindChild("ItemGlow").GetComponent<UILabel>();
	}

	/// <summary>
	/// itemDescription is dereferenced, so it must not be null.
	/// </summary>
	public void Init(A2m.Server.ItemDescription itemDescription, string prefabToDownload, Action close)
	{
		this.ResetParams();
		this._close = close;
		this._itemToDisplay = itemDescription;
		this._itemIconTexture = GameFlow.IconBankManager.GetItemIcon(itemDescription.PrefabName);
		AssetInfo assetInfo = null;
		// Only prefabs listed in the library can be downloaded later. Without one, the animation
		// is skipped and the item is granted at once.
		bool isKnownAsset = GameFlow.SceneData.PrefabLibrary.AssetObjects.TryGetValue(prefabToDownload, out assetInfo);
		if (this._itemIconTexture != null && isKnownAsset && assetInfo != null)
		{
			this._prefabToDownload = prefabToDownload;
		}
		else
		{
			this.AddItemToInventory(this._itemToDisplay);
		}
	}

	private void StartItemDisplay()
	{
		this._itemIconLabel.ChangeNormalBackground(this._itemIconTexture);
		this._mainContainer.SetDisplay(true);
		GameFlow.HUDWindow.UILevelUp.Hide(true);
		GameFlow.StateActEmote.SetEmoteChosen(this.AnimationEmote, -1f);
		if (GameFlow.MusicController != null)
		{
			GameFlow.MusicController.PlayEventMusic("MU_Reward", MusicDefines.PlayingPriority.Lowest);
		}
		GameFlow.Player.GetComponent<AvatarSyncEventGenerator>().GenerateFXEvent(this.Fx, GameFlow.Player.transform.position.x, GameFlow.Player.transform.position.y, true);
		// The glow flashes between opaque and transparent white. StopFlashing in ResetParams ends
		// it.
		this._itemGlowLabel.StartFlashing(int.MaxValue, Color.white, new Color(1f, 1f, 1f, 0f), 0.25f, false, false, null);
	}

	private void Update()
	{
		// Example: if MonkeyAnim runs at Time.time 10, no state runs again until 13.8.
		if (this._waitingTime < Time.time)
		{
			switch (this._currentState)
			{
			case UISpecialItemDisplay.currentState.Waiting:
				if (this._itemIconTexture != null && this._itemToDisplay != null && this._prefabToDownload != string.Empty && GameFlow.InputController != null && !GameFlow.InputController.IsInputBlocked())
				{
					this._unblockTime += Time.deltaTime;
				}
				else
				{
					this._unblockTime = 0f;
				}
				// Requires more than 0.5 s, which is about 31 consecutive unblocked frames at 60
				// fps.
				if (this._unblockTime > 0.5f)
				{
					this._currentState = UISpecialItemDisplay.currentState.MonkeyAnim;
					this._unblockTime = 0f;
				}
				break;
			case UISpecialItemDisplay.currentState.MonkeyAnim:
				this._waitingTime = Time.time + 3.8f;
				this.StartItemDisplay();
				this._currentState = UISpecialItemDisplay.currentState.GiveItemToPlayer;
				break;
			case UISpecialItemDisplay.currentState.GiveItemToPlayer:
				if (GameFlow.InputController != null && !GameFlow.InputController.IsInputBlocked())
				{
					this._unblockTime += Time.deltaTime;
				}
				else
				{
					this._unblockTime = 0f;
				}
				if (this._unblockTime > 0.5f)
				{
					// InstantiatePrefab hides the panel and starts the download before the item is
					// added to inventory.
					this.InstantiatePrefab();
					this.AddItemToInventory(this._itemToDisplay);
					this._currentState = UISpecialItemDisplay.currentState.Waiting;
					this._unblockTime = 0f;
				}
				break;
			}
		}
		// While shown, the panel follows the character 2 units up. It is shifted left by half its
		// width minus 10 and up by its full height.
		if (this._mainContainer != null && this._mainContainer.GetDisplay())
		{
			this._mainContainer.SetObjectToFollow(GameFlow.Slave, new Vector3(0f, 2f, 0f), new Vector2(-(this._mainContainer.RenderWindow.WindowParams.width / 2f) + 10f, -this._mainContainer.RenderWindow.WindowParams.height));
		}
	}

	private void AddItemToInventory(A2m.Server.ItemDescription itemDescription)
	{
		if (itemDescription != null)
		{
			System.Collections.Generic.List<A2m.Server.Item> list = new System.Collections.Generic.List<A2m.Server.Item>();
			list.Add(new A2m.Server.Item(itemDescription.ItemId, 1, 1, itemDescription));
			GameFlow.HUDWindow.NewItemInventory(list, false);
		}
	}

	private void InstantiatePrefab()
	{
		if (!string.IsNullOrEmpty(this._prefabToDownload))
		{
			GameFlow.SceneData.AssetBundleDownloadManager.StartDownloadOfThisBundle(new AssetBundleDownloadManager.OnPrefabReadyToInstantiateDelegate(this.OnSpecialDisplayPrefabDownloaded), null, this._prefabToDownload, false);
			this._prefabToDownload = string.Empty;
			this._mainContainer.SetDisplay(false);
			GameFlow.HUDWindow.UILevelUp.Hide(false);
		}
	}

	/// <summary>
	/// From MonkeyAnim or GiveItemToPlayer, this jumps straight to the grant step and hides the
	/// panel. In Waiting it does nothing, so it cannot start an unarmed sequence. A pending
	/// _waitingTime still delays the jump.
	/// </summary>
	public void SkipToSpecialItemMenu()
	{
		if (this._currentState != UISpecialItemDisplay.currentState.Waiting)
		{
			this._currentState = UISpecialItemDisplay.currentState.GiveItemToPlayer;
			this._mainContainer.SetDisplay(false);
		}
	}

	public void OnSpecialDisplayPrefabDownloaded(string assetName, object data)
	{
		AssetBundleDownload assetBundleDownload;
		// Continues only when a bundle is registered under assetName. The prefab's library name is
		// used to fetch the main asset.
		if (GameFlow.SceneData.AssetBundleObjects.TryGetValue(assetName, out assetBundleDownload))
		{
			PrefabInfo prefabByName = GameFlow.SceneData.LevelData.PrefabLibs.GetPrefabByName(assetName);
			GameObject displayPrefab = (GameObject)GameFlow.SceneData.AssetBundleObjects[prefabByName.Name].GetMainAsset();
			if (displayPrefab != null)
			{
				this._downloadedSpecialDisplayContent = displayPrefab;
				GameFlow.HUDWindow.MenuInstantiateDone -= new HUDWindow.MenuInstantiateEventHandler(this.SpecialItemDisplayMenuOpened);
				GameFlow.HUDWindow.MenuInstantiateDone += new HUDWindow.MenuInstantiateEventHandler(this.SpecialItemDisplayMenuOpened);
				// _close is passed to the menu and later to the showcase content as its close
				// action.
				GameFlow.HUDWindow.OpenMenu(GameFlow.HUDWindow.SpecialItemDisplay, this._close);
			}
		}
	}

	/// <summary>
	/// Ignores other menus and unsubscribes on the first SpecialItemDisplay match.
	/// </summary>
	public void SpecialItemDisplayMenuOpened(string menuOpened, object data)
	{
		if (menuOpened != GameFlow.HUDWindow.SpecialItemDisplay.MenuName)
		{
			return;
		}
		GameFlow.HUDWindow.MenuInstantiateDone -= new HUDWindow.MenuInstantiateEventHandler(this.SpecialItemDisplayMenuOpened);
		// Replaces the stored asset reference with a scene instance, so the asset itself is never
		// parented or edited.
		this._downloadedSpecialDisplayContent = (GameObject)UnityEngine.Object.Instantiate(this._downloadedSpecialDisplayContent);
		if (this._downloadedSpecialDisplayContent != null)
		{
			// The prefab must have an ExitButton child. It is pointed at the menu window so that
			// pressing it closes that window.
			UIExitButton exitButton = this._downloadedSpecialDisplayContent.transform.FindChild("ExitButton").GetComponent<UIExitButton>();
			exitButton.WindowToClose = GameFlow.HUDWindow.SpecialItemDisplay.Menu;
			this._downloadedSpecialDisplayContent.transform.parent = GameFlow.HUDWindow.SpecialItemDisplay.Menu.transform;
			this._downloadedSpecialDisplayContent.GetComponent<UISpecialDisplayBase>().SetItemToDisplay(this._itemToDisplay);
			this._downloadedSpecialDisplayContent.GetComponent<UISpecialDisplayBase>().SetCloseAction(this._close);
			UIContainer menuContainer = GameFlow.HUDWindow.SpecialItemDisplay.Menu.GetComponent<UIContainer>();
			menuContainer.SetDisplay(true);
			UIContainer contentContainer = this._downloadedSpecialDisplayContent.GetComponent<UIContainer>();
			// The content container is enabled and the menu refreshes its children before the
			// content is displayed.
			contentContainer.enabled = true;
			menuContainer.UpdateChilds();
			contentContainer.SetDisplay(true);
			this._downloadedSpecialDisplayContent = null;
		}
	}

	/// <summary>
	/// Hides the panel, restores the level-up UI, clears all sequence data and returns to Waiting.
	/// </summary>
	private void ResetParams()
	{
		this._mainContainer.SetDisplay(false);
		GameFlow.HUDWindow.UILevelUp.Hide(false);
		this._waitingTime = 0f;
		this._unblockTime = 0f;
		this._prefabToDownload = string.Empty;
		this._itemIconTexture = null;
		this._itemToDisplay = null;
		this._currentState = UISpecialItemDisplay.currentState.Waiting;
		this._itemGlowLabel.StopFlashing();
		this._downloadedSpecialDisplayContent = null;
		this._close = null;
	}
}

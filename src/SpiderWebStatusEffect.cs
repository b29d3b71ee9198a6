/*
 * Shows a spider web on a character while the effect lasts. When the effect starts on a character
 * with a SlaveController, it starts an asset-bundle download of the web prefab. If that character
 * is the local player, it also switches the player's state machine to StateSpiderWeb. The download
 * callback places the web under the character's visual. When the effect ends, the player goes back
 * to StateIdle and the web is flagged for removal. The _finished flag, shared by these three
 * steps, stops a download that finishes late from placing a web.
 */
using UnityEngine;
using A2m.Server;

[AddComponentMenu("GameObjects/StatusEffects/SpiderWebStatusEffect")]
public class SpiderWebStatusEffect : StatusEffectController
{
	
	public string SpiderWebPrefab;
	
	/// <summary>
	/// Starts true, so a download callback that runs before StatusEffectIn or after StatusEffectOut
	/// returns without building anything.
	/// </summary>
	private bool _finished = true;
	private SpiderWebController _spiderWebController = null;

	protected override void StatusEffectIn ()
	{
		_spiderWebController = null;
		
		if (_attachedTo != null)
		{
			SlaveController slaveController = _attachedTo.GetComponent<SlaveController>();
			if (slaveController)
			{
				// Cleared before the download starts, so the callback accepts the result.
				// StatusEffectOut sets it again.
				_finished = false;
				
				if (!string.IsNullOrEmpty(SpiderWebPrefab))
					GameFlow.SceneData.AssetBundleDownloadManager.StartDownloadOfThisBundle(OnSpiderWebDownloaded, null, SpiderWebPrefab, false);
				
				if (GameFlow.PlayerController != null && slaveController.CharacterName == GameGlobals.CharacterInfos.PlayerInfos.Character.Name)
				{
					StateMachine sm = GameFlow.PlayerController.gameObject.GetComponent<StateMachine>();
					sm.ChangeState( typeof(StateSpiderWeb) );
				}
			}
		}
	}

	private void OnSpiderWebDownloaded(string namePrefab, object data)
	{
		if (_finished)
			return;
		
		SlaveController slaveController = _attachedTo.GetComponent<SlaveController>();
		if (slaveController)
		{
			GameObject go = (GameObject)Instantiate(GameFlow.SceneData.AssetBundleDownloadManager.GetMainAsset(namePrefab));
			if (go != null)
			{
				go.transform.parent = slaveController.GetVisual().transform;
	     		go.transform.localPosition = Vector3.zero;
				go.transform.localScale = slaveController.transform.localScale;
				// The web turns 90 degrees about Y, signed by the x scale copied from the
				// character. An x scale of -1 gives -90, which mirrors the web along with the
				// character.
				go.transform.localEulerAngles = new Vector3(0, 90 * Mathf.Sign(go.transform.localScale.x), 0);

				_spiderWebController = go.GetComponent<SpiderWebController>();
				_spiderWebController.SlaveAnimationController = _attachedTo.GetComponent<AnimationController>();
			}
		}
	}


	protected override void StatusEffectOut ()
	{
		_finished = true;
		
		if (_attachedTo != null)
		{
			SlaveController slaveController = _attachedTo.GetComponent<SlaveController>();
			if (slaveController && GameFlow.PlayerController != null && slaveController.CharacterName == GameGlobals.CharacterInfos.PlayerInfos.Character.Name)
			{
				StateMachine sm = GameFlow.PlayerController.gameObject.GetComponent<StateMachine>();
				sm.ChangeState( typeof(StateIdle) );
			}
		}

		// This is null when the download has not finished. In that case the _finished check in the
		// callback stops the web from being built at all.
		if (_spiderWebController != null)
		{
			// The web object is not destroyed here. Only its ToDestroy flag is set, and
			// SpiderWebController acts on it.
			_spiderWebController.ToDestroy = true;
		}
	}
}

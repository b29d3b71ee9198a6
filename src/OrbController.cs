// using System; : Removed using System because it confuses with System.Random
using UnityEngine;

/// <summary>
/// Orb controller.
/// This controller simulates item power bubbles.
/// When Orbs are spawned, it flies randomly and disappears and goes to target object.
/// By Using this script, you can spawn them and send.
/// 
/// If you want to do that, you just call LaunchItem with GameObject of target or Vector3 of destination.
/// When the orb arrives at destination, Orb plays sound as well as instantiate destination fx prefab.
/// </summary>
[AddComponentMenu("GameObjects/Collectibles/OrbController")]
public class OrbController : MonoBehaviour
{
	#region Bound value definitions
	// index of sound to play on aquired destination, in `_soundController.SoundName[]`
	const int _orbCollectSoundIdx= 0;
	// index for sound to play while orb is hovering in place, in `_soundController.SoundName[]`
	const int _orbHoverSoundIdx = 1;
	#endregion
	
	#region Main flow state variables
	float _phase1Duration;
	float _phase2Duration;
	Vector3 _phase1From;
	Vector3 _phase1Target;
	Vector3 _phase2From;
	float _phase1Interp = 1; // Start at 1 so that we do not begin at phase 01
	float _phase2Interp = 1; // Start at 1 so that we do not begin at phase 01
	Transform _phase2TargetTransform;
	Vector3 _phase2TargetPos;
	Vector3 _offset = new Vector3();
	bool _useOffset = true;
	#endregion
	
	#region Sound flags
	SoundController _soundController;
	bool _soundPlayed;
	#endregion
	
	#region Prefab flags 
		GameObject _destinationReachedFx;
		public string fxOnDestinationReached = string.Empty;
	#endregion
	
	#region Monobehaviour's Functions
	void Awake()
	{
		_soundController = GetComponent<SoundController>();
		
		if(_soundController != null)
		{
			foreach(string soundTemp in _soundController.SoundName)
			{
				_soundController.AddSoundBank(soundTemp);
			}
		}
		
		GameFlow.SceneData.AssetBundleDownloadManager.StartDownloadOfThisBundle(
				OnPrefabDownloadComplete, null, fxOnDestinationReached, false);
	}
	
	// Update is called once per frame
	void Update()
	{
		// With no target transform and a zero position, the orb is taken as never launched and
		// removed at once.
		if(_phase2TargetTransform == null && _phase2TargetPos == Vector3.zero) 
		{
			Destroy(gameObject);
			return;
		}
		
		// Start at phase 01
		if(_phase1Interp < 1.0f)
		{
			// linear interpolate between the two points
			_phase1Interp += (1.0f / _phase1Duration) * Time.deltaTime;
			_phase1Interp = Mathf.Clamp(_phase1Interp, 0, 1.0f);
			
			// Smoothly sample towards the destination
			float _phase1InterpSmoothed = 0.5f*(Mathf.Sin((_phase1Interp * Mathf.PI) - (Mathf.PI * 0.5f)) + 1 );
			
			// Sampling position
			transform.position = (1-_phase1InterpSmoothed) * _phase1From + _phase1InterpSmoothed * _phase1Target;
			
			// play "floating" sound when reaches phase 1 destination
			if(_soundController != null)
			{
				// The clamp makes this reach exactly 1, so it fires once on the frame phase 1
				// ends.
				if(_phase1Interp >= 1f)
					_soundController.PlaySound(_soundController.SoundName[_orbHoverSoundIdx], 
							transform, -1, false, 1.0f);
			}
		}
		else if(_phase2Interp < 1.0f)
		{
			Vector3 tmpPos = Vector3.zero;
			
			// if we are not given a specific Transform to target to, use target Vector3's
			if(_phase2TargetTransform == null)
			{
				tmpPos = _phase2TargetPos;
			}
			else
			{
				// Determine the offset this item must reach
				if(_useOffset)
				{
					// The end point is read each frame, so the orb follows a moving target.
					tmpPos =  _phase2TargetTransform.position + _offset;
					tmpPos.y += 0.9f;
				}
				else
				{
					tmpPos =  _phase2TargetTransform.position;
				}
			}
			
			// Now interpolate!
			_phase2Interp += (1.0f / _phase2Duration) * Time.deltaTime;
			_phase2Interp = Mathf.Clamp(_phase2Interp, 0, 1.0f);
			
			float _phase2InterpSmoothed = 0.5f*(Mathf.Sin((_phase2Interp * Mathf.PI) - (Mathf.PI * 0.5f)) + 1 );
			
			transform.position = (1- _phase2InterpSmoothed) * _phase2From + _phase2InterpSmoothed * tmpPos; 
			
			// Play sound when reaches phase 2 destination
			if(_phase2Interp >= 1.0f)
			{
				if(_soundController != null && !_soundPlayed)
				{
					_soundController.StopSoundByName(_soundController.SoundName[_orbHoverSoundIdx]);
					_soundController.PlaySound(_soundController.SoundName[_orbCollectSoundIdx], 
							transform, -1, false, 1.0f);
					_soundPlayed = true;
				}
				
				// Destroy takes effect at end of frame, so the FX below is still created.
				Destroy(gameObject);
				
				if(_destinationReachedFx != null)
				{
					if(_phase2TargetTransform != null)
					{
						// Destination Hit fx should be instantiated at destination
						GameObject tFxObject 
							= (GameObject)(Instantiate(
								_destinationReachedFx, 
								_phase2TargetTransform.position, 
								Quaternion.identity));
						
						tFxObject.transform.parent = _phase2TargetTransform;
					}
					else
					{
						// Destination Hit fx should be instantiated at old position
						Instantiate(
								_destinationReachedFx, 
								transform.position,
								Quaternion.identity);
					}
					
				}
			}
		}
	}
	#endregion
	
	
	#region Orb control modules
	
	static void GetRandomDuration(out float phase1Duration, out float phase2Duration)
	{
		// Determine first phase arbitrary duration
		phase1Duration = (0.75f + (0.5f * (float)UnityEngine.Random.value));
		// Phase 1 lasts 0.75 to 1.25 s, phase 2 1.5 to 2.0 s.
		phase2Duration = (1.5f + (0.5f * (float)UnityEngine.Random.value));
	}
	
	/// <summary>
	/// Launch the item by two different durations.
	/// </summary>
	/// <param name='target'>
	/// Target.
	/// </param>
	public void LaunchItem(GameObject target)
	{
		float phase1Duration, phase2Duration;
		GetRandomDuration(out phase1Duration, out phase2Duration);
		LaunchItem(target, phase1Duration, phase2Duration);
	}
	

	/// <summary>
	/// Launches the item by Vector3 position.
	/// </summary>
	/// <param name='targetPos'>
	/// Target position.
	/// </param>
	public void LaunchItem(Vector3 targetPos)
	{
		float phase1Duration, phase2Duration;
		GetRandomDuration(out phase1Duration, out phase2Duration);
		LaunchItem(targetPos, phase1Duration, phase2Duration);
	}
	
	/// <summary>
	/// Launches the item towards a target GameObject with specified duration.
	/// </summary>
	/// <param name='target'>
	/// Target GameObject.
	/// </param>
	/// <param name='phase01Duration'>
	/// Phase Duration (1/2)
	/// </param>
	/// <param name='phase02Duration'>
	/// Phase Duration (2/2)
	/// </param>
		public void LaunchItem(GameObject target, float phase01Duration, float phase02Duration)	
	{	
		// Determine the offset this item must reach
		_offset = Vector3.zero;
		ObjectSizeInfo objSize = target.GetComponent<ObjectSizeInfo>();
		
		if(objSize != null && _useOffset)	// objects provide them
		{
			// Aims at the middle of the object's size box; y is negated so the offset points
			// downward.
			_offset = objSize.Offset + (objSize.Size/2.0f);
			_offset.y = -1.0f * _offset.y;
		}
		
		// Determine interpolation steps
		float dist = 1.50f + (1.5f * (float)UnityEngine.Random.value);		
		// rot spans -2π to 2π; with Abs on the cosine below the rise is always upward, e.g. dist 2
		// and rot π gives (0, 2, 0).
		float rot = 2.0f * ((float)UnityEngine.Random.value-0.5f) * 2.0f * Mathf.PI;
		_phase1Interp = 0.0f;
		_phase2Interp = 0.0f;
		
		// Set up phase 01 
		// Set the start depending on the size of the object
		_phase1From = transform.position; 
        _phase1Target = _phase1From + new Vector3(
			dist * Mathf.Sin(rot), 
			Mathf.Abs(dist * Mathf.Cos(rot)), 0); // Move up only
		
		
		// Setup phase 02
		_phase2From = _phase1Target;
        
        // try to deduce target position from it's controller component
		_phase2TargetTransform = target.transform;
		// Orbs meant for the player go to the slave avatar's collection joint.
		if(GameFlow.Player != null && GameFlow.Slave != null && target == GameFlow.Player)
		{
			AvatarController slaveAC = GameFlow.Slave.GetComponent<AvatarController>();
			CustomAvatarController slaveCAC = slaveAC.GetVisual().GetComponent<CustomAvatarController>();
			
			// set Orb's target to slave collectedJoint
			_phase2TargetTransform = slaveCAC.CollectionJoint;
		}
		else
		{
			EnemyController enemyController = target.GetComponent<EnemyController>();
			if(enemyController != null)
			{
			    // Enemies without a collection joint keep their own transform as the target.
			    if (enemyController.CollectionJoint != null) 
                {
			        _phase2TargetTransform = enemyController.CollectionJoint;
				}
			}
		}
		
		_phase1Duration = phase01Duration;
		_phase2Duration = phase02Duration;
	}
	
	/// <summary>
	/// Launches the item by Vector3 position and specified duration.
	/// </summary>
	/// <param name='target'>
	/// Target Vector3 position.
	/// </param>
	/// <param name='phase01Duration'>
	/// Phase Duration (1/2)
	/// </param>
	/// <param name='phase02Duration'>
	/// Phase Duration (2/2)
	/// </param>
	public void LaunchItem(Vector3 targetPos, float phase01Duration, float phase02Duration)
	{
		// Determine interpolation steps
		float dist = 1.50f + (1.5f * (float)UnityEngine.Random.value);		
		float rot = 2.0f * ((float)UnityEngine.Random.value-0.5f) * 2.0f * Mathf.PI;
		_phase1Interp = 0.0f;
		_phase2Interp = 0.0f;
		
		// Set up phase 01 
		// Set the start depending on the size of the object
		_phase1From = transform.position; 
        _phase1Target = _phase1From + new Vector3(
			dist * Mathf.Sin(rot), 
			Mathf.Abs(dist * Mathf.Cos(rot)), 0); // Move up only
			
		// Setup phase 02
		_phase2From = _phase1Target;
        // _phase2TargetTransform is not cleared here, so a transform from an earlier launch would
        // still win.
        _phase2TargetPos = targetPos;

		_phase1Duration = phase01Duration;
		_phase2Duration = phase02Duration;
	}

	/// <summary>
	/// This does really update the value in OrbController.
	/// </summary>
	/// <param name="use">Whether the orb aims at an offset above the target.</param>
	public void UseOffset(bool use)
	{
		_useOffset = use;
	}

	#endregion
	#region Orb control based on assets
	/// <summary>
	/// when the request of downloading Destination FX *finishes*, this method becomes 
	/// the callback function; so we need to prepare the destination FX, since we need it.
	/// </summary>
	/// <param name="prefabName">Name of the downloaded prefab.</param>
	/// <param name="data">User data passed with the download request.</param>
	public void OnPrefabDownloadComplete(string prefabName, System.Object data)
	{
		PrefabInfo audioPInfo = GameFlow.SceneData.LevelData.PrefabLibs.GetPrefabByName(prefabName);
		
		if(audioPInfo != null)
		{
			// assign destination reached FX prefab
			AssetBundleDownload bDownload = GameFlow.SceneData.AssetBundleObjects[audioPInfo.Name];
			_destinationReachedFx = (GameObject)bDownload.GetMainAsset();
		}
	}
	
	/// <summary>
	/// Starts the reputation orb.
	/// This is a method includes common reputation orbs.
	/// This is not depends on asset bundle so that we expect this method to be called any time.
	/// </summary>
	/// <param name='targetObject'>
	///	Target object which orb fly to.
	/// typically, this is a player GameObject, and also can be a slave GameObject.
	/// </param>
	/// <param name='SpawnedFromPosition'>
	/// The position orb spawned, mostly the position of image destroyed.
	/// </param>
	/// <param name='spawnQuantity'>
	/// Spawn quantity.
	/// This is the quantity of orb to be spawned, returned as result by server.
	/// </param>
	public static void StartReputationOrb(GameObject targetObject, Vector3 SpawnedFromPosition, int spawnQuantity)
	{
		GameObject reputationOrbFx = 
			(GameObject)(GameFlow.SceneData.AssetBundleDownloadManager.GetMainAsset(GameFlow.HUDWindow.TribeOrb));
		// spawn a reasonable number of orbs - could be up to 10

		int number = spawnQuantity;
		// Starts at 2 and gains 1 per decade tried, giving a scale of 3/5 at i=1, 4/5 at i=10, and
		// so on.
		int spawnOrbScale = 2;
		for(int i=1; i<100000; i *= 10)
		{
			spawnOrbScale++;
			// The count is split by powers of ten; e.g. 300 spawns nothing at i=1 and 10, then 3
			// larger orbs at i=100.
			if(number/i < 10 || number % (i*10) != 0)
			{
				for(int x=0; x<(number/i); x++)
				{
					// At most 10 orbs per size step.
					if(x>=10)
						break;
						
					GameObject orb = (GameObject)(Instantiate(reputationOrbFx, SpawnedFromPosition, Quaternion.identity));
					orb.transform.parent = RoomManager.GetInstancedFolder().transform;
					orb.transform.localScale = new Vector3(spawnOrbScale/5.0f, spawnOrbScale/5.0f, spawnOrbScale/5.0f);
					
					// by default orb controller use offset to up a bit. 
					// we need to avoid this since it makes orb to look weired.
					OrbController oc = orb.GetComponent<OrbController>();
					if(oc){
						// Must run before LaunchItem, since the offset is only read at launch.
						oc.UseOffset(false);
					}
					
					// Only the GameObject overload matches this message, so the random durations
					// are used.
					orb.SendMessage("LaunchItem", targetObject, SendMessageOptions.DontRequireReceiver);
				}
			}
		}
	}
	#endregion
}

/*
 * Loads and plays particle effect prefabs for one game object. Prefabs named in PrefabParticles
 * are downloaded, and each loaded one is registered with the pool manager. Effects are then
 * played, faded or stopped by name, and AddInterpretedFx can map an in-game name to a prefab name.
 * A play requested before loading finishes is queued and replayed when loading completes, if it is
 * less than half a second old. Renderer visibility turns looping effects on and off. On an avatar,
 * effects wait until the visual is found so they can attach to named joints.
 */
using UnityEngine;
using System.Collections.Generic;

[AddComponentMenu("FX/ParticleController")]
public class ParticlesController : MonoBehaviour, IPrefabDependencies 
{		
	/// <summary>
	/// When true, PlayParticles instantiates its own copy if the pool returns no instance. Start
	/// forces it to false on avatars.
	/// </summary>
	public bool PoolPrioritaryOwner;
	public bool PlayOnBackPlane;
	public bool Apply90DegreeRotationToParent;
	/// <summary>
	/// When true, OnDisable skips RemovingComponent, so playing effects and loaded prefabs survive
	/// disabling.
	/// </summary>
	public bool LeaveParticlesOnDisable;
	/// <summary>
	/// Gates three things: rejecting one-shot effects while offscreen, the OnBecameInvisible
	/// toggle, and the SetOnScreen call after each play.
	/// </summary>
	public bool DeactivateOnOffscreen = true;
	
	/// <summary>
	/// Prefab names to download. Entry i pairs with ParticlesJoints[i] to give that effect's attach
	/// point.
	/// </summary>
	public List<string> PrefabParticles = new List<string>();
	public Transform DefaultParticlesJoints;
	/// <summary>
	/// GetVisual appends one entry per AvatarParticlesJoints element, in the same order.
	/// </summary>
	public List<Transform> ParticlesJoints = new List<Transform>();
	public List<MonkeyJoints.AvatarJoints>  AvatarParticlesJoints = new List<MonkeyJoints.AvatarJoints>();
	
	/// <summary>
	/// Loaded prefabs, keyed by lowercased prefab object name.
	/// </summary>
	private Dictionary<string, GameObject> _fxList = new Dictionary<string, GameObject>();
	/// <summary>
	/// Live instances keyed by lowercased instance name with "(Clone)" removed, so at most one
	/// tracked instance per effect name.
	/// </summary>
	private Dictionary<string, ParticleScript> _playingFx = new Dictionary<string, ParticleScript>();
	
	/// <summary>
	/// Plays that arrived while prefabs were still loading. OnPrefabDownloadComplete replays them.
	/// </summary>
	private List<ParticleRequest> _pendingRequest = new List<ParticleRequest>();
	
	/// <summary>
	/// Maps an in-game name to a prefab name. Lookup uses the caller's exact casing.
	/// </summary>
	private Dictionary<string, string> _fxInterpeter = new Dictionary<string, string>();

	private bool _onAvatar = false;
	private bool _monkeyVisualFound = false;
	private GameObject _monkeyVisual;
	private bool _onScreen = false;
	private Renderer _renderer;
	private bool _init = false;
	private ObjectUniqueId _objectId;
	/// <summary>
	/// Set once every PrefabParticles entry has a matching key in _fxList.
	/// </summary>
	private bool _poolingSystemCompleted = false;

	struct ParticleRequest
    {
		public string fxName;
		public Transform parentTransform;
		public int animationID;
		public Vector3 position;
		public float time;
    }

	public Dictionary<string, ParticleScript> PlayingFx
	{
		get
		{
			return _playingFx;
		}
	}

	/// <summary>
	/// Invoked once when loading completes, then cleared.
	/// </summary>
	public OnDependenciesLoaded OnDependenciesLoaded { get; set; }

	// Use this for initialization
	private void Start () 
	{
		_objectId = GetComponent<ObjectUniqueId>();

		GameFlow.OnLoadLevel += OnLoadLevel;
		
		// Objects with a SlaveController are treated as avatars, which delays playing until
		// GetVisual succeeds.
		if (GetComponent<SlaveController>() != null) 
		{
			PoolPrioritaryOwner = false;
			_onAvatar = true;
			
		}
		
		_renderer = GetComponentInChildren<Renderer>();
		
		
		
		// With no renderer found, a MeshRenderer is added and the object is treated as permanently
		// on screen.
		if (_renderer == null)
		{
            _renderer = gameObject.AddComponent<MeshRenderer>();
			_onScreen = true;
		}
        else if (_renderer.gameObject != gameObject)
        {
            RenderController rc = _renderer.GetComponent<RenderController>();
            if (rc == null)
            {
                rc = _renderer.gameObject.AddComponent(typeof(RenderController)) as RenderController;
            }
            rc.NotifyTo = gameObject;
        }
		
		// With no prefabs to download, loading is complete at once and OnDependenciesLoaded fires
		// now.
		if (PrefabParticles.Count > 0)
		{
			GameFlow.SceneData.AssetBundleDownloadManager.StartDownloadOfTheseBundles(OnPrefabDownloadComplete, null, PrefabParticles, false);
		}
		else
		{
			_poolingSystemCompleted = true;
			PoolingSystemCompleted();
		}
	}
	
	/// <summary>
	/// Runs once per downloaded bundle, both for PrefabParticles and, through AddInterpretedFx, for
	/// interpreted names. A PoolMaxInstance of -1 means the prefab is never pooled.
	/// </summary>
	public void OnPrefabDownloadComplete(string prefabName, object data)
	{
		{
			PrefabInfo prefabInfo = GameFlow.SceneData.LevelData.PrefabLibs.GetPrefabByName(prefabName);
			
			if (prefabInfo != null)
			{
				AssetBundleDownload assetBundle = GameFlow.SceneData.AssetBundleObjects[prefabInfo.Name];
				GameObject prefabObject = (GameObject)assetBundle.GetMainAsset();

				// This early return also skips the pending-request replay and the completion check
				// below.
				if(prefabObject == null) return;

				_fxList[prefabObject.name.ToLowerInvariant()] = prefabObject;
				ParticleScript ps = prefabObject.GetComponent<ParticleScript>();
				if(ps != null)
				{

				// A pool size of 0 is treated as 1.
				ps.PoolMaxInstance = ps.PoolMaxInstance == 0 ? 1 : ps.PoolMaxInstance;
				if(_objectId != null && ps.PoolMaxInstance == -1 && GameFlow.GetSceneObject(_objectId.ObjectId) != null) 
				{
					GameFlow.SceneBuilder.PrefabNamesDownloadedForLevel.Add(prefabName);
				}

				if(ps.PoolMaxInstance != -1) 
				{
					GameFlow.PoolManager.RequestInstance(prefabObject, this.gameObject, ps.PoolMaxInstance);
				}

				}
				// A PlayFromStart effect is skipped when this object's PrefabQualitySetting
				// vfxLevel exceeds the global vfxLevel.
				if(ps != null && ps.PlayFromStart)
				{
					bool isIncluded = false;
					PrefabQualitySetting qualitySetting = GetComponent<PrefabQualitySetting>();
					if(qualitySetting != null && GameFlow.QualityInfosSetting.vfxLevel < qualitySetting.vfxLevel)
					{
						isIncluded = true;
					}
					if(!isIncluded)
					{
						PlayParticles(prefabObject.name, this.transform,-1, this.transform.position);
					}
				}				
			}
		}

		// Replays the queue once the loaded count reaches the list size. Example: a request at
		// time 3.2 with loading done at 3.6 gives 0.4 < 0.5, so it replays; if loading finishes at
		// 3.8, it is dropped. Interpreted prefabs also add to _fxList.Count.
		if(_fxList.Count >= PrefabParticles.Count)
		{
			foreach(ParticleRequest r in _pendingRequest)
			{
				if(Time.time - r.time < 0.5f)
				{
					PlayParticles(r.fxName, r.parentTransform, r.animationID, r.position);
				}
			}
			_pendingRequest.Clear();
		}
		
		bool completed = true;
		// Completion requires each listed name, lowercased, to be present, not just a matching
		// count.
		foreach(string s in PrefabParticles)
		{
			if(!_fxList.ContainsKey(s.ToLowerInvariant()))
			{
				completed = false;
				break;
			}
		}
		
		_poolingSystemCompleted = completed;
		if(_poolingSystemCompleted)
		{
			PoolingSystemCompleted();
		}
	}
	
	private void PoolingSystemCompleted()
	{
		// Nulling the callback after the call makes later completions not fire it again.
		if(OnDependenciesLoaded != null)
		{
			OnDependenciesLoaded(this);
			OnDependenciesLoaded = null;
		}	
	}
	
	// Update is called once per frame
	private void Update () 
	{
		// After init, an avatar whose visual is missing retries GetVisual every frame until it
		// succeeds.
		if(_init && _onAvatar && !_monkeyVisualFound)
		{
			GetVisual();
		}
		// One-time setup, deferred until GameFlow.Player exists.
		if(!_init && GameFlow.Player != null)
		{
			_init = true;
			// With a MeshCombinePrefab, the renderer keeps no materials and no MeshFilter but
			// stays enabled.
			if(GetComponent<MeshCombinePrefab>()) 
			{
				_renderer.materials = new Material[0];
				MeshFilter mf = _renderer.gameObject.GetComponent<MeshFilter>();
				if(mf != null) 
				{
					Destroy(mf);
				}
				_renderer.enabled = true;
			}
			GetVisual();
		}
	}	
	
	private void OnLoadLevel(string levelName)
    {
		RemovingComponent();
    }

    void OnDisable()
    {
        if(!LeaveParticlesOnDisable) {
		RemovingComponent();
        }
    }
	
	/// <summary>
	/// Shared teardown for level loads and disabling. Only dynamic, non-one-shot instances are
	/// destroyed here. Pooled instances are released through the pool manager's owner list.
	/// </summary>
	private void RemovingComponent()
    {
		_pendingRequest.Clear();
		GameFlow.OnChangePlane -= OnChangePlane;
		GameFlow.OnLoadLevel -= OnLoadLevel;
		
		List<string> toDestroy = new List<string>();
		foreach(KeyValuePair<string, ParticleScript> pair in _playingFx)
		{
			if( pair.Value != null && pair.Value.DynamicInstance) 
			{
				toDestroy.Add(pair.Key);
			}
		}
		// Keys are collected first because removing entries while enumerating the dictionary would
		// throw. The key is rechecked after Deactivate before destroying.
		for(int i = toDestroy.Count-1; i >=0; i--)
		{
			if(!_playingFx[toDestroy[i]].OneShot)
			{
				_playingFx[toDestroy[i]].Deactivate();
				if(_playingFx.ContainsKey(toDestroy[i]) && _playingFx[toDestroy[i]].DynamicInstance) 
				{
					Destroy(_playingFx[toDestroy[i]].gameObject);
					_playingFx.Remove(toDestroy[i]);
				}
			}
		}
		
		if(GameFlow.PoolManager)
		{
			foreach(KeyValuePair<string, GameObject> pair in _fxList)
			{
				GameFlow.PoolManager.RemoveOwnerFromList(pair.Key);
			}
		}
		// Clearing the prefab list makes later PlayParticles calls queue or fail until prefabs are
		// added again.
		_fxList.Clear();
    }
	
	/// <summary>
	/// Succeeds only once the SlaveController has a visual. It then caches the visual, sets
	/// DefaultParticlesJoints to the pelvis, and resolves each avatar joint. Update stops calling
	/// it after success, so joints are appended once.
	/// </summary>
	private bool GetVisual()
	{
		SlaveController sc = GetComponent<SlaveController>();
		if(sc != null && sc.GetVisual()!=null) 
		{
			_monkeyVisualFound = true;
			_monkeyVisual = sc.GetVisual();
			DefaultParticlesJoints = FindAvatarJointTransform(MonkeyJoints.AvatarJoints.Pelvis);
			
			for(int i = 0; i < AvatarParticlesJoints.Count; i++)
			{
				ParticlesJoints.Add(FindAvatarJointTransform(AvatarParticlesJoints[i]));
			}
			
			Renderer renderer = null;
			// If the first joint carries a renderer, a new RenderController there notifies this
			// object, and the object counts as on screen.
			if(ParticlesJoints.Count > 0 && ParticlesJoints[0] != null)
			{
				renderer = ParticlesJoints[0].GetComponent<Renderer>();
			}
			if(renderer != null)
			{
				RenderController rc = ParticlesJoints[0].gameObject.AddComponent(typeof(RenderController)) as RenderController;
				rc.NotifyTo = gameObject;
				_onScreen = true;
			}
			return true;
		}
		else
		{
			return false;
		}
		
	}
    
    /// <summary>
    /// Applies the name mapping, then lowercases, matching how _fxList keys are stored.
    /// </summary>
    public bool HasFx(string fxName)
    {
        if (_fxInterpeter.ContainsKey(fxName))
        {
            fxName = _fxInterpeter[fxName];
        }
        fxName = fxName.ToLowerInvariant();

        return _fxList.ContainsKey(fxName); 
    }

	/// <summary>
	/// Returns an empty string when no mapping exists, not the input name.
	/// </summary>
	public string TranslateFxName(string fxName)
	{
		string str = string.Empty;
		if (_fxInterpeter.ContainsKey(fxName))
		{			
			str = _fxInterpeter[fxName];			
		}
		return str;
	}

    /// <summary>
    /// Returns true only when an instance was obtained and registered. Failures while loading queue
    /// the request. Other failures, such as an unknown name, an avatar visual not yet found,
    /// offscreen one-shots or an empty pool, drop it.
    /// </summary>
    public bool PlayParticles(string fxName, Transform parentTransform, int animationID, Vector3 position)
	{
		if(_fxInterpeter.ContainsKey(fxName))
		{
			fxName = _fxInterpeter[fxName];
		}
		if(!_fxList.ContainsKey(fxName.ToLowerInvariant()))
		{
			// Only queues while loading is incomplete. Once all prefabs are in, an unknown name
			// falls through to the log below.
			if(_fxList.Count == 0 || _fxList.Count < PrefabParticles.Count) 
			{
				ParticleRequest pr;
				pr.fxName = fxName;
				pr.parentTransform = parentTransform;
				pr.animationID = animationID;
				pr.position = position;
				pr.time = Time.time;
				_pendingRequest.Add(pr);
				return false;
			}
		}
		
		fxName = fxName.ToLowerInvariant();
		
		if(_onAvatar && !_monkeyVisualFound)
		{
			return false;
		}
		
		bool isOneShot = false;
		bool NeverPool = false;
		if(_fxList.ContainsKey(fxName))
		{
			ParticleScript ps = _fxList[fxName].GetComponent<ParticleScript>();
			if(ps != null) 
			{
				isOneShot = ps.OneShot;
				NeverPool = ps.PoolMaxInstance == -1;
			}
		}
		else
		{
			GameFlow.Log("ParticlesController : The FX prefab to play " + fxName + " was not found in the controller's prefab list.");
			return false;
		}
		
		// A one-shot effect is refused offscreen, or when more than 9 units of z from the player
		// unless PlayOnBackPlane is set. Example: z 12 vs player z 2 gives 10 > 9, so it is
		// refused.
		if(isOneShot && DeactivateOnOffscreen)
		{
			if (!_onScreen) 
			{
				return false;
			}
			else if(!PlayOnBackPlane && GameFlow.Player != null && Mathf.Abs(transform.position.z - GameFlow.Player.transform.position.z) > 9)
			{
				return false;
			}
		}
		Transform target = parentTransform;
		// When a name is listed more than once, the last matching index with a joint wins.
		for(int i = 0; i < PrefabParticles.Count; i++)
		{
			if(PrefabParticles[i].ToLowerInvariant() == fxName && ParticlesJoints.Count > i  && ParticlesJoints[i] != null)
			{
				target = ParticlesJoints[i];
			}
		}
		
		// The rotation is applied to the target on every play, so repeated plays add up in -90
		// degree steps about Y.
		if(Apply90DegreeRotationToParent && target != null)
		{
			target.Rotate(0, -90, 0);
		}
		
		ParticleScript ps1 = null;
		if(!NeverPool)
		{
			// The third argument tells the pool whether a parent was supplied.
			ps1 = GameFlow.PoolManager.RequestPoolInstance(fxName, transform, parentTransform != null, target) as ParticleScript;
			if(ps1 == null && !PoolPrioritaryOwner)
			{
				return false;
			}
		}
		
			
		// Builds a dynamic instance when the prefab is never pooled, or when the pool was empty
		// and this object is the priority owner. The instance sits under the instanced folder
		// unless it is parented to the target.
		if(NeverPool || (ps1 == null && PoolPrioritaryOwner))
		{
			GameObject go = Instantiate(_fxList[fxName]) as GameObject;
			ps1 = go.GetComponent<ParticleScript>();
			go.transform.parent = RoomManager.GetInstancedFolder().transform;
			if(target)
			{
				go.transform.position = target.position;
				go.transform.rotation = target.rotation;
				if(!ps1.NotParented)
				{
					go.transform.parent = target;
				}
			}
			
			ps1.SetToDynamicInstance();
		}
		
		// With no parent transform, the instance goes to the given world position.
		if(parentTransform == null)
		{
			ps1.transform.position = position;
		}
		
		ps1.ParticlesController = this;
		// Pooled and instantiated copies carry a "(Clone)" suffix, so removing it makes the key
		// match the prefab key.
		string key = ps1.name;
		
		key = key.Replace("(Clone)", string.Empty);
		key = key.ToLowerInvariant();
		
		if(!_playingFx.ContainsKey(key)) 
		{
			_playingFx.Add(key, ps1);
		}
		else if(_playingFx[key] != null)
		{
			if(_playingFx[key].RestartIfAlreadyPlaying)
			{
				if(_playingFx[key].DynamicInstance)
				{
					_playingFx[key].Deactivate();
					if(_playingFx.ContainsKey(key))
					{
						Destroy(_playingFx[key].gameObject);
					}
				}
				_playingFx[key] = ps1;
			}
		}
		else
		{
			_playingFx[key] = ps1;
		}	
		
		// Activates or deactivates the new instance at once according to the current screen state
		// and player distance.
		if(DeactivateOnOffscreen)
		{
			SetOnScreen(_onScreen, ps1);
		}
		
		return true;
	}

    /// <summary>
    /// Removes the entry only if this exact instance is registered, so an older instance
    /// deactivating leaves a newer entry alone.
    /// </summary>
    public void NotifyDeactivate(ParticleScript particleScript)
    {
        string name = particleScript.name.Replace("(Clone)", string.Empty).ToLowerInvariant();        
        if (_playingFx.ContainsKey(name) && _playingFx[name] == particleScript) 
        {
            _playingFx.Remove(name);
        }
	}	
	
	/// <summary>
	/// No name mapping is applied here, unlike PlayParticles.
	/// </summary>
	public bool IsPlaying(string fxName)
	{
		string key = fxName.ToLowerInvariant();
		return _playingFx.ContainsKey(key);
    }

    /// <summary>
    /// Registers a prefab directly, without downloading or requesting pool instances. Names already
    /// present are ignored.
    /// </summary>
    public void AddFx(GameObject fx)
    {
		if(fx != null && !_fxList.ContainsKey(fx.name.ToLowerInvariant()))
		{
			_fxList.Add(fx.name.ToLowerInvariant(), fx);
			ParticleScript ps = fx.GetComponent<ParticleScript>();
			if(ps != null && ps.PlayFromStart) 
			{
				bool isIncluded = false;
				PrefabQualitySetting qualitySetting = GetComponent<PrefabQualitySetting>();
				if(qualitySetting != null && GameFlow.QualityInfosSetting.vfxLevel < qualitySetting.vfxLevel)
				{
					isIncluded = true;
				}
				if(!isIncluded)
				{
					PlayParticles(fx.name, this.transform,-1, this.transform.position);
				}
			}
		}
    }

	public ParticleScript GetPlayingFx(string fxName)
	{
		ParticleScript toReturn = null;
		if(!string.IsNullOrEmpty(fxName))
		{
			string key = fxName.ToLowerInvariant();
			if(_playingFx.ContainsKey(key))
			{
				toReturn = _playingFx[key];
			}
		}
		return toReturn;
	}

    /// <summary>
    /// A tracked dynamic instance that is active stops emitting and becomes one-shot, while an
    /// inactive one is destroyed. Otherwise the pool's playing objects are searched, and the first
    /// one matching the name and owned by the attach point is faded.
    /// </summary>
    public void FadeParticles(string fxName)
    {		
		if(_fxInterpeter.ContainsKey(fxName))
		{
			fxName = _fxInterpeter[fxName];
		}
		string name = fxName.ToLowerInvariant();
		
		if(!_fxList.ContainsKey(name))
		{
			return;
		}
		
		if(_playingFx.ContainsKey(name) && _playingFx[name] != null && _playingFx[name].DynamicInstance)
		{	
			if(_playingFx[name].gameObject != null && _playingFx[name].gameObject.active)
			{
				_playingFx[name].OneShot = true;
				_playingFx[name].StopEmit();
			}
			else
			{
				_playingFx[name].Deactivate();
				Destroy(_playingFx[name].gameObject);
				_playingFx.Remove(name);
			}

			return;
		}
		List<BoundPoolObjectInstance> playingObjects = GameFlow.PoolManager.GetPlayingObjects();
		foreach(BoundPoolObjectInstance bpo in playingObjects)
		{
			// The attach point is the effect's joint when one exists, otherwise this transform.
			// Children of it also match.
			Transform p = transform;
			for(int i = 0; i < PrefabParticles.Count; i++)
			{
				if(PrefabParticles[i].ToLowerInvariant() == fxName.ToLowerInvariant() && ParticlesJoints.Count > i && ParticlesJoints[i] != null)
				{
					p = ParticlesJoints[i];
				}
			}
			string poolName = bpo.poolObjTransform.name.ToLowerInvariant().Replace("(clone)", string.Empty);
			if(poolName == name)
			{
				if(bpo.ownerTransform == p || bpo.ownerTransform.IsChildOf(p))
				{
					ParticleScript ps = bpo.poolObjTransform.GetComponent<ParticleScript>();
					ps.OneShot = true;
					ps.StopEmit();
					break;
				}
			}
		}
    }

	/// <summary>
	/// parentTransform and animationID are ignored.
	/// </summary>
	public void StopParticles(string fxName, Transform parentTransform, int animationID = -1)
	{
		StopParticles(fxName);
	}

	
	/// <summary>
	/// A tracked dynamic instance is deactivated and destroyed without touching the pool. A tracked
	/// pooled entry is removed, then the first matching pooled object is deactivated.
	/// </summary>
	public void StopParticles(string fxName)
	{		
        if (_fxInterpeter.ContainsKey(fxName))
	    {
	        fxName = _fxInterpeter[fxName];
	    }
		string name = fxName.ToLowerInvariant();
		
		if(!_fxList.ContainsKey(name))
		{
			return;
		}
		
		if(_playingFx.ContainsKey(name))
		{	
			if(_playingFx[name] != null && _playingFx[name].DynamicInstance)
			{
				_playingFx[name].Deactivate();
				if(_playingFx.ContainsKey(name))
				{
					Destroy(_playingFx[name].gameObject);
				}
				return;
			}
			else
			{
				_playingFx.Remove(name);
			}
		}
		List<BoundPoolObjectInstance> playingObjects = GameFlow.PoolManager.GetPlayingObjects();
		foreach(BoundPoolObjectInstance bpo in playingObjects)
		{
			Transform p = transform;
			for(int i = 0; i < PrefabParticles.Count; i++)
			{
				if(PrefabParticles[i].ToLowerInvariant() == fxName.ToLowerInvariant() && ParticlesJoints.Count > i && ParticlesJoints[i] != null)
				{
					p = ParticlesJoints[i];
				}
			}
			string poolName = bpo.poolObjTransform.name.ToLowerInvariant().Replace("(clone)", string.Empty);
			if(poolName == name)
			{
				if(bpo.ownerTransform == p || bpo.ownerTransform.IsChildOf(p))
				{
					ParticleScript ps = bpo.poolObjTransform.GetComponent<ParticleScript>();
					ps.Deactivate();
					break;
				}
			}
		}

	}
	
	public void AddInterpretedFx(string inGameName, string prefabName)
	{
		AddInterpretedFx(inGameName, prefabName, null);
	}
    /// <summary>
    /// Records the mapping and downloads the prefab. The callback runs OnPrefabDownloadComplete
    /// before the caller's delegate. A duplicate in-game name only logs an error.
    /// </summary>
    public void AddInterpretedFx(string inGameName, string prefabName, AssetBundleDownloadManager.OnPrefabReadyToInstantiateDelegate onPrefabReadyToInstantiateDelegate)
    {
        if (!_fxInterpeter.ContainsKey(inGameName))
        {
            _fxInterpeter.Add(inGameName, prefabName);
			
			AssetBundleDownloadManager.OnPrefabReadyToInstantiateDelegate callback = (callbackPrefabName, data) => 
			{
                OnPrefabDownloadComplete(callbackPrefabName, data);
				if (onPrefabReadyToInstantiateDelegate != null)
				{
					onPrefabReadyToInstantiateDelegate(callbackPrefabName, data);
				}
			};
			GameFlow.SceneData.AssetBundleDownloadManager.StartDownloadOfThisBundle(callback, null, prefabName,false);
        }
        else
        {
            Debug.LogError("Fx with the same key already in particle controller");
        }
    }



	/// <summary>
	/// Plays every loaded prefab unparented at this object's position. PlayParticles is evaluated
	/// before ret, so every effect is attempted even after a failure.
	/// </summary>
	public bool PlayAllParticles()
	{
		if(_fxList.Keys.Count == 0)
		{
			return false;
		}
		bool ret = true;
		foreach(string key in _fxList.Keys)
		{
			ret = PlayParticles(key, null, -1, this.transform.position) && ret;
		}
		return ret;
	}

	public void StopAllParticles()
	{
		foreach(string key in _fxList.Keys)
		{
			StopParticles(key, null, -1);
		}
		// Queued plays are dropped so they cannot start after a stop-all.
		_pendingRequest.Clear();
	}
	
	public void FadeAllParticles()
	{
		foreach(string key in _fxList.Keys)
		{
			FadeParticles(key);
		}
		_pendingRequest.Clear();
	}
	
	/// <summary>
	/// Destroys every tracked instance, pooled ones included.
	/// </summary>
	public void RemoveAllPlayingFx()
	{
		foreach(ParticleScript ps in _playingFx.Values)
		{
			Destroy(ps.gameObject);
		}
		_playingFx.Clear();
	}	
	
	/// <summary>
	/// Builds a hierarchy path below the cached avatar visual, so GetVisual must have set
	/// _monkeyVisual first. Pelvis and unlisted joints use the pelvis path, and a missing path
	/// returns null.
	/// </summary>
	public Transform FindAvatarJointTransform(MonkeyJoints.AvatarJoints joint) 
	{		
		string path = string.Empty;
		string mainJoint = "Monkey_REF:Monkey1/Monkey_REF:joint_Char/Monkey_REF:joint_Pelvis";
		
		switch(joint) 
		{
		case  MonkeyJoints.AvatarJoints.LeftFoot :
			path = mainJoint + "/Monkey_REF:joint_HipMaster/Monkey_REF:joint_HipLT/Monkey_REF:joint_FootTipLT";
		break;
		case MonkeyJoints.AvatarJoints.RightFoot :
			path = mainJoint  + "/Monkey_REF:joint_HipMaster/Monkey_REF:joint_HipRT/Monkey_REF:joint_FootTipRT";
		break;
		case MonkeyJoints.AvatarJoints.Head :
			path = mainJoint  + "/Monkey_REF:joint_TorsoA/Monkey_REF:joint_TorsoB/Monkey_REF:joint_TorsoC/Monkey_REF:joint_Head";
		break;
		case MonkeyJoints.AvatarJoints.LeftHands :
			path = mainJoint  + "/Monkey_REF:joint_TorsoA/Monkey_REF:joint_TorsoB/Monkey_REF:joint_TorsoC/Monkey_REF:joint_ShoulderLT/Monkey_REF:joint_ElbowLT/Monkey_REF:joint_HandLT";
		break;
		case MonkeyJoints.AvatarJoints.RightHands :
			path = mainJoint  + "/Monkey_REF:joint_TorsoA/Monkey_REF:joint_TorsoB/Monkey_REF:joint_TorsoC/Monkey_REF:joint_ShoulderRT/Monkey_REF:joint_ElbowRT/Monkey_REF:joint_HandRT";
		break;
		case MonkeyJoints.AvatarJoints.Tail:
			path = mainJoint  + "/Monkey_REF:joint_TailA/Monkey_REF:joint_Tail3/Monkey_REF:joint_Tail5/Monkey_REF:joint_Tail7/Monkey_REF:joint_Tail8/Monkey_REF:joint_Tail9";
		break;
		case MonkeyJoints.AvatarJoints.Char:
			path = "Monkey_REF:Monkey1/Monkey_REF:joint_Char";
		break;
		default:
			path = mainJoint;
		break;
		}
		
		Transform result = _monkeyVisual.transform.FindChild(path);
		if(result != null)
		{
			return result;
		}
		
		return null;
	}
	
	/// <summary>
	/// Subscribed while visible. On a plane change it reapplies the 9-unit z-distance check to all
	/// looping effects.
	/// </summary>
	private void OnChangePlane(int planeDepth)
	{
		if(_onScreen && GameFlow.Player)
        {
            SetOnScreen(true);
        }
	}	
	
	/// <summary>
	/// Unity calls this when a renderer on this object becomes visible.
	/// </summary>
	private void OnBecameVisible() 
	{
		if(!_onScreen)
		{
			GameFlow.OnChangePlane += OnChangePlane;
			_onScreen = true;		
			SetOnScreen(_onScreen);
		}
	}
	
	/// <summary>
	/// Ignored unless DeactivateOnOffscreen is set, so effects then keep running offscreen.
	/// </summary>
	private void OnBecameInvisible()
	{
		if(_onScreen && DeactivateOnOffscreen)
		{
			GameFlow.OnChangePlane -= OnChangePlane;
			_onScreen = false;
			SetOnScreen(_onScreen);
		}
	}
	
	
	
	/// <summary>
	/// Returns false when on screen but too far in z from the player. In that case the instance is
	/// deactivated with onScreen passed as true.
	/// </summary>
	private bool SetOnScreen(bool onScreen, ParticleScript ps)
	{
		bool notWaiting = false;
			
		if(onScreen && GameFlow.Player && !PlayOnBackPlane)
		{
			if(Mathf.Abs(transform.position.z - GameFlow.Player.transform.position.z) > 9)
			{
				notWaiting = true;
			}
		}
		
		if(onScreen && !notWaiting)
		{	
			ps.Activate();
		}
		else
		{
			ps.Deactivate(onScreen);
		}
		
		if(notWaiting)
		{			
			return false;
		}
		return true;
	}
	
	/// <summary>
	/// Applies the same rule as the overload above to every tracked non-one-shot instance.
	/// </summary>
	private bool SetOnScreen(bool onScreen)
	{
		bool notWaiting = false;
			

		if(onScreen && GameFlow.Player && !PlayOnBackPlane)
		{
			if(Mathf.Abs(transform.position.z - GameFlow.Player.transform.position.z) > 9)
			{
				notWaiting = true;
			}
		}
		
		foreach(var ps in _playingFx.Values)
		{
			if(ps != null && !ps.OneShot)
			{
				if(onScreen && !notWaiting)
				{
					ps.Activate();
				}
				else
				{
					ps.Deactivate(onScreen);
				}
			}
		}
		
		if(notWaiting)
		{			
			return false;
		}
		return true;
	}
	
	/// <summary>
	/// Clears emission on tracked effects marked AnimationLinked.
	/// </summary>
	public void AnimationChanged()
	{
		foreach(var ps in _playingFx.Values)
		{
			if(ps.AnimationLinked) 
			{
				ps.ClearEmit();
			}
		}
	}
	
	/// <summary>
	/// Reports PrefabParticles, with empty names filtered out, as particle dependencies.
	/// </summary>
	public Dictionary<IPrefabDependenciesDefines.PrefabDependencyType, List<string>> GetPrefabDependencies()
    {
        Dictionary<IPrefabDependenciesDefines.PrefabDependencyType, List<string>> ret = new Dictionary<IPrefabDependenciesDefines.PrefabDependencyType, List<string>>();
        ret.Add(IPrefabDependenciesDefines.PrefabDependencyType.Particle, AssetBundleDownloadManager.FilterOutEmptyStrings(PrefabParticles));
        return ret;
    }
    public bool IsWaiting()
    {
        return false;
    }
    public GameObject GetOwner()
    {
        return gameObject;
    }
}

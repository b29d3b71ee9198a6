/*
 * Keeps pools of pre-instantiated sound and particle objects, keyed by lowercased prefab name and
 * split into a reference-counted shared pool and a two-instance pool for the local player's
 * avatar. RequestInstance creates a pool or counts one more owner for it, and RequestPoolInstance
 * hands out an inactive instance, optionally binding it to a transform. LateUpdate copies each
 * bound owner's position and rotation onto its instance every frame. When RemoveOwnerFromList
 * brings a shared pool's owner count to zero, LateUpdate destroys the pool
 * TimeBeforeDestroyPoolObject seconds later, unless RequestInstance asks for that name again
 * first.
 */
using UnityEngine;
using System.Collections.Generic;

public class PoolManager : MonoBehaviour {
	
	
	public Transform AvatarSoundParent;
	public Transform MainSoundParent;
	public Transform AvatarFXParent;
	public Transform MainFXParent;
	
	/// <summary>
	/// Cached local player transform, refreshed by RequestInstance; its name decides which
	/// dictionary a request uses, and while it is null RequestPoolInstance returns null.
	/// </summary>
	private Transform _mainPlayerTransform;
	/// <summary>
	/// Transform of the player's visual; owners that are children of it also draw from the avatar
	/// pool.
	/// </summary>
	private Transform _visualTransform;
	
	public float TimeBeforeDestroyPoolObject = 10;
	/// <summary>
	/// Owner and instance pairs that LateUpdate keeps aligned, added by BindTransforms and removed
	/// by UnbindTransforms or when either transform is gone.
	/// </summary>
	private List<BoundPoolObjectInstance> _playingPoolObjects = new List<BoundPoolObjectInstance>();
	
	private Dictionary<string, PoolObjectInfos> _instantiatedPoolObjects = new Dictionary<string, PoolObjectInfos >();
	/// <summary>
	/// Avatar pools always hold exactly two instances and carry no owner count.
	/// </summary>
	private Dictionary<string, PoolObjectInfos> _instantiatedAvatarPoolObjects = new Dictionary<string, PoolObjectInfos >();
	/// <summary>
	/// Lowercased shared pool name mapped to the Time.time at which its owner count reached zero.
	/// </summary>
	private Dictionary<string, float > _poolObjectToDestroy = new Dictionary<string, float >();
	/// <summary>
	/// Keys are collected here and removed after the loop, because a dictionary cannot change while
	/// its own foreach is running.
	/// </summary>
	private List<string> _namesToRemove = new List<string>();
	
	
	void Awake () 
	{
		// Moving under the permanent manager folder and registering in GameFlow makes this manager
		// reachable from other code.
		gameObject.transform.parent=RoomManager.GetPermanentManagerFolder().transform;
		GameFlow.PoolManager = this;
	}
	
	void Start () 
	{
	}
	
	void OnEnable()
	{
		GameFlow.PoolManager = this;
	}
	
	void OnDisable()
	{
		GameFlow.PoolManager = null;
	}
	
	
	
	
	void LateUpdate()
	{	
		foreach(BoundPoolObjectInstance b in _playingPoolObjects)
		{
			if(b.ownerTransform != null && b.poolObjTransform != null)
			{
				b.poolObjTransform.position = b.ownerTransform.position;
				b.poolObjTransform.rotation = b.ownerTransform.rotation;
				
				// A negative root x scale means the owner is mirrored, so the yaw is negated: with
				// a yaw of 30 the instance is set to -30, which is 330.
				if(b.ownerTransform.root.localScale.x < 0 )
				{
					Vector3 eulerAngles = new Vector3( b.poolObjTransform.rotation.eulerAngles.x, b.poolObjTransform.rotation.eulerAngles.y * - 1, b.poolObjTransform.rotation.eulerAngles.z);
					b.poolObjTransform.rotation = Quaternion.Euler(eulerAngles);
				}
			}
			else
			{
				// Removing from the list ends the enumerator's validity, so the loop stops here;
				// at most one stale pair is dropped each frame.
				_playingPoolObjects.Remove(b);
				break;
			}
		}
		
		
		foreach (KeyValuePair<string, float> toDestroyKeyAndValues in _poolObjectToDestroy)
		{
			// With TimeBeforeDestroyPoolObject at 10 and a count that hit zero at time 100, the
			// pool is destroyed on the first LateUpdate after time 110.
			if(Time.time - TimeBeforeDestroyPoolObject > toDestroyKeyAndValues.Value)
			{
				if(_instantiatedPoolObjects.ContainsKey(toDestroyKeyAndValues.Key.ToLower()))
				{
					foreach(PoolObject o in _instantiatedPoolObjects[toDestroyKeyAndValues.Key.ToLower()].poolObjects)
					{
						Destroy(o.gameObject);
					}
				
					GameFlow.SceneBuilder.PrefabNamesDownloadedForLevel.Add(toDestroyKeyAndValues.Key);
					_instantiatedPoolObjects[toDestroyKeyAndValues.Key.ToLower()].poolObjects.Clear();
				
					_namesToRemove.Add(toDestroyKeyAndValues.Key);	
					_instantiatedPoolObjects.Remove(toDestroyKeyAndValues.Key.ToLower());
				}
			}	
		}
		
		
		if(_namesToRemove.Count > 0 )
		{
			foreach(string s in _namesToRemove)
			{
				_poolObjectToDestroy.Remove(s);		
			}
			_namesToRemove.Clear();
		}
	}
	
	public void RequestInstance(GameObject prefabToInstantiate, GameObject ownerObject, int poolQuantity)
	{
		string prefabName = prefabToInstantiate.name.ToLowerInvariant();
		string ownerName = ownerObject.name;
		bool belongsToPlayer = false;
		
		
		
		// Owners named GenericSounds skip the player lookup, so they always fall through to the
		// shared pool.
		if(ownerName != "GenericSounds")
		{ 
			// The player is looked up again whenever no player is cached or the cached name no
			// longer matches the character's GoId.
			if(_mainPlayerTransform == null || _mainPlayerTransform.name != GameGlobals.CharacterInfos.PlayerInfos.Character.GoId )
			{
				if(	GameFlow.Slave != null )
				{
					GameObject visual = GameFlow.SlaveController.GetVisual();
					_mainPlayerTransform = GameFlow.Slave.transform;
					
					if(visual != null)
					{
						_visualTransform = visual.transform;
					}
				}
			}
		}
		
		
		// The avatar path returns early when its pool exists and never counts owners.
		if(_mainPlayerTransform != null && ownerName == _mainPlayerTransform.name)
		{
			belongsToPlayer = true;
			if(_instantiatedAvatarPoolObjects.ContainsKey(prefabName))
			{
				return;
			}
		}
		else
		{
			if(_instantiatedPoolObjects.ContainsKey(prefabName))
			{
				// The entry is a struct copy, so the incremented count must be written back; a
				// pending destruction is cancelled because a new owner now exists.
				PoolObjectInfos poolObjectNewInfos = _instantiatedPoolObjects[prefabName];
				poolObjectNewInfos.nbOwners++;
				_instantiatedPoolObjects[prefabName] = poolObjectNewInfos;
				
				if(_poolObjectToDestroy.ContainsKey(prefabName))
				{
					_poolObjectToDestroy.Remove(prefabName);
				}
				
				return;
			}	
		}
		
		InstantiatePoolObject(prefabToInstantiate, ownerObject, poolQuantity, belongsToPlayer);
	}
	
	public Component RequestPoolInstance(string poolObjectName, Transform ownerTransform, bool parentToTransform, Transform transformToBind)
	{
		if(_mainPlayerTransform == null || GameFlow.IsLoadingScreenEnable())
		{return null;}
		
		poolObjectName = poolObjectName.ToLowerInvariant();
		
		
		PoolObject objectToReturn = null;
		// The avatar pool is used when the owner is the player itself or sits under the player's
		// visual.
		Dictionary<string, PoolObjectInfos> dictionnaryToUse = ownerTransform.name == _mainPlayerTransform.name || ownerTransform.IsChildOf(_visualTransform) ?  _instantiatedAvatarPoolObjects : _instantiatedPoolObjects;
		
		
		
		if(!dictionnaryToUse.ContainsKey(poolObjectName.ToLower()) )
		{return null;}
		
		// The first inactive instance wins; in the shared pool, if none is free the method returns
		// null.
		for(int i = 0; i < dictionnaryToUse[poolObjectName].poolObjects.Count; i++)
		{
			if(dictionnaryToUse[poolObjectName].poolObjects[i].IsFreeToPlay())
			{
				objectToReturn = dictionnaryToUse[poolObjectName].poolObjects[i];
				break;
			}
		}
		
		
		if(dictionnaryToUse == _instantiatedAvatarPoolObjects && objectToReturn == null )
		{
			// With every avatar instance busy, the one with the smaller TimeStarted is reused; for
			// example times 3.2 and 5.0 pick index 0. Indices 0 and 1 exist because avatar pools
			// are built with two instances.
			if( _instantiatedAvatarPoolObjects[poolObjectName.ToLower()].poolObjects[0].TimeStarted() < _instantiatedAvatarPoolObjects[poolObjectName.ToLower()].poolObjects[1].TimeStarted())
			{
				objectToReturn = _instantiatedAvatarPoolObjects[poolObjectName.ToLower()].poolObjects[0];
			}
			else
			{
				objectToReturn = _instantiatedAvatarPoolObjects[poolObjectName.ToLower()].poolObjects[1];
			}
		}
		
		if( objectToReturn != null)
		{
			SoundScript soundScript = objectToReturn.GetComponent<SoundScript>();
			
			// A sound instance is always moved to transformToBind, but a particle instance is
			// moved only when it is also bound.
			if(soundScript != null)
			{
				objectToReturn.transform.position = transformToBind.position;
				
				if(parentToTransform)
				{
					BindTransforms(transformToBind, objectToReturn.transform);
				}
				return (Component)soundScript;
			}
			else
			{
				ParticleScript p = objectToReturn.GetComponent<ParticleScript>();
			
				if(p != null)
				{
					if(parentToTransform)
					{
						objectToReturn.transform.position = transformToBind.position;
						BindTransforms(transformToBind, objectToReturn.transform);
					}
						
					if(p != null) {return (Component)p;}
				}
			}
		}
		
		return null;
	}
	
	public void RemoveOwnerFromList(string poolObjectName)
	{
		if(_instantiatedPoolObjects.ContainsKey(poolObjectName.ToLower()))
		{
			// An already scheduled name is skipped, so a count that reached zero is not
			// decremented again.
			if(!_poolObjectToDestroy.ContainsKey(poolObjectName.ToLower()) )
			{
				PoolObjectInfos poolInfo = _instantiatedPoolObjects[poolObjectName.ToLower()];
				poolInfo.nbOwners--;
				_instantiatedPoolObjects[poolObjectName.ToLower()] = poolInfo;
				
				if(_instantiatedPoolObjects[poolObjectName.ToLower()].nbOwners == 0)
				{
					_poolObjectToDestroy.Add(poolObjectName.ToLower(), Time.time );
				}
			}
		}
	}
	
	
	public void BindTransforms(Transform transformToBind, Transform poolObjectTransform)
	{
		// BoundPoolObjectInstance is a struct, which is why its fields can be set without
		// construction and pairs are matched by value.
		BoundPoolObjectInstance boundTransforms;
		boundTransforms.ownerTransform = transformToBind;
		boundTransforms.poolObjTransform = poolObjectTransform;
		
		_playingPoolObjects.Add(boundTransforms);
		
		PoolObject poolO = poolObjectTransform.GetComponent<PoolObject>();
		poolO.SetBoundTransform(transformToBind);
	}
	
	public void UnbindTransforms(Transform transformToUnbind, Transform poolObjectTransform)
	{
		foreach( BoundPoolObjectInstance b in _playingPoolObjects)
		{
			if(b.ownerTransform == transformToUnbind && b.poolObjTransform == poolObjectTransform)
			{
				_playingPoolObjects.Remove(b);
				break;
			}
		}
	}
	
	 
	private void InstantiatePoolObject(GameObject prefabToInstantiate, GameObject ownerObject, int poolQuantity, bool onSlave)
	{
		
		PoolObjectInfos poolInfo;
		poolInfo.prefabName = prefabToInstantiate.name.ToLowerInvariant();
		
		List<PoolObject> poolObjects = new List<PoolObject>();
		if(onSlave)
		{
			// Avatar pools ignore poolQuantity and always hold two instances, which the reuse
			// logic in RequestPoolInstance relies on.
			poolQuantity = 2;
		}		
		for(int i = 0; i < poolQuantity; i++)
			{
			GameObject go = (GameObject) Instantiate(prefabToInstantiate);
			
			// Instances for GenericSounds go under that owner; others go under the avatar or main
			// container that matches their sound or particle component, and stay unparented if
			// they have neither.
			if(ownerObject.name != "GenericSounds")
			{
				if(onSlave && prefabToInstantiate.GetComponent<SoundScript>() != null )
				{
					go.transform.parent=AvatarSoundParent;
				}
				else if(onSlave && prefabToInstantiate.GetComponent<ParticleScript>() != null)
				{
					go.transform.parent=AvatarFXParent;
				}
				else if(!onSlave && prefabToInstantiate.GetComponent<SoundScript>() != null )
				{
					go.transform.parent=MainSoundParent;
				}
				else if(!onSlave && prefabToInstantiate.GetComponent<ParticleScript>() != null)
				{
					go.transform.parent=MainFXParent;
				}
			}
			else
			{
				go.transform.parent=ownerObject.transform;
			}
			
			
			poolObjects.Add(go.GetComponent<PoolObject>() );	
		}
		
		poolInfo.poolObjects = poolObjects;
		// A new pool starts with its creator as the only owner.
		poolInfo.nbOwners = 1;
		if(onSlave)
		{
			_instantiatedAvatarPoolObjects.Add(poolInfo.prefabName, poolInfo);
		}
		else
		{
			_instantiatedPoolObjects.Add(poolInfo.prefabName, poolInfo);
		}
	
	}
	
	public List<BoundPoolObjectInstance> GetPlayingObjects()
	{
		// The live list is returned, so callers see and can change the manager's own bindings.
		return _playingPoolObjects;
	}
	
	public void CleanObjects(List<string> objects)
	{
		List<PoolObjectInfos> toCheck = new List<PoolObjectInfos>();
		toCheck.AddRange(_instantiatedPoolObjects.Values);
		toCheck.AddRange(_instantiatedAvatarPoolObjects.Values);
		
		List<PoolObjectInfos> toRemoveLater = new List<PoolObjectInfos>();
		
		foreach(PoolObjectInfos po in toCheck)
		{
			foreach(string s in objects)
			{
				// A pool is destroyed when its name matches case-insensitively and the download
				// entry for that name is not loaded; it is then removed from both dictionaries.
				if(string.Compare(s.ToLower(), po.prefabName.ToLower()) == 0)
				{
					if(!GameFlow.SceneData.AssetBundleDownloadManager.AssetBundleDownloads[s].IsLoaded)
					{
					foreach(PoolObject p in po.poolObjects)
					{
						if(p != null && p.gameObject != null)
						{
							DestroyImmediate(p.gameObject);
						}
					}
				
					toRemoveLater.Add(po);
					break;
				}
			}
		 }
		}
		
		foreach(PoolObjectInfos po in toRemoveLater)
		{
			if(_instantiatedAvatarPoolObjects.ContainsKey(po.prefabName.ToLower())){_instantiatedAvatarPoolObjects.Remove(po.prefabName.ToLower());}
			if(_instantiatedPoolObjects.ContainsKey(po.prefabName.ToLower())){_instantiatedPoolObjects.Remove(po.prefabName.ToLower());}
		}
		// All bindings are dropped whatever was destroyed.
		_playingPoolObjects.Clear();
	}
	
	public void CleanObject(string objectName)
	{
		// Both pools of the name are destroyed at once; only the shared one can have a pending
		// destruction to cancel.
		if(_instantiatedAvatarPoolObjects.ContainsKey(objectName.ToLower()))
		{
			foreach(PoolObject p in _instantiatedAvatarPoolObjects[objectName.ToLower()].poolObjects)
			{
				if(p != null && p.gameObject !=null)
				{
					DestroyImmediate(p.gameObject);
				}
			}
			_instantiatedAvatarPoolObjects.Remove(objectName.ToLower());
		}
		
		if(_instantiatedPoolObjects.ContainsKey(objectName.ToLower()))
		{
			foreach(PoolObject p in _instantiatedPoolObjects[objectName.ToLower()].poolObjects)
			{
				if(p != null && p.gameObject !=null)
				{
					DestroyImmediate(p.gameObject);
				}
			}
			_instantiatedPoolObjects.Remove(objectName.ToLower());
			_poolObjectToDestroy.Remove(objectName.ToLower());
		}
	}
	
	public void OnLoadingNextLevel()
	{
		// Pending bindings and destructions are cleared, and the FX containers are replaced with
		// fresh empty ones; sound containers are left as they are.
		_playingPoolObjects.Clear();
		_poolObjectToDestroy.Clear();
		
		Transform AvatarFX = transform.FindChild("AvatarFX");
		Transform OtherFX = transform.FindChild("OtherFX");
		
		if(AvatarFX != null)
		{
			DestroyImmediate(AvatarFX.gameObject);
		}

		if(OtherFX != null)
		{
			DestroyImmediate(OtherFX.gameObject);
		}
			
		
		GameObject certified=new GameObject("AvatarFX");
		GameObject caFX=new GameObject("OtherFX");
		
		certified.transform.parent=transform;
		caFX.transform.parent=transform;
		
		AvatarFXParent = certified.transform;
		MainFXParent = caFX.transform;
	
	}
}




/// <summary>
/// Base component for pooled objects; an instance counts as busy while its GameObject is active.
/// </summary>
public class PoolObject : MonoBehaviour {
	
	protected float _timeHasBeenStarted;
	protected bool _dynamicInstance;
	protected Transform _boundTransform;
	
	protected bool _persistent; 
	
	public bool DynamicInstance { get {return _dynamicInstance;}}
	
	public virtual void Activate()
	{
		
	}
	
	public virtual void Deactivate()
	{
		
	}
	
	void Start () 
	{
		
	}
	
	/// <summary>
	/// An inactive GameObject means the instance is available for RequestPoolInstance to hand out.
	/// </summary>
	public bool IsFreeToPlay()
	{
		if(this.gameObject != null)
		{
			if(!this.gameObject.active)
			{
				return true;
			}
		}
		return false;
	}
	
	public float TimeStarted()
	{
		// Compared across the two avatar instances to choose the older one when both are busy.
		return _timeHasBeenStarted;
	}
	
	public void SetToDynamicInstance()
	{
		_dynamicInstance = true;
	}
	
	public void SetBoundTransform(Transform boundTransform)
	{
		_boundTransform = boundTransform;
	}
}

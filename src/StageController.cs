/*
 * Sets up a stage object. Awake caches its rigidbody, box collider and a child mesh renderer.
 * Start switches on the first entry of scenes and records the visual offset and position.
 * TriggerReceiver sync events activate or deactivate the movement at the event's trigger time.
 * Scene controllers on the same GameObject register through RegisterScene.
 */
using UnityEngine;
using System.Collections.Generic;

public class StageController : EventController
{
	public float SceneChangeInterval = 0f;
	public GameObject[] scenes;
	public Dictionary<string, SceneController> Scenes = new Dictionary<string, SceneController>();

	protected IMovement _movement;
	protected BoxCollider _boxCollider;
	protected Rigidbody _rigidbody;
	protected MeshRenderer _meshRenderer;
	protected Vector3 _visualPosition;
	protected Vector3 _initialVisualOffset = Vector3.zero;

	private List<SceneController> _registeredScenesList = new List<SceneController>();

	public BoxCollider BoxCollider
	{
		get
		{
			return _boxCollider;
		}
	}

	public Vector3 VisualPosition
	{
		get
		{
			return _visualPosition;
		}
	}

	public IMovement Movement
	{
		get
		{
			return _movement;
		}
	}

	new void Awake( )
	{
		base.Awake();

		_rigidbody = GetComponent<Rigidbody>();
		_meshRenderer = GetComponentInChildren<MeshRenderer>();
		_boxCollider = GetComponent<BoxCollider>();

		// GetComponentInChildren also searches this object, so a renderer on the root is dropped
		// and only a child renderer counts as the visual.
		if (_meshRenderer != null && _meshRenderer.transform == transform)
		{
			_meshRenderer = null;
		}
	}

	void Start( )
	{
		Debug.Log ("LDI:StageController.Start");

		base.Start();

		if(gameObject != null) {
			if(scenes != null && scenes.Length > 0) {
				Debug.Log ("LDI:StageController.Awake scenes= " + scenes.Length);
				// Only the first scene is switched on; the others are left as they are.
				GameObject sceneToActivate = scenes[0];
				sceneToActivate.active = true;
				sceneToActivate.renderer.enabled = true;
			}
			else
			{
				Debug.Log ("LDI:StageController.Awake no scenes");
			}
		}

		if (_meshRenderer != null){
			// This is the offset from the root to the visual child, measured in Start.
			_initialVisualOffset = (_meshRenderer.transform.position - transform.position);
		}
		
		_visualPosition = transform.position;
	}
	
	void Init( )
	{
	}

	protected override void ProcessSyncEvent( SyncEvent receivedEvent )
	{
		if ( receivedEvent.Type == SyncEvent.EventType.TriggerReceiver )
		{
			var set = new TriggerReceiver_SyncEvent( receivedEvent );
			if ( set.Activate )
			{
				// Activation also starts a CameraScript on this object if there is one;
				// deactivation leaves the camera alone.
				_movement.Activate( set.TriggerTime );
				
				CameraScript cameraScript = GetComponent<CameraScript>();
				
				if (cameraScript)
				{
					cameraScript.StartCameraScript();
				}
			}
			else
			{
				_movement.Deactivate( set.TriggerTime );
			}
		}
	}

	protected virtual void Update ()
	{

	}

	public void RegisterScene(SceneController aScene)
	{
		if(aScene == null) return;

		//if already registered, get outta here
		if(_PropExists(aScene) == true) return;

		//otherwise, add
		_registeredScenesList.Add(aScene);
	}

	/// <summary>
	/// Scenes count as duplicates by GameObject name.
	/// </summary>
	private bool _PropExists(SceneController aScene)
	{
		foreach(SceneController a in _registeredScenesList)
		{
			if(a.name == aScene.name)
				return true;
		}
		
		return false;
	}
}

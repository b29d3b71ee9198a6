/*
 * Keeps this object at a fixed offset from a platform chosen by level editor id. When the player
 * is instantiated, it looks the platform up by that id if none is attached yet. LateUpdate waits
 * until the platform's movement is initialized and records the offset from the movement's start
 * position, with depth dropped. From the next frame on it places this object at the platform's
 * position plus that offset.
 */
using UnityEngine;

[AddComponentMenu("GameObjects/Platform/PlatformFollower")]
public class PlatformFollower : DataComponentAccessor {
	[MQ]
	public int AttachToLevelEditorID;
	
	private PlatformController _attachTo = null;
	private bool _offsetInitialized = false;
	private Vector3 _attachOffset;

    void Start()
    {
        // Subscribed here and removed in OnDisable.
        GameFlow.PlayerInstantiated += PlayerInstantiated;
    }
	
	void LateUpdate() {
		if (_attachTo != null) {
			if(!_offsetInitialized)
			{
				if(_attachTo.Movement.Initialized)
				{
					_offsetInitialized = true;
                    Vector3 startPos = new Vector3(_attachTo.Movement.StartPosition.x, _attachTo.Movement.StartPosition.y, _attachTo.Movement.StartPosition.z);
                    _attachOffset = transform.position - new Vector3(startPos.x, startPos.y, startPos.z);
                    // With z zeroed, this object takes the platform's depth.
                    _attachOffset.z = 0;
				}
			}
			else
			{
				
				this.transform.position = _attachTo.transform.position + _attachOffset;
			}
		}
	}
	
	public PlatformController GetAttachOnPlatform()
	{
		return _attachTo;
	}
    void PlayerInstantiated(bool isIntantiated)
    {
        if(isIntantiated)
        {
            if (_attachTo == null && AttachToLevelEditorID.ToString() != string.Empty)
            {
                GameObject sceneObj = GameFlow.GetSceneObject(AttachToLevelEditorID.ToString());
                if (sceneObj!=null)
                {
                    _attachTo = sceneObj.GetComponent<PlatformController>();
                }
            }
            
        }
    }
    void OnDisable()
    {
        GameFlow.PlayerInstantiated -= PlayerInstantiated;
    }
}

using UnityEngine;

/// <summary>
/// Client Inherited functions for Moving Platform management
/// Includes EventHandlers and Push/Pop functions
/// 
/// @ingroup GameClient
/// </summary>
public class MovingPlatformClient : MonoBehaviour
{
    #region Private Members

    private AvatarController _avatarController;
    private BoxCollider _clientBoxCollider;
    /// <summary>
    /// A null _movingPlatform means the avatar is not attached. ResetOnPlatform restores this
    /// state.
    /// </summary>
    private PlatformController _movingPlatform;

    private bool _initialized = false;

    private MovingPlatformDefines.PlatformTypes _movingPlatformType = MovingPlatformDefines.PlatformTypes.Basic;

    private Vector3 _onPlatformOffset = Vector3.zero;

    #endregion //Private Members

    #region Public Properties
    /// <summary>
    /// Platform that the avatar is on
    /// </summary>
    public PlatformController MovingPlatform
    {
        get { return _movingPlatform; }
    }

    /// <summary>
    /// Type of the platform that the avatar is on
    /// </summary>
    public MovingPlatformDefines.PlatformTypes MovingPlatformType
    {
        get { return _movingPlatformType; }
    }

    /// <summary>
    /// Offset to the platform's center
    /// </summary>
    public Vector3 OnPlatformOffset
    {
        get { return _onPlatformOffset; }
    }
    #endregion // Public Properties

    #region MonoBehaviour Functions

    /// <summary>
    /// @cond
    /// </summary>
    void Start()
    {
        _initialized = true;
        _avatarController = GetComponent<AvatarController>();
        _clientBoxCollider = GetComponent<BoxCollider>();
    }

    #endregion // MonoBehaviour Functions

    #region Member Functions

    /// <summary>
    /// Makes sure we're really still on the platform that we think we are on
    /// </summary>
    public void ValidatePlatform()
    {
        // Start sets _initialized, so contacts that arrive before Start are ignored here.
        if (_initialized && _movingPlatform != null)
        {
            //Update our offset just to make sure
            UpdatePlatformOffset();

            //Make sure that we're not getting off of a basic platform
            if (MovingPlatformType == MovingPlatformDefines.PlatformTypes.Basic)
            {
                if (!_avatarController.AvatarPhys.IsOnGround || !IsStillOnPlatform())
                {
                    ResetOnPlatform();
                }
            }
        }
    }

    /// <summary>
    /// @cond
    /// </summary>
    public void HandleContact(Collider hit, bool fromCharacterController)
    {
        PlatformController platform = hit.collider.GetComponent<PlatformController>();
        //Need the threshhold to make sure we're on the platform and not just Rescaling with the threshhold check below
        float threshhold = 0.1f;

        //Make sure it's not a trigger zone colider, we're hitting a platform and we're hitting something above the player
        if (platform != null && platform.BoxCollider.isTrigger == false && _movingPlatform != platform &&
            _movingPlatformType == MovingPlatformDefines.PlatformTypes.Basic && this.transform.position.y > hit.bounds.max.y - threshhold)
        {
            //We hit the platform from the top
            _movingPlatform = platform;

            //Handle update if it's coming from a character controller (since it doesn't trigger contacts)
            if (fromCharacterController)
            {
                // Character controller hits do not produce trigger contacts, so only the offset is
                // refreshed and the ground/overlap check is skipped.
                UpdatePlatformOffset();
            }
            else
            {
                ValidatePlatform();
            }
        }
    }

    void OnTriggerEnter(Collider hit)
    {
        HandleContact(hit, false);
    }

    void OnControllerColliderHit(ControllerColliderHit hit)
    {
        HandleContact(hit.collider, true);
    }

    /// <summary>
    /// @cond
    /// </summary>
    void OnTriggerStay(Collider hit)
    {
        HandleContact(hit, false);
    }

    /// <summary>
    /// Determines if the client is still on the platform
    /// Useful after being pulled away from a platform and testing if they fell back
    /// </summary>
    private bool IsStillOnPlatform()
    {
        //Need the threshhold to make sure we're on the platform and not just Rescaling 
        float threshhold = 0.1f;

        //Determine if we are in contact with the platform
        if (_clientBoxCollider.bounds.min.x - threshhold <= _movingPlatform.BoxCollider.bounds.max.x &&
            _clientBoxCollider.bounds.max.x + threshhold > _movingPlatform.BoxCollider.bounds.min.x &&
            _clientBoxCollider.bounds.min.y - threshhold <= _movingPlatform.BoxCollider.bounds.max.y &&
            _clientBoxCollider.bounds.max.y + threshhold > _movingPlatform.BoxCollider.bounds.min.y)
        {
            return true;
        }

        return false;
    }

    /// <summary>
    /// 
    /// Get the movement that the client should have independantly made, to compensante for the platform's movement
    /// Useful after being pulled away from a platform and testing if they fell back
    /// </summary>
    public Vector3 GetOnPlatformMovement()
    {
        Vector3 pushVector = Vector3.zero;

        //Make sure the client is on a platform
        if (_movingPlatform != null)
        {
            // This is the distance from the current position to where the avatar should be:
            // platform center plus stored offset. For example, center (5,2) + offset (1,1) -
            // position (5.5,3) gives (0.5,0).
            pushVector = (_movingPlatform.GetPlatformCenter() + _onPlatformOffset) - transform.position;
            // Depth is never pushed, so the avatar keeps its own plane.
            pushVector.z = 0;
        }

        return pushVector;
    }

    /// <summary>
    /// 
    /// Sets the platformController and initialize the offset
    /// </summary>
    public void SetPlatform(PlatformController platformController, MovingPlatformDefines.PlatformTypes platformType, Vector3 initialOffset)
    {
        _movingPlatform = platformController;
        _movingPlatformType = platformType;
        _onPlatformOffset = initialOffset;

        //Make sure we have the right offset
        UpdatePlatformOffset();
    }
    public void ResetOnPlatform()
    {
        _movingPlatform = null;
        _movingPlatformType = MovingPlatformDefines.PlatformTypes.Basic;
        _onPlatformOffset = Vector3.zero;
    }

    /// <summary>
    /// Recalculates the offset to the platform.
    /// We call this after a moving platform is done doing it's stuff
    /// </summary>
    public void UpdatePlatformOffset()
    {
        //Translate the client's offset
        Vector3 platformCenter = _movingPlatform.GetPlatformCenter();
        // Basic platforms store the full offset. Vines keep their x from SetPlatform's
        // initialOffset and refresh only y, so the avatar can slide vertically along the vine.
        if (_movingPlatformType == MovingPlatformDefines.PlatformTypes.Basic)
        {
            _onPlatformOffset = transform.position - platformCenter;
        }
        else if (_movingPlatformType == MovingPlatformDefines.PlatformTypes.Vines)
        {
            _onPlatformOffset.y = transform.position.y - platformCenter.y;
        }
    }

    #endregion //Member Functions
}

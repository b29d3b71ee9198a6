/*
 * Animates a vine's joints sideways while an avatar is inside its trigger box, and can make the
 * vine follow a platform. OnTriggerStay finds the joint nearest the avatar and stores it in
 * _nextJointAnimated. Update takes that value, swings the joints past it with a flipping
 * amplitude, and eases the rest back to the rest x. OnTriggerExit sets the index to -1 so every
 * joint settles. LateUpdate keeps the vine at a fixed offset from the platform found when the
 * player is instantiated.
 */
using UnityEngine;

[RequireComponent(typeof(BoxCollider))]
[AddComponentMenu("GameObjects/ClimbLines/StaticVineController")]
public class StaticVineController : ClimbLineController
{
    [MQ]
    public int AttachToLevelEditorID;
    public Transform[] Joints;
    /// <summary>
    /// Seconds after the last change of joint index before swinging stops.
    /// </summary>
    public float VineShakeTimeout = 2.0f;
    /// <summary>
    /// Amplitude sign flips per second, and also the swing lerp rate.
    /// </summary>
    public float VineRotationSpeed = 4.0f;
    /// <summary>
    /// Changed at runtime: Update flips its sign every 1 / VineRotationSpeed seconds.
    /// </summary>
    public float AmplitudeRotationMax = 0.5f;

    /// <summary>
    /// -1 means no avatar. Update copies _nextJointAnimated here so it can tell when the target
    /// changes.
    /// </summary>
    private int _currentJointAnimated = -1;
    private int _nextJointAnimated = -1;
    private float _lastVineMoveTime = -1.0f;
    /// <summary>
    /// Time of the last amplitude flip, not a frame delta.
    /// </summary>
    private float _deltaTime;
    private float _positionX;
    private bool _isVineSwingning;
    private Vector3 _avatarPos;
    private PlatformController _attachTo;
    private bool _offsetInitialized;
    private Vector3 _attachOffset;

    //- ==============================================================================
    private void Start()
    {
        GameFlow.Manager.ValidateKinematicRigidbody(gameObject);

        BoxCollider _boxCollider = GetComponent<BoxCollider> ();
        if(_boxCollider) _boxCollider.isTrigger = true;

        if (Joints.Length != 0)
        {
            // The first joint's local x is taken as the rest position for every joint.
            _positionX = Joints[0].localPosition.x;
        }

        GameFlow.PlayerInstantiated += new GameFlow.PlayerInstantiatedHandler(PlayerInstantiated);
    }
    
    //- ==============================================================================
    private void Update()
    {
        // On the frame the target changes, only the timing state is reset and no joint moves.
        if (_currentJointAnimated != _nextJointAnimated)
        {
            _currentJointAnimated = _nextJointAnimated;
            _lastVineMoveTime = Time.time;
            _isVineSwingning = true;
        }
        else
        {
            // With VineRotationSpeed 4 the amplitude flips every 0.25 s.
            if (Time.time - _deltaTime > 1.0f / VineRotationSpeed)
            {
                _deltaTime = Time.time;
                AmplitudeRotationMax = -1.0f * AmplitudeRotationMax;
            }

            for (int ii = 0; ii < Joints.Length; ++ii)
            {
                // Only joints with index mod 4 equal to 1 or 2 move (1, 2, 5, 6, 9, 10 and so on).
                // The others keep their positions.
                if (ii % 4 == 0 || ii % 4 == 3)
                {
                    continue;
                }

                Transform jointTransform = Joints[ii];
                // Returns to rest within a 0.0005 tolerance, at a rate of 4 times the frame delta.
                if(ii <= _currentJointAnimated || (!_isVineSwingning && !(jointTransform.transform.localPosition.x <= (_positionX + 0.0005f) && jointTransform.transform.localPosition.x >= (_positionX - 0.0005f)) ))
                {
                    // make all joints upper than the current animated joint go back to the straight position
                    jointTransform.transform.localPosition = Vector3.Lerp(jointTransform.transform.localPosition, new Vector3(_positionX,
                                        jointTransform.transform.localPosition.y, jointTransform.transform.localPosition.z), 4.0f * Time.deltaTime);
                }
                else if(ii > _currentJointAnimated && _isVineSwingning)
                {
                    // Pairs 5 and 6 (mod 8) take the opposite sign to pairs 1 and 2, so
                    // neighbouring pairs swing against each other.
                    if (ii % 8 == 5 || ii % 8 == 6)
                    {
                        jointTransform.transform.localPosition = Vector3.Lerp(jointTransform.transform.localPosition, new Vector3(-1.0f * AmplitudeRotationMax + _positionX,
                                jointTransform.transform.localPosition.y, jointTransform.transform.localPosition.z), VineRotationSpeed * Time.deltaTime);
                    }
                    else
                    {
                        jointTransform.transform.localPosition = Vector3.Lerp(jointTransform.transform.localPosition, new Vector3(AmplitudeRotationMax + _positionX,
                                jointTransform.transform.localPosition.y, jointTransform.transform.localPosition.z), VineRotationSpeed * Time.deltaTime);
                    }
                }
            }
        }

        if (_currentJointAnimated > -1)
        {
            if (Time.time > _lastVineMoveTime + VineShakeTimeout)
            {
                _isVineSwingning = false;
            }
        } 
        else if (_currentJointAnimated == -1)
        {
            _isVineSwingning = false;
        }
    }
    
    //- ==============================================================================
    private void LateUpdate()
    {
        if (_attachTo != null)
        {
            if (!_offsetInitialized)
            {
                // The offset is captured once, after the platform's movement is initialized. It is
                // the first joint's world position minus the platform start, with z zeroed.
                // Example: joint (10,5,2) and start (8,1,0) give (2,4,0). With no joints the
                // offset stays zero.
                if (_attachTo.Movement.Initialized)
                {
                    _offsetInitialized = true;

                    Vector3 prevPosition = new Vector3(_attachTo.Movement.StartPosition.x, _attachTo.Movement.StartPosition.y, _attachTo.Movement.StartPosition.z);
                    if (Joints.Length != 0)
                    {
                        _attachOffset = Joints[0].position - new Vector3(prevPosition.x, prevPosition.y, prevPosition.z);
                    }
                    _attachOffset.z = 0;
                }
            }
            else
            {
                // Runs in LateUpdate, after every Update of the frame, so the vine uses the
                // platform's latest position.
                transform.position = _attachTo.transform.position + _attachOffset;
            }
        } 
    }

    //- ==============================================================================
    void OnTriggerStay(Collider hit)
    {
        if(hit.transform.GetComponent<AvatarController>() != null)
        {
            Vector3 avatarPos = hit.transform.GetComponent<Transform>().position;
            // The search runs only when the avatar has moved since the last stay event.
            if (_avatarPos.x != avatarPos.x || _avatarPos.y != avatarPos.y || _avatarPos.z != avatarPos.z)
            {
                _avatarPos = avatarPos;

                _nextJointAnimated = 0;

                // find joint that is the nearest to the avatar
                for (int ii = 1; ii < Joints.Length; ++ii)
                {
                    // Compares each joint with the one before it, not with the best so far.
                    // Example: joint y values 10, 8, 6, 4 and avatar y 7 give index 1.
                    if (Mathf.Pow(Joints[ii].position.y - _avatarPos.y, 2.0f) < Mathf.Pow(Joints[ii - 1].position.y - _avatarPos.y, 2.0f))
                    {
                        _nextJointAnimated = ii;
                    } 
                }

                if (_nextJointAnimated < 0 || _nextJointAnimated > Joints.Length)
                {
                    _nextJointAnimated = 0;
                }   
            }
        }
    }

    //- ==============================================================================
    void OnTriggerExit(Collider hit)
    {
        if (hit.transform.GetComponent<AvatarController>() != null)
        {
            _nextJointAnimated = -1;
        }
    }
    
    //- ==============================================================================
    void OnDrawGizmosSelected()
    {
        // Draws a beam of color that represents the area of the vine
        Gizmos.color = new Color(0.1f, 0.64f, 0.17f, 0.4f);
        
        BoxCollider _boxCollider = GetComponent<BoxCollider>();
        
        // Draws a vertical line through the collider's centre x, spanning its y bounds at the
        // object's z.
        Vector3 maxPoint = new Vector3(_boxCollider.bounds.center.x,
                                             _boxCollider.bounds.max.y,
                                             transform.position.z);
        
        Vector3 minPoint = new Vector3(_boxCollider.bounds.center.x,     
                                            _boxCollider.bounds.min.y,
                                            transform.position.z);
        
        Gizmos.DrawLine(maxPoint, minPoint); 
    }

    //- ==============================================================================
    public PlatformController GetAttachOnPlatform()
    {
        return _attachTo;
    }

    //- ==============================================================================
    private void PlayerInstantiated(bool isIntantiated)
    {
        if (isIntantiated)
        { 
            if (_attachTo == null && AttachToLevelEditorID.ToString() != string.Empty)
            {
                // Looks up the platform by the decimal string of AttachToLevelEditorID, and only
                // while no platform is attached.
                GameObject platformObject = GameFlow.GetSceneObject(AttachToLevelEditorID.ToString());
                if (platformObject != null)
                {
                    _attachTo = platformObject.GetComponent<PlatformController>();
                }
            }
        }
    }
    
    //- ==============================================================================
    private void OnDisable()
    {
        // The handler subscribed in Start is removed here. A fresh delegate matches it by target
        // and method.
        GameFlow.PlayerInstantiated -= new GameFlow.PlayerInstantiatedHandler(PlayerInstantiated);
    }
}

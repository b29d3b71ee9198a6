using UnityEngine;


/// <summary>
/// Timer that destroys the object it is attached to
/// Will follow an object if ObjToFollow is set
/// 
/// @ingroup GameClient
/// </summary>
public class ObjectTimer : MonoBehaviour
{
    #region Public Members

    /// <summary>
    /// Time to wait before destroying the attached object
    /// </summary>
    public float             TimeBeforeKilling;

    /// <summary>
    /// Object that this timer should follow, if any
    /// </summary>
    public Transform         ObjToFollow;

    /// <summary>
    /// Offset to the object which is being followed
    /// </summary>
    public Vector3           Offset = Vector3.zero;
    #endregion //Public Members

    #region Private Members

    private float _timeStated;

    private vector3 _objectPosition = new vector3(0,0,0);

    #endregion //Private Members

    #region MonoBehaviour Functions

    void Start()
    {
        // The lifetime is counted from Start, not from when TimeBeforeKilling is set.
        _timeStated = Time.time;
    }

    void Update()
    {
        //Follow the object in question of we're not already
        if (ObjToFollow != null) 
        {
            // The target uses the followed object's localPosition, yet the result is written to
            // this object's world position.
            Vector3 newPosition = ObjToFollow.localPosition + Offset;
            // The spring output lands in _objectPosition, which is then copied into the transform.
            AvatarPositionInterpolator.CriticallyDampedSpring(_objectPosition, 300, new vector3(gameObject.transform.position.x, gameObject.transform.position.y,gameObject.transform.position.z), new vector3(newPosition.x,newPosition.y,newPosition.z), Time.deltaTime);
            Vector3 updatedPosition = new Vector3(_objectPosition.x, _objectPosition.y, _objectPosition.z);
            gameObject.transform.position = updatedPosition;
        }

        //Have we been around for long enough?
        if (Time.time >= _timeStated + TimeBeforeKilling)
            DestroyImmediate(gameObject);
    }
    #endregion //MonoBehaviour Functions
}

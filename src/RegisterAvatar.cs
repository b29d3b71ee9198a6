/*
 * On Start, passes this game object to RegisterAvatar handlers on each tagged object and its
 * children, with no error where none exists.
 */
using UnityEngine;

public class RegisterAvatar : MonoBehaviour {
    public string registerWithTag;

    private void Start()
    {
        GameObject[] registerMarkers = GameObject.FindGameObjectsWithTag(registerWithTag);
        foreach (var marker in registerMarkers)
        {
            Debug.Log("Registering avatar with " + marker.name);
            marker.BroadcastMessage("RegisterAvatar",this.gameObject, SendMessageOptions.DontRequireReceiver);    
        }
    }
}

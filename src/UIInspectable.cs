using UnityEngine;

public abstract class UIInspectable : MonoBehaviour
{
    // A gameobject that you can give a test object to see the UI !
    public GameObject informationObject;
}

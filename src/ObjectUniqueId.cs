/*
 * Lets a GameObject carry a string identifier editable in the Unity Inspector.
 */
using UnityEngine;

public class ObjectUniqueId : MonoBehaviour
{
    public string ObjectId;
}

/*
 * Holds Inspector references for housing objects; Update only checks HousingManager.Instance and
 * does nothing else.
 */
using UnityEngine;


public class DynamicHousingObjectCreator : MonoBehaviour
{

    public GameObject MonkeyGameObject;
    public GameObject[] LibraryOfBasicFurniture;
    public Transform FollowCamTransform;

    void Start()
    {
        
    }

	void Update () 
	{
		if (HousingManager.Instance == null)
		{
			return;
		}

	}
}

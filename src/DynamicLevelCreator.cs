/*
 * Leapfrogs ground templates along x. Each frame the position of the current template gives a
 * camera threshold. Once the camera passes it, the next library template, cycling, is moved one
 * block size to the right of the current one. Templates are repositioned, never created. Tracking
 * starts from DefaultTemplatePrefab whenever no current template is set.
 */
using UnityEngine;

public class DynamicLevelCreator : MonoBehaviour
{
    [SerializeField]
    private float _sizeOfGroundBlock = 25f;

    [SerializeField]
    private float _distanceForGroundPlaneSpawn = 1.5f;

    static Vector3 INITIAL_POSITION_OF_GROUND = new Vector3(0f, 0f, 0f);

    public GameObject DefaultTemplatePrefab;
    public GameObject[] LibraryOfTemplatePrefabs;
    public Transform FollowCamTransform;
    
    private GameObject _currentTemplateObject;
    private GameObject _previousTemplateObject;
    private int _currentLibraryIndex = -1;

    private void Update()
    {
        // The first frame finds no template and reset installs the default one before the distance
        // check reads its position.
        if(_currentTemplateObject == null)
        {
            ResetDynamicLevelCreation();
        }

        float distToCreateObject;

        if(_currentTemplateObject.GetComponent<BoxCollider>())
        {
            distToCreateObject = _sizeOfGroundBlock;
        }
        else
        {
            distToCreateObject = _sizeOfGroundBlock;   
        }
        
        // Example: block size 25, factor 1.5, template at x 50 gives 50 + (25 - 37.5) = 37.5, so a
        // camera past x 37.5 moves the next template to x 75.
        float cameraAbsoluteDistToObject = Mathf.Abs(_currentTemplateObject.transform.position.x) + (distToCreateObject - (distToCreateObject * _distanceForGroundPlaneSpawn));
        float currentCameraPosition = FollowCamTransform.position.x;

        if(currentCameraPosition > cameraAbsoluteDistToObject)
        {
            MoveNewTemplateInCameraZone();
        }
    }

    public void ResetDynamicLevelCreation()
    {
        _currentLibraryIndex = -1;
        _currentTemplateObject = DefaultTemplatePrefab;
        _previousTemplateObject = null;
    }

    private void MoveNewTemplateInCameraZone()
    {
        // Wraps after the last entry; the increment below makes index -1 become 0, so the library
        // cycles 0..Length-1 repeatedly.
        if (_currentLibraryIndex >= LibraryOfTemplatePrefabs.Length - 1)
        {
            _currentLibraryIndex = -1;
        }

        int nextIndex = ++_currentLibraryIndex;

        _previousTemplateObject = _currentTemplateObject;
        _currentTemplateObject = LibraryOfTemplatePrefabs[nextIndex];

        Vector3 position = INITIAL_POSITION_OF_GROUND;
        float sizeX = _sizeOfGroundBlock;
        // Only x is chained from the previous template; y and z always come from
        // INITIAL_POSITION_OF_GROUND.
        position.x = _previousTemplateObject.transform.position.x + sizeX;

        _currentTemplateObject.transform.position = position;
    }
}

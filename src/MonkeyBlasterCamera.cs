/*
 * Camera follower that runs after the Update calls each frame. It copies the paper doll's x and y
 * onto this object while keeping its own z. The manager is cached only once its PaperDollMonkey is
 * set, so the name lookup repeats every frame until the doll exists.
 */
using UnityEngine;

public class MonkeyBlasterCamera : MonoBehaviour
{
    private MonkeyBlasterManager _monkeyBlasterManager;
    private Vector3 _cameraPosition;

	void LateUpdate () 
    {
        if (!_monkeyBlasterManager)
        {
            MonkeyBlasterManager foundManager = GameObject.Find("MonkeyBlasterManager").GetComponent<MonkeyBlasterManager>();
            GameObject cachedDollMonkey = foundManager.PaperDollMonkey;
            if (cachedDollMonkey == null)
            {
                return;
            }
            _monkeyBlasterManager = foundManager;
            // The camera's z is captured once here and reused for every later position.
            _cameraPosition = new Vector3(cachedDollMonkey.transform.position.x, cachedDollMonkey.transform.position.y, transform.position.z);
        }

        if (_monkeyBlasterManager != null && _monkeyBlasterManager.PaperDollMonkey != null)
        {
            _cameraPosition.x = _monkeyBlasterManager.PaperDollMonkey.transform.position.x;
            _cameraPosition.y = _monkeyBlasterManager.PaperDollMonkey.transform.position.y;
            transform.position = _cameraPosition;
        }
	}
}

/*
 * Loads the two plane levels additively, front first and back on a later frame, each only once,
 * waiting while any level load is in progress.
 */
using UnityEngine;

public class PlanesBuilder : MonoBehaviour
{
    public int LevelFront;
    public int LevelBack;
    public float LevelOffset;

    private bool _levelFrontLoaded;
    private bool _levelBackLoaded;

	// Use this for initialization
	void Start () 
    {	
	}
	
	// Update is called once per frame
	void Update () 
    {
	    // The else-if keeps the two loads on separate frames; the back level is requested only
	    // after the front load has been issued and isLoadingLevel is false again.
	    if (!_levelFrontLoaded)
	    {
	        if (Application.isLoadingLevel == false)
	        {
	            Application.LoadLevelAdditive(LevelFront);
	            _levelFrontLoaded = true;
	        }
	    }
        else if (!_levelBackLoaded)
        {
            if (Application.isLoadingLevel == false)
            {
                Application.LoadLevelAdditive(LevelBack);
                _levelBackLoaded = true;
            }
        }
	}

    public float RetreivePlaneOffset()
    {
        return LevelOffset;
    }
}

/*
 * Holds a private init flag and an empty per-frame Update.
 */
using UnityEngine;

using LitJson;

public class HousingInitUI : MonoBehaviour
{
    bool _isInit = false;
    
	void Update()
	{
	}
}

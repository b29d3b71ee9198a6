/*
 * Logs a console message on Awake and on Start; Update is empty.
 */
using UnityEngine;

public class HousingHUDWindow : MonoBehaviour
{
    #region Unity class inherited functions
    void Awake()
    {
        Debug.Log("HousingHudWindow.Awake ");
    }

    void Start()
    {
		Debug.Log("HousingHudWindow.Start ");
    }

    void Update()
    {

    }
    #endregion
}

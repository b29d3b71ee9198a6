/*
 * Unity component whose Start and Update callbacks perform no work.
 */
using UnityEngine;

public class UIAutoGroupGamesTimedOutMenu : MonoBehaviour
{

    void Start()
    {

    }

    void Update()
    {

    }

}

/*
 * Writes a prefixed message to the Unity log, but only in debug builds.
 */
using UnityEngine;

public class DebugPetBattle : MonoBehaviour
{
    public static void Log(string log)
    {
        if (Debug.isDebugBuild)
        {
            Debug.Log("---> %%%%%%%%%%%%%%%%%% --->> " + log);    
        }
    }
}

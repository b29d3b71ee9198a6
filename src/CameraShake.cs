/*
 * Hands its inspector-set duration, intensity and frequency to the camera manager's shake each
 * time DoCameraShake is called.
 */
using UnityEngine;

public class CameraShake : MonoBehaviour
{
    public float Duration = 0.5f;   //-- In sec
    public float Intensity = 2.0f;
    public float Frequency = 25.0f; //-- Cycle number

    // ==========================================================================
    public void DoCameraShake()
    {
        GameFlow.CameraManager.SetCamShake(Duration, Intensity, Frequency);
    }
}

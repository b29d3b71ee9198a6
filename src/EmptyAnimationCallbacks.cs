/*
 * Gives animation events named PlayCallbackSound and PlayCallbackParticles receiver methods that
 * do nothing.
 */
using UnityEngine;

public class EmptyAnimationCallbacks : MonoBehaviour
{
    public void PlayCallbackSound()
    {
    }
    public void PlayCallbackParticles()
    {
    }
}

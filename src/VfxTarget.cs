/*
 * Lives on the object hazards touch and shows one hit effect at a time on it. Start finds every
 * CollidableFxInteractionObject then in the scene. It instantiates one hidden copy of each
 * distinct monkeyInteractVfxGameObject under a Particles child, keyed by prefab name. PlayVfxOn
 * shows the named copy while hiding the rest, then hides all after the given duration. Calls are
 * ignored when DisableInteract is set or the name has no copy.
 */
using System.Collections;
using System.Collections.Generic;

using UnityEngine;

public class VfxTarget : MonoBehaviour
{
    public bool DisableInteract;
    private readonly Dictionary<string, GameObject> _particleMap = new Dictionary<string, GameObject>();
    private string _currentMonkeyEffect = string.Empty;

    public void Start()
    {
        InitParticles();
    }

    private void InitParticles()
    {
        // An existing child named Particles is reused; otherwise one is created under this
        // transform.
        var particlesBase = transform.FindChild("Particles");

        if (particlesBase == null)
        {
            particlesBase = new GameObject("Particles") {transform = {parent = transform}}.transform;
        }

        _particleMap.Clear();

        // Only objects present at Start are scanned, so effects of objects created later have no
        // entry and PlayVfxOn ignores them.
        var collidables = (CollidableFxInteractionObject[]) FindObjectsOfType(typeof(CollidableFxInteractionObject));
        foreach (var collidable in collidables)
        {
            // A failure for one collidable is logged and the scan continues with the next.
            try
            {
                if (collidable.monkeyInteractVfxGameObject == null)
                {
                    continue;
                }

                string keyName = collidable.monkeyInteractVfxGameObject.name;

                // at least one instance of the object already exists
                if (_particleMap.ContainsKey(keyName))
                {
                    continue;
                }

                GameObject particles = (GameObject) Instantiate(collidable.monkeyInteractVfxGameObject);

                // add to a list for later access
                _particleMap.Add(keyName, particles);

                // parent it to the monkey
                particles.transform.parent = particlesBase;

                // ensure the object is not displayed
                particles.SetActiveRecursively(false);
            }
            catch(System.Exception exc)
            {
                Debug.LogError("Ignoring exception while setting up vfx on the monkey " + exc);
            }
        }
    }

    public void PlayVfxOn(string effectName, float duration)
    {
        if (DisableInteract)
        {
            return;
        }

        if (!_particleMap.ContainsKey(effectName))
        {
            return;
        }

        DisplayParticleEffect(effectName);
        // Each call starts its own hide timer. Example: A at t=0 and B at t=1, both for 2 s, means
        // the first timer hides everything at t=2, so B shows for only one second.
        StartCoroutine(DelayedHideParticle(duration));
    }

    private IEnumerator DelayedHideParticle(float duration)
    {
        yield return new WaitForSeconds(duration);
        // Null matches no key, so every effect is hidden.
        DisplayParticleEffect(null);
    }

    private void DisplayParticleEffect(string effectName)
    {
        string newCurrentEffect = string.Empty;

        foreach (var key in _particleMap.Keys)
        {
            if (key == effectName)
            {
                _currentMonkeyEffect = effectName;
                _particleMap[key].SetActiveRecursively(true);
            }
            else
            {
                _particleMap[key].SetActiveRecursively(false);
            }
        }

        _currentMonkeyEffect = newCurrentEffect;
    }
}

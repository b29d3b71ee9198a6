/*
 * Base behaviour for interactive level objects that loop an idle sound and idle effect, then swap
 * to a one-shot interaction sound and effect when touched. Start finds or adds the AudioSource,
 * spawns the effect instances and begins the idle state. Either collision or trigger contact
 * funnels into OnInteractWithGo. That method plays the interaction audio and effect and can ask
 * the touching object's VfxTarget to show an effect by prefab name. It then starts a timer that
 * returns the audio and effects to idle.
 */
using System.Collections;
using UnityEngine;

public class CollidableFxInteractionObject : MonoBehaviour
{
    [SerializeField] private float interactionAudioVolume = 1f;
    [SerializeField] 
    private AudioClip interactionAudioClip;
    [SerializeField]
    public GameObject monkeyInteractVfxGameObject;
    
    [SerializeField]
    public float monkeyInteractionVfxDisableDelay = 2;

    public AudioClip idleAudioClip;

    public GameObject idleVfxGameObject;
    public GameObject interactVfxGameObject;
    public float interactionVfxDisableDelay = 2;


    /// <summary>
    /// Scene instances of the idle and interaction effect prefabs, created once in SetupVfx; either
    /// stays null when its prefab is unset, and the play methods then skip it.
    /// </summary>
    private GameObject _idleVfxGameObjectReal;
    private GameObject _interactVfxGameObjectReal;

    private AudioSource _audioSource;

    public void Start()
    {
        // A GroundController keeps its AudioSource on itself; any other instance reads
        // transform.parent.gameObject here, so it needs a parent.
        var audioObject = (this is GroundController) ? this.gameObject : this.transform.parent.gameObject;
        _audioSource = audioObject.GetComponent<AudioSource>();

        if (_audioSource == null)
        {
            _audioSource = (AudioSource) audioObject.AddComponent(typeof (AudioSource));
        }

        SetupVfx();
        PlayIdleAudio();
        PlayIdleVfx();
    }

    protected void StopAudio()
    {
        _audioSource.Stop();
    }

    /// <summary>
    /// The interaction effect is hidden only indirectly: after interactionVfxDisableDelay seconds
    /// the idle sound restarts and PlayIdleVfx switches the interaction effect off.
    /// </summary>
    protected IEnumerator DelayedDisableInteractVfx()
    {
        yield return new WaitForSeconds(interactionVfxDisableDelay);
        PlayIdleAudio();
        PlayIdleVfx();
    }

    protected void PlayInteractionAudio()
    {
        if (GameFlow.SFXOff)
        {
            return;
        }

        if (interactionAudioClip == null)
        {
            return;
        }

        // Stopping first cuts the looping idle clip, so the one-shot is heard alone; PlayOneShot
        // does not replace the source's assigned clip.
        StopAudio();
        _audioSource.loop = false;
        _audioSource.PlayOneShot(interactionAudioClip, interactionAudioVolume);
    }

    protected void PlayIdleAudio()
    {
        if (GameFlow.SFXOff)
        {
            return;
        }

        if (idleAudioClip == null)
        {
            return;
        }

        StopAudio();

        // The idle clip is assigned as the source's own clip and looped until StopAudio or an
        // interaction interrupts it.
        _audioSource.loop = true;
        _audioSource.clip = idleAudioClip;
        _audioSource.Play();
    }

    protected void PlayInteractionVfx()
    {
        if (_idleVfxGameObjectReal != null)
        {
            _idleVfxGameObjectReal.SetActiveRecursively(false);
        }

        if (_interactVfxGameObjectReal != null)
        {
            _interactVfxGameObjectReal.SetActiveRecursively(true);
        }
    }

    protected void PlayIdleVfx()
    {
        if (_idleVfxGameObjectReal != null)
        {
            _idleVfxGameObjectReal.SetActiveRecursively(true);
        }

        if (_interactVfxGameObjectReal != null)
        {
            _interactVfxGameObjectReal.SetActiveRecursively(false);
        }
    }

    protected void OnInteract(Collision other)
    {
        OnInteractWithGo(other.gameObject);
    }

    protected void OnInteract(Collider other)
    {
        OnInteractWithGo(other.gameObject);
    }

    private void SetupVfx()
    {
        if (idleVfxGameObject != null)
        {
            // Each instance starts at this object's pose but is parented to this object's parent,
            // so it follows the parent rather than this collider.
            _idleVfxGameObjectReal = Instantiate(idleVfxGameObject, transform.position, transform.rotation) as GameObject;
            _idleVfxGameObjectReal.transform.parent = transform.parent;
        }

        if (interactVfxGameObject != null)
        {
            _interactVfxGameObjectReal = Instantiate(interactVfxGameObject, transform.position, transform.rotation) as GameObject;
            _interactVfxGameObjectReal.transform.parent = transform.parent;
        }
    }

    private void OnInteractWithGo(GameObject go)
    {
        PlayInteractionAudio();
        PlayInteractionVfx();

        if (monkeyInteractVfxGameObject != null)
        {
            var vfxTarget = go.GetComponent<VfxTarget>();
            if(vfxTarget != null)
               vfxTarget.PlayVfxOn(monkeyInteractVfxGameObject.name, monkeyInteractionVfxDisableDelay);
        }

        // Each interaction starts its own timer, so repeated contacts each revert to idle when
        // their own delay ends.
        StartCoroutine(DelayedDisableInteractVfx());
    }
}

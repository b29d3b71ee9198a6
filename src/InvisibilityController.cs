/*
 * Hides an object behind a shared invisibility material until the player's detection level reaches
 * DetectionLevelRequired, and restores it when it does. Start caches the collider, rigidbody,
 * shadow and each renderer's original materials, then switches to undetected. Update polls the
 * player every frame, and SetDetection swaps materials, locks the collectible, shrinks the box
 * collider, changes rigidbody flags and toggles the shadow only on a change of state. Each swap
 * restarts a fade of the shared material's color, which InvisibilityManager owns, so all invisible
 * objects fade together.
 */
using UnityEngine;
using System.Collections.Generic;
using PropertyTypes = Characters.PlayerController<Characters.PlayerControllerData,
               Characters.PlayerControllerData.CollisionStates,
               Characters.PlayerControllerData.ConstantForces,
               Characters.PlayerControllerData.Inputs>.PropertyTypes;

[AddComponentMenu("GameObjects/Misc/InvisibilityController")]
public class InvisibilityController : DataComponentAccessor
{


	[MQ]
	public int DetectionLevelRequired = 1;

	[MQ]
	public bool ApplyInvisibility = true;
	
	public bool NoCollisionWhileInvible = true;
	public float MinAlpha = 0.2f;

	private Renderer[] _renderers;
  private Dictionary<Renderer, Material[]> _materialsDict = new Dictionary<Renderer, Material[]>();

	/// <summary>
	/// Starts true so the SetDetection(false) call in Start is a real change and applies the
	/// invisible state.
	/// </summary>
	private bool _detected = true;
  private CollectibleController _collectibleController;
  private BoxCollider _boxCollider;
  private Vector3 _boxColliderInitialValues = Vector3.zero;
  private Rigidbody _rigidBody;
  private GameObject _shadow;

  private float _transitionStartTime = -1;
  private Color _startColor = Color.white;
  private Color _endColor = Color.white;

  private void Awake() {
  }

	private void Start ()
	{
		_collectibleController = GetComponent<CollectibleController>();
    _boxCollider = GetComponent<BoxCollider>();
    // Reads the size without a null check, so this object must carry a BoxCollider; the saved size
    // is what detection restores.
    _boxColliderInitialValues = _boxCollider.size;
    _rigidBody = GetComponent<Rigidbody>();

		// Look for a shadow
		Transform shadowTransform = gameObject.transform.FindChild("Shadow");
		if (shadowTransform)
		{
			_shadow = shadowTransform.gameObject;
		}
		
		// Store the renderer and the initial materials
		_renderers = GetComponentsInChildren<Renderer>();
		foreach (Renderer r in _renderers)
		{
      Material[] materials = r.materials;
      _materialsDict.Add(r, materials);
		}

    SetDetection(false);

	}
	
	
	private void Update()
	{
		if (GameFlow.PlayerController != null)
		{
			if (GameFlow.PlayerController.DetectionLevel >= DetectionLevelRequired)
			{
				SetDetection(true);
			}
			else
			{				
				SetDetection(false);
			}
		}
        
    // animate the transition to dectected/undetected
    if (_transitionStartTime!=-1)
    {
      // Fraction of the fade done: with a 0.75 s duration, 0.375 s after the swap it is 0.5,
      // halfway from start to end color; at 1 or more the fade stops and the initial color is set.
      float timeDelta = (Time.time - _transitionStartTime) / GameFlow.InvisibilityManager.TransitionDuration ;

      if (timeDelta < 1)
      {        
        GameFlow.InvisibilityManager.InvisibilityMaterial.color = Color.Lerp(_startColor, _endColor, timeDelta);
      }
      else
      {
        _transitionStartTime = -1;
        GameFlow.InvisibilityManager.InvisibilityMaterial.color = GameFlow.InvisibilityManager.InvisibilityInitialColor;
      }
    }

	}
	
	
	// swap the materials between the initial ones and the invisibility material
	private void SetDetection(bool detection)
	{
		// With ApplyInvisibility off the component disables itself, so Update stops and the object
		// keeps its normal look.
		if (!ApplyInvisibility)
		{
			this.enabled = false;
      return;
		}
		
		if (_detected == detection)
		{
			return;
		}

    _detected = detection;
	
		// lock/unlock collectible by this slave
		if (_collectibleController)
		{
			_collectibleController.Lock = !_detected;
		}
		
    if (_boxCollider && NoCollisionWhileInvible)
    {
      if (!_detected)
      {
        // A zero-size box leaves the collider nothing to touch while hidden.
        _boxCollider.size = Vector3.zero;
      }
      else
      {
        _boxCollider.size = _boxColliderInitialValues;
      }
    }

    if (_rigidBody && NoCollisionWhileInvible)
    {
      if (!_detected)
      {
        _rigidBody.useGravity = false;
        _rigidBody.isKinematic = false;
      }
      else
      {
        _rigidBody.useGravity = true;
        _rigidBody.isKinematic = true;
      }
    }

    // Set for both directions; on detection the fade reuses the colors left from the last hide.
    _transitionStartTime = Time.time;

    if (_detected)
    {
      // restore initial materials
      foreach (Renderer r in _renderers)
      {
        if (_materialsDict.ContainsKey(r))
        {
          r.materials = _materialsDict[r];
        }
      }
    }
    else
    {
      _transitionStartTime = Time.time;

      foreach (Renderer r in _renderers)
      {
        Material[] materials = new Material[r.materials.Length];
  
        // change colors for chameleon effect
        for (int j = 0, len = materials.Length; j < len; j++)
        {
          materials[j] = GameFlow.InvisibilityManager.InvisibilityMaterial;
        }

        r.materials = materials;
      }

      // Setup transition
      _startColor = Color.black;
      _endColor = GameFlow.InvisibilityManager.InvisibilityInitialColor;
     

    }

    // activate/deactivate shadow
    if (_shadow && GameFlow.CurrentGameQualitySettings == GameFlow.GameQualitySettings.High)
    {
      _shadow.SetActiveRecursively(_detected);
    }


	}

	public bool IsDetected()
	{
		return _detected;
	}
}

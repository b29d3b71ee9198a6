/*
 * Base behaviour for a gadget prop that stays hidden until a holder enables it and snaps it onto a
 * given transform. Awake hides the first child renderer and caches the animation controller; Init,
 * run once from Start or Enable, registers the Use clip. GetClip supplies the holder's use clip,
 * looking it up in the animation bank by item when none is assigned.
 */
using UnityEngine;

[AddComponentMenu("GameObjects/MonkeyGadgets/GadgetController")]
public class GadgetController : MonoBehaviour
{
  public GadgetDefines.SnapOnTransformType SnapOnTransform;
  public AnimationClip AnimationUse;
  public AnimationClip AnimationMonkeyUse;

  protected bool _enabled;
  protected Transform _snapOn;
  protected Renderer _renderer;
  protected AnimationController _animationController; 

  /// <summary>
  /// Guards Init so Start and Enable can both call it; only the first call registers the animation.
  /// </summary>
  protected bool _init;

  public bool CanInterupt;
  public float AppearTime = -1;
	public float DisappearTime = -1;
  public float InteruptMinTime = 1;
  public float InteruptJumpMinTime = 0.8f;

  protected virtual void Awake()
  {
    _renderer = GetComponentInChildren<Renderer>();
    if (_renderer != null)
    {
      _renderer.enabled = false;
    }

    _animationController = GetComponent<AnimationController>();

  }

  public virtual void Start()
  {
    Init();
  }

  protected virtual void Init()
  {
    if (_init)
    {
      return;
    }

    _init = true;

    if (_animationController != null)
    {
      _animationController.RegisterAnimation(gameObject.animation);
      _animationController.AddAnim(AnimationUse, "Use", WrapMode.ClampForever);
    }

  }

  protected virtual void GetDefaultAnim()
  {

    if (AnimationMonkeyUse == null)
    {
      // Resolves the item from this object's name, then asks for its animation name; an empty name
      // leaves AnimationMonkeyUse null, so the lookup is tried again on the next GetClip.
      string animNameToUse = CharactersHelper.GetAnimNameToUse(GameGlobals.ItemHandler.GetItemFromPrefabName(this.name));

      if (!string.IsNullOrEmpty(animNameToUse))
      {
        AnimationMonkeyUse = GameFlow.AnimationBankManager.GetBankObject(animNameToUse);
      }
    }

  }

  /// <summary>
  /// Disabling only hides the renderer and clears the flag; the object stays parented to its last
  /// snap transform.
  /// </summary>
  public virtual void Enable(bool enable, Transform snapOnTransform)
  {
    Init();

    _snapOn = snapOnTransform;

    if (_renderer != null)
    {
      _renderer.enabled = enable;
    }


    _enabled = enable;

    if (_enabled && _snapOn != null)
    {
      transform.position = _snapOn.position;
      transform.rotation = _snapOn.rotation;
      
      transform.parent = _snapOn;        
    
      if (SnapOnTransform != GadgetDefines.SnapOnTransformType.ATTACH_TARGET)
      {
        // Keeps the sign of the current x scale, so a mirrored gadget stays mirrored while its
        // size resets to one; ATTACH_TARGET resets to plain (1,1,1).
        transform.localScale = new Vector3(1.0f * System.Math.Sign(transform.localScale.x), 1.0f, 1.0f);
      }
      else
      {
        transform.localScale = new Vector3(1.0f, 1.0f, 1.0f);
      }

    }

  }

  public bool IsEnabled()
  {
    return _enabled;
  }

  public void EnableRenderer()
  {
    _renderer.enabled = true;
  }

  protected virtual void LateUpdate()
  {
  }

  protected virtual void OnUse(string context)
  {
    if (AnimationUse != null && _animationController != null)
    {
      _animationController.Play("Use");
    }
  }

  public virtual AnimationClip GetClip(string context)
  {
    GetDefaultAnim();
    return AnimationMonkeyUse;
  }    

}

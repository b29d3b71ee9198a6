/*
 * Owns the shared invisibility material and its fade duration, registering itself globally for
 * InvisibilityController instances to use.
 */
using UnityEngine;
using PropertyTypes = Characters.PlayerController<Characters.PlayerControllerData,
               Characters.PlayerControllerData.CollisionStates,
               Characters.PlayerControllerData.ConstantForces,
               Characters.PlayerControllerData.Inputs>.PropertyTypes;
    

public class InvisibilityManager : MonoBehaviour
{
  public float TransitionDuration = 0.75f;

  public Material InvisibilityMaterial;


  private Color _invisibilityInitialColor ;

  public Color InvisibilityInitialColor
  {
    get { return _invisibilityInitialColor; }   
  }
  
  private void Awake()
  {
    // Make child of the permanent manager
    gameObject.transform.parent = RoomManager.GetPermanentManagerFolder().transform;		
    GameFlow.InvisibilityManager= this;

    // Captures the material's color before any fade so controllers can reset to it; without a
    // material the color stays at the default (0,0,0,0).
    if (InvisibilityMaterial !=null)
    {
      _invisibilityInitialColor=InvisibilityMaterial.color;
    }
   
  }
}

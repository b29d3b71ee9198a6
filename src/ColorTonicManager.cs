/*
 * Keeps a name-to-material table of nine color tonic materials and tracks which status effect
 * currently tints each game object. Awake registers the manager globally under the permanent
 * manager folder, Start fills the table, and effects then call SetCurrentTonicMaterial to get a
 * material and claim their attachee, which destroys any earlier effect on that attachee.
 * CheckColorStatus only raises the Reapply flag for other code to act on.
 */
using UnityEngine;
using System.Collections.Generic;
using PropertyTypes = Characters.PlayerController<Characters.PlayerControllerData,
             Characters.PlayerControllerData.CollisionStates,
             Characters.PlayerControllerData.ConstantForces,
             Characters.PlayerControllerData.Inputs>.PropertyTypes;

public class ColorTonicManager : MonoBehaviour
{
	 public float TransitionDuration = 0.75f;

		public Material MAT_FX_ColorTonic01;
		public Material MAT_FX_ColorTonic02;
		public Material MAT_FX_ColorTonic03;
		public Material MAT_FX_ColorTonic04;
		public Material MAT_FX_ColorTonic05;
		public Material MAT_FX_ColorTonic06;
		public Material MAT_FX_ColorTonic07;
		public Material MAT_FX_ColorTonic08;
		public Material MAT_FX_ColorTonic09;
   	
	    public Dictionary<string, Material> ColorTonics=new Dictionary<string, Material>();
		
		
		private Material _currentTonicMaterial;
    private string _testTonicMaterialName;
  	public bool Reapply;
  	public float TestTonicDuration;

	private Renderer[] _renderers;
	private Material[] _lastMaterials;
	
		public Material CurrentColorTonicMaterial
		{
			get { return _currentTonicMaterial; }
		}
		
		public string TestTonicMaterial
		{
			get { return _testTonicMaterialName; }
			set { _testTonicMaterialName = value; }
		}
				
     /// <summary>
     /// At most one effect per attachee: SetCurrentTonicMaterial destroys and removes the previous
     /// entry before adding the new one.
     /// </summary>
     private Dictionary<GameObject,ColorTonicStatusEffect> _colorsInUse = new Dictionary<GameObject,ColorTonicStatusEffect>();
		
    private void Awake()
    {
      // Make child of the permanent manager
      gameObject.transform.parent = RoomManager.GetPermanentManagerFolder().transform;
      GameFlow.ColorTonicManager = this;
    }  
  
  /// <summary>
  /// Fills the table under fixed names; a slot left unassigned is stored as null, and later lookups
  /// of that name return null.
  /// </summary>
  void Start () 
  {
    
  	// adding tonic colors in the list

		ColorTonics.Add("ColorTonic01", MAT_FX_ColorTonic01);
		ColorTonics.Add("ColorTonic02", MAT_FX_ColorTonic02);
		ColorTonics.Add("ColorTonic03", MAT_FX_ColorTonic03);
		ColorTonics.Add("ColorTonic04", MAT_FX_ColorTonic04);
		ColorTonics.Add("ColorTonic05", MAT_FX_ColorTonic05);
		ColorTonics.Add("ColorTonic06", MAT_FX_ColorTonic06);
		ColorTonics.Add("ColorTonic07", MAT_FX_ColorTonic07);
		ColorTonics.Add("ColorTonic08", MAT_FX_ColorTonic08);
		ColorTonics.Add("ColorTonic09", MAT_FX_ColorTonic09);
	

	}
  
 
  /// <summary>
  /// Raises Reapply only when some attachee is tracked; nothing here clears it.
  /// </summary>
  public void CheckColorStatus()
  {
    if (_colorsInUse.Count > 0)
    {
      Reapply = true;
    }
  }
  

  public Material GetTonicMaterial(string tonicName)
  {
    // The indexer throws KeyNotFoundException for a name not in the table.
    return ColorTonics[tonicName];
  }

  public Material SetCurrentTonicMaterial(ColorTonicStatusEffect effect, GameObject attachee, string tonicName)
  {
    // A non-null TestTonicMaterial replaces the requested name for every caller, so tonicName is
    // ignored while it is set.
    if (TestTonicMaterial != null)
    {
      _currentTonicMaterial = ColorTonics[TestTonicMaterial];
    }
    else
    {
      _currentTonicMaterial = ColorTonics[tonicName];
    }

    // A name mapped to an unassigned slot gives null here, and the effect is then not recorded for
    // its attachee.
    if (_currentTonicMaterial == null)
    {
      return null;
    }

    			
    if (attachee != null)
    {
      // if another effect was applied on this attachee we call the destroy
      if (_colorsInUse.ContainsKey(attachee))
      {
        ColorTonicStatusEffect oldMorph = _colorsInUse[attachee];
        oldMorph.OnDestroy();
        _colorsInUse.Remove(attachee);
      }

      _colorsInUse.Add(attachee, effect);

    }


    return _currentTonicMaterial;

  }
  
}

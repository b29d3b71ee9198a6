/*
 * Maps morph form prefabs by name and tracks which morphing effect is active on each game object,
 * while timing a blinking help prompt for the morph key. Start indexes Morph_Forms by object name;
 * SetCurrentMorph picks a form, destroys any previous effect on the attachee and records the new
 * one. Update drives the help prompt: once shown it stays up for 5 seconds, stays hidden for 25,
 * and repeats until DisableMorphHelpDisplay zeroes both timers.
 */
using UnityEngine;
using System.Collections.Generic;
using PropertyTypes = Characters.PlayerController<Characters.PlayerControllerData,
             Characters.PlayerControllerData.CollisionStates,
             Characters.PlayerControllerData.ConstantForces,
             Characters.PlayerControllerData.Inputs>.PropertyTypes;

/// <summary>
/// Morph some object over another one and apply morph and shader on each one
/// </summary>
public class MorphingManager : MonoBehaviour
{
	 public float TransitionDuration = 0.75f;

    
	 public GameObject[] Morph_Forms;
   	
	    public Dictionary<string, GameObject> Morphs = new Dictionary<string, GameObject>();
		
		public string morphOverride = "MOD_Monkey_Chicken01";
		private GameObject _currentMorphObject;
    private string _testMorphObjectName;
  	public bool Reapply;
  	public float TestMorphDuration;

	private Renderer[] _renderers;
	private Material[] _lastMaterials;
	public float morphScaleOverride;

	private const float MORPH_HELP_DISPLAY_TIME = 5f;
	private const float MORPH_HELP_DISPLAY_INTERVAL_TIME = 25f;
	private float morphHelpDisplayTimer = 0f;
	private float morphHelpDisplayOffTimer = 0f;
	
	public const float MORPH_TRANSFORMATION_TIME = 150f;

	public Object CurrentMorphingObject
		{
			get { return _currentMorphObject;}
		}
		
		public string TestMorphObject
		{
			get { return _testMorphObjectName; }
			set { _testMorphObjectName = value; }
		}
				
     /// <summary>
     /// One effect per attachee; ClearCurrentMorph calls OnDestroy on the old effect before
     /// removing it.
     /// </summary>
     private Dictionary<GameObject,MorphingStatusEffect> _morphsInUse = new Dictionary<GameObject,MorphingStatusEffect>();
		
    private void Awake()
    {
      // Make child of the permanent manager
      gameObject.transform.parent = RoomManager.GetPermanentManagerFolder().transform;
      GameFlow.MorphingManager = this;
    }  
  
  void Start () 
  {
    
  	// fill in the dictionary
    for(int i =0; i < Morph_Forms.Length; i++)
	{
		// Forms are keyed by object name, so two forms with the same name make Add throw.
		string form = Morph_Forms[i].name;
		
		Morphs.Add(form, Morph_Forms[i]);
	}
	
	// Overwrites any inspector value with the fixed name on every start.
	morphOverride = "MOD_Monkey_Chicken01";

	}
  
  void Update()
  {
	UpdateMorphDisplay();
  }
  
	public void EnableTargetDisplay()
	{
		morphHelpDisplayTimer = MORPH_HELP_DISPLAY_TIME;
		morphHelpDisplayOffTimer = MORPH_HELP_DISPLAY_INTERVAL_TIME;
		
    	// Sets both timers and shows the shift key prompt above the slave; UpdateMorphDisplay then
    	// hides it after 5 seconds.
    	GameFlow.HUDWindow.InteractionKey.DisplayKey(true, this, KeyCode.LeftShift, GameFlow.Slave.transform, new Vector2(0, 1));
	}

	public void EnableMorphHelpDisplay()
	{
		ShowMorphHelpDisplay();
	}
	
  	public void ShowMorphHelpDisplay()
  	{
		morphHelpDisplayTimer = MORPH_HELP_DISPLAY_TIME;
		morphHelpDisplayOffTimer = MORPH_HELP_DISPLAY_INTERVAL_TIME;
		
    	GameFlow.HUDWindow.InteractionKey.DisplayKey(true, this, KeyCode.LeftShift, GameFlow.Slave.transform, new Vector2(0, 1));
  	}
  	
  	public void HideMorphHelpDisplay()
  	{
		morphHelpDisplayTimer = 0f;
		// Hiding resets the off timer to 25, so the prompt comes back after that gap unless
		// disabled.
		morphHelpDisplayOffTimer = MORPH_HELP_DISPLAY_INTERVAL_TIME;
		
    	GameFlow.HUDWindow.InteractionKey.DisplayKey(false, this, KeyCode.LeftShift, GameFlow.Slave.transform, new Vector2(0, 0));
  	}
  	
  	public void DisableMorphHelpDisplay()
  	{
		morphHelpDisplayTimer = 0;
		morphHelpDisplayOffTimer = 0;
		// Timers are zeroed first so the cycle stops even when the HUD or slave is missing.
		if (GameFlow.HUDWindow == null || GameFlow.Slave == null)
		{
			return;
		}
    	GameFlow.HUDWindow.InteractionKey.DisplayKey(false, this, KeyCode.LeftShift, GameFlow.Slave.transform, new Vector2(0, 0));
  	}
  	
  	private void UpdateMorphDisplay()
  	{
		// Trace from a show: the on timer counts down from 5 and calls Hide, which sets it to 0
		// and the off timer to 25; that counts down and calls Show, resetting 5 and 25.
		if (morphHelpDisplayTimer <= 0 && morphHelpDisplayOffTimer <= 0)
		{
			return;
		}
		
		if (morphHelpDisplayTimer > 0)
		{
			morphHelpDisplayTimer -= Time.deltaTime;
			
			if (morphHelpDisplayTimer <= 0)
			{
				HideMorphHelpDisplay();
			}
			
			// Returning here keeps the off timer frozen while the prompt is visible.
			return;
		}
		
		if (morphHelpDisplayOffTimer > 0)
		{
			morphHelpDisplayOffTimer -= Time.deltaTime;
			
			if (morphHelpDisplayOffTimer <= 0)
			{
				ShowMorphHelpDisplay();
			}
			
			return;
		}
		
		HideMorphHelpDisplay();
  	}
  
  public void CheckMorphStatus()
  {
    if (_morphsInUse.Count > 0)
    {
      Reapply = true;
    }
  }
  

  public GameObject GetMorphObject(string morphName)
  {
    return Morphs[morphName];
  }

	public MorphingStatusEffect GetCurrentMorph(GameObject attachee, bool kill)
	{
		if (_morphsInUse.ContainsKey(attachee))
		{
			return _morphsInUse[attachee];
		}
		
		return null;
	}
  
  public GameObject SetCurrentMorph(MorphingStatusEffect effect, GameObject attachee, string morphName)
  {
    if (TestMorphObject!=null)
    {
      _currentMorphObject = Morphs[TestMorphObject];
    }
    else
    {
      // Names of four characters or fewer return null without touching the table or the attachee's
      // current effect.
      if (morphName.Length <= 4)
      {
        return null;
      }

      _currentMorphObject = Morphs[morphName];
    }

    if (_currentMorphObject == null)
    {
      return null;
    }

 
    if (attachee != null)
    {
		ClearCurrentMorph(attachee);
		
      	_morphsInUse.Add(attachee, effect);

    }


    return _currentMorphObject;

  }
  
	public void ClearCurrentMorph(GameObject attachee)
	{
		if (attachee != null && _morphsInUse.ContainsKey(attachee))
	    {
	        MorphingStatusEffect oldMorph = _morphsInUse[attachee];
	        oldMorph.OnDestroy();
	        _morphsInUse.Remove(attachee);
	    }
	}

}

using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// Data holder for slot icons, abilities and animations, with no behaviour of its own.
/// </summary>
public class ToolBelt : MonoBehaviour {

    public Texture2D[] slotIcons;  // slot Icons on the Tool-Belt
    public GameObject[] Abilities;  // assigned Skill Abilities
    public List<AnimationClip> Animations = new List<AnimationClip>(); // Registered Animations, to play on Animation Controller	
	
	void Awake (){
	}

    void Start()
    {
       
    }
}

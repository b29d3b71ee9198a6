/*
 * Chooses enemy sounds from the AI's current animation name. Three states play a matching sound
 * once on entry. Idle, Patrol and any other name only record a marker, which lets the next entry
 * into a sound state play again.
 */
using UnityEngine;

/// <summary>
/// 
/// class AISound
/// 
/// Plays the enemy sounds that match the animation currently chosen by the AI.
/// 
/// </summary>

[AddComponentMenu("AI/Controllers/AISound")]
[RequireComponent(typeof(SoundController))]
public class AISound : MonoBehaviour {
	private SoundController _soundController = null;
	private string _lastSoundPlayed;
	
	// Use this for initialization
	void Start () {
		_soundController = GetComponent<SoundController>() as SoundController;
	}

	public void UpdateSound (AIProcessData aiData) {
		switch(aiData.Intern_AnimName)
		{
		case "PatrolOffensive": //Sound for Rock Roid Attack and shoot
			// Plays only if the sound is not already playing and the last state was not the same
			// one, so staying in this state does not replay it on every update.
			if(!_soundController.IsSoundPlaying(FindSoundName("attack")) && _lastSoundPlayed != "attack")
			{
				_soundController.PlaySound(FindSoundName("attack") , this.transform , -1 , true, 1 );
				_lastSoundPlayed = "attack";
			}
			break;
		case"Death":
			if(!_soundController.IsSoundPlaying(FindSoundName("death"))&& _lastSoundPlayed != "death")
			{
				_soundController.PlaySound(FindSoundName("death") , this.transform , -1 , true, 1 );
				_lastSoundPlayed = "death";
			}
			break;
		case"IdleAlert":
			if(!_soundController.IsSoundPlaying(FindSoundName("alert"))&& _lastSoundPlayed != "alert")
			{
				_soundController.PlaySound(FindSoundName("alert") , this.transform , -1 , true, 1 );
				_lastSoundPlayed = "alert";
			}
			break;
		case "Idle":
			_lastSoundPlayed = "idle";
			break;
		case "Patrol":
			_lastSoundPlayed = "walk";
			break;
		default:
			_lastSoundPlayed = "null";
			break;
		}
	}
	
	/// <summary>
	/// Returns the first sound name that contains the keyword, ignoring case: "Rock_Attack_01"
	/// matches "attack". With no match it returns the text "null".
	/// </summary>
	private string FindSoundName(string sound)
	{
		foreach(string name in _soundController.SoundName)
		{
			string lowname = name.ToLower();
			
			if(lowname.Contains(sound))
				return name;
		}
		return "null";
	}
}

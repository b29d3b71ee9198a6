/*
 * Keeps the character in a looping "swinger" animation and reports IsSwinger as true while the
 * state is active. Pressing down on the D-pad moves it to StateHold.
 */
using UnityEngine;
using A2m.Server;

[RequireComponent(typeof(StateMachine))]
[AddComponentMenu("Characters/States/Core/Swinger")]
public class StateSwinger : State
{	
	public string AnimationSwinger;

	InputController _inputController;
	AnimationController _animationController;	
	bool _isSwinger;
		
	public void Start()
	{
		_inputController 	= GetComponent<InputController>();						
		_animationController= GetComponent<AnimationController>();
				
		AddAnims();
	}

	public override void In()
	{		
		_isSwinger = true;
		_animationController.CrossFade("swinger", 0.15f);		
	}
	
	public override void Execute()
	{		
		SwingerToHold_Trans();
	}

	void SwingerToHold_Trans()
	{
		if (_inputController.GetDPad().y < 0.0f)
		{
			GetSM().ChangeState(typeof(StateHold));
		}
	}
	
	public override void Out()
	{
		_isSwinger = false;	
	}
	
	public bool IsSwinger()
	{
		return _isSwinger;
	}
	
	void AddAnims()
	{
		_animationController.AddAnim(AnimationSwinger, "swinger", WrapMode.Loop);
	}
}

using UnityEngine;
using Xunit;

namespace Game.Tests
{
	// The local player's avatar: its input controller is the game's input (the menu bar, the quick chat and the
	// interaction keys read GameFlow.InputController) from the moment the avatar is made.
	[Collection("Engine")]
	public class PlayerInputTests
	{
		[Fact]
		public void PlayerAvatarInputIsTheGameInput()
		{
			var avatar = new GameObject("MA#Tester");
			avatar.AddComponent<Animation>();
			avatar.AddComponent<AnimationController>();
			avatar.AddComponent<StateMachine>();
			var input = avatar.AddComponent<PlayerInputController>();

			avatar.AddComponent<PlayerController>();

			Assert.Same(input, GameFlow.InputController);
			Assert.Same(avatar, GameFlow.Player);
			Object.DestroyImmediate(avatar);
		}

		// Typing into a text field plays nothing: the game's input waits while a field has the focus.
		[Fact]
		public void GameInputWaitsWhileATextFieldHasTheFocus()
		{
			var avatar = new GameObject("MA#Tester");
			var input = avatar.AddComponent<PlayerInputController>();
			var field = new GameObject("TextField");
			GameFlow.InputController = input;
			try
			{
				GameGlobals.FocusTextField = field;
				Assert.True(input.IsInputBlocked());
				GameGlobals.FocusTextField = null;
				Assert.False(input.IsInputBlocked());
			}
			finally
			{
				GameGlobals.FocusTextField = null;
				Object.DestroyImmediate(field);
				Object.DestroyImmediate(avatar);
			}
		}
	}
}

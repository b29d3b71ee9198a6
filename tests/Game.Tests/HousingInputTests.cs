using UnityEngine;
using UnityEngine.StandIn;
using Xunit;

namespace Game.Tests
{
	// The house's keys (HousingInputController: C, P, E, the brackets, Alpha0-5) wait while a text field has the focus, as the
	// game's input does: an `e` typed into the chat in the house leaves the house in its mode.
	[Collection("Engine")]
	public class HousingInputTests
	{
		[Fact]
		public void HouseKeysWaitWhileATextFieldHasTheFocus()
		{
			System.Action start = Player.FrameStartHook, end = Player.FrameEndHook;
			System.Action<System.Action> gui = Player.GUIHook;
			HousingManager before = HousingManager.Instance;
			var house = new GameObject("House");
			house.SetActive(false);   // its Awake and Start build the rooms
			var keys = new GameObject("HousingInput");
			var field = new GameObject("TextField");
			try
			{
				GUIDriver.Install();
				HousingManager manager = house.AddComponent<HousingManager>();
				manager.HousingMode = HousingManager.HousingEditModes.Mode_Play;
				HousingManager.Instance = manager;
				keys.AddComponent<HousingInputController>();
				GameGlobals.FocusTextField = field;
				GUIDriver.QueueText("e");
				while (GUIDriver.Pending > 0) Player.Step();
				Assert.Equal(HousingManager.HousingEditModes.Mode_Play, manager.HousingMode);
			}
			finally
			{
				GameGlobals.FocusTextField = null;
				HousingManager.Instance = before;
				foreach (var go in new[] { keys, field, house }) Object.DestroyImmediate(go);
				Player.FrameStartHook = start; Player.FrameEndHook = end; Player.GUIHook = gui;
			}
		}
	}
}

/*
 * Closes the game board menu through the HUD window when its teleport action fires.
 */
using UnityEngine;

[AddComponentMenu("UI/HUD/Windows/MainWindow/QuickActionBars/Shop/Wardrobe/Decorations/UIGameBoard")]
public class UIGameBoard : MonoBehaviour {

	public void TeleportToGameObjectInLevel(string goPipeLevel) {
		GameFlow.HUDWindow.QuitMenu(GameFlow.HUDWindow.GameBoard);
	}
}

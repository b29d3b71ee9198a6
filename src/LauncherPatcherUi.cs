/*
 * Draws the patcher's status line and progress bar with Unity's immediate-mode GUI on every GUI
 * pass, using the message and progress that LauncherPatcher sets.
 */
using UnityEngine;

public class LauncherPatcherUi : MonoBehaviour {

  	public Rect progressBarDimensions;
  	public Texture2D progressBarTexture;

  	public Texture2D progressBarInnerTexture;
  	public Rect progressBarInnerDimenions;

	public string message;
  	public Rect messageDimensions;
  	public GUIStyle messageStyle;

  	public float progress;

  	public string messageFormat = "{0} {1}%";
	public float messageOffset = 12;
  
  	public void OnGUI() {

  		// The bar is recentred on every call, so it follows changes to the window size; the
  		// message sits messageOffset pixels above it at the same x. Example: message "Installing
  		// update" with progress 0.42 shows "Installing update 42%".
  		progressBarDimensions = CenterOnScreen(progressBarDimensions);
  		messageDimensions.y = progressBarDimensions.y - this.messageOffset;
  		messageDimensions.x = progressBarDimensions.x;

  		float processedProgress = Mathf.Clamp01(this.progress);
		int percent = (int) (processedProgress * 100);
  		GUI.Label(messageDimensions, string.Format(this.messageFormat, message, percent.ToString()), messageStyle);
		// Inside the group, coordinates are relative to the bar's top-left corner, so the inner
		// rect is placed within the bar.
		GUI.BeginGroup (progressBarDimensions, progressBarTexture);

		GUI.DrawTexture(CalcWidth(this.progressBarInnerDimenions, this.progress), progressBarInnerTexture);

		GUI.EndGroup ();
	}

	private Rect CenterOnScreen(Rect original) {
		float originalHalfWidth = original.width / 2.0f;
		// The screen halves use integer division; for example, a 470-wide screen and a 400-wide
		// rect give x = 235 - 200 = 35.
		float screenHalfWidth = Screen.width / 2;
		float originalHalfHeight = original.height / 2.0f;
		float screenHalfHeight = (Screen.height / 2);		
	
		return new Rect(screenHalfWidth - originalHalfWidth, screenHalfHeight - originalHalfHeight, original.width, original.height);
	}

	/// <summary>
	/// Scales only the width by the fraction; for example, 0.5 gives half the inner width at the
	/// same position and height.
	/// </summary>
	private Rect CalcWidth(Rect original, float percentage) {
		return new Rect(original.x, original.y, original.width * percentage, original.height);
	}
}

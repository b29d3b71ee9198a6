/*
 * Holds shared GUI constants and static helpers that change GUI depth or alpha. Each helper
 * remembers the previous value in a single static slot.
 */
using UnityEngine;

public class UiConstants {
  public const int PROGRESS_BAR_GUI_INDEX = 10;

  // Alpha values
  public const float OPAQUE = 1f;
  public const float TRANSPARENT = 0f;

  private static int lastDepth = 0;
  /// <summary>
  /// Only one level is remembered. From depth 0, SetGuiDepth(5) then SetGuiDepth(7) makes Revert
  /// restore 5, not 0.
  /// </summary>
  public static void SetGuiDepth(int depth) {
    lastDepth = GUI.depth;
    GUI.depth = depth;
  }

  private static float lastAlpha = 1f;
  /// <summary>
  /// Changes only the alpha; red, green and blue are kept.
  /// </summary>
  public static void SetGuiAlpha(float alpha) {
    Color original = GUI.color;
    lastAlpha = original.a;
    GUI.color = new Color(original.r, original.g, original.b, alpha);
  }

  private static void RevertGuiAlpha() {
    Color original = GUI.color;
    GUI.color = new Color(original.r, original.g, original.b, lastAlpha);
  }

  private static void RevertGuiDepth() {
    GUI.depth = lastDepth;
  }

  public static void Revert() {
    RevertGuiDepth();
  }
}

/*
 * Converts between screen resolutions and "WIDTHxHEIGHT" strings, and lists the screen's supported
 * resolutions in that form.
 */
using UnityEngine;

public class ResolutionPicker {
  /// <summary>
  /// "1024x768" gives (1024, 768). Null, empty, or anything without exactly two parts gives
  /// Vector2.zero, and non-numeric parts throw from int.Parse.
  /// </summary>
  public static Vector2 GetResolutionParts(string str) {
    if(string.IsNullOrEmpty(str)) {
      return Vector2.zero;
    }

    string[] resolutionParts = str.Split('x');
    if(resolutionParts.Length != 2) {
      return Vector2.zero;
    }
    
    return new Vector2(int.Parse(resolutionParts[0]), int.Parse(resolutionParts[1]));
  }
  
  public static string[] GetPossibleResolutions() {
    Resolution[] resolutions = Screen.resolutions;
    Debug.Log("All resolutions: size=" + resolutions.Length + " -> " + resolutions);
    if(resolutions == null || resolutions.Length < 1) {
      return null;
    }
    
    // In the editor, one extra slot is added at the end to hold the current resolution.
    int length = resolutions.Length + (Application.isEditor ? 1 : 0);
    string[] strRes = new string[length];
    for(int i = 0; i < resolutions.Length; i++) {
      strRes[i] = FormatResolution(resolutions[i]);
    }
    
    if(Application.isEditor) {
      strRes[length - 1] = GetCurrentResolution();
    }
    
    return strRes;
  }
  
  public static string GetCurrentResolution() {
    return FormatResolution(Screen.currentResolution);
  }
  
  private static string FormatResolution(Resolution r) {
    return r.width.ToString() + 'x' + r.height.ToString();
  }

}

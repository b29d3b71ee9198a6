/*
 * Static helpers for UI code. Stateless step-indexed routines nudge a component's window rectangle
 * or its contents by one keyframe per call; the caller keeps the step counter, and the offsets
 * cancel only when every step runs in order. Other helpers measure wrapped text height, strip tags
 * from styled strings, map world points into an 800 by 600 layout space, shuffle a list in place,
 * convert between HSV and RGB, and test two rectangles for overlap.
 */
using System;
using LitJson ;
using UnityEngine;
using Random = System.Random;
using System.Collections.Generic ;
using System.Security.Cryptography ;


public static class UIUtilities
{
    #region Functional Methods
    
    /// <summary>
    /// Steps 1 to 3 change x by -p/2, +p and -p/2 and width by +p, -2p and +p, so the box grows,
    /// shrinks past its start and returns exactly, staying centred.
    /// </summary>
    public static void ScaleUIAnimation( UIBaseComponent uiComponent, int step, int pixelScale )
    {
        if (step == 1)
        {
            uiComponent.RenderWindow.WindowParams.x -= pixelScale/ 2.0f;
            uiComponent.RenderWindow.WindowParams.y -= pixelScale/ 2.0f;
            uiComponent.RenderWindow.WindowParams.width += pixelScale;
            uiComponent.RenderWindow.WindowParams.height += pixelScale;
        }
        else if (step == 2)
        {
            uiComponent.RenderWindow.WindowParams.x += pixelScale;
            uiComponent.RenderWindow.WindowParams.y += pixelScale;
            uiComponent.RenderWindow.WindowParams.width -= pixelScale * 2.0f;
            uiComponent.RenderWindow.WindowParams.height -= pixelScale * 2.0f;
        }
        else if (step == 3)
        {
            uiComponent.RenderWindow.WindowParams.x -= pixelScale / 2.0f;
            uiComponent.RenderWindow.WindowParams.y -= pixelScale / 2.0f;
            uiComponent.RenderWindow.WindowParams.width += pixelScale;
            uiComponent.RenderWindow.WindowParams.height += pixelScale;
        }
    }

    /// <summary>
    /// Undoes a count animation cut short, where step is the step that would have run next.
    /// Stopping after step 2 leaves +p, which step 3 removes; stopping after step 3 leaves -0.5p,
    /// which step 4 removes.
    /// </summary>
    public static void ResetCountUIAnimation(UILabel uiLabel, int step, int pixelShake)
    {
        if (step == 3)
        {
            uiLabel.RenderWindow.WindowParams.y -= pixelShake;
        }
        else if (step == 4)
        {
            uiLabel.RenderWindow.WindowParams.y += pixelShake * 0.5f;
        }
    }

    /// <summary>
    /// Step 0 shows the focused background with no text, and step 1 shows the count. Steps 2 to 4
    /// move the label by +p, -1.5p and +0.5p, ending where it started.
    /// </summary>
    public static void CountUIAnimation(UILabel uiLabel, int step, int pixelShake, string count)
    {
        if (step == 0)
        {
            uiLabel.Style.normal.background = uiLabel.Style.focused.background;
            uiLabel.SetText(string.Empty);
        }
        else if (step == 1)
        {
            uiLabel.Style.normal.background = null;
            uiLabel.SetText(count);
        }
        else if (step == 2)
        {
            uiLabel.RenderWindow.WindowParams.y += pixelShake;
        }
        else if (step == 3)
        {
            uiLabel.RenderWindow.WindowParams.y -= pixelShake * 1.5f;
        }
        else if (step == 4)
        {
            uiLabel.RenderWindow.WindowParams.y += pixelShake * 0.5f;
        }
    }
    /// <summary>
    /// Same sequence as the label overload, except that each character of count fills one grid cell
    /// in order and characters beyond the cell count are dropped.
    /// </summary>
    public static void CountUIAnimation(UISelectionGrid uiSelection, int step, int pixelShake, string count)
    {
        if (step == 0)
        {
            uiSelection.Style.normal.background = uiSelection.Style.focused.background;
            foreach (GUIContent content in uiSelection.Content)
            {
                content.text = string.Empty;
            }
        }
        else if (step == 1)
        {
            uiSelection.Style.normal.background = null;
            for (int i = 0; i < count.Length; i++)
            {
                if (i < uiSelection.Content.Length)
                {
                    uiSelection.Content[i].text = count[i].ToString();
                }
            }
        }
        else if (step == 2)
        {
            uiSelection.RenderWindow.WindowParams.y += pixelShake;
        }
        else if (step == 3)
        {
            uiSelection.RenderWindow.WindowParams.y -= pixelShake * 1.5f;
        }
        else if (step == 4)
        {
            uiSelection.RenderWindow.WindowParams.y += pixelShake * 0.5f;
        }
    }
    
    public static void FadeUIAnimation(UILabel uiLabel, int step, int totalStep)
    {
        // E.g. step 3 of 4 gives 0.25; steps past totalStep are clamped to 0.
        float alpha = 1.0f - step * (1.0f / totalStep);
        alpha = Math.Max(alpha, 0.0f);

        uiLabel.SetAlpha(alpha);
    }

    /// <summary>
    /// Counts lines from the total single-line width alone, not from word breaks. E.g. text 450
    /// wide in width 200 with line height 20 and spacing 4 goes 24, 48, 72, giving three lines.
    /// </summary>
    public static Rect CalculateRect(string text, GUIStyle style, float width, float distBetweenLine = 0)
    {
        GUIContent content = new GUIContent(text);

        Vector2 titleSize = style.CalcSize(content);
        Rect rectangle = new Rect(0, 0, width, titleSize.y + distBetweenLine);

        while (titleSize.x > width)
        {
            rectangle.height += distBetweenLine + titleSize.y;
            titleSize.x -= width;
        }

        return rectangle;
    }
    
    public static Vector3 CalculateScreenPosition( Vector3 realWorldPosition , Vector3 offset )
    {
        Vector3 screenPosition = new Vector3 ();
        
        realWorldPosition.x += offset.x;
        realWorldPosition.y += offset.y;
        realWorldPosition.z += offset.z;

        // Returns zero when no camera is set, which cannot be told apart from a real result at the
        // origin.
        if (GameFlow.SceneCamera == null)
        {
            return Vector3.zero;
        }
        
        screenPosition = GameFlow.SceneCamera.WorldToScreenPoint(realWorldPosition);
        
        // Rescales pixel coordinates into an 800 by 600 space whatever the actual screen size is.
        screenPosition.x =  screenPosition.x / Screen.width  * 800.0f ;     
        screenPosition.y =  screenPosition.y / Screen.height * 600.0f ; 

        // Negative z means the point is behind the camera; x is then mirrored and y left as is,
        // while points in front get y flipped to count from the top.
        if ( screenPosition.z < 0 )
        {
            screenPosition.x = 800.0f - screenPosition.x ;
        }
        else
        {
            screenPosition.y = 600.0f - screenPosition.y ;        
        }
        
        return screenPosition ;
    }
	
	/// <summary>
	/// Fisher-Yates shuffle from the end of the list. A draw is retried while the byte is at or
	/// above n * (255 / n), so every index is equally likely; e.g. n = 10 rejects 250 to 255,
	/// leaving 25 byte values per index.
	/// </summary>
	public static void Shuffle<T>(this IList<T> list)
	{  
	  RNGCryptoServiceProvider provider = new RNGCryptoServiceProvider();  
	  int n = list.Count;  
	  while (n > 1)
	  {    
	      byte[] box = new byte[1];    
	      do provider.GetBytes(box);    
	      while (!(box[0] < n * (Byte.MaxValue / n)));    
	      
	      int k = (box[0] % n);    
	      n--;    
	      T value = list[k];    
	      list[k] = list[n];    
	      list[n] = value;  
	  }
	}

    /// <summary>
    /// Hue is in degrees 0..360 and is split into six 60-degree sectors; 360 wraps to 0, giving the
    /// same colour as 0.
    /// </summary>
    public static Color ColorFromHSV(float h, float s, float v)
    {
        h = Mathf.Clamp(h, 0f, 360.0f);
        s = Mathf.Clamp01(s);
        v = Mathf.Clamp01(v);

        h = (h % 360.0f) / 60.0f;

        // i picks the 60-degree sector and f is the position within it. E.g. h 90, s 1, v 1 gives
        // 1.5, so i = 1, f = 0.5, q = 0.5 and p = 0, which yields (0.5, 1, 0).
        int i = (int)Math.Floor(h); 
        float f = h - i;
        float p = v * (1 - s);
        float q = v * (1 - s * f);
        float t = v * (1 - s * (1 - f));
        switch (i)
        {
            case 0: return new Color(v, t, p, 1f);
            case 1: return new Color(q, v, p, 1f);
            case 2: return new Color(p, v, t, 1f);
            case 3: return new Color(p, q, v, 1f);
            case 4: return new Color(t, p, v, 1f);
            default: return new Color(v, p, q, 1f);
        }
    }
    
    /// <summary>
    /// Inputs are not clamped. For black, v and s are 0 and h is -1, meaning no hue.
    /// </summary>
    public static void RGBtoHSV(float r, float g, float b, out float h, out float s, out float v)
    {        
        float min = Mathf.Min(new[] { r, g, b });
        float max = Mathf.Max(new[] { r, g, b });
        v = max;

        float delta = max - min;
        if (max == 0)
        {
            s = 0;
            h = -1;
            return;
        }
        
        s = delta/ max;
        
        // When all three channels are equal, delta is zero; like black, grey has no hue, so -1 is
        // returned as h.
        if (delta == 0)
        {
            h = -1;
            return;
        }

        if (r == max)
        {
            // E.g. (1, 0.5, 0) gives delta 1 and h = 0.5, which becomes 30 degrees.
            h = (g - b) / delta; 
        }
        else if (g == max)
        {
            h = 2 + (b - r) / delta; 
        }
        else
        {
            h = 4 + (r - g) / delta; 
        }

        h *= 60; 
        // E.g. (1, 0, 0.5) gives -0.5 * 60 = -30, which wraps to 330.
        if (h < 0) 
        {
            h = h + 360;
        }
    }
    
    public static bool AreRectColliding(Rect rect1, Rect rect2)
    {
        // Both axes must overlap: an edge of rect1 lies inside rect2, or rect1 spans rect2.
        // Comparisons are inclusive, so touching edges count as a collision.
        if ( ( ( rect1.xMin >= rect2.xMin && rect1.xMin <= rect2.xMax ) || 
            ( rect1.xMax >= rect2.xMin && rect1.xMax <= rect2.xMax ) ||
            ( rect1.xMin < rect2.xMin && rect1.xMax > rect2.xMax ) ) &&
            ( ( rect1.yMin >= rect2.yMin && rect1.yMin <= rect2.yMax ) || 
            ( ( rect1.yMax >= rect2.yMin && rect1.yMax <= rect2.yMax ) ) ||
            ( rect1.yMin < rect2.yMin && rect1.yMax > rect2.yMax ) ) )
        {
            return true;
        }
        
        return false;
    }
    
    public static void RemoveTextStyles(ref string text)
    {
        if (!string.IsNullOrEmpty(text))
        {   
            // Line-break markers become newlines before tag stripping, since the stripping loop
            // would otherwise remove <Br> entirely.
            text = text.Replace("<Br>", "\n");
            text = text.Replace(TextProcessor.NEW_LINE_SEPERATOR, "\n");            

            int indexBeginingBracket;
            // Each <...> span is removed, e.g. "a<b>c</b>" becomes "ac"; a '<' with no later '>'
            // stops the loop and leaves the rest unchanged.
            while ((indexBeginingBracket = text.IndexOf('<')) != -1)
            {
                int indexClosingBracket = text.IndexOf('>', indexBeginingBracket);
                if (indexClosingBracket != -1)
                {
                    text = text.Remove(indexBeginingBracket, indexClosingBracket - indexBeginingBracket + 1);
                }
                else
                {
                    return;
                }
            }
        }
    }
    
    #endregion Functional Methods

}

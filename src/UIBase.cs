/*
 * Abstract base for immediate-mode GUI widgets. It holds the serializable option types that
 * describe a window rect, its layout limits and how it is aligned. It can list matching components
 * on its immediate children. It can also scale GUI drawing from an 800x600 reference space to the
 * real screen.
 */
using System.Collections.Generic;
using UnityEngine;

public abstract class UIBase : MonoBehaviour
{
	// ---- Types ----
	public enum Direction
	{
		None,
		Horizontal,
		Vertical
	}
	
	public enum UIFixedXPosition
	{
		None,
		Left,
		Center,
		Right
	}
	
	public enum UIFixedYPosition
	{
		None,
		Top,
		Center,
		Bottom
	}
	
	[System.Serializable]
	public class UIWindowOptions
	{
		public bool ScreenWidth;
		public bool ScreenHeight;
		public UIFixedXPosition FixedXPosition;
		public UIFixedYPosition FixedYPosition;
	}
	
	[System.Serializable]
	public class UIWindow
	{
		public UIWindowOptions WindowOptions;
		/// <summary>
		/// The x and y captured here are the offsets that alignment in
		/// UIBaseComponent.ApplyWindowOptions adds on top of the computed position.
		/// </summary>
		public Rect WindowParams = new Rect(0,0,100,100); // To be able to modify it from the inspector
	}
	
	// ---- Public Class ----		
	public bool ScaleToScreenSize;
	
	[System.Serializable]
	public class LayoutOption
	{
		public float MinWidth;
		public float MaxWidth;
		public float MinHeight;
		public float MaxHeight;
		public bool ExpandWidth = true;
		public bool ExpandHeight = true;
	}
	
	public delegate bool ComponentFilter<T>(T component) where T : UnityEngine.MonoBehaviour;
	
	/// <summary>
	/// Only immediate children are searched, not deeper descendants. Each child adds at most its
	/// first T component, and a null filter accepts every component found.
	/// </summary>
	public List<T> GetComponentsInDirectChildren<T>( ComponentFilter<T> filter = null ) where T : UnityEngine.MonoBehaviour
	{
		List<T> directChildrenComponents = new List<T>();
		int count = this.transform.GetChildCount();
		for( int i = 0; i < count; i++ )
		{
			Transform child = this.transform.GetChild( i );
			if( null == child ) { continue; }
			T component = child.GetComponent<T>();
			if( null == component ) { continue; }
			if( null == filter || true == filter( component ) )
			{
				directChildrenComponents.Add( component );
			}
		}

		return directChildrenComponents;
	}
	
	protected void SetGUIMatrix()
	{
		float scaleX = 1;
		float scaleY = 1;

		// Each axis scales on its own, so a 1600x1200 screen gives 2 and 2, and a rect at x=400
		// draws at x=800. A 1920x1080 screen gives 2.4 and 1.8, which stretches 4:3 layouts
		// unevenly.
		scaleX = Screen.width / 800.0f;
		scaleY = Screen.height / 600.0f;
		
		float offsetX = 0;
		float offsetY = 0;
		
		Vector3 scaleVec = new Vector3(scaleX, scaleY, 1.0f);
		Vector3 offsetVec = new Vector3(offsetX, offsetY, 0.0f);
		// This replaces GUI.matrix, so it affects every GUI call drawn after it in the same event.
		// The offset stays zero.
		GUI.matrix = Matrix4x4.TRS(offsetVec, Quaternion.identity, scaleVec);
	}
}

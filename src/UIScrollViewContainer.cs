using System.Collections.Generic;
using UnityEngine;

// A container whose content (ViewWindow: width and height of the whole content) can be larger than
// its own rectangle; the children are drawn shifted by the scroll position and clipped to the
// rectangle. Scrollbars pointing at it send ScrollBarUpdateX/Y with a value between their ends;
// scroll buttons broadcast ScrollButton("Up"/"Down").
[AddComponentMenu("UI/Components/Containers/ScrollViewContainer")]
public class UIScrollViewContainer : UIContainer
{
	public Rect ViewWindow = new Rect(0, 0, 100, 100);
	public float ScrollStep = 20.0f;
	public float MouseIdleDelay = 1.0f;

	protected Vector2 _scrollPosition;
	private List<UIScrollElementContainer> _elements = new List<UIScrollElementContainer>();
	private Vector3 _lastMousePosition;
	private float _lastMouseMoveTime;

	public Vector2 ScrollPosition { get { return _scrollPosition; } }
	public Vector2 MaxScroll
	{
		get { return new Vector2(Mathf.Max(0, ViewWindow.width - RenderWindow.WindowParams.width), Mathf.Max(0, ViewWindow.height - RenderWindow.WindowParams.height)); }
	}

	public override void Update()
	{
		base.Update();
		if (Input.mousePosition != _lastMousePosition)
		{
			_lastMousePosition = Input.mousePosition;
			_lastMouseMoveTime = Time.time;
		}
	}

	public bool IsMouseIdlingInside()
	{
		return MouseInsideUI && Time.time - _lastMouseMoveTime > MouseIdleDelay;
	}

	// Content size: a width of 0 keeps the content as wide as the view.
	public void SetViewWindow(float height, float width)
	{
		ViewWindow.height = height;
		ViewWindow.width = width > 0 ? width : RenderWindow.WindowParams.width;
		SetScrollPosition(_scrollPosition);
	}

	public void SetScrollPositionX(float x) { SetScrollPosition(new Vector2(x, _scrollPosition.y)); }
	public void SetScrollPositionY(float y) { SetScrollPosition(new Vector2(_scrollPosition.x, y)); }

	public virtual void SetScrollPosition(Vector2 position)
	{
		Vector2 max = MaxScroll;
		_scrollPosition = new Vector2(Mathf.Clamp(position.x, 0, max.x), Mathf.Clamp(position.y, 0, max.y));
		UpdateElementsVisibility();
		OnScrollChanged();
	}

	protected virtual void OnScrollChanged()
	{
		Vector2 max = MaxScroll;
		if (max.y > 0)
			SendMessageUpwards("VerticalScrollUpdate", _scrollPosition.y / max.y * 100.0f, SendMessageOptions.DontRequireReceiver);
	}

	// Percentages (0 at the start, 100 at the end) from a scrollbar.
	public virtual void ScrollBarUpdateX(float value) { SetScrollPositionX(value / 100.0f * MaxScroll.x); }
	public virtual void ScrollBarUpdateY(float value) { SetScrollPositionY(value / 100.0f * MaxScroll.y); }

	public void ScrollButton(string direction)
	{
		switch (direction)
		{
		case "Up": SetScrollPositionY(_scrollPosition.y - ScrollStep); break;
		case "Down": SetScrollPositionY(_scrollPosition.y + ScrollStep); break;
		case "Left": SetScrollPositionX(_scrollPosition.x - ScrollStep); break;
		case "Right": SetScrollPositionX(_scrollPosition.x + ScrollStep); break;
		}
	}

	// Elements of type T among the children are shown only while they are inside the view.
	public void UpdateContainedElements<T>() where T : UIScrollElementContainer
	{
		_elements.Clear();
		foreach (UIBaseComponent child in _uiChilds)
		{
			T element = child as T;
			if (element != null)
				_elements.Add(element);
		}
		UpdateElementsVisibility();
	}

	private void UpdateElementsVisibility()
	{
		Rect view = new Rect(_scrollPosition.x, _scrollPosition.y, RenderWindow.WindowParams.width, RenderWindow.WindowParams.height);
		foreach (UIScrollElementContainer element in _elements)
			if (element != null)
				element.UpdateVisibility(view);
	}

	protected override void DrawChilds()
	{
		Rect content = new Rect(-_scrollPosition.x, -_scrollPosition.y,
			Mathf.Max(ViewWindow.width, RenderWindow.WindowParams.width), Mathf.Max(ViewWindow.height, RenderWindow.WindowParams.height));
		GUI.BeginGroup(content);
		base.DrawChilds();
		GUI.EndGroup();
	}
}

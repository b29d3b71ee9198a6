using System.Collections.Generic;
using UnityEngine;

// A scroll view with its own scrollbars: the UIScrollbar widgets whose ScrollViewObject is this
// object. Their values run between their two ends (vertical: MaxValue at the top, MinValue at the
// bottom; horizontal: MinValue at the left, MaxValue at the right); a bar is shown only while the
// content is larger than the view on its axis, and it follows the scroll position.
[AddComponentMenu("UI/Components/Containers/ScrollBarsViewedContainer")]
public class UIScrollBarsViewedContainer : UIScrollViewContainer
{
	private List<UIScrollbar> _scrollBars = new List<UIScrollbar>();
	private Vector2 _lastMaxScroll = new Vector2(-1, -1);

	public override void Start()
	{
		base.Start();
		FindScrollBars();
	}

	private void FindScrollBars()
	{
		_scrollBars.Clear();
		Transform root = transform.parent != null ? transform.parent : transform;
		foreach (UIScrollbar bar in root.GetComponentsInChildren<UIScrollbar>(true))
			if (bar.ScrollViewObject == gameObject)
				_scrollBars.Add(bar);
	}

	public override void Update()
	{
		base.Update();
		Vector2 max = MaxScroll;
		if (max != _lastMaxScroll)
		{
			_lastMaxScroll = max;
			foreach (UIScrollbar bar in _scrollBars)
			{
				bar.EnabledScrollBarX(max.x > 0);
				bar.EnabledScrollBarY(max.y > 0);
			}
			SetScrollPosition(_scrollPosition);
		}
	}

	private static float Fraction(UIScrollbar bar, float value)
	{
		bool vertical = bar.Orientation == UIBase.Direction.Vertical;
		float start = vertical ? bar.MaxValue : bar.MinValue;
		float end = vertical ? bar.MinValue : bar.MaxValue;
		return start == end ? 0 : Mathf.Clamp01((value - start) / (end - start));
	}

	private UIScrollbar GetBar(UIBase.Direction orientation)
	{
		foreach (UIScrollbar bar in _scrollBars)
			if (bar != null && bar.Orientation == orientation)
				return bar;
		return null;
	}

	public override void ScrollBarUpdateX(float value)
	{
		UIScrollbar bar = GetBar(UIBase.Direction.Horizontal);
		if (bar == null) base.ScrollBarUpdateX(value);
		else SetScrollPositionX(Fraction(bar, value) * MaxScroll.x);
	}

	public override void ScrollBarUpdateY(float value)
	{
		UIScrollbar bar = GetBar(UIBase.Direction.Vertical);
		if (bar == null) base.ScrollBarUpdateY(value);
		else SetScrollPositionY(Fraction(bar, value) * MaxScroll.y);
	}

	protected override void OnScrollChanged()
	{
		base.OnScrollChanged();
		Vector2 max = MaxScroll;
		foreach (UIScrollbar bar in _scrollBars)
		{
			if (bar == null)
				continue;
			bool vertical = bar.Orientation == UIBase.Direction.Vertical;
			float fraction = vertical ? (max.y > 0 ? _scrollPosition.y / max.y : 0) : (max.x > 0 ? _scrollPosition.x / max.x : 0);
			float start = vertical ? bar.MaxValue : bar.MinValue;
			float end = vertical ? bar.MinValue : bar.MaxValue;
			bar.VerticalScrollUpdate(Mathf.Lerp(start, end, fraction));
		}
	}
}

using UnityEngine;

// An element of a scroll view's list: the scroll view shows it only while its rectangle meets the
// visible part of the content, and a forcibly hidden element (a pooled one not in use) stays hidden.
public class UIScrollElementContainer : UIContainer
{
	private bool _forciblyHidden;
	private bool _inView = true;

	public void ForciblyHide(bool hide)
	{
		_forciblyHidden = hide;
		Show();
	}

	public void Show()
	{
		SetDisplay(!_forciblyHidden && _inView);
	}

	public void UpdateVisibility(Rect visibleContent)
	{
		_inView = RenderWindow.WindowParams.Overlaps(visibleContent);
		Show();
	}
}

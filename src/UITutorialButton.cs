/*
 * Stores the parent object's name as the tutorial category before the normal click runs. Without a
 * parent, a click does nothing.
 */
using UnityEngine;

[AddComponentMenu("UI/Components/Buttons/UITutorialButton")]
public class UITutorialButton : UIButton
{
	public override void OnClick ()
	{
		if (transform.parent != null)
		{
			TutorialData.TutorialCategory = transform.parent.name;
			base.OnClick();
		}
	}
}

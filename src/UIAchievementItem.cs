/*
 * List entry that, after the base Awake, caches three child labels and offers setters that write
 * an achievement's name, description and points into them.
 */
using UnityEngine;

public class UIAchievementItem : UIContainer
{
    UILabel _name;
    UILabel _description;
    UILabel _points;

    public override void Awake()
    {
        base.Awake();
        _name = transform.FindChild("a_Name").GetComponent<UILabel>();
        _description = transform.FindChild("a_Description").GetComponent<UILabel>();
        _points = transform.FindChild("a_Points").GetComponent<UILabel>();
    }

    public void SetAchievementName(string name)
    {
        _name.SetText(name);
    }

    public void SetAchievementDescription(string description)
    {
        _description.SetText(description);
    }

    public void SetAchievementPoints(int points)
    {
        // Concatenation turns the number into text, e.g. 250 becomes "250".
        _points.SetText("" + points);
    }
}

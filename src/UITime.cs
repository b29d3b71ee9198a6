using UnityEngine;
using System.Globalization;

// Class for drawing a UI Label
[AddComponentMenu("UI/Components/Labels/Others/UITime")]
public class UITime : UILabel
{
    public override void Update()
    {
		base.Update();
        // Shows seconds since game start, formatted with invariant culture so the decimal mark is
        // the same on every locale.
        Content.text = Time.time.ToString(DateTimeFormatInfo.InvariantInfo);
    }
}

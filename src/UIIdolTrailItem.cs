/*
 * Drives one trail row in the idol list. Awake caches the name label, idol count label and
 * background container by child name, and the setters then fill them. An idol count of exactly 10
 * also restyles the row as complete.
 */
using UnityEngine;

public class UIIdolTrailItem : MonoBehaviour 
{
	public Texture2D CompleteBG;
	
	[System.NonSerialized]
	private UILabel _trailName;
	private UILabel _idols;
	private UIContainer _trailBG;
	
	private void Awake()
	{
		_trailName = transform.FindChild("1_TrailName").GetComponent<UILabel>();
		_idols = transform.FindChild("3_TrailIdols").GetComponent<UILabel>();
		_trailBG = transform.FindChild("0_TrailBackground").GetComponent<UIContainer>();
	}
	
	public void SetTrailName(string trailName)
	{
		_trailName.SetText(trailName);
	}
	
	/// <summary>
	/// Counts below 10 get one leading zero, e.g. 7 becomes "07". A count of exactly 10 turns both
	/// labels yellow and shows the background with CompleteBG, whatever SetBackground chose
	/// earlier.
	/// </summary>
	public void SetTrailIdols(int idols)
	{
		string idolFormatted = idols.ToString(); 
		if(idols < 10)
		{
			idolFormatted = "0"+idols.ToString();
		}
		if (idols == 10)
		{
			_trailName.SetTextColor(Color.yellow);
			_idols.SetTextColor(Color.yellow);
			_trailBG.SetDisplay(true);
			_trailBG.Style.normal.background = CompleteBG;
		}
		_idols.SetText(idolFormatted);
	}
	
	public void SetBackground(bool show)
	{
		_trailBG.SetDisplay(show);
	}
}

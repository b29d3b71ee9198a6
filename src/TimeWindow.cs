/*
 * Serializable model of a time window holding its bounds as text and as DateTime; ToString prints
 * the text.
 */
using System;

[Serializable]
public class TimeWindow : AbstractModel
{
	public DateTime StartDateTime;
	public DateTime EndDateTime;

	public string Start = string.Empty;
	public string End = string.Empty;
	
	public TimeWindow() {}
	
	public override string ToString()
	{
		return string.Format("[TimeWindow] {0} - {1}", Start, End);
	}
}

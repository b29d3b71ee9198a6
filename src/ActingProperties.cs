/*
 * Holds one flag and round-trips it through a semicolon-terminated text form. ToString writes "1;"
 * or "0;", and the string constructor reads back the first field.
 */
using System;
using System.Text;
using System.Globalization;
public class ActingProperties:AiProperties
{
	public bool lookAround_SnapOnGround;
	
	public ActingProperties(bool lookAround_SnapOnGround)
	{
		this.lookAround_SnapOnGround=lookAround_SnapOnGround;
	}

	public ActingProperties(string str)
	{
		string[] splited=str.Split(new Char[]{';'});
		int idx=0;
		// Only the integer 1 means true, and any other integer means false; int.Parse throws on a
		// non-integer field.
		lookAround_SnapOnGround=(int.Parse(splited[idx++], CultureInfo.InvariantCulture)==1);
	}

	public override string ToString()
	{
		return (new StringBuilder()).Append(lookAround_SnapOnGround?1:0).Append(';').ToString();
	}
}

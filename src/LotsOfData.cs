/*
 * Declares three DataComponentAccessor subclasses that each hold four ints, six floats and five
 * strings, with every field marked [MQ].
 */
using A2m.Server;

public class LotsOfData : DataComponentAccessor
{
	[MQ]public int i0;
	[MQ]public int iAnIntegerwithQuiteALongNameWayTooLongActually;
	[MQ]public int i1;
	[MQ]public int i2;
	[MQ]public float f0;
	[MQ]public float f1;
	[MQ]public float f2;
	[MQ]public float f3;
	[MQ]public float f4;
	[MQ]public float f5;
	[MQ]public string sz0;
	[MQ]public string sz1;
	[MQ]public string sz2;
	[MQ]public string sz3;
	[MQ]public string sz4;
}
/// <summary>
/// Differs from LotsOfData only in the name of its second int, which drops the word "Way".
/// </summary>
public class LotsOfData2 : DataComponentAccessor
{
	[MQ]public int i0;
	[MQ]public int iAnIntegerwithQuiteALongNameTooLongActually;
	[MQ]public int i1;
	[MQ]public int i2;
	[MQ]public float f0;
	[MQ]public float f1;
	[MQ]public float f2;
	[MQ]public float f3;
	[MQ]public float f4;
	[MQ]public float f5;
	[MQ]public string sz0;
	[MQ]public string sz1;
	[MQ]public string sz2;
	[MQ]public string sz3;
	[MQ]public string sz4;
}
/// <summary>
/// Field for field, names included, the same as LotsOfData2.
/// </summary>
public class LotsOfData3 : DataComponentAccessor
{
	[MQ]public int i0;
	[MQ]public int iAnIntegerwithQuiteALongNameTooLongActually;
	[MQ]public int i1;
	[MQ]public int i2;
	[MQ]public float f0;
	[MQ]public float f1;
	[MQ]public float f2;
	[MQ]public float f3;
	[MQ]public float f4;
	[MQ]public float f5;
	[MQ]public string sz0;
	[MQ]public string sz1;
	[MQ]public string sz2;
	[MQ]public string sz3;
	[MQ]public string sz4;
}

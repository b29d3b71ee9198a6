/// <summary>
/// Keeps a float alongside a minimum and maximum that default to 0 and 1; the value may leave that
/// range until Clip pulls it back.
/// </summary>
public class RangeFloat
{
	private float _value;
	
	private float _minval ;
	
	private float _maxval ;
	
	public RangeFloat() 
	{ 
		_value = 0; 
		_minval = 0; 
		_maxval = 1; 
	}
	
	public RangeFloat(float val, float minval, float maxval) 
	{ 
		_value = val; 
		_minval = minval; 
		_maxval = maxval; 
	}
	
	public RangeFloat(RangeFloat rf)
	{
		_value = rf.Value;
		_minval = rf.Min;
		_maxval = rf.Max;
	}
	
	public float Min
	{
		get { return _minval; }

		set { _minval = value; }
	}
	
	public float Max
	{
		get { return _maxval; }
		set { _maxval = value; }
	}
	
	public float Value
	{
		get
		{
			return _value;
		}
		
		set
		{
			_value = value;
		}
	}
	
	public override string ToString()
	{
		return _value.ToString()+ " " + _minval.ToString() + " " + _maxval.ToString();
	}
	
	/// <summary>
	/// If min exceeds max, max wins: value 0 in range [3,2] first becomes 3, then 2.
	/// </summary>
	public void Clip()
	{
		if (_value < _minval)
		{
			Value = _minval;
		}
		if (_value > _maxval)
		{
			Value = _maxval;
		}
	}
}

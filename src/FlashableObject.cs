using UnityEngine;

// Swings an object's colour between two colours: each half-cycle (colorA to colorB or back) lasts
// speed seconds, for cycleNeeded half-cycles (-1: until stopped).
public class FlashableObject
{
	public delegate void OnFlashableDone();

	private bool _needToUpdate = false;
	private bool _smoothFPSTransition = false;
	private bool _keepEndColor = false;
	private float _speed = 0;
	private Color _colorA;
	private Color _colorB;
	private float _updatedTime = 0;
	private int _cycleNeeded = 0;
	private IFlashableObject _objectToFlash = null;
	private OnFlashableDone _onDone = null;

	public bool IsFlashing { get { return _needToUpdate; } }

	public void Update(float deltaTime)
	{
		if (!_needToUpdate)
			return;

		if (_cycleNeeded != -1 && (int)(_updatedTime / _speed) >= _cycleNeeded)
		{
			// A kept end colour is the one the last half-cycle ended on.
			Finish(_keepEndColor && _cycleNeeded % 2 == 1 ? _colorB : _colorA);
			return;
		}

		if (_smoothFPSTransition)
			deltaTime = Mathf.Min(deltaTime, 0.016666668f);

		_updatedTime += deltaTime;
		float t = Mathf.PingPong(_updatedTime, _speed) / _speed;
		_objectToFlash.ISetColor(Color.Lerp(_colorA, _colorB, t));
	}

	// A flash already running keeps going; stop it first to start another.
	public void Start(int cycleNeeded, Color colorA, Color colorB, float speed, IFlashableObject objectToFlash,
	                  bool keepEndColor = false, bool smoothFPSTransition = false, OnFlashableDone onDone = null)
	{
		if (_needToUpdate)
			return;

		_needToUpdate = true;
		_cycleNeeded = cycleNeeded;
		_colorA = colorA;
		_colorB = colorB;
		_speed = speed;
		_objectToFlash = objectToFlash;
		_keepEndColor = keepEndColor;
		_smoothFPSTransition = smoothFPSTransition;
		_onDone = onDone;
		_updatedTime = 0;
		_objectToFlash.ISetColor(colorA);
	}

	public void Stop()
	{
		if (!_needToUpdate)
			return;

		_needToUpdate = false;
		if (!_keepEndColor)
			_objectToFlash.ISetColor(_colorA);
	}

	private void Finish(Color endColor)
	{
		_needToUpdate = false;
		_objectToFlash.ISetColor(endColor);
		if (_onDone != null)
			_onDone();
	}
}

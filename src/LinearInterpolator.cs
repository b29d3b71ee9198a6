/*
 * Moves a point from fromPos toward toPos at constant speed. Example: from (0,0,0) to (3,4,0) at
 * speed 2, the distance is 5, the duration 2.5 and the velocity (1.2,1.6,0). update(dt) gives the
 * position after dt, and done reports when dt reaches the duration.
 */
using System;

public class LinearInterpolator {

	public LinearInterpolator(vector3 fromPos, vector3 toPos, float speed) {
		this.fromPos = fromPos;
		float dx = toPos.x - fromPos.x;
		float dy = toPos.y - fromPos.y;
		float dz = toPos.z - fromPos.z;
		float distance = (float)Math.Sqrt(dx * dx + dy * dy + dz * dz);
		// A speed of zero or less gives zero duration and zero velocity, so update stays at
		// fromPos and done is true at once.
		_duration = speed > 0 ? distance / speed : 0;
		_vx = _duration != 0 ? dx / _duration : 0;
		_vy = _duration != 0 ? dy / _duration : 0;
		_vz = _duration != 0 ? dz / _duration : 0;
	}
	
	public float duration() {
		return _duration;
	}
	
	public vector3 update(float dt) {
		return new vector3( fromPos.x + dt * _vx, fromPos.y + dt * _vy, fromPos.z + dt * _vz );
	}
	
	public bool done(float dt) {
		return dt >= _duration;
	}

	private float _duration;
	private float _vx;
	private float _vy;
	private float _vz;
	private vector3 fromPos;
}

/*
 * Moves a point along a straight line between two positions with a trapezoidal speed profile:
 * accelerate, cruise, then decelerate. When the distance is too short to reach full speed, the
 * profile becomes a triangle. update takes the time elapsed since the start.
 */
using System;

public class TrapezoidalVelocityProfile {
	
	private float _duration= 0.0f;
	
	private vector3 fromPos;
	private vector3 toPos;
	private vector3 currentPos;
	private float _speed;
	private float _accel;
	
	private float t_s; //duration of acceleration
	private float d_s; //distance of accelration
	
	private float t_d; //duration of deceleration
	private float d_d; //distance of deceleration
	
	private vector3 norm;
	
	public TrapezoidalVelocityProfile(vector3 fromPos, vector3 toPos, float speed, float accel) {
		_speed = speed;
		_accel = accel;
		
		this.fromPos = fromPos;
		this.toPos = toPos;
		
		float dx = toPos.x - fromPos.x;
		float dy = toPos.y - fromPos.y;
		float dz = toPos.z - fromPos.z;
		float length = (float) Math.Sqrt(dx*dx + dy*dy + dz*dz);
		
		norm = new vector3(dx / length, dy / length, dz / length);
		
		// Example: speed 4 and accel 2 give t_s 2 and d_s 4. A length of 10 leaves 2 to cruise, so
		// t_d is 2.5 and the duration is 4.5.
		t_s = accel > 0.0f ? speed / accel : 0.0f;
		d_s = 0.5f * speed * t_s;
		
		float d_total = length - 2 * d_s;
		// Too short to reach full speed: ramp for sqrt(length/accel) and decelerate from that
		// lower peak. For example, length 6 and accel 2 give about 1.73 seconds.
		if(d_total < 0) {
			t_d = (float) Math.Sqrt(length / accel);
			d_d = accel * (float) Math.Pow(t_d, 2) / 2;
			
			_duration = t_d * 2;
			_speed = t_d * accel;
		} else {
			t_d = d_total / speed + t_s;
			d_d = d_s + speed * (t_d - t_s);
			_duration = t_s * 2 + d_total / speed;
		}
	}
	
	public float duration() {
		return _duration;
	}
	
	public vector3 update(float dt) {
		
		if(dt < t_d && dt < t_s) { //acceleration - phase
			float di = 0.5f * dt * dt * _accel;
			currentPos = new vector3(fromPos.x + norm.x * di, fromPos.y + norm.y * di, fromPos.z + norm.z * di);
		} else if(dt > t_d && dt < _duration) { //deceleration - phase
			float rel_t = dt - t_d;
			float di = d_d + _speed * rel_t - 0.5f * _accel * rel_t * rel_t;
			currentPos = new vector3(fromPos.x + norm.x * di, fromPos.y + norm.y * di, fromPos.z + norm.z * di);
		} else if (dt >= t_s && dt <= t_d) { //cruise-phase
			float di = d_s + _speed * (dt - t_s);
			currentPos = new vector3(fromPos.x + norm.x * di, fromPos.y + norm.y * di, fromPos.z + norm.z * di);
		} else {
			currentPos = toPos;
		}
		
		return currentPos;
	}
	
	public bool done(float dt) {
		return dt >= _duration;
	}
}

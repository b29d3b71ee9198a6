using System;

// The simulation's own mutable 3D vector (shared with the AI and physics code), kept apart from the engine's Vector3.
public class vector3
{
	public float x;
	public float y;
	public float z;

	public vector3(float x, float y, float z)
	{
		this.x = x;
		this.y = y;
		this.z = z;
	}

	public vector3(vector3 other) : this(other.x, other.y, other.z)
	{
	}

	public float GetLength()
	{
		return (float)Math.Sqrt(x * x + y * y + z * z);
	}

	public float GetSquareLength()
	{
		return x * x + y * y + z * z;
	}

	public static vector3 operator +(vector3 a, vector3 b)
	{
		return new vector3(a.x + b.x, a.y + b.y, a.z + b.z);
	}

	public static vector3 operator -(vector3 a, vector3 b)
	{
		return new vector3(a.x - b.x, a.y - b.y, a.z - b.z);
	}

	public static vector3 operator *(vector3 a, float s)
	{
		return new vector3(a.x * s, a.y * s, a.z * s);
	}

	public static vector3 operator *(float s, vector3 a)
	{
		return a * s;
	}

	// Per-axis product, as the spring uses with a per-axis stiffness.
	public static vector3 operator *(vector3 a, vector3 b)
	{
		return new vector3(a.x * b.x, a.y * b.y, a.z * b.z);
	}

	public override string ToString()
	{
		return "(" + x + ", " + y + ", " + z + ")";
	}
}

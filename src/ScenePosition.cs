/*
 * An integer grid cell with value equality, adjacency tests and a half-open range test.
 */
using System;
using UnityEngine;

public struct ScenePosition : IEquatable<ScenePosition>
{
	public enum NeighborType
	{
		Horizontal,
		Vertical,
		HorizontalAndVertical
	}

	public int X;
	public int Y;

	public ScenePosition(int x, int y)
	{
		X = x;
		Y = y;
	}

	public ScenePosition(ScenePosition pos)
	{
		X = pos.X;
		Y = pos.Y;
	}

	// whole cells: the cast truncates toward zero, as the callers' own (int) casts do
	public ScenePosition(Vector3 pos)
	{
		X = (int)pos.x;
		Y = (int)pos.y;
	}

	public static bool AreNeighbors(ScenePosition a, ScenePosition b, NeighborType neighborType)
	{
		// Only cells one step apart along one axis count, so (2,3) and (3,3) are horizontal
		// neighbours, (2,3) and (3,4) are diagonal and neither, and a cell is never its own
		// neighbour.
		bool horizontal = a.Y == b.Y && Math.Abs(a.X - b.X) == 1;
		bool vertical = a.X == b.X && Math.Abs(a.Y - b.Y) == 1;
		switch (neighborType)
		{
			case NeighborType.Horizontal: return horizontal;
			case NeighborType.Vertical: return vertical;
			// HorizontalAndVertical falls here and accepts either kind.
			default: return horizontal || vertical;
		}
	}

	// min inclusive, max exclusive
	public static bool IsInInterval(ScenePosition pos, ScenePosition min, ScenePosition max)
	{
		// With min (0,0) and max (4,4), (3,3) is inside and (4,0) is not.
		return pos.X >= min.X && pos.X < max.X && pos.Y >= min.Y && pos.Y < max.Y;
	}

	public static bool operator ==(ScenePosition a, ScenePosition b) { return a.X == b.X && a.Y == b.Y; }
	public static bool operator !=(ScenePosition a, ScenePosition b) { return !(a == b); }
	public bool Equals(ScenePosition other) { return this == other; }
	public override bool Equals(object obj) { return obj is ScenePosition && Equals((ScenePosition)obj); }
	/// <summary>
	/// (1,2) hashes to 7919 + 2 = 7921; cells equal under == always hash alike.
	/// </summary>
	public override int GetHashCode() { return X * 7919 + Y; }
	public override string ToString() { return "(" + X + "," + Y + ")"; }
}

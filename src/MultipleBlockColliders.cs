using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Merges grid blocks into rectangular colliders, scanning columns left to right and growing
/// rectangles in X while their Y range repeats.
/// </summary>
public class MultipleBlockColliders
{
	class Rectangle
	{
		public int minX;
		public int minY;
		public int maxX;
		public int maxY;
		
		/// <summary>
		/// A rectangle starts as a single cell; max values are inclusive.
		/// </summary>
		public Rectangle(ScenePosition position)
		{
			minX = position.X;
			maxX = position.X;
			minY = position.Y;
			maxY = position.Y;
		}
		
		public void ExtendX()
		{
			++maxX;
		}
		
		public void ExtendY()
		{
			++maxY;
		}
		
		/// <summary>
		/// Only an exact Y match lets a rectangle continue into the next column.
		/// </summary>
		public bool HasSameRangeY(Rectangle rect)
		{
			return ((minY == rect.minY) && (maxY == rect.maxY));
		}
	}

	class ScenePositionSorter : IComparer<ScenePosition>
	{
		// 0 = pos1 and pos2 are sorted,
		// -1 = pos1 is before pos2,
		// +1 = pos1 is after pos2
		int IComparer<ScenePosition>.Compare(ScenePosition pos1, ScenePosition pos2)
		{
			// For simple sorting alg, only x, then y, sorting necessary

			// First order by x
			if (pos1.X < pos2.X)
			{
				return -1;
			}
			else if (pos1.X > pos2.X)
			{
				return 1;
			}
			
			// If x is the same, order by y
			if (pos1.Y < pos2.Y)
			{
				return -1;
			}
			else if (pos1.Y > pos2.Y)
			{
				return 1;
			}

			return 0;
		}
	}
	
	private List<ScenePosition> _positions;
	
	public MultipleBlockColliders()
	{
		_positions = new List<ScenePosition>();
	}

	public MultipleBlockColliders(List<ScenePosition> positions)
	{
		// Keeps the caller's list; GenerateColliders sorts it in place.
		_positions = positions;
	}
	
	public void AddBlock(ScenePosition pos)
	{
		_positions.Add(pos);
	}
	
	// Assumption: Three loops greedy algorithm
	// Find top left tile, extend until either single column,
	// then continue into new column as far as possible.
	// Record columns that stop extending, record as rect when complete.
	// Move onto next tile, ignoring all previous ones.
	public List<Collider2D> GenerateColliders()
	{
		List<Collider2D> colliders = new List<Collider2D>();

		if (_positions.Count == 0)
		{
			return colliders;
		}

		List<Rectangle> allCompleteRects = new List<Rectangle>();
		List<Rectangle> inProgressRects = new List<Rectangle>();

		// Sort positions so rectangles can be found, ordered correctly
		_positions.Sort(new ScenePositionSorter());
		
		// Overwritten on the first pass before being read.
		ScenePosition prevPos = new ScenePosition();
		Rectangle rectInProgress = null;
		for (int i = 0; i < _positions.Count; i++)
		{
			ScenePosition pos = _positions[i];
			if (i == 0)
			{
				// Initial case
				rectInProgress = new Rectangle(pos);
			}
			else if (pos.X == prevPos.X) // Same column case
			{
				// A gap in Y closes the current vertical run; duplicate positions also start a new
				// run.
				if (pos.Y == prevPos.Y + 1) // Adjacent column case
				{
					rectInProgress.ExtendY();
				}
				else // Non adjacent, so finish adding to current column
				{
					inProgressRects.Add(rectInProgress);
					rectInProgress = new Rectangle(pos);
				}
			}
			else // New column case
			{
				inProgressRects.Add(rectInProgress);

				// See if columns must be terminated
				UpdateAfterColumnCompletion(inProgressRects, allCompleteRects, colliders);
				
				// A gap between columns means no open rectangle can continue, so all are emitted.
				if (pos.X != prevPos.X + 1)
				{
					// Terminate all rects not in a column
					foreach (Rectangle rect in allCompleteRects)
					{
						// Max plus one converts inclusive cell bounds to exclusive edges.
						colliders.Add(new Collider2D(rect.minX, rect.minY,
							rect.maxX + 1, rect.maxY + 1));
					}
					allCompleteRects.Clear();
				}
				
				inProgressRects.Clear();

				// Begin next column
				rectInProgress = new Rectangle(pos);
			}
			prevPos = pos;
		}
		// The last column is never closed inside the loop, so it is finalised here.
		inProgressRects.Add(rectInProgress);
		UpdateAfterColumnCompletion(inProgressRects, allCompleteRects, colliders);
		
		foreach (Rectangle rect in allCompleteRects)
		{
			colliders.Add(new Collider2D(rect.minX, rect.minY,
				rect.maxX + 1, rect.maxY + 1));
		}

		return colliders;
	}
	
	/// <summary>
	/// Open rectangles whose Y range matches a run in the new column extend by one in X; the rest
	/// are emitted. Unmatched runs become new open rectangles.
	/// </summary>
	private void UpdateAfterColumnCompletion(List<Rectangle> rectsInColumn, List<Rectangle> inProgress, List<Collider2D> colliders)
	{
		List<Rectangle> completedRects = new List<Rectangle>();
		List<Rectangle> extendedRects = new List<Rectangle>();
		List<Rectangle> checkedInProgress = new List<Rectangle>();
		foreach (Rectangle inProgressRect in inProgress)
		{
			bool matchesBlock = false;
			foreach (Rectangle rectInColumn in rectsInColumn)
			{
				if (inProgressRect.HasSameRangeY(rectInColumn))
				{
					matchesBlock = true;
					checkedInProgress.Add(rectInColumn);
					break;
				}
			}
			
			if (matchesBlock)
			{
				extendedRects.Add(inProgressRect);
			}
			else
			{
				completedRects.Add(inProgressRect);
			}
		}
		
		foreach (Rectangle rect in completedRects)
		{
			colliders.Add(new Collider2D(rect.minX, rect.minY,
				rect.maxX + 1, rect.maxY + 1));
			// Removal is after iteration because the list cannot change while being enumerated.
			inProgress.Remove(rect);
		}
		
		foreach (Rectangle rect in inProgress)
		{
			if (extendedRects.Contains(rect))
			{
				rect.ExtendX();
			}
		}

		// Runs already matched were absorbed by extending an open rectangle and must not be added
		// twice.
		foreach (Rectangle rect in rectsInColumn)
		{
			if (!checkedInProgress.Contains(rect))
			{
				inProgress.Add(rect);
			}
		}
	}
}

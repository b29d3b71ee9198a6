using UnityEngine;
using System.Collections;
using System;
using System.Collections.Generic;
using System.Diagnostics;

/// <summary>
/// Runs queued coroutines a step at a time, limiting each frame by a time budget in microseconds
/// and an optional count cap.
/// </summary>
public class CoroutineManager
{
	public int Budget = 2000;
	public int MaxCoroutines = -1;

	private Queue<IEnumerator> _executionList = new Queue<IEnumerator>();
	private Queue<IEnumerator> _waitingList = new Queue<IEnumerator>();
	private HashSet<IEnumerator> _blockingCoroutines = new HashSet<IEnumerator>();

	public CoroutineManager()
	{
		// Probes whether Stopwatch works on this runtime. If it fails, Budget is -1, which turns
		// off the time limit.
		try
		{
			Stopwatch sw = new Stopwatch();
			double result = sw.Elapsed.TotalMilliseconds;
			if (result > 0.0)
				result = 0.0;
		}
		catch (Exception ex)
		{
			UnityEngine.Debug.LogWarning("Stopwatch strategy for CoroutineManager is not available:" + ex);
			Budget = -1;
		}
	}

	public IEnumerator ManageCoroutine(IEnumerator coroutine, bool blocking)
	{
		if (blocking)
		{
			_blockingCoroutines.Add(coroutine);
		}

		_waitingList.Enqueue(coroutine);

		// A blocking caller waits here until the managed coroutine finishes and is removed from
		// the blocking set.
		while (_blockingCoroutines.Contains(coroutine))
			yield return null;
	}

	

	/// <summary>
	/// Update is called once per frame
	/// </summary>
	public void Update()
	{
		int _frameBudget = Budget;
		int count = 0;
		// Only coroutines queued before this frame advance, so a coroutine requeued during the
		// frame is not stepped twice.
		int execCount = _executionList.Count;
		IEnumerator current;

		// Advanced current coroutines.
		while ((_frameBudget > 0 || Budget <= 0) &&
		(MaxCoroutines <= 0 || count < MaxCoroutines) &&
		count < execCount)
		{
			current = _executionList.Dequeue();
			AdvanceAndRequeue(current, ref _frameBudget);

			count++;
		}

		// Schedule new coroutines.
		while ((_frameBudget > 0 || Budget <= 0) &&
			(MaxCoroutines <= 0 || count < MaxCoroutines) &&
			_waitingList.Count > 0)
		{
			current = _waitingList.Dequeue();
			AdvanceAndRequeue(current, ref _frameBudget);

			count++;
		}
	}

	private void AdvanceAndRequeue(IEnumerator current, ref int _frameBudget)
	{
		if (AdvanceCoroutine(current, ref _frameBudget))
		{
			// This coroutine is not done executing, so we enqueue it for next time.
			_executionList.Enqueue(current);
		}
		else
		{
			// This coroutine is done and it's a blocking coroutine. 
			// Now that this coroutine is done it is time to signal it is over.
			_blockingCoroutines.Remove(current);
		}
	}

	/// <summary>
	/// Advances a coroutine execution and subtracts the consumed budget from the coroutine manager.
	/// </summary>
	/// <param name="coroutine">Coroutine to queue.</param>
	/// <param name="budget">budget allowed for this call.</param>
	private bool AdvanceCoroutine(IEnumerator coroutine, ref int budget)
	{
		Stopwatch sw = Stopwatch.StartNew();
		bool result = coroutine.MoveNext();
		double timeElapsed = sw.Elapsed.TotalMilliseconds;

		// Budget is in microseconds: 0.3 ms elapsed costs 300. A single step can overshoot and
		// drive the budget below zero.
		budget -= (int)(timeElapsed * 1000.0);

		return result;
	}
}

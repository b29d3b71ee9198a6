/*
 * Queues prefab instantiation requests and passes each new GameObject to a callback, through
 * coroutines the caller must run, for example with StartCoroutine. The public overloads wrap the
 * prefab, with or without a position and rotation, in a job for one private coroutine. Outside the
 * editor that coroutine waits for the shared _mActiveThread slot, instantiates, then waits until
 * its job ID is recorded as completed. All state is static and shared by every caller.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.Threading;

public static class InstantiationManager
{
	
	private class Job
	{
		private static int _msJobID = 0;
		
		private int _mJobID;
		public int JobID{get{return _mJobID;}}
		
		public GameObject _mPrefab;
		
		public Job(GameObject aPrefab)
		{
			// Pre-increment makes the first job ID 1, so the starting _mCompletedJobID of 0
			// matches no job.
			_mJobID = ++_msJobID;
			_mPrefab = aPrefab;
		}
	}
	
	private class PositionedJob : Job
	{
		public Vector3 _mPosition;
		public Quaternion _mRotation;
		
		public PositionedJob(GameObject aPrefab, Vector3 aPos, Quaternion aRot) : base(aPrefab)
		{
			_mPosition = aPos;
			_mRotation = aRot;
		}
	}

	public delegate void InstantiationCB(GameObject aTheNewlyCreatedInstance, object aArgs);

    private static Queue<Job> _mThreadQueue = new Queue<Job>();

    private static Thread _mActiveThread = null;

    private static GameObject _mObjectInstantiated = null;

    private static int _mCompletedJobID = 0;

	public static IEnumerator Instantiate(GameObject aPrefab, InstantiationCB aCallback)
    {
		return Instantiate(aPrefab, aCallback, null);
    }
	
	public static IEnumerator Instantiate(GameObject aPrefab, InstantiationCB aCallback, object aArgs)
    {
        Job lNewJob = new Job(aPrefab);
		return Instantiate(lNewJob, aCallback, aArgs);
    }
	
	public static IEnumerator Instantiate(GameObject aPrefab, Vector3 aPos, Quaternion aRot, InstantiationCB aCallback)
    {
		return Instantiate(aPrefab, aPos, aRot, aCallback, null);
    }
	
	public static IEnumerator Instantiate(GameObject aPrefab, Vector3 aPos, Quaternion aRot, InstantiationCB aCallback, object aArgs)
    {
        Job lNewJob = new PositionedJob(aPrefab, aPos, aRot);
		return Instantiate(lNewJob, aCallback, aArgs);
    }
	
	private static IEnumerator Instantiate(Job job, InstantiationCB aCallback, object aArgs)
	{
        // This body is an iterator, so even the enqueue only happens when the caller first
        // advances the enumerator.
        _mThreadQueue.Enqueue(job);

        if (!Application.isEditor)
        {
            while (_mActiveThread != null)	// Wait for a possible other thread to be thrown
            {
                yield return null;
            }
            if (_mActiveThread == null) // If it is still null, it was our own thread so we got to throw it
            {
                _mActiveThread = Thread.CurrentThread;
                InstantiationThreadMethod();
            }

            // Wait until the thread job is fully executed
            while (_mCompletedJobID != job.JobID)
            {
                yield return null;
            }
            _mActiveThread = null;

            // The callback receives the shared _mObjectInstantiated, which is the instance from
            // the most recently run job.
            aCallback(_mObjectInstantiated, aArgs);
        }
		else // On Editor, do not Thread
		{
			InstantiationThreadMethod();
			aCallback(_mObjectInstantiated, aArgs);
		}
	}

    private static void InstantiationThreadMethod()
    {
        // Takes the oldest queued job, which is not necessarily the one whose coroutine made this
        // call.
        Job lJobInfo = _mThreadQueue.Dequeue();

        if (lJobInfo is PositionedJob)
        {
            PositionedJob lPosJobInfo = (PositionedJob)lJobInfo;
            _mObjectInstantiated = (GameObject)Object.Instantiate(lPosJobInfo._mPrefab, lPosJobInfo._mPosition, lPosJobInfo._mRotation);
        }
        else
        {
            _mObjectInstantiated = (GameObject)Object.Instantiate(lJobInfo._mPrefab);
        }

        _mCompletedJobID = lJobInfo.JobID;
    }
}

/*
 * Keeps one lazily created CoroutineManager per CoroutineType and ticks every created manager from
 * this component's Update. Start registers the factory in GameFlow and stores preset parameters,
 * which GetManager applies to a type the first time it is requested.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Linq;

public class CoroutineManagerFactory : MonoBehaviour
{
	public enum CoroutineType
	{
		CombineMesh
	};

	private Dictionary<CoroutineType, CoroutineManager> _coroutineManagers = new Dictionary<CoroutineType, CoroutineManager>();
	private Dictionary<CoroutineType, CRMParams> _initParameters = new Dictionary<CoroutineType, CRMParams>();
	private List<CoroutineManager> _managerList = new List<CoroutineManager>();

	public class CRMParams
	{
		public int BudgetMicroseconds;
		public int BudgetCoroutines;

		public CRMParams(int microsecs, int coroutines)
		{
			this.BudgetMicroseconds = microsecs;
			this.BudgetCoroutines = coroutines;
		}
	}

	void Start()
	{
		GameFlow.CoroutineManagerFactory = this;
		// CombineMesh gets 500 microseconds of stepping per frame and no cap on the number of
		// coroutines.
		_initParameters[CoroutineType.CombineMesh] = new CRMParams(500, -1);
	}

	private void AddManager(CoroutineType type, CoroutineManager manager)
	{
		_coroutineManagers.Add(type, manager);
		// The list is rebuilt from the dictionary values, so Update loops over a plain list.
		_managerList = _coroutineManagers.Values.ToList();
	}

	public CoroutineManager GetManager(CoroutineType type)
	{
		if (!_coroutineManagers.ContainsKey(type))
		{
			CoroutineManager newManager = new CoroutineManager();
			// Types without preset parameters keep the CoroutineManager defaults.
			if (_initParameters.ContainsKey(type))
			{
				var parameters = _initParameters[type];
				newManager.Budget = parameters.BudgetMicroseconds;
				newManager.MaxCoroutines = parameters.BudgetCoroutines;
			}

			AddManager(type, newManager);
			GameFlow.Log(string.Format("Added coroutine type {0} to the CoroutineManagerFactory", type.ToString()));
		}

		return _coroutineManagers[type];
	}

	public void Update()
	{
		for (int i = 0; i < _managerList.Count; i++)
		{
			_managerList[i].Update();
		}
	}

}

/*
 * Points GameFlow.SetController at this component while it is active and clears it on disable.
 */
using UnityEngine;
using A2m.Common.ContainerData;

public class SetController : MonoBehaviour
{
	private void Awake()
	{
		GameFlow.SetController = this;
	}

	private void OnEnable()
	{
		GameFlow.SetController = this;
	}

	private void OnDisable()
	{
		GameFlow.SetController = null;
	}
}

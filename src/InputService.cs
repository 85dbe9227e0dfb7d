/*
 * A Unity service component that marks itself initialized as soon as its initialization coroutine
 * runs.
 */
using System.Collections;
using UnityEngine;
using LaundryBear;
using static LaundryBear.ServiceLocator;

public class InputService : MonoBehaviour, IService {
	public string Name => "Input Service";
	public  ServiceInitializationStatus InitializationStatus { get; private set; }
	public IEnumerator Initialize() {
		// Set before yield break, so initialization finishes on the coroutine's first step.
		InitializationStatus = ServiceInitializationStatus.INITIALIZED;
		yield break;
	}
}

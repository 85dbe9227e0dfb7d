/*
 * Loads and unloads Addressables scenes and assets and records each loaded scene's SceneInstance
 * in a dictionary so it can be unloaded later. Each Addressables request first waits for the last
 * tracked one to finish, so two tracked requests never run together. Synchronous methods block
 * with WaitForCompletion, while async ones hand back a yield instruction or handle for coroutines.
 * A scene named emptyScene skips Addressables and goes through SceneManager, and single-mode loads
 * clear SceneData.instance first. Initialize hooks the unload callback that prunes stale
 * dictionary entries.
 */
using System.Collections;
using System.Collections.Generic;
using LaundryBear;
using static LaundryBear.ServiceLocator;
using UnityEngine;
using UnityEngine.AddressableAssets;
using UnityEngine.ResourceManagement.AsyncOperations;
using UnityEngine.ResourceManagement.ResourceProviders;
using UnityEngine.SceneManagement;

public class SceneService : MonoBehaviour, IService
{
	/// <summary>
	/// Lets a coroutine yield on an Addressables handle, resuming once the handle reports IsDone;
	/// Handle then gives access to the result.
	/// </summary>
	public class AddressableYield<T> : CustomYieldInstruction
	{
		private AsyncOperationHandle<T> m_handle;

		public override bool keepWaiting => !m_handle.IsDone;

		public AsyncOperationHandle<T> Handle => m_handle;

		public AddressableYield(AsyncOperationHandle<T> handle)
		{
			m_handle = handle;
		}
	}

	/// <summary>
	/// Same idea for a plain SceneManager AsyncOperation, used when emptyScene is loaded
	/// asynchronously.
	/// </summary>
	public class SceneLoadYield : CustomYieldInstruction
	{
		private AsyncOperation m_asyncOp;

		public override bool keepWaiting => !m_asyncOp.isDone;

		public AsyncOperation AsyncOp => m_asyncOp;

		public SceneLoadYield(AsyncOperation asyncOp)
		{
			m_asyncOp = asyncOp;
		}
	}

	/// <summary>
	/// Holds a default handle until the first request; IsValid is false for it, so the overlap
	/// check skips it.
	/// </summary>
	private AsyncOperationHandle m_lastAsyncRequest;

	/// <summary>
	/// Keys depend on how a scene was loaded: LoadScene uses the requested path,
	/// OnAsyncLoadComplete uses the loaded scene's name, and both unload methods look up by path.
	/// </summary>
	private Dictionary<string, SceneInstance> m_sceneInstances = new Dictionary<string, SceneInstance>();

	public string Name => "Scene Service";

	public ServiceInitializationStatus InitializationStatus { get; private set; }

	public IEnumerator Initialize()
	{
		SceneManager.sceneUnloaded += SceneManager_sceneUnloaded;
		InitializationStatus = ServiceInitializationStatus.INITIALIZED;
		yield break;
	}

	private void SceneManager_sceneUnloaded(Scene scene)
	{
		// Removing by name alone misses entries keyed by path, so any entry whose instance holds
		// the unloaded scene is removed as well.
		m_sceneInstances.Remove(scene.name);
		// Keys are collected first because changing a Dictionary while enumerating it throws.
		List<string> staleKeys = new List<string>();
		foreach (KeyValuePair<string, SceneInstance> entry in m_sceneInstances)
		{
			if (entry.Value.Scene == scene)
			{
				staleKeys.Add(entry.Key);
			}
		}
		foreach (string key in staleKeys)
		{
			m_sceneInstances.Remove(key);
		}
	}

	public void LoadScene(string path, LoadSceneMode mode)
	{
		ClearSceneDataInstance(mode);
		if (!HandleEmptyScene(path))
		{
			CheckForOverlappingRequests();
			AsyncOperationHandle<SceneInstance> asyncOperationHandle = Addressables.LoadSceneAsync(path, mode, activateOnLoad: true);
			m_lastAsyncRequest = asyncOperationHandle;
			// Blocks until the scene is loaded; the following Add throws if the same path is
			// already recorded.
			asyncOperationHandle.WaitForCompletion();
			m_sceneInstances.Add(path, asyncOperationHandle.Result);
		}
	}

	public CustomYieldInstruction LoadSceneAsync(string path, LoadSceneMode mode)
	{
		ClearSceneDataInstance(mode);
		if (HandleEmptyScene(path, out var yield))
		{
			return new SceneLoadYield(yield);
		}
		CheckForOverlappingRequests();
		AsyncOperationHandle<SceneInstance> asyncOperationHandle = Addressables.LoadSceneAsync(path, mode, activateOnLoad: true);
		m_lastAsyncRequest = asyncOperationHandle;
		// The instance is recorded only when loading completes, keyed by scene name rather than by
		// path.
		asyncOperationHandle.Completed += OnAsyncLoadComplete;
		return new AddressableYield<SceneInstance>(asyncOperationHandle);
	}

	private void OnAsyncLoadComplete(AsyncOperationHandle<SceneInstance> asyncOp)
	{
		m_sceneInstances.Add(asyncOp.Result.Scene.name, asyncOp.Result);
	}

	public void UnloadScene(string path)
	{
		CheckForOverlappingRequests();
		if (m_sceneInstances.TryGetValue(path, out var value))
		{
			AsyncOperationHandle<SceneInstance> asyncOperationHandle = Addressables.UnloadSceneAsync(value);
			m_lastAsyncRequest = asyncOperationHandle;
			// The entry is removed before waiting, so the dictionary no longer lists the scene
			// while it unloads.
			m_sceneInstances.Remove(path);
			asyncOperationHandle.WaitForCompletion();
		}
		else
		{
			Debug.LogWarning("Could not find scene instance for scane " + path);
		}
	}

	public AsyncOperationHandle<SceneInstance> UnloadSceneAsync(string path)
	{
		CheckForOverlappingRequests();
		if (m_sceneInstances.TryGetValue(path, out var value))
		{
			AsyncOperationHandle<SceneInstance> asyncOperationHandle = Addressables.UnloadSceneAsync(value);
			m_lastAsyncRequest = asyncOperationHandle;
			m_sceneInstances.Remove(path);
			return asyncOperationHandle;
		}
		Debug.LogWarning("Could not find scene instance for scane " + path);
		// The default handle is invalid, so callers must check IsValid before using it.
		return default(AsyncOperationHandle<SceneInstance>);
	}

	public AsyncOperationHandle<T> LoadAssetAsync<T>(string path)
	{
		CheckForOverlappingRequests();
		AsyncOperationHandle<T> result = Addressables.LoadAssetAsync<T>(path);
		m_lastAsyncRequest = result;
		return result;
	}

	public AsyncOperationHandle<T> LoadAsset<T>(string path)
	{
		CheckForOverlappingRequests();
		AsyncOperationHandle<T> asyncOperationHandle = Addressables.LoadAssetAsync<T>(path);
		m_lastAsyncRequest = asyncOperationHandle;
		asyncOperationHandle.WaitForCompletion();
		return asyncOperationHandle;
	}

	private void CheckForOverlappingRequests()
	{
		if (m_lastAsyncRequest.IsValid() && !m_lastAsyncRequest.IsDone)
		{
			m_lastAsyncRequest.WaitForCompletion();
		}
	}

	private bool HandleEmptyScene(string path)
	{
		// The match ignores case, so "EmptyScene" also matches; SceneManager.LoadScene with no
		// mode loads it in single mode whatever mode was asked for, and it is never added to the
		// dictionary.
		if (path.Equals("emptyScene", System.StringComparison.InvariantCultureIgnoreCase))
		{
			SceneManager.LoadScene(path);
			return true;
		}
		return false;
	}

	private bool HandleEmptyScene(string path, out AsyncOperation yield)
	{
		if (path.Equals("emptyScene", System.StringComparison.InvariantCultureIgnoreCase))
		{
			yield = SceneManager.LoadSceneAsync(path);
			return true;
		}
		yield = null;
		return false;
	}

	private void ClearSceneDataInstance(LoadSceneMode mode)
	{
		if (mode == LoadSceneMode.Single)
		{
			// Single mode replaces every loaded scene, so the old scene data reference would point
			// at unloaded content.
			SceneData.instance = null;
		}
	}
}

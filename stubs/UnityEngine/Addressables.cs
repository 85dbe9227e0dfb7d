// Stand-in for Unity's Addressables package (UnityEngine.AddressableAssets, UnityEngine.ResourceManagement.*): handles that complete at once, backed by AssetRegistry; written from how src/ calls it.
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.ResourceManagement.AsyncOperations;
using UnityEngine.ResourceManagement.ResourceProviders;
using UnityEngine.SceneManagement;

namespace UnityEngine.ResourceManagement.AsyncOperations
{
	public enum AsyncOperationStatus
	{
		None = 0,
		Succeeded = 1,
		Failed = 2
	}

	/// <summary>The operation behind a handle.</summary>
	internal sealed class AsyncOp
	{
		public object Result;
		public bool IsDone;
		public AsyncOperationStatus Status;
		public Exception OperationException;
		public bool Released;
		public string DebugName;

		public static AsyncOp Succeeded(object result, string name) => new AsyncOp { Result = result, IsDone = true, Status = AsyncOperationStatus.Succeeded, DebugName = name };

		public static AsyncOp Failed(Exception e, string name) => new AsyncOp { IsDone = true, Status = AsyncOperationStatus.Failed, OperationException = e, DebugName = name };
	}

	public struct AsyncOperationHandle : IEnumerator, IEquatable<AsyncOperationHandle>
	{
		internal readonly AsyncOp m_Op;

		internal AsyncOperationHandle(AsyncOp op) { m_Op = op; }

		private AsyncOp Op
		{
			get
			{
				if (!IsValid()) throw new Exception("Attempting to use an invalid operation handle");
				return m_Op;
			}
		}

		public bool IsValid() => m_Op != null && !m_Op.Released;

		public object Result => Op.Result;

		public bool IsDone => !IsValid() || m_Op.IsDone;

		public AsyncOperationStatus Status => Op.Status;

		public Exception OperationException => Op.OperationException;

		public float PercentComplete => IsDone ? 1f : 0f;

		public object WaitForCompletion() => IsValid() ? m_Op.Result : null;

		/// <summary>
		/// Adding a handler runs it at once, inside the subscription, because every operation here
		/// is already done; Addressables instead defers a handler added to a finished operation to
		/// a later update. Removing a handler does nothing here.
		/// </summary>
		public event Action<AsyncOperationHandle> Completed
		{
			add
			{
				if (!IsValid()) throw new Exception("Attempting to use an invalid operation handle");
				value?.Invoke(this);
			}
			remove { }
		}

		object IEnumerator.Current => IsValid() ? m_Op.Result : null;

		bool IEnumerator.MoveNext() => !IsDone;

		void IEnumerator.Reset() { }

		public bool Equals(AsyncOperationHandle other) => ReferenceEquals(m_Op, other.m_Op);

		public override bool Equals(object obj) => obj is AsyncOperationHandle h && Equals(h);

		public override int GetHashCode() => m_Op?.GetHashCode() ?? 0;
	}

	public struct AsyncOperationHandle<TObject> : IEnumerator, IEquatable<AsyncOperationHandle<TObject>>
	{
		internal readonly AsyncOp m_Op;

		internal AsyncOperationHandle(AsyncOp op) { m_Op = op; }

		private AsyncOp Op
		{
			get
			{
				if (!IsValid()) throw new Exception("Attempting to use an invalid operation handle");
				return m_Op;
			}
		}

		public bool IsValid() => m_Op != null && !m_Op.Released;

		public TObject Result => Op.Result is TObject t ? t : default(TObject);

		public bool IsDone => !IsValid() || m_Op.IsDone;

		public AsyncOperationStatus Status => Op.Status;

		public Exception OperationException => Op.OperationException;

		public float PercentComplete => IsDone ? 1f : 0f;

		public TObject WaitForCompletion() => IsValid() && m_Op.Result is TObject t ? t : default(TObject);

		/// <summary>
		/// As in the untyped handle, the handler runs during the add, and removal is ignored.
		/// </summary>
		public event Action<AsyncOperationHandle<TObject>> Completed
		{
			add
			{
				if (!IsValid()) throw new Exception("Attempting to use an invalid operation handle");
				value?.Invoke(this);
			}
			remove { }
		}

		public static implicit operator AsyncOperationHandle(AsyncOperationHandle<TObject> obj) => new AsyncOperationHandle(obj.m_Op);

		object IEnumerator.Current => IsValid() ? m_Op.Result : null;

		bool IEnumerator.MoveNext() => !IsDone;

		void IEnumerator.Reset() { }

		public bool Equals(AsyncOperationHandle<TObject> other) => ReferenceEquals(m_Op, other.m_Op);

		public override bool Equals(object obj) => obj is AsyncOperationHandle<TObject> h && Equals(h);

		public override int GetHashCode() => m_Op?.GetHashCode() ?? 0;
	}
}

namespace UnityEngine.ResourceManagement.ResourceProviders
{
	public struct SceneInstance
	{
		internal Scene m_Scene;

		public Scene Scene => m_Scene;

		/// <summary>
		/// Returns an operation that is already complete, since LoadSceneAsync has already loaded
		/// and activated the scene.
		/// </summary>
		public AsyncOperation ActivateAsync()
		{
			var op = new AsyncOperation();
			op.Complete();
			return op;
		}
	}
}

namespace UnityEngine.AddressableAssets
{
	public class InvalidKeyException : Exception
	{
		public object Key { get; }

		public InvalidKeyException(object key, Type type)
			: base("Exception of type 'UnityEngine.AddressableAssets.InvalidKeyException' was thrown., Key=" + key + ", Type=" + type)
		{
			Key = key;
		}
	}

	[Serializable]
	public class AssetReference
	{
		[SerializeField]
		private string m_AssetGUID = "";

		public AssetReference() { }

		public AssetReference(string guid) { m_AssetGUID = guid ?? ""; }

		public string AssetGUID => m_AssetGUID;

		public virtual object RuntimeKey => m_AssetGUID;

		public virtual bool RuntimeKeyIsValid() => !string.IsNullOrEmpty(m_AssetGUID);

		public override string ToString() => "[" + m_AssetGUID + "]";
	}

	[Serializable]
	public class AssetReferenceT<TObject> : AssetReference where TObject : Object
	{
		public AssetReferenceT() { }

		public AssetReferenceT(string guid) : base(guid) { }
	}

	[Serializable]
	public class AssetReferenceGameObject : AssetReferenceT<GameObject>
	{
		public AssetReferenceGameObject() { }

		public AssetReferenceGameObject(string guid) : base(guid) { }
	}

	public static class Addressables
	{
		private static string KeyOf(object key)
		{
			switch (key)
			{
				case null: return null;
				case string s: return s;
				case AssetReference r: return r.RuntimeKey as string ?? r.AssetGUID;
				default: return key.ToString();
			}
		}

		private static AsyncOperationHandle<T> Fail<T>(object key, Exception e)
		{
			Debug.LogError(e.Message);
			return new AsyncOperationHandle<T>(AsyncOp.Failed(e, KeyOf(key)));
		}

		public static AsyncOperationHandle<TObject> LoadAssetAsync<TObject>(object key)
		{
			string address = KeyOf(key);
			object asset = address == null ? null : AssetRegistry.LoadForAddressables(address, typeof(TObject));
			if (!(asset is TObject))
				return Fail<TObject>(key, new InvalidKeyException(address, typeof(TObject)));
			return new AsyncOperationHandle<TObject>(AsyncOp.Succeeded(asset, address));
		}

		public static AsyncOperationHandle<IList<TObject>> LoadAssetsAsync<TObject>(object key, Action<TObject> callback)
		{
			var addresses = new List<string>();
			bool known = false;
			IEnumerable keys = key is string || key is AssetReference || !(key is IEnumerable e) ? new[] { key } : e;
			foreach (object k in keys)
			{
				string s = KeyOf(k);
				if (s == null) continue;
				List<string> labelled = AssetRegistry.AddressesForLabel(s);
				if (labelled != null)
				{
					known = true;
					addresses.AddRange(labelled);
				}
				else if (AssetRegistry.Exists(s))
				{
					known = true;
					addresses.Add(s);
				}
			}
			if (!known) return Fail<IList<TObject>>(key, new InvalidKeyException(KeyOf(key), typeof(TObject)));
			IList<TObject> result = new List<TObject>();
			foreach (string a in addresses)
			{
				if (AssetRegistry.LoadForAddressables(a, typeof(TObject)) is TObject t)
				{
					result.Add(t);
					if (callback != null)
					{
						try { callback(t); }
						catch (Exception ex) { Debug.LogException(ex); }
					}
				}
			}
			return new AsyncOperationHandle<IList<TObject>>(AsyncOp.Succeeded(result, KeyOf(key)));
		}

		/// <summary>
		/// activateOnLoad and priority are ignored here, and the scene is loaded before this
		/// returns; Addressables with activateOnLoad false waits for ActivateAsync.
		/// </summary>
		public static AsyncOperationHandle<SceneInstance> LoadSceneAsync(object key, LoadSceneMode loadMode = LoadSceneMode.Single, bool activateOnLoad = true, int priority = 100)
		{
			string address = KeyOf(key);
			if (string.IsNullOrEmpty(address)) return Fail<SceneInstance>(key, new InvalidKeyException(address, typeof(SceneInstance)));
			Scene scene = SceneManager.LoadNow(address, SceneManager.SceneNameOf(address), AssetRegistry.SceneBuildIndex(address), loadMode);
			return new AsyncOperationHandle<SceneInstance>(AsyncOp.Succeeded(new SceneInstance { m_Scene = scene }, address));
		}

		public static AsyncOperationHandle<SceneInstance> UnloadSceneAsync(SceneInstance scene, bool autoReleaseHandle = true)
		{
			EngineScene d = scene.Scene.Data;
			if (d == null || !d.isLoaded)
				return Fail<SceneInstance>(scene.Scene.name, new ArgumentException("Scene to unload is not loaded"));
			SceneManager.UnloadNow(d);
			return new AsyncOperationHandle<SceneInstance>(AsyncOp.Succeeded(scene, d.name));
		}

		/// <summary>
		/// Does nothing. Releasing by asset neither lowers a reference count nor unloads anything,
		/// unlike Addressables.
		/// </summary>
		public static void Release<TObject>(TObject obj)
		{
		}

		public static void Release(AsyncOperationHandle handle)
		{
			if (!handle.IsValid())
			{
				Debug.LogError("Addressables.Release was called on an invalid operation handle.");
				return;
			}
			// No reference count is kept, so one release invalidates every copy of this handle.
			handle.m_Op.Released = true;
		}

		public static void Release<TObject>(AsyncOperationHandle<TObject> handle) => Release((AsyncOperationHandle)handle);
	}
}

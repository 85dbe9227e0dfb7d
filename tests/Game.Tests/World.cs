using System;
using UnityEngine;
using Xunit;

/// <summary>
/// The shared boot for the tests: the game boots as the start boots it, and the few prefabs a job
/// looks up are built here (prefabs are not part of the repository).
/// </summary>
public static class World
{
	/// <summary>Registers the prefab of panel T (see GameHost.RegisterPanel).</summary>
	public static GameObject RegisterPanel<T>(Action<GameObject, T> build = null) where T : UI_Panel
	{
		return GameHost.RegisterPanel(build);
	}

	/// <summary>A child under parent carrying component C, as a prefab's inner object would.</summary>
	public static C Child<C>(GameObject parent, string name) where C : Component
	{
		GameObject go = new GameObject(name, typeof(RectTransform));
		go.transform.SetParent(parent.transform, false);
		C found = go.GetComponent<C>();
		return found != null ? found : go.AddComponent<C>();
	}
}

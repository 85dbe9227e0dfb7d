/*
 * Proxy item whose GetItem returns a uniformly random entry of proxyFor. An empty array makes the
 * index out of range.
 */
using System;
using Patoots;
using UnityEngine;

public class ProxyItem : CollectableItem
{
	public CollectableItem[] proxyFor;

	internal CollectableItem GetItem()
	{
		return proxyFor[UnityEngine.Random.Range(0, proxyFor.Length)];
	}
}

/*
 * Keeps rockObj at one of rockPositions and moves it only after its current spot has come on
 * screen and then left it, always to a different spot that is off screen. quantumIndex of -1 means
 * no spot is held, and rockSeen records whether the held spot has been on screen yet.
 */
using System;
using Rewired;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using UnityEngine.Events;
using TMPro;
using System.Collections.Generic;
using Prime31.ZestKit;
using UnityEngine.SceneManagement;
using System.Linq;

public class QuantumRock : MonoBehaviour
{
	public Transform[] rockPositions;

	public GameObject rockObj;

	private int quantumIndex = -1;

	private bool rockSeen;

	private const float offsetSize = 0.5f;

	public void Update()
	{
		// With no spot held, a move is retried every frame until some position is off screen.
		if (quantumIndex == -1)
		{
			MoveRock();
		}
		else if (rockSeen)
		{
			if (!HelperMonkey.PositionIsOnScreenWithRadius(rockPositions[quantumIndex].position, offsetSize))
			{
				MoveRock();
			}
		}
		else if (HelperMonkey.PositionIsOnScreenWithRadius(rockPositions[quantumIndex].position, offsetSize))
		{
			rockSeen = true;
		}
	}

	public bool MoveRock()
	{
		List<Transform> candidates = new List<Transform>();
		for (int i = 0; i < rockPositions.Length; i++)
		{
			if (i != quantumIndex && !HelperMonkey.PositionIsOnScreenWithRadius(rockPositions[i].position, offsetSize))
			{
				candidates.Add(rockPositions[i]);
			}
		}
		// State is reset before the empty check, so a failed move leaves -1 and Update retries
		// next frame.
		quantumIndex = -1;
		rockSeen = false;
		if (candidates.Count == 0)
		{
			return false;
		}
		Transform spot = candidates[UnityEngine.Random.Range(0, candidates.Count)];
		quantumIndex = Array.IndexOf(rockPositions, spot);
		rockObj.transform.position = spot.transform.position;
		rockObj.transform.rotation = spot.transform.rotation;
		return true;
	}
}

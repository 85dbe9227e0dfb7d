/*
 * Shows a crate placement preview two cells in front of the player, tinted by whether the spot is
 * free, and places it on request. While previewing, LateUpdate shifts the crate to a nearby free
 * cell if it overlaps walls, edges, other crates or bouncy colliders. It separately records
 * whether a ball overlaps it, and ValidPosition combines both checks. When the spot is valid,
 * TryPlace registers the covered cells with the tile occupier, turns on the collider, spends a
 * crate through the manager and tells the player that building has ended.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Minigames.ArcadeHerder
{
	public class ArcadeHerderCrate : MonoBehaviour
	{
		public BoxCollider Collider { get; private set; }

		[SerializeField]
		private Vector2[] relativeSize;

		[SerializeField]
		private Color invalidColor;

		[SerializeField]
		private Color validColor;

		private Color mDefaultColor;

		private Renderer[] mRenderers;

		private bool mIsPreview = true;

		private bool mCollidingWithBall;

		private List<Collider> mCollidingWith = new List<Collider>();

		private ArcadeHerderTileOccupier mOccupier;

		private void Awake()
		{
			Collider = GetComponent<BoxCollider>();
			// The collider is disabled during preview so the preview's own box is neither found by
			// the overlap tests nor hit by balls; TryPlace enables it.
			Collider.enabled = false;
			mOccupier = GetComponent<ArcadeHerderTileOccupier>();
			mRenderers = GetComponentsInChildren<Renderer>();
			// Needs at least one child renderer; this colour is restored once the crate is placed.
			mDefaultColor = mRenderers[0].material.color;
			UpdatePosition();
		}

		private void Update()
		{
			if (mIsPreview)
			{
				UpdatePosition();
			}
		}

		private void UpdatePosition()
		{
			ArcadeHerderPlayer arcadeHerderPlayer = ArcadeHerderPlayer.instance;
			// The target is two grid units along the player's Facing, snapped to the grid.
			Vector3 position = ArcadeHerderManager.SnapToGrid(arcadeHerderPlayer.transform.position + arcadeHerderPlayer.Facing * ArcadeHerderManager.GRIDSCALE * 2f);
			base.transform.position = position;
		}

		private bool ValidPosition()
		{
			return mCollidingWith.Count == 0 && !mCollidingWithBall;
		}

		private void LateUpdate()
		{
			if (!mIsPreview)
			{
				return;
			}
			bool valid = ValidPosition();
			// The tint uses the results of the previous LateUpdate, because this frame's collision
			// tests run afterwards.
			SetColor(mIsPreview ? (valid ? validColor : invalidColor) : mDefaultColor);
			if (!mIsPreview)
			{
				return;
			}
			TestPositionCollision(base.transform.position);
			if (mCollidingWith.Count > 0)
			{
				Vector3 position = base.transform.position;
				// Tries one-unit shifts left, right, back and forward, then the four diagonals,
				// and keeps the first that overlaps nothing; if every shift overlaps, the crate
				// stays put and the last failed test keeps it invalid.
				for (int i = 0; i <= 7; i++)
				{
					position = base.transform.position;
					if (i == 0)
					{
						position.x += -1f;
					}
					else if (i == 1)
					{
						position.x += 1f;
					}
					else if (i == 2)
					{
						position.z += -1f;
					}
					else if (i == 3)
					{
						position.z += 1f;
					}
					else if (i == 4)
					{
						position.x += -1f;
						position.z += -1f;
					}
					else if (i == 5)
					{
						position.x += 1f;
						position.z += 1f;
					}
					else if (i == 6)
					{
						position.x += -1f;
						position.z += 1f;
					}
					else if (i == 7)
					{
						position.x += 1f;
						position.z += -1f;
					}
					TestPositionCollision(position);
					if (mCollidingWith.Count == 0)
					{
						base.transform.position = position;
						break;
					}
				}
			}
			// Balls are tested apart from the blocking list, so a ball makes the spot invalid but
			// never causes a shift.
			Collider[] overlaps = Physics.OverlapBox(base.transform.position, Collider.size * 0.5f, base.transform.rotation);
			mCollidingWithBall = false;
			for (int j = 0; j < overlaps.Length; j++)
			{
				if (overlaps[j].gameObject.GetComponent<ArcadeHerderBall>())
				{
					mCollidingWithBall = true;
				}
			}
		}

		private void TestPositionCollision(Vector3 pos)
		{
			Collider[] overlaps = Physics.OverlapBox(pos, Collider.size * 0.5f, base.transform.rotation);
			mCollidingWith.Clear();
			for (int i = 0; i < overlaps.Length; i++)
			{
				GameObject hitObject = overlaps[i].gameObject;
				ArcadeHerderWall wall = hitObject.GetComponent<ArcadeHerderWall>();
				ArcadeHerderEdge edge = hitObject.GetComponent<ArcadeHerderEdge>();
				ArcadeHerderCrate crate = hitObject.GetComponent<ArcadeHerderCrate>();
				ArcadeHerderBouncyCollider bouncyCollider = hitObject.GetComponent<ArcadeHerderBouncyCollider>();
				// Only these four component types block placement; other overlaps are ignored.
				if (wall || edge || crate || bouncyCollider)
				{
					mCollidingWith.Add(overlaps[i]);
				}
			}
		}

		private void SetColor(Color color)
		{
			for (int i = 0; i < mRenderers.Length; i++)
			{
				mRenderers[i].material.color = color;
			}
		}

		public void TryPlace()
		{
			if (ValidPosition())
			{
				List<Vector2> cells = new List<Vector2>();
				for (int i = 0; i < relativeSize.Length; i++)
				{
					// Cells are offsets from the snapped centre: a centre of (3,0,-2) with a
					// relativeSize of (1,0) covers cell (4,-2).
					Vector3 v = ArcadeHerderManager.SnapToGrid(base.transform.position);
					cells.Add(new Vector2(v.x + relativeSize[i].x * ArcadeHerderManager.GRIDSCALE, v.z + relativeSize[i].y * ArcadeHerderManager.GRIDSCALE));
				}
				mOccupier.SetOccupiedGrid(cells.ToArray());
				SetColor(mDefaultColor);
				Collider.enabled = true;
				mIsPreview = false;
				// Each placement spends one crate.
				ArcadeHerderManager.instance.ModifyCrates(-1);
				ArcadeHerderScreenShake.instance.ShakeOnce(ArcadeHerderPlayer.instance.Facing, 0.2f);
				ArcadeHerderPlayer.instance.OnCrateBuildEnd(this);
			}
		}
	}
}

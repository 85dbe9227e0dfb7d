/*
 * Makes its object a fixed surface that balls bounce off, adding a Rigidbody if missing and making
 * it kinematic so physics never moves it.
 */
using UnityEngine;

namespace Minigames.ArcadeHerder
{
	public class ArcadeHerderEdge : MonoBehaviour, IArcadeHerderBounce
	{
		private Rigidbody mRigidBody;

		private void Awake()
		{
			mRigidBody = GetComponent<Rigidbody>();
			if (mRigidBody == null)
			{
				mRigidBody = base.gameObject.AddComponent<Rigidbody>();
			}
			mRigidBody.isKinematic = true;
		}

		public void BuildEdge(int length)
		{
		}
	}
}

/*
 * Moves a ball at constant speed along its facing and turns it when it hits any object carrying
 * IArcadeHerderBounce, so that its heading stays diagonal. Each frame it records the grid cell it
 * occupies, which the manager's cleared-tile search uses as a starting point, and it spins its
 * visuals. Both stop while that cell is already cleared. Freeze stops physics motion.
 */
using UnityEngine;

namespace Minigames.ArcadeHerder
{
	public class ArcadeHerderBall : MonoBehaviour, IArcadeHerderBounce
	{
		public Transform visualsTransform;

		public float speed = 15f;

		public float rotateVisualsSpeed = 150f;

		public AudioSequence soundCollide;

		private Rigidbody mRigidBody;

		private Animator mAnim;

		private Collider mCollider;

		public Collider Collider => mCollider;

		private Vector2 mGridPos;

		private Quaternion mLastRot;

		public Vector2 GridPos => mGridPos;

		private void Awake()
		{
			mRigidBody = GetComponent<Rigidbody>();
			mAnim = GetComponent<Animator>();
			mCollider = GetComponentInChildren<Collider>();
		}

		private void Start()
		{
			mRigidBody.velocity = base.transform.forward * speed;
		}

		public void Freeze()
		{
			mRigidBody.isKinematic = true;
		}

		private void OnCollisionEnter(Collision collision)
		{
			if (collision.gameObject.GetComponent<IArcadeHerderBounce>() != null)
			{
				Bounce(collision.contacts[0].normal);
				mAnim.SetTrigger("OnCollide");
				ServiceSingleton<AudioManager>.I().PlaySequence(soundCollide);
			}
		}

		private void FixedUpdate()
		{
			// Forward speed is reapplied every physics step, so physics contacts cannot change
			// speed or heading; only Bounce turns the ball.
			mRigidBody.velocity = base.transform.forward * speed;
		}

		private void Update()
		{
			// GridPos keeps the last uncleared cell the ball stood on, because the update is
			// skipped while the current cell is cleared.
			Vector3 v = ArcadeHerderManager.SnapToGrid(base.transform.position);
			if (ArcadeHerderManager.instance.IsPositionCleared(new Vector2(v.x, v.z)))
			{
				return;
			}
			mGridPos.x = v.x;
			mGridPos.y = v.z;
			Vector3 eulerAngles = (mLastRot * Quaternion.Euler(Vector3.forward * rotateVisualsSpeed * Time.deltaTime)).eulerAngles;
			eulerAngles.x = -90f;
			visualsTransform.rotation = Quaternion.Euler(eulerAngles);
			mLastRot = visualsTransform.rotation;
		}

		public void Bounce(Vector3 colNrm)
		{
			Vector3 direction = Vector3.Reflect(base.transform.forward, colNrm);
			Vector3 eulerAngles = Quaternion.LookRotation(direction).eulerAngles;
			// The reflected yaw is rounded to a multiple of 45, and a multiple of 90 is moved back
			// by 45, so the heading stays diagonal: a yaw of 88 rounds to 90 and becomes 45.
			eulerAngles.y = Mathf.Round(eulerAngles.y / 45f) * 45f;
			float remainder = eulerAngles.y % 90f;
			if (remainder == 0f || remainder == 90f)
			{
				eulerAngles.y -= 45f;
			}
			base.transform.rotation = Quaternion.Euler(eulerAngles);
			// This velocity follows the unsnapped reflection only until the next FixedUpdate,
			// which resets it along the snapped forward.
			mRigidBody.velocity = direction * speed;
		}

		private Vector3 SnapTo(Vector3 v3, float snapAngle)
		{
			float angle = Vector3.Angle(v3, Vector3.up);
			if (angle < snapAngle / 2f)
			{
				return Vector3.up * v3.magnitude;
			}
			if (angle > 180f - snapAngle / 2f)
			{
				return Vector3.down * v3.magnitude;
			}
			float correction = Mathf.Round(angle / snapAngle) * snapAngle - angle;
			Vector3 axis = Vector3.Cross(Vector3.up, v3);
			return Quaternion.AngleAxis(correction, axis) * v3;
		}
	}
}

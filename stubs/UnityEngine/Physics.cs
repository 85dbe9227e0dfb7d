// Stand-in for Unity's physics types (Rigidbody, colliders, Physics queries, Collision, RaycastHit, joints): values are kept, nothing is simulated and casts hit nothing. Written from how src/ calls them.
using System;

namespace UnityEngine
{
	public enum ForceMode { Force = 0, Acceleration = 5, Impulse = 1, VelocityChange = 2 }

	[Flags]
	public enum RigidbodyConstraints
	{
		None = 0,
		FreezePositionX = 2,
		FreezePositionY = 4,
		FreezePositionZ = 8,
		FreezeRotationX = 16,
		FreezeRotationY = 32,
		FreezeRotationZ = 64,
		FreezePosition = 14,
		FreezeRotation = 112,
		FreezeAll = 126,
	}

	public enum RigidbodyInterpolation { None = 0, Interpolate = 1, Extrapolate = 2 }

	public class PhysicMaterial : Object
	{
	}

	public class Rigidbody : Component
	{
		public Vector3 velocity { get; set; }
		internal Vector3 angularVelocity { get; set; }
		public bool isKinematic { get; set; }
		public bool useGravity { get; set; } = true;
		public float mass { get; set; } = 1f;
		public float drag { get; set; }
		public float angularDrag { get; set; } = 0.05f;
		public RigidbodyConstraints constraints { get; set; }
		public bool detectCollisions { get; set; } = true;
		public RigidbodyInterpolation interpolation { get; set; }

		public void AddForce(Vector3 force) => AddForce(force, ForceMode.Force);

		// Impulses and velocity changes alter the velocity at once; continuous forces need a
		// physics step, which does not run here.
		public void AddForce(Vector3 force, ForceMode mode)
		{
			if (isKinematic) return;
			if (mode == ForceMode.Impulse) velocity += force / (mass > 0f ? mass : 1f);
			else if (mode == ForceMode.VelocityChange) velocity += force;
		}

		public void AddTorque(Vector3 torque, ForceMode mode)
		{
			if (isKinematic) return;
			if (mode == ForceMode.Impulse) angularVelocity += torque / (mass > 0f ? mass : 1f);
			else if (mode == ForceMode.VelocityChange) angularVelocity += torque;
		}
	}

	public class Collider : Component
	{
		public bool enabled { get; set; } = true;
		public bool isTrigger { get; set; }
		public PhysicMaterial sharedMaterial { get; set; }

		public Bounds bounds => new Bounds(transform.TransformPoint(LocalCenter), Vector3.Scale(LocalSize, transform.lossyScale));

		internal virtual Vector3 LocalCenter => Vector3.zero;
		internal virtual Vector3 LocalSize => Vector3.zero;

		public Vector3 ClosestPoint(Vector3 position) => bounds.ClosestPoint(position);
	}

	public class BoxCollider : Collider
	{
		public Vector3 center { get; set; }
		public Vector3 size { get; set; } = Vector3.one;

		internal override Vector3 LocalCenter => center;
		internal override Vector3 LocalSize => size;
	}

	public class CapsuleCollider : Collider
	{
		public Vector3 center { get; set; }
		public float radius { get; set; } = 0.5f;
		public float height { get; set; } = 2f;

		internal override Vector3 LocalCenter => center;
		internal override Vector3 LocalSize => new Vector3(radius * 2f, Math.Max(height, radius * 2f), radius * 2f);
	}

	public class MeshCollider : Collider
	{
		public Mesh sharedMesh { get; set; }

		internal override Vector3 LocalCenter => sharedMesh != null ? sharedMesh.bounds.center : Vector3.zero;
		internal override Vector3 LocalSize => sharedMesh != null ? sharedMesh.bounds.size : Vector3.zero;
	}

	public class Joint : Component
	{
		public Vector3 connectedAnchor { get; set; }
	}

	public class HingeJoint : Joint
	{
	}

	public struct RaycastHit
	{
		public Collider collider { get; internal set; }
		public Vector3 point { get; set; }
		public Vector3 normal { get; set; }
		public float distance { get; set; }
	}

	public class ContactPoint
	{
		public Vector3 point { get; internal set; }
		public Vector3 normal { get; internal set; }
	}

	public class Collision
	{
		public Collider collider { get; internal set; }
		public GameObject gameObject => collider != null ? collider.gameObject : null;
		public ContactPoint[] contacts { get; internal set; } = new ContactPoint[0];
		public Vector3 relativeVelocity { get; internal set; }
	}

	// There is no physics world here: every query finds nothing.
	public class Physics
	{
		public static bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance, int layerMask)
		{
			hitInfo = new RaycastHit();
			return false;
		}

		public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo, float maxDistance, int layerMask)
		{
			hitInfo = new RaycastHit();
			return false;
		}

		public static RaycastHit[] RaycastAll(Ray ray, float maxDistance, int layerMask) => new RaycastHit[0];

		public static Collider[] OverlapBox(Vector3 center, Vector3 halfExtents, Quaternion orientation) => new Collider[0];

		public static void IgnoreCollision(Collider collider1, Collider collider2) { }
	}
}

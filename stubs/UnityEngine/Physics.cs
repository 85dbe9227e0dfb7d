// Stand-in for Unity's physics types (Rigidbody, colliders, Physics queries, Collision, RaycastHit, joints): values are kept and nothing is simulated; casts test the enabled colliders' world bounds; a contact's Collision is made by the host (Host.Collision). Written from how src/ calls them.
using System;
using System.Collections.Generic;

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

		// Impulses and velocity changes alter the velocity at once; an acceleration is taken as
		// applied for one physics step (it is added from FixedUpdate). Other forces need a physics
		// step, which does not run here.
		public void AddForce(Vector3 force, ForceMode mode)
		{
			if (isKinematic) return;
			if (mode == ForceMode.Impulse) velocity += force / (mass > 0f ? mass : 1f);
			else if (mode == ForceMode.VelocityChange) velocity += force;
			else if (mode == ForceMode.Acceleration) velocity += force * Time.fixedDeltaTime;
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

		// The world axis-aligned box around the collider's shape: its centre and size (a negative
		// size counts as its magnitude) through its transform.
		public Bounds bounds => WorldBounds(transform.TransformPoint, LocalCenter, LocalSize);

		internal static Bounds WorldBounds(Func<Vector3, Vector3> toWorld, Vector3 center, Vector3 size)
		{
			Vector3 e = new Vector3(Math.Abs(size.x), Math.Abs(size.y), Math.Abs(size.z)) * 0.5f;
			var b = new Bounds(toWorld(center), Vector3.zero);
			for (int i = 0; i < 8; i++)
				b.Encapsulate(toWorld(center + new Vector3((i & 1) == 0 ? -e.x : e.x, (i & 2) == 0 ? -e.y : e.y, (i & 4) == 0 ? -e.z : e.z)));
			return b;
		}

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

	// No physics world is simulated: a cast tests the world bounds (Collider.bounds) of the enabled
	// colliders on active objects whose layer is in the mask. Triggers count, as by Unity's default.
	public class Physics
	{
		public static bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance, int layerMask)
		{
			RaycastHit[] hits = RaycastAll(ray, maxDistance, layerMask);
			hitInfo = hits.Length > 0 ? hits[0] : new RaycastHit();
			return hits.Length > 0;
		}

		public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo, float maxDistance, int layerMask)
		{
			return Raycast(new Ray(origin, direction), out hitInfo, maxDistance, layerMask);
		}

		// Nearest first. As in Unity, a ray that starts inside a collider does not hit it.
		public static RaycastHit[] RaycastAll(Ray ray, float maxDistance, int layerMask)
		{
			var hits = new List<RaycastHit>();
			foreach (Collider c in Colliders(layerMask))
			{
				Bounds b = c.bounds;
				if (!b.Contains(ray.origin) && Enters(b, ray, out float distance, out Vector3 normal) && distance <= maxDistance)
					hits.Add(new RaycastHit { collider = c, point = ray.origin + ray.direction * distance, normal = normal, distance = distance });
			}
			hits.Sort((a, b) => a.distance.CompareTo(b.distance));
			return hits.ToArray();
		}

		// Every layer, as Unity's default mask for overlaps; boxes that only touch do not overlap.
		public static Collider[] OverlapBox(Vector3 center, Vector3 halfExtents, Quaternion orientation)
		{
			Bounds box = Collider.WorldBounds(p => center + orientation * p, Vector3.zero, halfExtents * 2f);
			var found = new List<Collider>();
			foreach (Collider c in Colliders(~0))
			{
				Bounds b = c.bounds;
				if (b.min.x < box.max.x && box.min.x < b.max.x && b.min.y < box.max.y && box.min.y < b.max.y && b.min.z < box.max.z && box.min.z < b.max.z)
					found.Add(c);
			}
			return found.ToArray();
		}

		public static void IgnoreCollision(Collider collider1, Collider collider2) { }

		static IEnumerable<Collider> Colliders(int layerMask)
		{
			foreach (Collider c in Object.FindObjectsOfType<Collider>())
				if (c.enabled && (layerMask & (1 << c.gameObject.layer)) != 0) yield return c;
		}

		// The slab test: where the ray enters the box, and the face it enters through.
		static bool Enters(Bounds b, Ray ray, out float distance, out Vector3 normal)
		{
			float[] o = { ray.origin.x, ray.origin.y, ray.origin.z }, d = { ray.direction.x, ray.direction.y, ray.direction.z };
			float[] mn = { b.min.x, b.min.y, b.min.z }, mx = { b.max.x, b.max.y, b.max.z };
			float enter = float.NegativeInfinity, exit = float.PositiveInfinity;
			int face = 0;
			for (int i = 0; i < 3; i++)
			{
				if (Math.Abs(d[i]) < 1e-8f)
				{
					if (o[i] < mn[i] || o[i] > mx[i]) enter = float.PositiveInfinity;
					continue;
				}
				float t1 = (mn[i] - o[i]) / d[i], t2 = (mx[i] - o[i]) / d[i];
				if (Math.Min(t1, t2) > enter)
				{
					enter = Math.Min(t1, t2);
					face = i;
				}
				exit = Math.Min(exit, Math.Max(t1, t2));
			}
			float[] n = new float[3];
			n[face] = d[face] > 0f ? -1f : 1f;
			normal = new Vector3(n[0], n[1], n[2]);
			distance = enter;
			return enter >= 0f && enter <= exit;
		}
	}
}
